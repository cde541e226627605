/*
 * Serves paged queries over SYS_ONLINE_HISTORY records. A LOGIN_TIME date-range filter from the
 * client becomes two LOGIN_DATE bounds, and the request then goes to the inherited Read. It
 * follows the same rewrite as the event query service, with different field names, and the
 * constructor only forwards the service provider.
 */
using JalleLor.Core;
using JalleLor.System.SysOnline.Dtos;
using JalleLor.System.SysOnline.Entities;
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
    [Description("系统管理-用户历史查询")]
    [AreaInfo("System", Display = "系统管理", Order = 3)]
    [ModuleInfo(Position = "SysOnline", PositionName = "在线用户管理模块")]
    public class SysOnlineHisListApiService : ServiceQueryBase<SYS_ONLINE_HISTORY, SYS_ONLINE_HISTORYInputDto, SYS_ONLINE_HISTORYOutputDto, string>
    {
        public SysOnlineHisListApiService(IServiceProvider provider)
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
        public override PageData<SYS_ONLINE_HISTORYOutputDto> Read(PageRequest request)
        {
            // Only the first LOGIN_TIME rule is handled; any duplicates pass through unchanged.
            var dataRule = request.FilterGroup.Rules.FirstOrDefault(p => p.Field == "LOGIN_TIME");
            if (dataRule != null)
            {
                // The rule is removed before its value is checked, so a value that is not a
                // two-element JArray leaves no login-date filter at all.
                request.FilterGroup.Rules.Remove(dataRule);
                var arr = dataRule.Value as JArray;
                if (arr != null && arr.Count == 2)
                {
                    // ToObject converts each element to DateTime, and .Date drops the time. An end
                    // of 23:15 becomes 00:00 of that day before the LessOrEqual comparison.
                    var begin = arr.First().ToObject<DateTime>().Date;
                    var end = arr.Last().ToObject<DateTime>().Date;
                    request.FilterGroup.Rules.Add(new FilterRule("LOGIN_DATE", begin, FilterOperate.GreaterOrEqual));
                    request.FilterGroup.Rules.Add(new FilterRule("LOGIN_DATE", end, FilterOperate.LessOrEqual));
                }
            }

            return base.Read(request);
        }




    }
}
