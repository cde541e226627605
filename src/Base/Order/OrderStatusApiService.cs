/*
 * Serves order-status records. Read accepts a module-name filter by first looking up matching
 * SYS_MODULE Ids. The M_CNAME rules are then replaced with an OR group on MODULEID, and the
 * reshaped request is handed to the inherited Read. When no module matches, an empty page comes
 * back without querying the status records.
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
    /// 基础管理-订单状态管理
    /// </summary>
    [ModuleInfo(Position = "Orders",  PositionName = "订单管理模块")]
    [Description("基础模型-订单状态管理")]
    public class OrderStatusApiService : BaseApiService<HT_BASE_ORDERSTATUS, HT_BASE_ORDERSTATUSInputDto, HT_BASE_ORDERSTATUSOutputDto, string>
    {
        /// <summary>
        /// 初始化一个<see cref="OrderStatusApiService"/>类型的新实例
        /// </summary>
        public OrderStatusApiService(IServiceProvider provider)
            : base(provider)
        { }

        /// <summary>
        /// Fetched from the service provider each time it is read. Read uses it to resolve module
        /// names to Ids.
        /// </summary>
        protected IRepository<SYS_MODULE, string> sysModuleRepository => ServiceProvider.GetService<IRepository<SYS_MODULE, string>>();
        /// <summary>
        /// 读取功能列表
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        [HttpPost, ModuleInfo, DependOnFunction("ReadAll", Area = "System", Controller = "SysModule")]
        [Description("读取列表")]
        public override PageData<HT_BASE_ORDERSTATUSOutputDto> Read(PageRequest request)
        {
            // Must run before the filter rules are inspected, since the code below works directly
            // on the request's FilterGroup.
            CheckPageRequest(ref request);
            //模块名称过滤特殊处理，实体中不存在此属性，但是需要转实体模块名称的过滤器
            var mnameRules = request.FilterGroup.Rules.Where(r => r.Field == "M_CNAME").ToList();
            // Only rules in the top-level group whose Field is exactly "M_CNAME" are rewritten.
            if (mnameRules.Count > 0)
            {
                var mFilter = new FilterGroup { Rules = mnameRules };
                Expression<Func<SYS_MODULE, bool>> mexpression = FilterService.GetExpression<SYS_MODULE>(mFilter);
                // The name rules are evaluated against SYS_MODULE, and only the Ids are pulled
                // back.
                List<string> mids = sysModuleRepository.QueryAsNoTracking().Where(mexpression).Select(a => a.Id).ToList();
                // Zero matching modules rules out every status record, so an empty page is
                // returned early.
                if (mids.Count <= 0)
                {
                    return new PageData<HT_BASE_ORDERSTATUSOutputDto>();
                }
                // ToList above made mnameRules a separate list, so these removals from the
                // request's own Rules list are allowed.
                mnameRules.ForEach(r => request.FilterGroup.Rules.Remove(r));
                FilterGroup mGroup = new FilterGroup();
                foreach (string mid in mids)
                {
                    // One equality rule per module Id. Three matching modules give three rules.
                    mGroup.Rules.Add(new FilterRule
                    {
                        Field = "MODULEID",
                        Operate = FilterOperate.Equal,
                        Value = mid
                    });
                }
                // Joined by OR, so a status record passes if its MODULEID equals any of the found
                // Ids.
                mGroup.Operate = FilterOperate.Or;
                request.FilterGroup.Groups.Add(mGroup);
            }
            // The inherited Read now sees the MODULEID group in place of the module-name rules.
            return base.Read(request);
        }

    }
}
