/*
 * Serves classification-dictionary records (SYS_TREEFIELD, string keys) through the
 * SystemApiService base, and adds a non-paged read that can be called without signing in. ReadAll
 * limits results to rows whose Stop_Flag is 0 unless the caller already filters on Stop_Flag, then
 * returns the whole list in an AjaxResult.
 */
using JalleLor.DataFiled.Entities;
using JalleLor.Sys.SysFileds.Dtos;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using OSharp.AspNetCore.UI;
using OSharp.Authorization.Modules;
using OSharp.Data;
using OSharp.Entity;
using System.ComponentModel;

namespace JalleLor.Application.Sys.SysFileds
{
    /// <summary>
    /// 数据字段明细相关接口
    /// </summary>
    [ModuleInfo(Position = "SysFileds", PositionName = "系统字典模块")]
    [Description("系统管理-分类字典管理")]
    public class TreeFieldApiService : SystemApiService<SYS_TREEFIELD, SYS_TREEFFIELDInputDto, SYS_TREEFIELDOutputDto, string>
    {
        /// <summary>
        /// 初始化一个<see cref="TreeFieldApiService"/>类型的新实例
        /// </summary>
        public TreeFieldApiService(IServiceProvider provider) : base(provider)
        {
        }

        /// <summary>
        /// 读取数据
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        [HttpPost, ModuleInfo]
        [Description("读取分类字典(非分页)")]
        [AllowAnonymous]
        public virtual AjaxResult ReadAll(OSharp.Filter.PageRequest request)
        {
            CheckPageRequest(ref request);
            // Only top-level rules are checked, so a Stop_Flag rule nested in a child group still
            // gets the default added.
            if(!request.FilterGroup.Rules.Any(p => p.Field == "Stop_Flag"))
            {
                request.FilterGroup.Rules.Add(new OSharp.Filter.FilterRule("Stop_Flag", 0));
            }

            // ToList materializes the rows once, so the count and the serialized data come from
            // the same list.
            var outputs = GetOutputs(request).ToList();

            return new AjaxResult()
            {
                Type = AjaxResultType.Success,
                Content = outputs.Count.ToString(),
                Data = outputs,
            };
        }
    }
}
