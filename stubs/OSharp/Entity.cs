// Stand-in for the OSharp library (not served here): entity and DTO contracts, the repository on
// EF Core (which applies the signed-in user's data permissions), the request's unit of work and
// the query helpers for paging and output.
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reflection;
using Mapster;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using OSharp.Authorization;
using OSharp.Core.Packs;
using OSharp.Data;
using OSharp.Exceptions;
using OSharp.Filter;
using OSharp.Linq;

namespace OSharp.Entity
{
    public interface IEntity<TKey>
    {
        TKey Id { get; set; }
    }

    public interface IInputDto<TKey>
    {
        TKey Id { get; set; }
    }

    public interface IOutputDto
    {
    }

    /// <summary>An entity that is marked deleted instead of being removed.</summary>
    public interface ISoftDeletable
    {
        DateTime? DeletedTime { get; set; }
    }

    public enum DatabaseType
    {
        SqlServer,
        Sqlite,
        MySql,
        PostgreSql,
        Oracle
    }

    /// <summary>The pack that sets up the database layer; enabled once the database is ready.</summary>
    public abstract class EntityFrameworkCorePackBase : OsharpPack
    {
        public override PackLevel Level => PackLevel.Framework;
    }

    /// <summary>
    /// The writes of one request. A write opens a transaction on the database; Commit makes the
    /// writes last, Rollback drops them, and a request that does neither leaves nothing behind.
    /// </summary>
    public interface IUnitOfWork
    {
        void Commit();

        void Rollback();
    }

    public class UnitOfWork : IUnitOfWork
    {
        public UnitOfWork(DbContext context)
        {
            Context = context;
        }

        public DbContext Context { get; }

        /// <summary>Saves the pending changes inside the request's transaction.</summary>
        public int SaveChanges()
        {
            if (Context.Database.CurrentTransaction == null)
            {
                Context.Database.BeginTransaction();
            }
            return Context.SaveChanges();
        }

        public void Commit()
        {
            IDbContextTransaction transaction = Context.Database.CurrentTransaction;
            if (transaction == null)
            {
                return;
            }
            Context.SaveChanges();
            transaction.Commit();
            transaction.Dispose();
        }

        public void Rollback()
        {
            IDbContextTransaction transaction = Context.Database.CurrentTransaction;
            transaction?.Rollback();
            transaction?.Dispose();
            Context.ChangeTracker.Clear();
        }
    }

    public interface IRepository<TEntity, TKey> where TEntity : class, IEntity<TKey>
    {
        IUnitOfWork UnitOfWork { get; }

        IQueryable<TEntity> Query(Expression<Func<TEntity, bool>> predicate = null);

        IQueryable<TEntity> QueryAsNoTracking(Expression<Func<TEntity, bool>> predicate = null);

        TEntity Get(TKey key);

        Task<TEntity> GetAsync(TKey key);

        TEntity GetFirst(Expression<Func<TEntity, bool>> predicate);

        bool CheckExists(Expression<Func<TEntity, bool>> predicate);

        Task<bool> CheckExistsAsync(Expression<Func<TEntity, bool>> predicate);

        int Insert(params TEntity[] entities);

        Task<int> InsertAsync(params TEntity[] entities);

        int Update(params TEntity[] entities);

        Task<int> UpdateAsync(params TEntity[] entities);

        int Delete(params TEntity[] entities);

        Task<int> DeleteAsync(params TEntity[] entities);

        int DeleteBatch(Expression<Func<TEntity, bool>> predicate);

        Task<int> DeleteBatchAsync(Expression<Func<TEntity, bool>> predicate);

        int UpdateBatch(Expression<Func<TEntity, bool>> predicate, Expression<Func<TEntity, TEntity>> updateExpression);

        Task<int> UpdateBatchAsync(Expression<Func<TEntity, bool>> predicate, Expression<Func<TEntity, TEntity>> updateExpression);

        OperationResult Insert<TInputDto>(ICollection<TInputDto> dtos, Action<TInputDto> checkAction = null, Func<TInputDto, TEntity, TEntity> updateFunc = null)
            where TInputDto : IInputDto<TKey>;

        Task<OperationResult> InsertAsync<TInputDto>(ICollection<TInputDto> dtos, Func<TInputDto, Task> checkAction = null, Func<TInputDto, TEntity, Task<TEntity>> updateFunc = null)
            where TInputDto : IInputDto<TKey>;

        Task<OperationResult> InsertAsync<TInputDto>(ICollection<TInputDto> dtos, Func<TInputDto, TEntity, Task<TEntity>> updateFunc)
            where TInputDto : IInputDto<TKey>;

        OperationResult Update<TInputDto>(ICollection<TInputDto> dtos, Action<TInputDto, TEntity> checkAction = null, Func<TInputDto, TEntity, TEntity> updateFunc = null)
            where TInputDto : IInputDto<TKey>;

        Task<OperationResult> UpdateAsync<TInputDto>(ICollection<TInputDto> dtos, Func<TInputDto, TEntity, Task> checkAction = null, Func<TInputDto, TEntity, Task<TEntity>> updateFunc = null)
            where TInputDto : IInputDto<TKey>;

        OperationResult Delete(ICollection<TKey> ids, Action<TEntity> checkAction = null, Func<TEntity, TEntity> deleteFunc = null);

        Task<OperationResult> DeleteAsync(ICollection<TKey> ids, Func<TEntity, Task> checkAction = null, Func<TEntity, Task<TEntity>> deleteFunc = null);
    }

    /// <summary>
    /// The repository of one entity type on the request's EF Core context. It reads only the rows
    /// that the signed-in user's data permissions let through, and refuses to change or delete
    /// rows outside them.
    /// </summary>
    public class Repository<TEntity, TKey> : IRepository<TEntity, TKey>
        where TEntity : class, IEntity<TKey>
    {
        private readonly UnitOfWork _unitOfWork;
        private readonly DbSet<TEntity> _set;
        private readonly IServiceProvider _provider;

        public Repository(IUnitOfWork unitOfWork, IServiceProvider provider)
        {
            _unitOfWork = (UnitOfWork)unitOfWork;
            _set = _unitOfWork.Context.Set<TEntity>();
            _provider = provider;
        }

        public IUnitOfWork UnitOfWork => _unitOfWork;

        private static bool SoftDeletable => typeof(ISoftDeletable).IsAssignableFrom(typeof(TEntity));

        private IQueryable<TEntity> Filter(IQueryable<TEntity> query, Expression<Func<TEntity, bool>> predicate, bool byDataAuth = true)
        {
            if (SoftDeletable)
            {
                query = query.Where(m => ((ISoftDeletable)m).DeletedTime == null);
            }
            Expression<Func<TEntity, bool>> dataFilter = byDataAuth ? DataFilter(DataAuthOperation.Read) : null;
            if (dataFilter != null)
            {
                query = query.Where(dataFilter);
            }
            return predicate == null ? query : query.Where(predicate);
        }

        /// <summary>The rows that the signed-in user's rules for <paramref name="operation"/> let through (any rule will do), or null where no rule limits the user.</summary>
        private Expression<Func<TEntity, bool>> DataFilter(DataAuthOperation operation)
        {
            FilterGroup[] groups = _provider.GetService<IDataAuthFilterProvider>()?.GetFilterGroups(typeof(TEntity), operation);
            if (groups == null || groups.Length == 0)
            {
                return null;
            }
            IFilterService filterService = _provider.GetRequiredService<IFilterService>();
            return groups.Select(filterService.GetExpression<TEntity>).Aggregate((all, group) => all.Or(group));
        }

        /// <summary>Refuses, before anything is written, entities whose stored rows lie outside the signed-in user's rules for <paramref name="operation"/>.</summary>
        private void CheckDataAuth(DataAuthOperation operation, IEnumerable<TEntity> entities)
        {
            Expression<Func<TEntity, bool>> dataFilter = DataFilter(operation);
            TEntity refused = dataFilter == null ? null : entities.FirstOrDefault(e => !_set.AsNoTracking().Where(KeyIs(e.Id)).Any(dataFilter));
            if (refused != null)
            {
                throw new OsharpException($"没有对编号为“{refused.Id}”的数据进行{(operation == DataAuthOperation.Update ? "更新" : "删除")}操作的数据权限");
            }
        }

        private static Expression<Func<TEntity, bool>> KeyIs(TKey key)
        {
            ParameterExpression param = Expression.Parameter(typeof(TEntity), "m");
            return Expression.Lambda<Func<TEntity, bool>>(
                Expression.Equal(Expression.Property(param, nameof(IEntity<TKey>.Id)), Expression.Constant(key, typeof(TKey))), param);
        }

        public IQueryable<TEntity> Query(Expression<Func<TEntity, bool>> predicate = null) => Filter(_set, predicate);

        public IQueryable<TEntity> QueryAsNoTracking(Expression<Func<TEntity, bool>> predicate = null) => Filter(_set.AsNoTracking(), predicate);

        public TEntity Get(TKey key) => Query(KeyIs(key)).FirstOrDefault();

        public Task<TEntity> GetAsync(TKey key) => Query(KeyIs(key)).FirstOrDefaultAsync();

        public TEntity GetFirst(Expression<Func<TEntity, bool>> predicate) => Query(predicate).FirstOrDefault();

        public bool CheckExists(Expression<Func<TEntity, bool>> predicate) => Query(predicate).Any();

        public Task<bool> CheckExistsAsync(Expression<Func<TEntity, bool>> predicate) => Query(predicate).AnyAsync();

        public int Insert(params TEntity[] entities)
        {
            foreach (TEntity entity in entities)
            {
                SetNewKey(entity);
            }
            _set.AddRange(entities);
            return _unitOfWork.SaveChanges();
        }

        /// <summary>
        /// In this stub the insert finishes synchronously, and the task is already complete when it
        /// is returned; the same holds for the other Async wrappers of the params, batch and delete
        /// methods below. OSharp's async repository methods instead await EF Core's asynchronous
        /// save.
        /// </summary>
        public Task<int> InsertAsync(params TEntity[] entities) => Task.FromResult(Insert(entities));

        public int Update(params TEntity[] entities)
        {
            CheckDataAuth(DataAuthOperation.Update, entities);
            foreach (TEntity entity in entities)
            {
                Track(entity).State = EntityState.Modified;
            }
            return _unitOfWork.SaveChanges();
        }

        public Task<int> UpdateAsync(params TEntity[] entities) => Task.FromResult(Update(entities));

        public int Delete(params TEntity[] entities)
        {
            CheckDataAuth(DataAuthOperation.Delete, entities);
            foreach (TEntity entity in entities)
            {
                if (entity is ISoftDeletable soft)
                {
                    soft.DeletedTime = DateTime.Now;
                    Track(entity).State = EntityState.Modified;
                }
                else
                {
                    Track(entity).State = EntityState.Deleted;
                }
            }
            return _unitOfWork.SaveChanges();
        }

        public Task<int> DeleteAsync(params TEntity[] entities) => Task.FromResult(Delete(entities));

        public int DeleteBatch(Expression<Func<TEntity, bool>> predicate) => Delete(Query(predicate).ToArray());

        public Task<int> DeleteBatchAsync(Expression<Func<TEntity, bool>> predicate) => Task.FromResult(DeleteBatch(predicate));

        /// <summary>Sets the members that <paramref name="updateExpression"/> initialises on every entity that matches.</summary>
        public int UpdateBatch(Expression<Func<TEntity, bool>> predicate, Expression<Func<TEntity, TEntity>> updateExpression)
        {
            IEnumerable<PropertyInfo> members = ((MemberInitExpression)updateExpression.Body).Bindings.Select(b => (PropertyInfo)b.Member);
            Func<TEntity, TEntity> update = updateExpression.Compile();
            TEntity[] entities = Query(predicate).ToArray();
            CheckDataAuth(DataAuthOperation.Update, entities);
            foreach (TEntity entity in entities)
            {
                TEntity values = update(entity);
                foreach (PropertyInfo member in members)
                {
                    member.SetValue(entity, member.GetValue(values));
                }
            }
            _unitOfWork.SaveChanges();
            return entities.Length;
        }

        public Task<int> UpdateBatchAsync(Expression<Func<TEntity, bool>> predicate, Expression<Func<TEntity, TEntity>> updateExpression)
            => Task.FromResult(UpdateBatch(predicate, updateExpression));

        public OperationResult Insert<TInputDto>(ICollection<TInputDto> dtos, Action<TInputDto> checkAction = null, Func<TInputDto, TEntity, TEntity> updateFunc = null)
            where TInputDto : IInputDto<TKey>
            => InsertAsync(dtos, dto => { checkAction?.Invoke(dto); return Task.CompletedTask; },
                updateFunc == null ? null : (dto, entity) => Task.FromResult(updateFunc(dto, entity))).Result;

        public Task<OperationResult> InsertAsync<TInputDto>(ICollection<TInputDto> dtos, Func<TInputDto, TEntity, Task<TEntity>> updateFunc)
            where TInputDto : IInputDto<TKey>
            => InsertAsync(dtos, null, updateFunc);

        /// <summary>Adds an entity for each DTO; a new key is written back to its DTO.</summary>
        public async Task<OperationResult> InsertAsync<TInputDto>(ICollection<TInputDto> dtos, Func<TInputDto, Task> checkAction = null, Func<TInputDto, TEntity, Task<TEntity>> updateFunc = null)
            where TInputDto : IInputDto<TKey>
        {
            Check.NotNull(dtos, nameof(dtos));
            if (dtos.Count == 0)
            {
                return new OperationResult(OperationResultType.NoChanged, "没有要添加的数据");
            }
            var pairs = new List<(TInputDto Dto, TEntity Entity)>();
            foreach (TInputDto dto in dtos)
            {
                if (checkAction != null)
                {
                    await checkAction(dto);
                }
                TEntity entity = dto.Adapt<TEntity>();
                SetNewKey(entity);
                // A number key left at 0 is made by the database, so only a given key can be taken already.
                if (!EqualityComparer<TKey>.Default.Equals(entity.Id, default)
                    && (pairs.Any(p => p.Entity.Id.Equals(entity.Id)) || await _set.AnyAsync(KeyIs(entity.Id))))
                {
                    return new OperationResult(OperationResultType.Error, $"编号为“{entity.Id}”的数据已存在");
                }
                if (updateFunc != null)
                {
                    entity = await updateFunc(dto, entity);
                }
                _set.Add(entity);
                pairs.Add((dto, entity));
            }
            _unitOfWork.SaveChanges();
            foreach (var (dto, entity) in pairs)
            {
                dto.Id = entity.Id;
            }
            return new OperationResult(OperationResultType.Success, $"{pairs.Count}个信息添加成功");
        }

        public OperationResult Update<TInputDto>(ICollection<TInputDto> dtos, Action<TInputDto, TEntity> checkAction = null, Func<TInputDto, TEntity, TEntity> updateFunc = null)
            where TInputDto : IInputDto<TKey>
            => UpdateAsync(dtos, (dto, entity) => { checkAction?.Invoke(dto, entity); return Task.CompletedTask; },
                updateFunc == null ? null : (dto, entity) => Task.FromResult(updateFunc(dto, entity))).Result;

        /// <summary>Copies each DTO onto the stored entity with the same key.</summary>
        public async Task<OperationResult> UpdateAsync<TInputDto>(ICollection<TInputDto> dtos, Func<TInputDto, TEntity, Task> checkAction = null, Func<TInputDto, TEntity, Task<TEntity>> updateFunc = null)
            where TInputDto : IInputDto<TKey>
        {
            Check.NotNull(dtos, nameof(dtos));
            if (dtos.Count == 0)
            {
                return new OperationResult(OperationResultType.NoChanged, "没有要更新的数据");
            }
            foreach (TInputDto dto in dtos)
            {
                TEntity entity = await Filter(_set, KeyIs(dto.Id), false).FirstOrDefaultAsync();
                if (entity == null)
                {
                    return new OperationResult(OperationResultType.Error, $"编号为“{dto.Id}”的数据不存在");
                }
                CheckDataAuth(DataAuthOperation.Update, new[] { entity });
                if (checkAction != null)
                {
                    await checkAction(dto, entity);
                }
                dto.Adapt(entity);
                if (updateFunc != null)
                {
                    entity = await updateFunc(dto, entity);
                }
            }
            _unitOfWork.SaveChanges();
            return new OperationResult(OperationResultType.Success, $"{dtos.Count}个信息更新成功");
        }

        public OperationResult Delete(ICollection<TKey> ids, Action<TEntity> checkAction = null, Func<TEntity, TEntity> deleteFunc = null)
            => DeleteAsync(ids, entity => { checkAction?.Invoke(entity); return Task.CompletedTask; },
                deleteFunc == null ? null : entity => Task.FromResult(deleteFunc(entity))).Result;

        /// <summary>Deletes the entities with the given keys.</summary>
        public async Task<OperationResult> DeleteAsync(ICollection<TKey> ids, Func<TEntity, Task> checkAction = null, Func<TEntity, Task<TEntity>> deleteFunc = null)
        {
            Check.NotNull(ids, nameof(ids));
            if (ids.Count == 0)
            {
                return new OperationResult(OperationResultType.NoChanged, "没有要删除的数据");
            }
            var entities = new List<TEntity>();
            foreach (TKey id in ids)
            {
                TEntity entity = await Filter(_set, KeyIs(id), false).FirstOrDefaultAsync();
                if (entity == null)
                {
                    return new OperationResult(OperationResultType.Error, $"编号为“{id}”的数据不存在");
                }
                if (checkAction != null)
                {
                    await checkAction(entity);
                }
                entities.Add(deleteFunc == null ? entity : await deleteFunc(entity));
            }
            Delete(entities.ToArray());
            return new OperationResult(OperationResultType.Success, $"{entities.Count}个信息删除成功");
        }

        /// <summary>Gives a new text key to an entity whose text key is empty; number keys come from the database.</summary>
        private static void SetNewKey(TEntity entity)
        {
            if (typeof(TKey) == typeof(string) && string.IsNullOrEmpty(entity.Id as string))
            {
                entity.Id = (TKey)(object)Guid.NewGuid().ToString("N");
            }
        }

        private Microsoft.EntityFrameworkCore.ChangeTracking.EntityEntry<TEntity> Track(TEntity entity)
        {
            var entry = _unitOfWork.Context.Entry(entity);
            if (entry.State == EntityState.Detached)
            {
                TEntity tracked = _set.Local.FirstOrDefault(m => m.Id.Equals(entity.Id));
                if (tracked != null)
                {
                    _unitOfWork.Context.Entry(tracked).State = EntityState.Detached;
                }
            }
            return entry;
        }
    }

    public static class QueryableExtensions
    {
        /// <summary>Filters, sorts and pages a query, and maps the page to <typeparamref name="TOutputDto"/>.</summary>
        public static PageResult<TOutputDto> ToPage<TEntity, TOutputDto>(this IQueryable<TEntity> source, Expression<Func<TEntity, bool>> predicate, PageCondition pageCondition)
        {
            TEntity[] page = source.Where(predicate, pageCondition, out int total).ToArray();
            return new PageResult<TOutputDto>(page.Adapt<TOutputDto[]>(), total);
        }

        /// <summary>Filters and sorts a query, counts it, and takes the page that <paramref name="pageCondition"/> asks for.</summary>
        public static IQueryable<T> Where<T>(this IQueryable<T> source, Expression<Func<T, bool>> predicate, PageCondition pageCondition, out int total)
        {
            pageCondition ??= new PageCondition();
            if (predicate != null)
            {
                source = source.Where(predicate);
            }
            total = source.Count();
            source = source.OrderBy(pageCondition.SortConditions);
            if (pageCondition.PageSize > 0)
            {
                source = source.Skip((Math.Max(pageCondition.PageIndex, 1) - 1) * pageCondition.PageSize).Take(pageCondition.PageSize);
            }
            return source;
        }

        /// <summary>Sorts a query by the named properties, in the order given.</summary>
        public static IQueryable<T> OrderBy<T>(this IQueryable<T> source, IEnumerable<SortCondition> sortConditions)
        {
            bool first = true;
            foreach (SortCondition sort in sortConditions ?? Array.Empty<SortCondition>())
            {
                ParameterExpression param = Expression.Parameter(typeof(T), "m");
                Expression member = sort.SortField.Split('.').Aggregate((Expression)param, Expression.PropertyOrField);
                string method = (first ? "OrderBy" : "ThenBy") + (sort.ListSortDirection == ListSortDirection.Descending ? "Descending" : "");
                source = source.Provider.CreateQuery<T>(Expression.Call(typeof(Queryable), method, new[] { typeof(T), member.Type },
                    source.Expression, Expression.Quote(Expression.Lambda(member, param))));
                first = false;
            }
            return source;
        }

        /// <summary>Maps a query of entities to a query of output DTOs.</summary>
        public static IQueryable<TOutputDto> ToOutput<TEntity, TOutputDto>(this IQueryable<TEntity> source, bool getKey = false)
        {
            return source.ProjectToType<TOutputDto>();
        }
    }
}
