/*
 * Serves module button records (SYS_MODULEBUTTON, int keys) through the SystemApiService base and
 * adds two POST reads that share one pipeline: CheckPageRequest, then GetOutputs. They differ only
 * in the wrapper. ReadAll_PageData returns a PageData whose total is the number of returned rows.
 * ReadAll returns an AjaxResult with the count as text in Content and the rows in Data.
 */
using JalleLor.Sys.SysModule.Dtos;
using JalleLor.Sys.SysModule.Entities;
using Microsoft.AspNetCore.Mvc;
using OSharp.AspNetCore.UI;
using OSharp.Authorization.Modules;
using OSharp.Data;
using OSharp.Entity;
using OSharp.Filter;
using System.ComponentModel;
namespace JalleLor.Application.Sys.SysModule
{
    /// <summary>
    /// 模块按钮管理相关接口
    /// </summary>
    [ModuleInfo(Position = "SysModules", PositionName = "模块管理", IgnoreSysModule = true)]
    [Description("系统管理-模块管理-模块按钮管理")]
    public class SysModuleButtonApiService : SystemApiService<SYS_MODULEBUTTON, SYS_MODULEBUTTONInputDto, SYS_MODULEBUTTONOutputDto, int>
    {
        /// <summary>
        /// 初始化一个<see cref="SysModuleButtonApiService"/>类型的新实例
        /// </summary>
        public SysModuleButtonApiService(IServiceProvider provider) : base(provider)
        {
        }

        /// <summary>
        /// 读取数据(分页)
        /// </summary>
        /// <param name="request">页请求信息</param>
        [HttpPost, ModuleInfo]
        [Description("读取全部数据（分页格式）")]
        public virtual PageData<SYS_MODULEBUTTONOutputDto> ReadAll_PageData(PageRequest request)
        {
            CheckPageRequest(ref request);
            var outputs = GetOutputs(request);
            // The total is counted from these same outputs, so 12 returned rows give a total of
            // 12, with no separate count query.
            return new PageData<SYS_MODULEBUTTONOutputDto>(outputs, outputs.Count());
        }

        /// <summary>
        /// 读取数据(非分页)
        /// </summary>
        /// <param name="request">页请求信息</param>
        [HttpPost, ModuleInfo]
        [Description("读取全部数据（非分页格式）")]
        public virtual AjaxResult ReadAll(PageRequest request)
        {
            CheckPageRequest(ref request);
            var outputs = GetOutputs(request);
            return new AjaxResult()
            {
                Type = AjaxResultType.Success,
                Content = outputs.Count().ToString(),
                Data = outputs,
            };
        }
    }
}
