/*
 * Exposes listing endpoints for report parameter lines, in a paged-shape and a plain form, both
 * built from the inherited CheckPageRequest and GetOutputs with no filtering of their own.
 */
using System;
using System.ComponentModel;
using System.Linq;
using OSharp.Data;
using OSharp.AspNetCore.UI;

using JalleLor.Online.Report.Entities;
using JalleLor.Online.Report.Dtos;
using OSharp.Filter;
using OSharp.Authorization.Modules;
using Microsoft.AspNetCore.Mvc;
using OSharp.AspNetCore.Mvc.Filters;

namespace JalleLor.Application.Online.Report
{
    /// <summary>
    /// Shares Position "Reports" with ReportConLineApiService and, like it, sets IgnoreSysModule.
    /// </summary>
    [ModuleInfo(Position = "Reports", PositionName = "在线报表管理", IgnoreSysModule = true)]
    [Description("在线开发管理-在线报表参数配置")]
    public class ReportConParamLineApiService : OnlineApiService<HT_ONLINE_REPORT_CONPARAMLINE, HT_ONLINE_REPORT_CONPARAMLINEInputDto, HT_ONLINE_REPORT_CONPARAMLINEOutputDto, string>
    {
        #region 构造函数

        /// <summary>
        /// 初始化一个<see cref="ReportConParamLineApiService"/>类型的新实例
        /// </summary>
        public ReportConParamLineApiService(IServiceProvider provider)
            : base(provider)
        {
        }
        #endregion

        #region 公共方法

        /// <summary>
        /// 读取全部数据（分页格式）
        /// </summary>
        /// <param name="request">页请求信息</param>
        /// <returns>页面数据</returns>
        [HttpPost]
        [ModuleInfo]
        [Description("读取全部数据（分页格式）")]
        public virtual PageData<HT_ONLINE_REPORT_CONPARAMLINEOutputDto> ReadAll_PageData(PageRequest request)
        {
            // The request is passed by ref so CheckPageRequest can adjust it; the PageData total
            // is the returned list's own count, e.g. 5 outputs give a total of 5.
            CheckPageRequest(ref request);
            var list = GetOutputs(request);
            return new PageData<HT_ONLINE_REPORT_CONPARAMLINEOutputDto>(list, list.Count());
        }

        /// <summary>
        /// 读取全部数据（非分页格式）
        /// </summary>
        /// <param name="request">页请求信息</param>
        /// <returns>页面数据</returns>
        [HttpPost]
        [ModuleInfo]
        [Description("读取全部数据（非分页格式）")]
        public virtual AjaxResult ReadAll(PageRequest request)
        {
            // Same query as ReadAll_PageData, wrapped as a Success AjaxResult with the count as
            // text in Content and the list in Data.
            CheckPageRequest(ref request);
            var list = GetOutputs(request);
            return new AjaxResult()
            {
                Type = AjaxResultType.Success,
                Content = list.Count().ToString(),
                Data = list
            };
        }

        #endregion

    }
}
