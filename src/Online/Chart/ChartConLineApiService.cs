/*
 * Stores the per-chart field lines that chart configurations own through CHART_CODE, with CRUD
 * inherited from the base service. It adds two read endpoints over the same query from GetOutputs,
 * one shaped as PageData and one as an AjaxResult. The chart configuration service's ReadAll
 * declares a dependency on the latter.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;

using JalleLor.Core;
using JalleLor.Online.Chart.Dtos;
using JalleLor.Online.Chart.Entities;

using Microsoft.AspNetCore.Mvc;

using OSharp.AspNetCore.UI;
using OSharp.Authorization.Modules;
using OSharp.Filter;

using OSharp.Data;
using OSharp.Entity;

namespace JalleLor.Application.Online.Chart
{
    /// <summary>
    /// 在线开发管理-在线图表字段配置服务
    /// <para>
    /// 在线开发管理-在线图表字段配置表
    /// </para>
    /// </summary>
    [Description("在线开发管理-在线图表字段配置")]
    [ModuleInfo(Position = "Charts", PositionName = "在线图表管理", IgnoreSysModule = true)]
    public class ChartConLineApiService : OnlineApiService<HT_ONLINE_CHART_CONLINE, HT_ONLINE_CHART_CONLINEInputDto, HT_ONLINE_CHART_CONLINEOutputDto, string>
    {
        /// <summary>
        /// 初始化一个<see cref="ChartConLineApiService"/>类型的新实例
        /// </summary>
        public ChartConLineApiService(IServiceProvider provider) : base(provider)
        {
        }
        /// <summary>
        /// 读取全部数据（分页格式）
        /// </summary>
        /// <param name="request">分页请求参数对象</param>
        /// <returns>分页数据</returns>
        [HttpPost]
        [ModuleInfo]
        [Description("读取全部数据（分页格式）")]
        public virtual PageData<HT_ONLINE_CHART_CONLINEOutputDto> ReadAll_PageData(PageRequest request)
        {
            CheckPageRequest(ref request);
            IQueryable<HT_ONLINE_CHART_CONLINEOutputDto> datas = GetOutputs(request);
            // Total is datas.Count(), the count of exactly the rows handed over as data, rather
            // than a separate page size.
            return new PageData<HT_ONLINE_CHART_CONLINEOutputDto>(datas, datas.Count());
        }
                /// <summary>
        /// 读取全部数据（非分页格式）
        /// </summary>
        /// <param name="request">分页请求参数对象</param>
        /// <returns>分页数据</returns>
        [HttpPost]
        [ModuleInfo]
        [Description("读取全部数据（非分页格式）")]
        public virtual AjaxResult ReadAll(PageRequest request)
        {
            CheckPageRequest(ref request);
            IQueryable<HT_ONLINE_CHART_CONLINEOutputDto> datas = GetOutputs(request);
            // Same query as above, but with the count as a string in Content and the query itself
            // in Data, matching ChartConApiService.ReadAll.
            return new AjaxResult()
            {
                Type = AjaxResultType.Success,
                Content = datas.Count().ToString(),
                Data = datas
            };
        }
    }
}
