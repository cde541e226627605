using System.Linq.Expressions;
using JalleLor.Authorization.Dtos;
using JalleLor.Authorization.Entities;
using Newtonsoft.Json;
using OSharp.Core.Packs;
using OSharp.Data;
using OSharp.Entity;

namespace JalleLor.Authorization
{
    /// <summary>Keeps the data permissions of the roles (the EntityRole rows).</summary>
    public class DataAuthManager
    {
        private readonly IRepository<EntityRole, Guid> _entityRoleRepository;

        public DataAuthManager(IRepository<EntityRole, Guid> entityRoleRepository)
        {
            _entityRoleRepository = entityRoleRepository;
        }

        public Task<bool> CheckEntityRoleExists(Expression<Func<EntityRole, bool>> predicate) => _entityRoleRepository.CheckExistsAsync(predicate);

        /// <summary>Adds the permissions; a role has at most one of each operation on an entity.</summary>
        public async Task<OperationResult> CreateEntityRoles(EntityRoleInputDto[] dtos)
        {
            var entities = new List<EntityRole>();
            foreach (EntityRoleInputDto dto in dtos)
            {
                if (entities.Any(m => m.RoleId == dto.RoleId && m.EntityId == dto.EntityId && m.Operation == dto.Operation)
                    || await CheckEntityRoleExists(m => m.RoleId == dto.RoleId && m.EntityId == dto.EntityId && m.Operation == dto.Operation))
                {
                    return new OperationResult(OperationResultType.Error, $"角色“{dto.RoleId}”对实体“{dto.EntityId}”的数据权限“{dto.Operation}”已存在");
                }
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
            if (entities.Count == 0)
            {
                return new OperationResult(OperationResultType.NoChanged);
            }
            await _entityRoleRepository.InsertAsync(entities.ToArray());
            return new OperationResult(OperationResultType.Success, $"{entities.Count}个数据权限添加成功");
        }

        public async Task<OperationResult> DeleteEntityRoles(Guid[] ids)
        {
            int count = await _entityRoleRepository.DeleteBatchAsync(m => ids.Contains(m.Id));
            return count > 0
                ? new OperationResult(OperationResultType.Success, $"{count}个数据权限删除成功")
                : new OperationResult(OperationResultType.NoChanged);
        }
    }

    public class DataAuthPack : OsharpPack
    {
        public override PackLevel Level => PackLevel.Application;

        public override IServiceCollection AddServices(IServiceCollection services) => services.AddScoped<DataAuthManager>();
    }
}
