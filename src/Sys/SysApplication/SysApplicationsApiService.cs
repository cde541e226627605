/*
 * Exposes application records through the shared SystemApiService base, typed on SYS_APPLICATIONS,
 * its input and output DTOs and a string key. It adds one POST endpoint that returns every
 * matching row at once: ReadAll passes the request to CheckPageRequest and then to GetOutputs, and
 * wraps the result in a successful AjaxResult.
 */
using JalleLor.Sys.SysApplication.Dtos;
using JalleLor.Sys.SysApplication.Entities;
using JalleLor.Sys.SysModule.Entities;
using Microsoft.AspNetCore.Mvc;
using OSharp.AspNetCore.UI;
using OSharp.Authorization.Modules;
using OSharp.Data;
using OSharp.Entity;
using System.ComponentModel;

namespace JalleLor.Application.Sys.SysApplication
{
    /// <summary>
    /// 系统应用管理相关接口
    /// </summary>
    [ModuleInfo(Position = "SysModules", PositionName = "模块管理")]
    [Description("系统管理-应用列表管理")]
    public  class SysApplicationsApiService : SystemApiService<SYS_APPLICATIONS,SYS_APPLICATIONSInputDto,SYS_APPLICATIONSOutputDto,string>
    {
        /// <summary>
        /// 初始化一个<see cref="SysApplicationsApiService"/>类型的新实例
        /// </summary>
        public SysApplicationsApiService(IServiceProvider provider) : base(provider)
        {
        }

        /// <summary>
        /// 读取全部数据（非分页列表）
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        [HttpPost, ModuleInfo]
        [Description("读取非分页列表")]
        public virtual AjaxResult ReadAll(OSharp.Filter.PageRequest request)
        {
            CheckPageRequest(ref request);

            var outputs = GetOutputs(request);

            // Content carries the row count as text, for example "3" for three rows, and Data
            // carries the rows themselves.
            return new AjaxResult()
            {
                Type = AjaxResultType.Success,
                Content = outputs.Count().ToString(),
                Data = outputs,
            };
        }
    }
}
