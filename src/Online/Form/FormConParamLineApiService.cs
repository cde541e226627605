/*
 * Exposes two POST endpoints that read online-form parameter line records as output DTOs. Both
 * pass the request by ref through CheckPageRequest, which may therefore replace it, and then query
 * through the inherited GetOutputs. They differ only in how the result is wrapped.
 */
using Microsoft.AspNetCore.Mvc;

using OSharp.AspNetCore.UI;
using OSharp.Authorization.Modules;
using OSharp.Data;
using OSharp.Filter;

using System;
using System.ComponentModel;
using System.Linq;

using JalleLor.Online.Form.Entities;
using JalleLor.Online.Form.Dtos;

// ReSharper disable All
namespace JalleLor.Application.Online.Form
{
    [ModuleInfo(Position = "Form", PositionName = "在线表单管理", IgnoreSysModule = true)]
    [Description("在线开发管理-在线表单参数配置")]
    public class FormConParamLineApiService : OnlineApiService<HT_ONLINE_FORM_CONPARAMLINE, HT_ONLINE_FORM_CONPARAMLINEInputDto, HT_ONLINE_FORM_CONPARAMLINEOutputDto, string>
    {
        /// <summary>
        /// 初始化一个<see cref="FormConParamLineApiService"/>类型的新实例
        /// </summary>
        public FormConParamLineApiService(IServiceProvider provider)
            : base(provider)
        {
        }

        /// <summary>
        /// 读取全部数据（分页格式）
        /// </summary>
        /// <returns>PageData.</returns>
        [HttpPost]
        [ModuleInfo]
        [Description("读取全部数据（分页格式）")]
        public virtual PageData<HT_ONLINE_FORM_CONPARAMLINEOutputDto> ReadAll_PageData(PageRequest request)
        {
            // Runs before GetOutputs so the query is built from the checked request.
            CheckPageRequest(ref request);

            // Count() runs as a separate query over the same IQueryable, so the total equals the
            // number of rows GetOutputs yields for this request.
            IQueryable<HT_ONLINE_FORM_CONPARAMLINEOutputDto> datas = GetOutputs(request);
            return new PageData<HT_ONLINE_FORM_CONPARAMLINEOutputDto>(datas, datas.Count());
        }

        /// <summary>
        /// 读取全部数据（非分页格式）
        /// </summary>
        /// <returns>AjaxResult.</returns>
        [HttpPost]
        [ModuleInfo]
        [Description("读取全部数据（非分页格式）")]
        public virtual AjaxResult ReadAll(PageRequest request)
        {
            CheckPageRequest(ref request);

            IQueryable<HT_ONLINE_FORM_CONPARAMLINEOutputDto> datas = GetOutputs(request);

            var result = new AjaxResult();
            result.Type = AjaxResultType.Success;
            // The row count travels as a string in Content, while Data holds the query itself,
            // which this method never enumerates.
            result.Content = datas.Count().ToString();
            result.Data = datas;
            return result;
        }
    }
}
