using JalleLor.BasicManage.Entities;
using JalleLor.Identity.Entities;
using JalleLor.System.SysEvent.Entities;
using JalleLor.System.SysOnline.Entities;
using OSharp.Core.Packs;
using OSharp.Entity;

namespace JalleLor.Application.System.SysOnline
{
    /// <summary>Builds the daily reports of logins per factory and of module visits.</summary>
    public interface ISysOnlineRptService
    {
        /// <summary>Builds the SYS_ONLINE_RPT rows of a day from the users and the login history.</summary>
        string CreateSysOnlineRpt(DateTime dateTime);

        /// <summary>Builds the SYS_EVENT_RPT rows of a day from the access events.</summary>
        string CreateSysEventRpt(DateTime dateTime);
    }

    public class SysOnlineRptService : ISysOnlineRptService
    {
        private readonly IServiceProvider _provider;

        public SysOnlineRptService(IServiceProvider provider)
        {
            _provider = provider;
        }

        private IRepository<T, string> Repository<T>() where T : class, IEntity<string> => _provider.GetRequiredService<IRepository<T, string>>();

        /// <summary>
        /// One row per factory: its users, the logins of the day and the users who logged in. A
        /// department (OrgChild longer than 6) counts for the org whose OrgChild is its first 6
        /// characters; users and logins without an org form one row with no factory.
        /// </summary>
        public string CreateSysOnlineRpt(DateTime dateTime)
        {
            DateTime day = dateTime.Date;
            List<Organization> orgs = Repository<Organization>().QueryAsNoTracking().ToList();
            Organization Factory(string orgCode)
            {
                Organization org = orgs.FirstOrDefault(o => o.OrgCode == orgCode);
                return org?.OrgChild?.Length > 6 ? orgs.FirstOrDefault(o => o.OrgChild == org.OrgChild.Substring(0, 6)) ?? org : org;
            }
            var users = _provider.GetRequiredService<IRepository<User, int>>().QueryAsNoTracking().ToList()
                .Select(u => (u.Id, Factory: Factory(u.OrgCode))).ToList();
            var logins = Repository<SYS_ONLINE_HISTORY>().QueryAsNoTracking(h => h.LOGIN_DATE == day).ToList()
                .Select(h => (h.USER_ID, Factory: Factory(h.ORG_CODE))).ToList();
            SYS_ONLINE_RPT[] rows = users.Select(u => u.Factory).Concat(logins.Select(l => l.Factory)).DistinctBy(f => f?.OrgCode)
                .Select(f => new SYS_ONLINE_RPT
                {
                    REPORT_DATE = day,
                    ORG_FACTORY_CODE = f?.OrgCode,
                    ORG_FACTORY_DESC = f?.OrgDesc,
                    TOTAL_NUM_USER = users.Count(u => u.Factory?.OrgCode == f?.OrgCode),
                    TOTAL_NUM_LOGIN = logins.Count(l => l.Factory?.OrgCode == f?.OrgCode),
                    TOTAL_NUM_USER_LOGIN = logins.Where(l => l.Factory?.OrgCode == f?.OrgCode).Select(l => l.USER_ID).Distinct().Count()
                }).ToArray();
            IRepository<SYS_ONLINE_RPT, string> rptRepository = Repository<SYS_ONLINE_RPT>();
            rptRepository.DeleteBatch(r => r.REPORT_DATE == day);
            rptRepository.Insert(rows);
            rptRepository.UnitOfWork.Commit();
            return $"{day:yyyy-MM-dd}登录报表生成{rows.Length}条";
        }

        /// <summary>One row per first- and last-level module: the visits of the day.</summary>
        public string CreateSysEventRpt(DateTime dateTime)
        {
            DateTime day = dateTime.Date;
            SYS_EVENT_RPT[] rows = Repository<SYS_EVENT>().QueryAsNoTracking(e => e.CREATED_DATE == day).ToList()
                .GroupBy(e => (e.MODULE_FIRST_ID, e.MODULE_FIRST_NAME, e.MODULE_LAST_ID, e.MODULE_LAST_NAME))
                .Select(g => new SYS_EVENT_RPT
                {
                    REPORT_DATE = day,
                    MODULE_FIRST_ID = g.Key.MODULE_FIRST_ID,
                    MODULE_FIRST_NAME = g.Key.MODULE_FIRST_NAME,
                    MODULE_LAST_ID = g.Key.MODULE_LAST_ID,
                    MODULE_LAST_NAME = g.Key.MODULE_LAST_NAME,
                    TOTAL_NUM_VISIT = g.Count()
                }).ToArray();
            IRepository<SYS_EVENT_RPT, string> rptRepository = Repository<SYS_EVENT_RPT>();
            rptRepository.DeleteBatch(r => r.REPORT_DATE == day);
            rptRepository.Insert(rows);
            rptRepository.UnitOfWork.Commit();
            return $"{day:yyyy-MM-dd}访问报表生成{rows.Length}条";
        }
    }

    public class SysOnlineRptPack : OsharpPack
    {
        public override IServiceCollection AddServices(IServiceCollection services)
        {
            services.AddScoped<ISysOnlineRptService, SysOnlineRptService>();
            return services;
        }
    }
}
