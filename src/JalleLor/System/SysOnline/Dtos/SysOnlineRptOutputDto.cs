/*
 * Shapes of the online-user report. SysOnlineReportDto takes a date range, and
 * SysOnlineRptOutputDto gathers summary counts, chart points, rank rows, module visit history and
 * per-factory login data. Nothing here computes values. Count, ModuleHisData.TrendDic and
 * ModuleHisData.LastModules start as empty objects, so they are never null on a new instance; the
 * other lists stay null until a caller sets them.
 */
namespace JalleLor.System.SysOnline.Dtos
{
    /// <summary>报表的日期区间</summary>
    public class SysOnlineReportDto
    {
        /// <summary>
        /// Start and End are plain DateTime values, and nothing here checks that Start comes before
        /// End.
        /// </summary>
        public DateTime Start { get; set; }

        public DateTime End { get; set; }
    }

    /// <summary>在线用户报表</summary>
    public class SysOnlineRptOutputDto
    {
        /// <summary>汇总数</summary>
        public SysOnlineCount Count { get; set; } = new SysOnlineCount();

        /// <summary>各一级模块在线人数</summary>
        public List<G2Data> OnlineMoudle { get; set; }

        /// <summary>
        /// Rank rows kept beside the OnlineMoudle chart points; the two lists are set
        /// independently.
        /// </summary>
        public List<OnlineRankData> OnlineMoudleList { get; set; }

        /// <summary>各部门在线人数</summary>
        public List<G2Data> OnlineOrg { get; set; }

        /// <summary>
        /// Rank rows kept beside the OnlineOrg chart points, in the same shape as OnlineMoudleList.
        /// </summary>
        public List<OnlineRankData> OnlineOrgList { get; set; }

        /// <summary>模块访问历史</summary>
        public ModuleHisData ModuleHis { get; set; }

        /// <summary>部门登录率</summary>
        public List<OrgLoginData> OrgLogin { get; set; }
    }

    /// <summary>报表汇总数</summary>
    public class SysOnlineCount
    {
        public int OnlineUser { get; set; }

        public int ActiveUser { get; set; }

        public int ActiveUser_sevenday { get; set; }

        /// <summary>
        /// The only decimal among the summary values; the others are whole numbers.
        /// </summary>
        public decimal LoginRate { get; set; }

        public int VisitUser { get; set; }

        public int VisitUser_sevenday { get; set; }
    }

    /// <summary>图表的一个点</summary>
    public class G2Data
    {
        /// <summary>
        /// One point holds integer values (y, y2), a decimal value (y1) and two string labels, key
        /// and time.
        /// </summary>
        public string x { get; set; }

        public int y { get; set; }

        public string key { get; set; }

        public string time { get; set; }

        public decimal y1 { get; set; }

        public int y2 { get; set; }
    }

    /// <summary>排行的一项</summary>
    public class OnlineRankData
    {
        public string Name { get; set; }

        public int UserCount { get; set; }

        public decimal Rate { get; set; }
    }

    /// <summary>模块访问历史</summary>
    public class ModuleHisData
    {
        public int TotalCount { get; set; }

        /// <summary>一级模块访问数</summary>
        public List<G2Data> Trend { get; set; }

        /// <summary>访问趋势：all、各一级模块、各末级模块</summary>
        public Dictionary<string, List<G2Data>> TrendDic { get; set; } = new Dictionary<string, List<G2Data>>();

        /// <summary>末级模块排行</summary>
        public List<ModuleHisItem> LastModules { get; set; } = new List<ModuleHisItem>();
    }

    /// <summary>
    /// One row of ModuleHisData.LastModules: a module's code, name, parent, visit count and rate.
    /// </summary>
    public class ModuleHisItem
    {
        public string ModuleCode { get; set; }

        public string ModuleName { get; set; }

        public string ParentModule { get; set; }

        public int VisitCount { get; set; }

        public decimal Rate { get; set; }
    }

    /// <summary>一个工厂的登录情况</summary>
    public class OrgLoginData
    {
        public string OrgName { get; set; }

        public int LoginCount { get; set; }

        public int LoginUser { get; set; }

        public decimal Rate { get; set; }

        /// <summary>
        /// Points for this one factory, separate from the report-wide chart lists.
        /// </summary>
        public List<G2Data> Trend { get; set; }
    }
}
