/*
 * Serves order-tab records. Its Read turns a filter on module name into a filter on module Id.
 * Top-level M_CNAME rules are run against SYS_MODULE, the matching Ids become an OR group of
 * MODULEID rules, and the name rules are removed before the inherited Read runs. A name that
 * matches no module returns an empty page straight away.
 */
using Dapper;

using JalleLor.Core.Service;
using JalleLor.Framework.Dapper;
using JalleLor.Framework.Extensions;
using JalleLor.Framework.Message;

using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

using OSharp.AspNetCore;
using OSharp.AspNetCore.UI;
using OSharp.Authorization;
using OSharp.Authorization.Modules;
using OSharp.Caching;
using OSharp.Data;
using OSharp.Entity;
using OSharp.Exceptions;
using OSharp.Extensions;
using OSharp.Filter;
using OSharp.Identity;
using OSharp.Mapping;

using System.Collections.Concurrent;
using System.ComponentModel;
using System.Data.Common;
using System.Linq.Expressions;

using ICSharpCode.SharpZipLib.Zip;

using HttpClient = System.Net.Http.HttpClient;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using JalleLor.Framework.Core;
using System.Text.Json;
using System;
using NPOI.HSSF.Util;
using JalleLor.Sys.Order.Dtos;
using JalleLor.Sys.Order.Entities;
using JalleLor.Sys.SysModule.Entities;

using System.Net.Mail;
using System.Text.Json.Serialization;

namespace JalleLor.Application.Base.Order
{
    /// <summary>
    /// 基础管理-订单页签管理
    /// </summary>
    [ModuleInfo(Position = "Orders", PositionName = "订单管理模块")]
    [Description("基础模型-订单页签管理")]
    public class OrderTabApiService : BaseApiService<HT_BASE_ORDERTAB, HT_BASE_ORDERTABInputDto, HT_BASE_ORDERTABOutputDto, string>
    {
        /// <summary>
        /// 初始化一个<see cref="OrderTabApiService"/>类型的新实例
        /// </summary>
        public OrderTabApiService(IServiceProvider provider)
            : base(provider)
        { }


        /// <summary>
        /// Re-resolved from the service provider on every access. Only the module-name translation
        /// in Read uses it.
        /// </summary>
        protected IRepository<SYS_MODULE, string> sysModuleRepository => ServiceProvider.GetService<IRepository<SYS_MODULE, string>>();
        /// <summary>
        /// 读取功能列表
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        [HttpPost, ModuleInfo,DependOnFunction("ReadAll", Area = "System", Controller = "SysModule")]
        [Description("读取列表")]
        public override PageData<HT_BASE_ORDERTABOutputDto> Read(PageRequest request)
        {
            // The request is normalised by reference before its filter groups are read or changed.
            CheckPageRequest(ref request);
            //模块名称过滤特殊处理，实体中不存在此属性，但是需要转实体模块名称的过滤器
            var mnameRules = request.FilterGroup.Rules.Where(r => r.Field == "M_CNAME").ToList();
            // Rules nested inside sub-groups are not looked at, only the top-level rules.
            if (mnameRules.Count > 0)
            {
                var mFilter = new FilterGroup { Rules = mnameRules };
                Expression<Func<SYS_MODULE, bool>> mexpression = FilterService.GetExpression<SYS_MODULE>(mFilter);
                // For example, a name rule matching two modules yields a list of two Ids here.
                List<string> mids = sysModuleRepository.QueryAsNoTracking().Where(mexpression).Select(a => a.Id).ToList();
                // With no module Ids there is nothing a tab could match, so an empty page is
                // returned.
                if (mids.Count <= 0)
                {
                    return new PageData<HT_BASE_ORDERTABOutputDto>();
                }
                // Removal works safely on the live list because mnameRules is a separate copy.
                mnameRules.ForEach(r => request.FilterGroup.Rules.Remove(r));
                FilterGroup mGroup = new FilterGroup();
                foreach (string mid in mids)
                {
                    // Adds an equality test on MODULEID for one found Id at a time.
                    mGroup.Rules.Add(new FilterRule
                    {
                        Field = "MODULEID",
                        Operate = FilterOperate.Equal,
                        Value = mid
                    });
                }
                // The OR group matches tabs from any of the found modules and is attached as a
                // sub-group of the request's filter.
                mGroup.Operate = FilterOperate.Or;
                request.FilterGroup.Groups.Add(mGroup);
            }
            // The request handed on now filters by MODULEID and holds no M_CNAME rule.
            return base.Read(request);
        }

    }
}
