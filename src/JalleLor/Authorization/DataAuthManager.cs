/*
 * Stores role data permissions as EntityRole rows and gives the signed-in user's filter groups to
 * the repository layer through IDataAuthFilterProvider. GetFilterGroups runs one query that joins
 * the user's live role memberships to EntityRole and EntityInfo. It groups the decoded JSON by
 * type name and operation and caches the result on the instance. DataAuthPack registers the
 * manager as scoped and maps the provider interface to that same instance, so the cache lasts for
 * one scope. At start the pack adds an EntityInfo row for each new entity type, which the join
 * needs in order to match on TypeName.
 */
using System.Linq.Expressions;
using JalleLor.Authorization.Dtos;
using JalleLor.Authorization.Entities;
using JalleLor.Identity.Entities;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using OSharp.Authorization;
using OSharp.Core.Packs;
using OSharp.Data;
using OSharp.Entity;
using OSharp.Extensions;
using OSharp.Filter;
using OSharp.Identity;

namespace JalleLor.Authorization
{
    /// <summary>Keeps the data permissions of the roles (the EntityRole rows) and gives the repository those of the signed-in user.</summary>
    public class DataAuthManager : IDataAuthFilterProvider
    {
        private readonly IRepository<EntityRole, Guid> _entityRoleRepository;
        private readonly DbContext _context;
        private readonly IHttpContextAccessor _httpContextAccessor;
        /// <summary>
        /// Filled on the first call and never rebuilt for the life of the instance. It is keyed by
        /// full type name and operation, and each value holds one FilterGroup for each matching
        /// EntityRole row, or null where that row had no JSON.
        /// </summary>
        private Dictionary<(string TypeName, DataAuthOperation Operation), FilterGroup[]> _userFilters;

        public DataAuthManager(IRepository<EntityRole, Guid> entityRoleRepository, DbContext context, IHttpContextAccessor httpContextAccessor)
        {
            _entityRoleRepository = entityRoleRepository;
            _context = context;
            _httpContextAccessor = httpContextAccessor;
        }

        /// <summary>
        /// The filter groups of the signed-in user's roles for the entity type and operation; null
        /// where none of them has a rule. Read once a request, straight from the context, since the
        /// repositories ask for them.
        /// </summary>
        public FilterGroup[] GetFilterGroups(Type entityType, DataAuthOperation operation)
        {
            // Because the dictionary is built once, a permission saved later in the same scope is
            // not seen by this instance.
            if (_userFilters == null)
            {
                // With no HttpContext or no signed-in user, the id is null. The non-nullable
                // UserId column then matches no row, the cache fills empty, and every lookup
                // returns null.
                int? userId = _httpContextAccessor.HttpContext?.User.Identity?.GetUserId<int?>();
                // The inner joins drop roles that have no EntityRole row and EntityRole rows whose
                // EntityId has no EntityInfo. Memberships with DeletedTime set are excluded.
                var rules = from userRole in _context.Set<UserRole>().AsNoTracking()
                            join entityRole in _context.Set<EntityRole>() on userRole.RoleId equals entityRole.RoleId
                            join entity in _context.Set<EntityInfo>() on entityRole.EntityId equals entity.Id
                            where userRole.UserId == userId && userRole.DeletedTime == null
                            select new { entity.TypeName, entityRole.Operation, entityRole.FilterGroupJson };
                // Grouping runs in memory after ToList. Example: two of the user's roles that each
                // hold a Read rule on the same type give one key (TypeName, Read) that maps to a
                // two-element array.
                _userFilters = rules.ToList().GroupBy(r => (r.TypeName, r.Operation))
                    .ToDictionary(g => g.Key, g => g.Select(r => r.FilterGroupJson?.FromJsonString<FilterGroup>()).ToArray());
            }
            // FullName must equal the TypeName that DataAuthPack stored. A type with no rule for
            // this operation yields null rather than an empty array.
            return _userFilters.GetValueOrDefault((entityType.FullName, operation));
        }

        /// <summary>
        /// A thin wrapper over the repository's existence check; CreateEntityRoles calls it once
        /// for each DTO whose key is not already in the batch.
        /// </summary>
        public Task<bool> CheckEntityRoleExists(Expression<Func<EntityRole, bool>> predicate) => _entityRoleRepository.CheckExistsAsync(predicate);

        /// <summary>Adds the permissions; a role has at most one of each operation on an entity.</summary>
        public async Task<OperationResult> CreateEntityRoles(EntityRoleInputDto[] dtos)
        {
            // Rows are collected here and inserted in one call at the end, so a duplicate anywhere
            // rejects the whole batch before anything is written.
            var entities = new List<EntityRole>();
            foreach (EntityRoleInputDto dto in dtos)
            {
                // The in-memory check catches duplicates within the batch, and the awaited check
                // catches rows already stored. The || short-circuits, so the database is queried
                // only when the batch has no match. Example: two DTOs that both carry role 3,
                // entity E and Read fail on the second one.
                if (entities.Any(m => m.RoleId == dto.RoleId && m.EntityId == dto.EntityId && m.Operation == dto.Operation)
                    || await CheckEntityRoleExists(m => m.RoleId == dto.RoleId && m.EntityId == dto.EntityId && m.Operation == dto.Operation))
                {
                    return new OperationResult(OperationResultType.Error, $"角色“{dto.RoleId}”对实体“{dto.EntityId}”的数据权限“{dto.Operation}”已存在");
                }
                // The Id is generated here. A FilterGroup is stored as Newtonsoft JSON, and a null
                // FilterGroup stays null, which GetFilterGroups reads back as a null group.
                entities.Add(new EntityRole
                {
                    Id = Guid.NewGuid(),
                    RoleId = dto.RoleId,
                    EntityId = dto.EntityId,
                    Operation = dto.Operation,
                    FilterGroupJson = dto.FilterGroup == null ? null : JsonConvert.SerializeObject(dto.FilterGroup),
                    ENTITY_GROUP_CODE = dto.ENTITY_GROUP_CODE,
                    ENTITY_RULE_CODE = dto.ENTITY_RULE_CODE,
                    MODULE_CODE = dto.MODULE_CODE
                });
            }
            // Only an empty dtos array reaches this point; a null array throws in the foreach
            // instead.
            if (entities.Count == 0)
            {
                return new OperationResult(OperationResultType.NoChanged);
            }
            await _entityRoleRepository.InsertAsync(entities.ToArray());
            return new OperationResult(OperationResultType.Success, $"{entities.Count}个数据权限添加成功");
        }

        public async Task<OperationResult> DeleteEntityRoles(Guid[] ids)
        {
            // A single batch delete by id. Unknown ids are ignored, so an empty array or one
            // holding only unknown ids returns NoChanged.
            int count = await _entityRoleRepository.DeleteBatchAsync(m => ids.Contains(m.Id));
            return count > 0
                ? new OperationResult(OperationResultType.Success, $"{count}个数据权限删除成功")
                : new OperationResult(OperationResultType.NoChanged);
        }
    }

    /// <summary>Data permissions. At start it gives each entity type of the database its id (an EntityInfo row), keeping the ids already given.</summary>
    public class DataAuthPack : OsharpPack
    {
        public override PackLevel Level => PackLevel.Application;

        /// <summary>
        /// Registers the manager as scoped and resolves IDataAuthFilterProvider to that same scoped
        /// instance, so the repository and direct callers share one filter cache per scope.
        /// </summary>
        public override IServiceCollection AddServices(IServiceCollection services)
            => services.AddScoped<DataAuthManager>().AddScoped<IDataAuthFilterProvider>(provider => provider.GetRequiredService<DataAuthManager>());

        /// <summary>
        /// DbContext is scoped, so this method creates a scope for it and disposes that scope when
        /// it returns.
        /// </summary>
        public override void UsePack(IServiceProvider provider)
        {
            using IServiceScope scope = provider.CreateScope();
            DbContext context = scope.ServiceProvider.GetRequiredService<DbContext>();
            // Known type names are read first, so existing rows keep their Guid ids, which
            // EntityRole rows point at. Example: if the table holds A and B and EntityTypes lists
            // A, B and C, only C gets a new row, and rows for types no longer listed stay.
            HashSet<string> known = context.Set<EntityInfo>().Select(e => e.TypeName).ToHashSet();
            context.AddRange(DefaultDbContext.EntityTypes.Where(t => !known.Contains(t.FullName))
                .Select(t => new EntityInfo { Id = Guid.NewGuid(), Name = t.Name, TypeName = t.FullName }));
            // Writes nothing when no type is new.
            context.SaveChanges();
            // Reached only if SaveChanges did not throw.
            IsEnabled = true;
        }
    }
}
