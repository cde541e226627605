using OSharp.Filter;

namespace JalleLor.Framework.Dapper.View
{
    /// <summary>Filter operates written into SQL.</summary>
    public static class FilterOperateExtensions
    {
        /// <summary>The SQL operator of a rule's operate, e.g. Contains is LIKE.</summary>
        public static string ToOperateSql(this FilterOperate operate) => operate switch
        {
            FilterOperate.And => "AND",
            FilterOperate.Or => "OR",
            FilterOperate.Equal => "=",
            FilterOperate.Less => "<",
            FilterOperate.LessOrEqual => "<=",
            FilterOperate.GreaterOrEqual => ">=",
            FilterOperate.Contains => "LIKE",
            _ => throw new NotSupportedException($"不支持的过滤操作“{operate}”")
        };

        /// <summary>The code of an operate, e.g. "and" or "or" for a group.</summary>
        public static string ToOperateCode(this FilterOperate operate) => operate.ToString().ToLowerInvariant();
    }
}
