/*
 * Report-template service on the Reports CRUD base. Create and Update both store a file path of
 * the form Id-Desc.rdlx. Create rejects batches with repeated or already stored descriptions and
 * then sets the path in the insert callback, while Update sets it on the DTOs first.
 * OnSaveCallBack renames a stored template after a Grid report save and rebuilds its path and
 * parameter pattern. The path formula appears three times and must stay identical.
 */
using JalleLor.Admin.Report.Dtos;
using JalleLor.Core;
using JalleLor.Report.Dtos;
using JalleLor.Report.Entities;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using OSharp.AspNetCore;
using OSharp.AspNetCore.Mvc;
using OSharp.AspNetCore.Mvc.Filters;
using OSharp.AspNetCore.UI;
using OSharp.Authorization;
using OSharp.Authorization.Modules;
using OSharp.Collections;
using OSharp.Data;
using OSharp.Entity;
using OSharp.Exceptions;
using OSharp.Extensions;
using OSharp.Identity;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Encodings.Web;
using System.Threading.Tasks;

namespace JalleLor.Application.Report.Report
{
    [ModuleInfo]
    [Description("报表管理-模板管理")]
    public class TemplateApiService :
        ReportApiService<HT_REPORT_TEMPLATE, HT_REPORT_TEMPLATEInputDto,
            HT_REPORT_TEMPLATEOutputDto, string>
    {
        public TemplateApiService(IServiceProvider provider)
            : base(provider)
        {
        }

        public override async Task<AjaxResult> Create(HT_REPORT_TEMPLATEInputDto[] dtos)
        {
            Check.NotNull(dtos, nameof(dtos));
            //判断报表名称是否重复
            if (Repository.QueryAsNoTracking(a => dtos.Select(b => b.TEMPLATE_DESC).Any(p => p == a.TEMPLATE_DESC)).Count() > 0
                || dtos.Select(b => b.TEMPLATE_DESC).Distinct().Count() < dtos.Length)
            {
                AjaxResult ajax = new AjaxResult();
                ajax.Type = AjaxResultType.Error;
                ajax.Content = "系统已存在相同的报表名称";
                return ajax;
            }
            return (await Repository.InsertAsync(dtos, null, (dto, entity) =>
            {
                // For example, Id "42" with description "Sales" gives "42-Sales.rdlx".
                entity.TEMPLATE_PATH = entity.Id + "-" + entity.TEMPLATE_DESC + ".rdlx";
                return Task.FromResult(entity);
            })).ToAjaxResult(false);
        }

        public override async Task<AjaxResult> Update(HT_REPORT_TEMPLATEInputDto[] dtos)
        {
            Check.NotNull(dtos, nameof(dtos));
            // The path is recomputed so it follows the submitted Id and description rather than
            // any path sent with the DTO.
            GenerateReportPath(ref dtos);
            return (await Repository.UpdateAsync(dtos, null, null)).ToAjaxResult(false);
        }

        /// <summary>
        /// Grid报表保存的回调函数
        /// </summary>
        /// <remarks>
        /// 调用请求：
        /// POST api/Report/Template/OnSaveCallBack
        /// POST Admin/Report/Template/OnSaveCallBack
        /// 
        /// 请求参数：
        /// 
        ///     HTTP -d
        ///     {
        ///          "TEMPLATE_CODE":"1234567", //报表编码
        ///          "TEMPLATE_DESC":"测试",     //报表描述
        ///          "REPORT_PARAS":[]        //报表参数集合
        ///     }
        /// </remarks>
        /// <returns>返回AjaxResult</returns>
        [HttpPost]
        [UnitOfWork]
        [LoggedIn]
        [Description("报表保存回调函数")]
        public AjaxResult OnSaveCallBack(HT_REPORT_TEMPLATE_EDITSAVE_CALLBACKInputDto para)
        {
            // TEMPLATE_CODE is used as the template's key. When no template matches, nothing
            // changes, but the result still reports success.
            string Id = para.TEMPLATE_CODE;
            HT_REPORT_TEMPLATE data = Repository.QueryAsNoTracking(a => a.Id == Id).FirstOrDefault();
            if (data != null)
            {
                // Only the text before the first dot is kept, so "Sales.rdlx" becomes "Sales" and
                // "a.b.c" becomes "a".
                var nameParts = para.TEMPLATE_DESC.Split('.');
                data.TEMPLATE_DESC = nameParts[0];
                data.TEMPLATE_PATH = data.Id + "-" + data.TEMPLATE_DESC + ".rdlx";

                StringBuilder sb = new StringBuilder();

                string paras = "";
                foreach (var p in para.REPORT_PARAS)
                {
                    // IndexOf returns the first matching position, so an entry listed twice gets
                    // its first index both times.
                    var index = para.REPORT_PARAS.IndexOf(p);
                    // Each parameter appends Name={i}&, where the tripled braces emit literal
                    // braces around the index; Year and Month give "Year={0}&Month={1}&".
                    paras = $"{p.Name}={{{index}}}&";
                    sb.Append(paras);
                }

                if (sb.Length > 0)
                {
                    // This drops the trailing ampersand, leaving "Year={0}&Month={1}"; with no
                    // parameters an empty string is stored.
                    sb.Remove(sb.Length - 1, 1);
                    data.REPORT_PARA = $"{sb}";
                }
                else
                {
                    data.REPORT_PARA = "";
                }

                Repository.Update(data);
            }
            AjaxResult ajax = new AjaxResult();
            ajax.Type = AjaxResultType.Success;
            ajax.Content = "success";
            return ajax;
        }

        #region 私有方法

        [NonAction]
        private void GenerateReportPath(ref HT_REPORT_TEMPLATEInputDto[] dtos)
        {
            foreach (HT_REPORT_TEMPLATEInputDto dto in dtos)
            {
                dto.TEMPLATE_PATH = dto.Id + "-" + dto.TEMPLATE_DESC + ".rdlx";
            }
        }

        #endregion 私有方法
    }
}
