/*
 * Exposes the module configuration entity through the actions inherited from WorkplaceApiService.
 * The class-level LoggedIn attribute applies to every action. Only Read is overridden: it passes
 * the paging request through CheckRequestForMine before the base query runs.
 */
using System.ComponentModel;
using JalleLor.Framework.Appsettings.Core;
using JalleLor.Workplace.Dtos;
using JalleLor.Workplace.Entities;
using OSharp.AspNetCore.Mvc.Filters;
using OSharp.AspNetCore.UI;
using OSharp.Authorization;
using OSharp.Authorization.Modules;
using OSharp.Data;
using OSharp.Filter;
using Microsoft.AspNetCore.Mvc;
using JalleLor.Workplace.Helper;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using System;

namespace JalleLor.Application.Workplace
{
    [ModuleInfo(Position = "Workplace" , PositionName = "工作台")]
    [Description("工作台-我的菜单-菜单配置")]
    [LoggedIn]
    public class HT_SMART_USER_MODULE_CONApiService : WorkplaceApiService<HT_SMART_USER_MODULE_CON, HT_SMART_USER_MODULE_CONInputDto, HT_SMART_USER_MODULE_CONOutputDto, string>
    {
        public HT_SMART_USER_MODULE_CONApiService(IServiceProvider provider)
            : base(provider)
        {

        }

        #region 重写父类方法
        /// <summary>
        /// 读取列表
        /// </summary>
        /// <param name="request">列表请求数据模型</param>
        /// <returns>JSON</returns>
        [HttpPost]
        [ModuleInfo]
        [DependOnFunction("Get")]
        [DependOnFunction("CheckExists")]
        [Description("读取列表")]
        public override PageData<HT_SMART_USER_MODULE_CONOutputDto> Read(PageRequest request)
        {
            // Passed by ref, so the extension can change or replace the request. This has to
            // happen before base.Read uses it.
            this.CheckRequestForMine(ref request);

            return base.Read(request);
        }
        #endregion
    }
}
