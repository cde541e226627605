/*
 * Serves paged queries over SYS_EVENT records and turns a START_TIME date-range filter from the
 * client into two CREATED_DATE bounds before calling the inherited Read. The constructor only
 * forwards the service provider, and all other querying is left to ServiceQueryBase.
 */
using JalleLor.Core;
using JalleLor.System.SysEvent.Dtos;
using JalleLor.System.SysEvent.Entities;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json.Linq;
using OSharp.AspNetCore.Mvc;
using OSharp.Authorization.Modules;
using OSharp.Filter;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace JalleLor.Application.System.SysOnline
{
    [Description("系统管理-访问审计查询")]
    [AreaInfo("System", Display = "系统管理", Order = 3)]
    [ModuleInfo(Position = "SysOnline", PositionName = "在线用户管理模块")]
    public class SysEventListApiService : ServiceQueryBase<SYS_EVENT, SYS_EVENTInputDto, SYS_EVENTOutputDto, string>
    {
        public SysEventListApiService(IServiceProvider provider)
              : base(provider)
        {

        }

        /// <summary>
        /// 查询
        /// </summary>
        [HttpPost]
        [ModuleInfo]
        [Description("查询")]
        [DependOnFunction("Get")]
        [DependOnFunction("CheckExists")]
        public override PageData<SYS_EVENTOutputDto> Read(PageRequest request)
        {
            // Only the first rule on START_TIME is rewritten; any later START_TIME rules stay in
            // the group as they are.
            var dataRule = request.FilterGroup.Rules.FirstOrDefault(p => p.Field == "START_TIME");
            if (dataRule != null)
            {
                // The rule is removed even when its value is not a usable range, so a malformed
                // range drops the date filter instead of reaching the base query as a START_TIME
                // field.
                request.FilterGroup.Rules.Remove(dataRule);
                var arr = dataRule.Value as JArray;
                if (arr != null && arr.Count == 2)
                {
                    // Both ends are cut to midnight and compared inclusively. A range sent as
                    // 10:30 on one day and 08:00 two days later becomes those two days at 00:00.
                    var begin = arr.First().ToObject<DateTime>().Date;
                    var end = arr.Last().ToObject<DateTime>().Date;
                    request.FilterGroup.Rules.Add(new FilterRule("CREATED_DATE", begin, FilterOperate.GreaterOrEqual));
                    request.FilterGroup.Rules.Add(new FilterRule("CREATED_DATE", end, FilterOperate.LessOrEqual));
                }
            }

            return base.Read(request);
        }




    }
}
