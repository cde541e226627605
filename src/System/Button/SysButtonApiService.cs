/*
 * Exposes the button base table through a generic system API base keyed by int, and adds one
 * endpoint, ReadAll, that returns the output rows for a page request together with their count.
 */
using System.ComponentModel;

using JalleLor.Application.Sys;
using JalleLor.Sys.Button.Dtos;
using JalleLor.Sys.Button.Entities;

using Microsoft.AspNetCore.Mvc;

using OSharp.AspNetCore.UI;
using OSharp.Authorization.Modules;
using OSharp.Data;
using OSharp.Filter;

namespace JalleLor.Application.System.Button
{
    /// <summary>
	/// 按钮基础表管理Api服务
    /// </summary>
    [Description("系统管理--按钮基础管理")]
    [ModuleInfo]
    public class SysButtonApiService : SystemApiService<SYS_BASE_BUTTON, SYS_BASE_BUTTONInputDto, SYS_BASE_BUTTONOutputDto, int>
    {
        /// <summary>
        /// 初始化一个<see cref="SysButtonApiService"/>类型的新实例
        /// </summary>
        public SysButtonApiService(IServiceProvider provider) : base(provider)
        {
        }

        /// <summary>
        /// 读取非分页列表
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Description("读取非分页列表")]
        [ModuleInfo]
        public virtual AjaxResult ReadAll(PageRequest request)
        {
            // The request is passed by reference, so CheckPageRequest can replace or adjust it
            // before GetOutputs uses it.
            CheckPageRequest(ref request);
            var outdata = GetOutputs(request);

            // Content carries the row count as text, next to the rows themselves in Data.
            return new AjaxResult()
            {
                Type = AjaxResultType.Success,
                Content = outdata.Count().ToString(),
                Data = outdata
            };
        }
    }
}
