using System.Linq.Expressions;
using OSharp.Entity;
using OSharp.Filter;

namespace JalleLor.Core.Extensions
{
    public static class QueryWhereExtensions
    {
        /// <summary>Filters a query, then sorts it by the named properties in the order given.</summary>
        public static IQueryable<T> Where<T>(this IQueryable<T> source, Expression<Func<T, bool>> predicate, SortCondition[] sortConditions)
        {
            return source.Where(predicate).OrderBy(sortConditions);
        }
    }
}
