/*
 * Builds an online-user dashboard from live session rows and from daily pre-aggregated report
 * tables, and exposes calls that generate those daily tables. Report combines RefreshOnline with
 * ModuleHisInfo and OrgLoginInfo over the seven days ending yesterday, then adds yesterday's
 * totals. RefreshOnline keeps one row per user and counts users per first-level module and per
 * department, rolling sub-departments up to a six-character OrgChild prefix. That method and
 * OrgLoginInfo share an organization list cached for a 60-second sliding window. Every percentage
 * goes through translatPercent, which returns 0 when the denominator is zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JalleLor.BasicManage.Entities;
using JalleLor.System.SysEvent.Entities;
using Microsoft.Extensions.Caching.Distributed;
using Microsoft.Extensions.DependencyInjection;
using OSharp.Authorization;
using OSharp.Authorization.Modules;
using Microsoft.AspNetCore.Mvc;
using OSharp.AspNetCore.Mvc;
using System.ComponentModel;
using JalleLor.System.SysOnline.Dtos;
using JalleLor.Core;
using OSharp.Entity;
using OSharp.Caching;

namespace JalleLor.Application.System.SysOnline
{
    [AreaInfo("System", Display = "系统管理", Order = 3)]
    [ModuleInfo(Position = "SysOnline", PositionName = "在线用户管理模块")]
    [Description("系统管理-在线用户报表")]
    [LoggedIn]
    public class SysOnlineRptApiService : JalleLor.Core.Service.DynamicServiceBase
    {
        public SysOnlineRptApiService(IServiceProvider provider)
            : base(provider)
        {
        }
        /// <summary>
        /// Each dependency property calls GetService on every access rather than holding a field,
        /// so each use inside a method resolves it again.
        /// </summary>
        protected IRepository<JalleLor.System.SysOnline.Entities.SYS_ONLINE, string> sysOnlineRepository => ServiceProvider.GetService<IRepository<JalleLor.System.SysOnline.Entities.SYS_ONLINE, string>>();

        protected IRepository<JalleLor.System.SysOnline.Entities.SYS_ONLINE_RPT, string> sysOnlineRptRepository => ServiceProvider.GetService<IRepository<JalleLor.System.SysOnline.Entities.SYS_ONLINE_RPT, string>>();

        protected IRepository<JalleLor.System.SysEvent.Entities.SYS_EVENT_RPT, string> sysEventRptRepository => ServiceProvider.GetService<IRepository<JalleLor.System.SysEvent.Entities.SYS_EVENT_RPT, string>>();
        protected IRepository<Organization, string> orgRepository => ServiceProvider.GetService<IRepository<Organization, string>>();

        protected ISysOnlineRptService rptService => ServiceProvider.GetService<ISysOnlineRptService>();

        protected IDistributedCache cache => ServiceProvider.GetService<IDistributedCache>();


        /// <summary>
        /// Report gets its live figures, module history and department logins by calling the other
        /// endpoints directly in the same request, then adds yesterday's totals from the report
        /// tables.
        /// </summary>
        [HttpPost]
        [ModuleInfo]
        [DependOnFunction("RefreshOnline")]
        [DependOnFunction("ModuleHisInfo")]
        [DependOnFunction("OrgLoginInfo")]
        [Description("读取报表")]
        public virtual SysOnlineRptOutputDto Report()
        {
            SysOnlineRptOutputDto result = new SysOnlineRptOutputDto();
            // Only the counts and lists are copied from RefreshOnline's result, so Report's own
            // DTO stays separate.
            var online = RefreshOnline();
            result.Count.OnlineUser = online.Count.OnlineUser;
            result.OnlineMoudle = online.OnlineMoudle;
            result.OnlineMoudleList = online.OnlineMoudleList;
            result.OnlineOrg = online.OnlineOrg;
            result.OnlineOrgList = online.OnlineOrgList;

            // If today is day D, Start and End span D-7 through D-1. ModuleHisInfo truncates both
            // to dates and includes End, so the window covers seven whole days.
            result.ModuleHis = ModuleHisInfo(new SysOnlineReportDto() { Start = DateTime.Now.AddDays(-7), End = DateTime.Now.AddDays(-1) });

            // This is the same seven-day window as the module history, so both weekly figures
            // cover identical days.
            result.OrgLogin = OrgLoginInfo(new SysOnlineReportDto() { Start = DateTime.Now.AddDays(-7), End = DateTime.Now.AddDays(-1) });

            // Only yesterday's rows are loaded; comparing against .Date matches report dates
            // stored at midnight.
            var rpts = sysOnlineRptRepository.QueryAsNoTracking(p => p.REPORT_DATE == DateTime.Now.AddDays(-1).Date).ToList();
            // With 30 login users out of 120 users across yesterday's rows, LoginRate below
            // becomes 25.00.
            result.Count.ActiveUser = rpts.Sum(p => p.TOTAL_NUM_USER_LOGIN);
            // The weekly active figure adds the daily per-department login-user sums, so it is a
            // sum of daily figures, not a distinct count across the week.
            result.Count.ActiveUser_sevenday = result.OrgLogin.Sum(p => p.LoginUser);
            // 活跃率
            result.Count.LoginRate = translatPercent(rpts.Sum(p => p.TOTAL_NUM_USER_LOGIN), rpts.Sum(p => p.TOTAL_NUM_USER));

            // Sum runs on the query rather than on loaded rows, adding yesterday's visit counts
            // across all module rows.
            result.Count.VisitUser = sysEventRptRepository.QueryAsNoTracking(p => p.REPORT_DATE == DateTime.Now.AddDays(-1).Date).Sum(p => p.TOTAL_NUM_VISIT); // 当天浏览数不好计算,这里返回浏览数
            // The weekly visit figure reuses ModuleHisInfo's TotalCount instead of querying again.
            result.Count.VisitUser_sevenday = result.ModuleHis.TotalCount;

            return result;
        }

        /// <summary>
        /// RefreshOnline reads the session table as it stands on each call, keeping no state
        /// between calls.
        /// </summary>
        [HttpPost]
        [PollingMethod]
        [Description("更新在线数据")]
        public virtual SysOnlineRptOutputDto RefreshOnline()
        {
            var result = new SysOnlineRptOutputDto();
            // Rows without a last-level module are excluded, and the rest are loaded into memory
            // for per-user selection.
            var onlineRows = sysOnlineRepository.QueryAsNoTracking(p => p.MODULE_LAST_ID != null).ToList(); // 全部用户
            var userModuleList = new List<JalleLor.System.SysOnline.Entities.SYS_ONLINE>();

            // Reduces the rows to one per user: a linear search finds the row already kept for
            // that USER_ID, and the loop may replace it.
            foreach (var item in onlineRows)
            {
                var kept = userModuleList.FirstOrDefault(p => p.USER_ID == item.USER_ID);
                if (kept != null)
                {
                    // A nullable comparison with a null side is false, so the later update time
                    // wins, a row with a time beats one without, and if neither has one the later
                    // LOGIN_TIME wins. For example, a kept row at 10:00 is replaced by one at
                    // 10:05, but is kept against a row with no time. On ties the first row stays.
                    if (item.LastUpdatedTime > kept.LastUpdatedTime || (item.LastUpdatedTime != null && kept.LastUpdatedTime == null) || (item.LastUpdatedTime == null && kept.LastUpdatedTime == null && item.LOGIN_TIME > kept.LOGIN_TIME))
                    {
                        userModuleList.Remove(kept);
                        userModuleList.Add(item);
                    }
                }
                else
                {
                    userModuleList.Add(item);
                }
            }

            // 用户数
            result.Count.OnlineUser = userModuleList.Select(p => p.USER_ID).Distinct().Count();

            // 各模块在线
            var newRptModuleList = userModuleList.GroupBy(p => new { p.MODULE_FIRST_ID, p.MODULE_FIRST_NAME })
                .Select(p => new { p.Key.MODULE_FIRST_ID, p.Key.MODULE_FIRST_NAME, count = p.Select(a => a.USER_ID).Distinct().Count() })
                .OrderByDescending(p => p.count).ToList();
            // Module entries come out busiest first because the grouping above sorts by user count
            // descending.
            result.OnlineMoudle = newRptModuleList.Select(p => new G2Data() { x = p.MODULE_FIRST_NAME, y = p.count, key = p.MODULE_FIRST_ID }).ToList();
            // Each user sits in exactly one module group, so the counts add up to OnlineUser. For
            // example, 5 of 20 users gives 25.00.
            result.OnlineMoudleList = newRptModuleList.Select(p => new OnlineRankData() { Name = p.MODULE_FIRST_NAME, UserCount = p.count, Rate = this.translatPercent(p.count, result.Count.OnlineUser) }).ToList();

            // Users are counted distinctly within each organization code and description pair; one
            // user can't appear in two pairs because of the earlier reduction.
            var newRptSiteList = userModuleList.GroupBy(p => new { p.ORG_CODE, p.ORG_DESC }).Select(p => new { p.Key.ORG_CODE, p.Key.ORG_DESC, count = p.Select(a => a.USER_ID).Distinct().Count() }).ToList();

            // The organization list is read from the distributed cache under OrganizationKey and
            // loaded from the repository when absent. Each access renews its 60-second sliding
            // expiry.
            var allOrg = cache.Get(CacheKey.OrganizationKey, () => orgRepository.QueryAsNoTracking().ToList(), new DistributedCacheEntryOptions() { SlidingExpiration = TimeSpan.FromSeconds(60) });
            // 各部门
            var newRptSiteShowOrderList = newRptSiteList.Select(p =>
            {
                string code = p.ORG_CODE;
                string name = p.ORG_DESC;
                // Orders default to 0 when no roll-up happens, so unmatched or top-level
                // departments sort ahead of positive orders.
                decimal? showorder = 0;
                var org = allOrg.FirstOrDefault(o => o.OrgCode == p.ORG_CODE);
                // An OrgChild longer than six characters marks a sub-department. For example,
                // "ABCDEF12" is rolled up to the organization whose OrgChild is "ABCDEF".
                if (org != null && org.OrgChild.Length > 6)
                {
                    // If no organization has that six-character prefix, the department itself is
                    // used, but its own Show_Order then replaces the 0.
                    var parent = allOrg.FirstOrDefault(o => o.OrgChild == org.OrgChild.Substring(0, 6)) ?? org;
                    code = parent.OrgCode;
                    name = parent.OrgDesc;
                    showorder = parent.Show_Order;
                }
                // A null description is shown as "无部门". The grouping after this merges
                // sub-departments rolled to the same parent and adds their counts.
                return new { code = code, name = name ?? "无部门", showorder = showorder, count = p.count };
            }).GroupBy(p => new { p.code, p.name, p.showorder }).Select(group => new
            {
                name = group.Key.name,
                code = group.Key.code,
                count = group.Sum(p => p.count),
                showorder = group.Key.showorder
            }).OrderBy(p => p.showorder);

            // Chart entries follow ascending show order, not user count, unlike the module chart.
            result.OnlineOrg = newRptSiteShowOrderList.Select(p => new G2Data() { x = p.name, y = p.count, key = p.code }).ToList();
            // Department rates divide by all online users, so 8 users of 40 gives 20.00.
            result.OnlineOrgList = newRptSiteShowOrderList.Select(p => new OnlineRankData() { Name = p.name, UserCount = p.count, Rate = this.translatPercent(p.count, result.Count.OnlineUser) }).ToList();
            return result;
        }

        [HttpPost]
        [Description("读取模块历史数据")]
        public virtual ModuleHisData ModuleHisInfo(SysOnlineReportDto dto)
        {
            ModuleHisData result = new ModuleHisData();
            // Truncating to dates makes the range whole days, with End's day included.
            DateTime start = dto.Start.Date;
            DateTime end = dto.End.Date;
            var eventList = sysEventRptRepository.QueryAsNoTracking(p => p.REPORT_DATE >= start && p.REPORT_DATE <= end).ToList();
            // Visits are summed per module pair and day, and the result is ordered by date so
            // every series built from it runs chronologically.
            var rptEventList = eventList.GroupBy(p => new { p.MODULE_FIRST_ID, p.MODULE_FIRST_NAME, p.MODULE_LAST_ID, p.MODULE_LAST_NAME, p.REPORT_DATE })
                .Select(group => new { group.Key.MODULE_FIRST_ID, group.Key.MODULE_FIRST_NAME, group.Key.MODULE_LAST_ID, group.Key.MODULE_LAST_NAME, group.Key.REPORT_DATE, count = group.Sum(p => p.TOTAL_NUM_VISIT) })
                .OrderBy(p => p.REPORT_DATE);
            // Each last-level module's total across the range, busiest first.
            var rpt = rptEventList.GroupBy(p => new { p.MODULE_FIRST_ID, p.MODULE_FIRST_NAME, p.MODULE_LAST_ID, p.MODULE_LAST_NAME })
                .Select(group => new { group.Key.MODULE_FIRST_ID, group.Key.MODULE_FIRST_NAME, group.Key.MODULE_LAST_ID, group.Key.MODULE_LAST_NAME, count = group.Sum(p => p.count) })
                .OrderByDescending(p => p.count);
            // Visits are summed per first-level module and day, again in date order.
            var firstModuleRpt = rptEventList.GroupBy(p => new { p.MODULE_FIRST_ID, p.MODULE_FIRST_NAME, p.REPORT_DATE })
                .Select(group => new { group.Key.MODULE_FIRST_ID, group.Key.MODULE_FIRST_NAME, group.Key.REPORT_DATE, count = group.Sum(p => p.count) })
                .OrderBy(p => p.REPORT_DATE);
            // Each first-level module's total across the range, busiest first; it also serves as
            // the denominator for last-level rates.
            var hisFirstModuleCount = firstModuleRpt.GroupBy(p => new { p.MODULE_FIRST_ID, p.MODULE_FIRST_NAME })
                .Select(group => new { group.Key.MODULE_FIRST_ID, group.Key.MODULE_FIRST_NAME, count = group.Sum(p => p.count) })
                .OrderByDescending(p => p.count);

            // TotalCount sums the raw rows, so it equals the sum over every grouping.
            result.TotalCount = eventList.Sum(p => p.TOTAL_NUM_VISIT);

            // 一级模块浏览数
            List<G2Data> g2List = hisFirstModuleCount.Select(p => new G2Data() { x = p.MODULE_FIRST_NAME, y = p.count, key = p.MODULE_FIRST_ID }).ToList();
            // Trend receives the first-level ranking rather than a dated series.
            result.Trend = g2List;

            // 浏览数趋势
            List<G2Data> g2AllList = firstModuleRpt.GroupBy(p => p.REPORT_DATE).Select(p => new G2Data() { x = p.Key.ToString("yyyy-MM-dd"), y = p.Sum(a => a.count) }).ToList();
            // The "all" series holds each day's total across all modules.
            result.TrendDic.Add("all", g2AllList);
            // A first-level ID listed twice under different names is added once; its series
            // filters by ID only, so it covers both names.
            foreach (var item in hisFirstModuleCount) // 一级模块浏览趋势
            {
                var g2ItemList = firstModuleRpt.Where(p => p.MODULE_FIRST_ID == item.MODULE_FIRST_ID).Select(p => new G2Data() { x = p.REPORT_DATE.ToString("yyyy-MM-dd"), y = p.count }).ToList();
                if (!result.TrendDic.ContainsKey(item.MODULE_FIRST_ID))
                {
                    result.TrendDic.Add(item.MODULE_FIRST_ID, g2ItemList);
                }
            }
            // Last-level series are added after the first-level ones, so a last-level ID equal to
            // an existing key keeps the earlier series.
            foreach (var item in rpt) // 末级模块浏览趋势
            {
                var g2ItemList = rptEventList.Where(p => p.MODULE_LAST_ID == item.MODULE_LAST_ID).Select(p => new G2Data() { x = p.REPORT_DATE.ToString("yyyy-MM-dd"), y = p.count }).ToList();
                if (!result.TrendDic.ContainsKey(item.MODULE_LAST_ID))
                {
                    result.TrendDic.Add(item.MODULE_LAST_ID, g2ItemList);
                }
            }

            //处理末级模块
            result.LastModules.AddRange(rpt.Select(item => new ModuleHisItem()
            {
                ModuleCode = item.MODULE_LAST_ID,
                ModuleName = item.MODULE_LAST_NAME,
                ParentModule = item.MODULE_FIRST_ID,
                VisitCount = item.count,
                Rate = this.translatPercent(item.count, hisFirstModuleCount.FirstOrDefault(p => p.MODULE_FIRST_ID == item.MODULE_FIRST_ID).count)//访问率
            }));
            // Each last-level Rate divides its visits by its first-level module's total; 30 of 120
            // gives 25.00. The lookup always finds a match because both groupings come from the
            // same rows.
            return result;
        }
        [HttpPost]
        [Description("读取部门登录率数据")]
        public virtual List<OrgLoginData> OrgLoginInfo(SysOnlineReportDto dto)
        {
            List<OrgLoginData> result = new List<OrgLoginData>();
            DateTime start = dto.Start.Date;
            DateTime end = dto.End.Date;
            // Rows are loaded for the whole range, then grouped in memory.
            var rptList = sysOnlineRptRepository.QueryAsNoTracking(p => p.REPORT_DATE >= start && p.REPORT_DATE <= end).ToList();
            // Users, logins and login users are summed per factory code and description per day,
            // in date order, to feed each department's trend.
            var loginDateCount = rptList.GroupBy(p => new { p.ORG_FACTORY_CODE, p.ORG_FACTORY_DESC, p.REPORT_DATE })
                .Select(group => new { group.Key.ORG_FACTORY_CODE, group.Key.ORG_FACTORY_DESC, group.Key.REPORT_DATE, totalUser = group.Sum(p => p.TOTAL_NUM_USER), totalLogin = group.Sum(p => p.TOTAL_NUM_LOGIN), totalLoginUser = group.Sum(p => p.TOTAL_NUM_USER_LOGIN) })
                .OrderBy(p => p.REPORT_DATE).ToList();
            // The same sums are then added across the range to give each department's period
            // totals.
            var loginSize = loginDateCount.GroupBy(p => new { p.ORG_FACTORY_CODE, p.ORG_FACTORY_DESC })
                .Select(group => new { group.Key.ORG_FACTORY_CODE, group.Key.ORG_FACTORY_DESC, totalUser = group.Sum(p => p.totalUser), totalLogin = group.Sum(p => p.totalLogin), totalLoginUser = group.Sum(p => p.totalLoginUser) });

            var allOrg = cache.Get(CacheKey.OrganizationKey, () => orgRepository.QueryAsNoTracking().ToList(), new DistributedCacheEntryOptions() { SlidingExpiration = TimeSpan.FromSeconds(60) });
            var tasklist = loginSize.Select(item =>
            {
                // Departments missing from the cached list sort with order 0, ahead of positive
                // orders.
                var showorder = allOrg.FirstOrDefault(p => p.OrgCode == item.ORG_FACTORY_CODE)?.Show_Order;
                return new
                {
                    item = item,
                    showorder = showorder ?? 0
                };
            }).OrderBy(p => p.showorder).Select(p => p.item);
            // Rate uses period sums: 40 login users over 200 summed users gives 20.00. Each Trend
            // point gives the daily rate as y1 and daily logins as y2, filtered by code only.
            result.AddRange(tasklist.Select(item => new OrgLoginData()
            {
                OrgName = item.ORG_FACTORY_DESC ?? "无部门",
                LoginCount = item.totalLogin,
                LoginUser = item.totalLoginUser,
                Rate = this.translatPercent(item.totalLoginUser, item.totalUser),
                Trend = loginDateCount.Where(p => p.ORG_FACTORY_CODE == item.ORG_FACTORY_CODE).Select(
                    p => new G2Data()
                    {
                        time = p.REPORT_DATE.ToString("yyyy-MM-dd"),
                        y1 = this.translatPercent(p.totalLoginUser, p.totalUser),
                        y2 = p.totalLogin
                    }).ToList()
            }));
            return result;
        }
        
        [HttpPost]
        [Description("生成报表数据")]
        public virtual string ExcuteSysOnlineReport(DateTime dateTime)
        {
            // Report generation for the given date is handed to the report service, and its string
            // result is returned as is.
            return this.rptService.CreateSysOnlineRpt(dateTime);            
        }

        [HttpPost]
        [Description("生成报表数据")]
        public virtual string ExcuteSysEventReport(DateTime dateTime)
        {
            // Event report generation is handed to the same service for the given date.
            return this.rptService.CreateSysEventRpt(dateTime);            
        }

        /// <summary>
        /// Returns x as a percentage of y, rounded to two decimals with midpoints away from zero: 1
        /// of 3 gives 33.33, and 1 of 800 (0.125) gives 0.13. A zero y gives 0 instead of dividing.
        /// </summary>
        private decimal translatPercent(decimal x, decimal y)
        {
            if (y != 0) return Math.Round(x / y * 100, 2, MidpointRounding.AwayFromZero);
            else return 0;
        }
    }
}
