/*
 * Serves order-class records. Read lets a client filter by module name, a field the order-class
 * entity does not have. Rules on M_CNAME are run against the SYS_MODULE table to find matching
 * module Ids. The rules are then swapped for an OR group of MODULEID equality rules before the
 * inherited Read runs. ReadAll returns the normalised, unpaged output query with its count.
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

using LogOP = Microsoft.Extensions.Logging.LogLevel;
using System.Net.Mail;
using System.Text.Json.Serialization;

namespace JalleLor.Application.Base.Order
{
    /// <summary>
    /// 基础管理-订单分类管理
    /// </summary>
    [ModuleInfo(Position = "Orders",  PositionName = "订单管理模块")]
    [Description("基础模型-订单分类管理")]
    public class OrderClassApiService : BaseApiService<HT_BASE_ORDERCLASS, HT_BASE_ORDERCLASSInputDto, HT_BASE_ORDERCLASSOutputDto, string>
    {
        /// <summary>
        /// 初始化一个<see cref="OrderClassApiService"/>类型的新实例
        /// </summary>
        public OrderClassApiService(IServiceProvider provider)
            : base(provider)
        { }

        /// <summary>
        /// Resolved from the service provider on each access, and used only to turn module-name
        /// filters into module Ids.
        /// </summary>
        protected IRepository<SYS_MODULE, string> sysModuleRepository => ServiceProvider.GetService<IRepository<SYS_MODULE, string>>();
        /// <summary>
        /// 读取非分页列表
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        [HttpPost, ModuleInfo]
        [Description("读取非分页列表")]
        public virtual AjaxResult ReadAll(PageRequest request)
        {
            // Normalising first matters, because the code below reads request.FilterGroup.Rules
            // and Groups directly.
            CheckPageRequest(ref request);

            // GetOutputs builds the query from the normalised request, and both the count and the
            // data come from it.
            IQueryable<HT_BASE_ORDERCLASSOutputDto> outputs = GetOutputs(request);
            return new AjaxResult
            {
                Type = AjaxResultType.Success,
                Content = outputs.Count().ToString(),
                Data = outputs
            };
        }

        /// <summary>
        /// 读取功能列表
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        [HttpPost, ModuleInfo, DependOnFunction("ReadAll", Area = "System", Controller = "SysModule")]
        [Description("读取列表")]
        public override PageData<HT_BASE_ORDERCLASSOutputDto> Read(PageRequest request)
        {
            CheckPageRequest(ref request);
            //模块名称过滤特殊处理，实体中不存在此属性，但是需要转实体模块名称的过滤器
            var mnameRules = request.FilterGroup.Rules.Where(r => r.Field == "M_CNAME").ToList();
            // Only the top-level rules are checked, so an M_CNAME rule inside a nested group is
            // passed to base.Read unchanged.
            if (mnameRules.Count > 0)
            {
                var mFilter = new FilterGroup { Rules = mnameRules };
                Expression<Func<SYS_MODULE, bool>> mexpression = FilterService.GetExpression<SYS_MODULE>(mFilter);
                // The copied name rules become an expression over SYS_MODULE. Only the Ids of the
                // matching modules are loaded.
                List<string> mids = sysModuleRepository.QueryAsNoTracking().Where(mexpression).Select(a => a.Id).ToList();
                // No matching module means no order class can match, so an empty page is returned
                // without querying order classes at all.
                if (mids.Count <= 0)
                {
                    return new PageData<HT_BASE_ORDERCLASSOutputDto>();
                }
                // mnameRules was copied with ToList, so removing these rules from the live Rules
                // list does not change a sequence that is still being enumerated.
                mnameRules.ForEach(r => request.FilterGroup.Rules.Remove(r));
                FilterGroup mGroup = new FilterGroup();
                foreach (string mid in mids)
                {
                    // Each matching module adds one equality rule. For example, modules with Ids A
                    // and B give MODULEID = A and MODULEID = B.
                    mGroup.Rules.Add(new FilterRule
                    {
                        Field = "MODULEID",
                        Operate = FilterOperate.Equal,
                        Value = mid
                    });
                }
                // OR makes the group match a record in any of the found modules. Combined with the
                // request's other conditions, the example above becomes (MODULEID = A OR MODULEID
                // = B).
                mGroup.Operate = FilterOperate.Or;
                request.FilterGroup.Groups.Add(mGroup);
            }
            // By this point the request holds no M_CNAME rule, only fields the order-class query
            // can use.
            return base.Read(request);
        }

    }
}
