using Mapster;
using OSharp.Entity;
using OSharp.Filter;

namespace JalleLor.Core.Extensions
{
    public static class OutputExtensions
    {
        /// <summary>
        /// The rows of a query that match the request's filter group, in its sort order, with their
        /// left-join properties filled, as output DTOs.
        /// </summary>
        public static IEnumerable<TOutputDto> ToOutputs<TEntity, TOutputDto>(this IQueryable<TEntity> source, PageRequest request)
        {
            request ??= new PageRequest();
            source = source.Where(new FilterService().GetExpression<TEntity>(request.FilterGroup)).OrderBy(request.PageCondition?.SortConditions);
            return source.AddLeftJoinProperty().ToList().Adapt<List<TOutputDto>>();
        }
    }
}
