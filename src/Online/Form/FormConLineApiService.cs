/*
 * Exposes the form column configuration rows through the shared CRUD base service and adds two
 * read endpoints that return the same query in different shapes. The form configuration service
 * lists this service's ReadAll, Create, Update and Delete functions as dependencies.
 */
using JalleLor.Core;
using JalleLor.Framework.Core;
using JalleLor.Online.Form.Dtos;
using JalleLor.Online.Form.Entities;
using Microsoft.AspNetCore.Mvc;
using OSharp.AspNetCore.Mvc.Filters;
using OSharp.AspNetCore.UI;
using OSharp.Authorization.Modules;
using OSharp.Data;
using OSharp.Filter;
using System.ComponentModel;

namespace JalleLor.Application.Online.Form
{
    /// <summary>
    /// 在线表单子表配置表应用服务契约
    /// </summary>
    [ModuleInfo(Position = "Form", PositionName = "在线表单管理", IgnoreSysModule = true)]
    [Description("在线开发管理-在线表单字段配置")]
    public class FormConLineApiService : OnlineApiService<HT_ONLINE_FORM_CONLINE, HT_ONLINE_FORM_CONLINEInputDto, HT_ONLINE_FORM_CONLINEOutputDto, string>
    {
        /// <summary>
        /// 构造在线表单子表配置表
        /// </summary>
        /// <param name="provider"></param>
        public FormConLineApiService(IServiceProvider provider) : base(provider)
        {
        }

        /// <summary>
        /// 读取全部数据（分页格式）
        /// </summary>
        /// <param name="request">分页请求条件</param>
        /// <returns>分页数据</returns>
        [HttpPost]
        [ModuleInfo]
        [Description("读取全部数据（分页格式）")]
        public virtual PageData<HT_ONLINE_FORM_CONLINEOutputDto> ReadAll_PageData(PageRequest request)
        {
            CheckPageRequest(ref request);
            IQueryable<HT_ONLINE_FORM_CONLINEOutputDto> query = GetOutputs(request);
            // Packs the query together with its row count into PageData; the count is taken from
            // the same query that is returned.
            return new PageData<HT_ONLINE_FORM_CONLINEOutputDto>(query, query.Count());
        }

        /// <summary>
        /// 读取全部数据（非分页格式）
        /// </summary>
        /// <param name="request">分页请求条件</param>
        /// <returns>AJAX操作结果</returns>
        [HttpPost]
        [ModuleInfo]
        [Description("读取全部数据（非分页格式）")]
        public virtual AjaxResult ReadAll(PageRequest request)
        {
            CheckPageRequest(ref request);
            IQueryable<HT_ONLINE_FORM_CONLINEOutputDto> query = GetOutputs(request);
            // Uses the same query as ReadAll_PageData, but returns it as an AjaxResult with the
            // row count as text in Content and the query as Data.
            return new AjaxResult
            {
                Type = AjaxResultType.Success,
                Content = query.Count().ToString(),
                Data = query
            };
        }

    }
}
