using System.Linq.Expressions;
using Mapster;
using Microsoft.AspNetCore.Mvc;
using OSharp.AspNetCore.UI;
using OSharp.Authorization;
using OSharp.Data;
using OSharp.Entity;
using OSharp.Filter;
using OSharp.Identity;

namespace JalleLor.Core
{
    /// <summary>
    /// The query actions of one entity: read a filtered, sorted page, get one by key, check that
    /// matching rows exist.
    /// </summary>
    public abstract class ServiceQueryBase<TEntity, TInputDto, TOutputDto, TKey> : ControllerBase
        where TEntity : class, IEntity<TKey>, new()
        where TInputDto : IInputDto<TKey>
        where TOutputDto : IOutputDto
        where TKey : IEquatable<TKey>
    {
        protected ServiceQueryBase(IServiceProvider provider)
        {
            ServiceProvider = provider;
            Logger = provider.GetLogger(GetType());
        }

        protected IServiceProvider ServiceProvider { get; }

        protected ILogger Logger { get; }

        protected IRepository<TEntity, TKey> Repository => ServiceProvider.GetRequiredService<IRepository<TEntity, TKey>>();

        protected IFilterService FilterService => ServiceProvider.GetRequiredService<IFilterService>();

        protected Type EntityType => typeof(TEntity);

        /// <summary>读取列表</summary>
        [HttpPost]
        [LoggedIn]
        public virtual PageData<TOutputDto> Read(PageRequest request)
        {
            CheckPageRequest(ref request);
            Expression<Func<TEntity, bool>> predicate = FilterService.GetExpression<TEntity>(request.FilterGroup);
            return Repository.QueryAsNoTracking().ToPage<TEntity, TOutputDto>(predicate, request.PageCondition).ToPageData();
        }

        /// <summary>根据Key读取</summary>
        [HttpPost]
        [LoggedIn]
        public virtual Task<TEntity> Get(TKey id)
        {
            return Repository.GetAsync(id);
        }

        /// <summary>检查数据是否存在</summary>
        [HttpPost]
        [LoggedIn]
        public virtual async Task<AjaxResult> CheckExists(FilterGroup filterGroup)
        {
            Check.NotNull(filterGroup, nameof(filterGroup));
            return (await CheckDataExistsInDBAsync(filterGroup)).ToAjaxResult();
        }

        /// <summary>Fills what a request left out: an empty filter group and the first page.</summary>
        protected void CheckPageRequest(ref PageRequest request)
        {
            request ??= new PageRequest();
            request.FilterGroup ??= new FilterGroup();
            request.PageCondition ??= new PageCondition();
        }

        /// <summary>Fills what a request left out; with <paramref name="sortByShowOrder"/>, a request without sort conditions is sorted by Show_Order.</summary>
        protected void CheckPageRequest(ref PageRequest request, bool sortByShowOrder)
        {
            CheckPageRequest(ref request);
            if (sortByShowOrder && (request.PageCondition.SortConditions == null || request.PageCondition.SortConditions.Length == 0))
            {
                request.PageCondition.SortConditions = new[] { new SortCondition("Show_Order") };
            }
        }

        /// <summary>Limits a request to the rows that the signed-in user created.</summary>
        protected void CheckRequestForMine(ref PageRequest request)
        {
            CheckPageRequest(ref request);
            request.FilterGroup.Rules.Add(new FilterRule("CreatedId", User.Identity.GetUserId<int>()));
        }

        /// <summary>The filtered and sorted rows of a request as output DTOs, not paged.</summary>
        protected IQueryable<TOutputDto> GetOutputs(PageRequest request)
        {
            CheckPageRequest(ref request);
            Expression<Func<TEntity, bool>> predicate = FilterService.GetExpression<TEntity>(request.FilterGroup);
            return Repository.QueryAsNoTracking(predicate).OrderBy(request.PageCondition.SortConditions).ProjectToType<TOutputDto>();
        }

        /// <summary>An error when rows match the filter group, a success when none does.</summary>
        protected async Task<OperationResult> CheckDataExistsInDBAsync(FilterGroup group)
        {
            Expression<Func<TEntity, bool>> predicate = FilterService.GetExpression<TEntity>(group);
            return await Repository.CheckExistsAsync(predicate)
                ? new OperationResult(OperationResultType.Error, "指定参数的数据已存在")
                : new OperationResult(OperationResultType.Success, "指定参数的数据不存在");
        }
    }
}
