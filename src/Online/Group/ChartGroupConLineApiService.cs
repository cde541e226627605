/*
 * Exposes listing endpoints for combined-report child lines, in a paged-shape and a plain form,
 * both built from the inherited CheckPageRequest and GetOutputs. ChartGroupConApiService writes
 * these lines through its own repository.
 */
using System;
using System.ComponentModel;
using System.Linq;
using OSharp.Data;
using OSharp.AspNetCore.UI;

using JalleLor.Online.Group.Entities;
using JalleLor.Online.Group.Dtos;
using OSharp.Filter;
using OSharp.Authorization.Modules;
using Microsoft.AspNetCore.Mvc;
using OSharp.AspNetCore.Mvc.Filters;

namespace JalleLor.Application.Online.Group
{
    /// <summary>
    /// IgnoreSysModule is set while Position matches ChartGroupConApiService, which names this
    /// service's functions in its DependOnFunction entries.
    /// </summary>
    [ModuleInfo(Position = "Groups", PositionName = "在线组合报表", IgnoreSysModule = true)]
    [Description("在线开发管理-在线组合报表子表配置")]
    public class ChartGroupConLineApiService : OnlineApiService<HT_ONLINE_CHART_GROUP_CONLINE, HT_ONLINE_CHART_GROUP_CONLINEInputDto, HT_ONLINE_CHART_GROUP_CONLINEOutputDto, string>
    {
        #region 构造函数

        /// <summary>
        /// 初始化一个<see cref="ChartGroupConLineApiService"/>类型的新实例
        /// </summary>
        public ChartGroupConLineApiService(IServiceProvider provider)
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
        public virtual PageData<HT_ONLINE_CHART_GROUP_CONLINEOutputDto> ReadAll_PageData(PageRequest request)
        {
            // CheckPageRequest takes the request by ref so it can adjust it before GetOutputs
            // runs; the PageData total is the count of the returned list itself, e.g. 12 outputs
            // give a total of 12.
            CheckPageRequest(ref request);
            var list = GetOutputs(request);
            return new PageData<HT_ONLINE_CHART_GROUP_CONLINEOutputDto>(list, list.Count());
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
            // Same query as ReadAll_PageData, but wrapped as a Success AjaxResult whose Content
            // holds the count as text and Data holds the list.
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
