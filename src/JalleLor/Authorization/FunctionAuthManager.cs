/*
 * Syncs a role's function modules through ModuleRole rows. SetRoleModules first checks that the
 * role exists, then reads the role's current module ids. It inserts the requested ids that are
 * missing and batch-deletes the stored ids that were not requested.
 */
using JalleLor.Authorization.Entities;
using JalleLor.Identity.Entities;
using OSharp.Data;
using OSharp.Entity;

namespace JalleLor.Authorization
{
    /// <summary>Grants function modules to roles.</summary>
    public class FunctionAuthManager
    {
        private readonly IRepository<Role, int> _roleRepository;
        private readonly IRepository<ModuleRole, Guid> _moduleRoleRepository;

        public FunctionAuthManager(IRepository<Role, int> roleRepository, IRepository<ModuleRole, Guid> moduleRoleRepository)
        {
            _roleRepository = roleRepository;
            _moduleRoleRepository = moduleRoleRepository;
        }

        /// <summary>Makes <paramref name="moduleIds"/> the role's modules: the missing ones are granted, the others withdrawn.</summary>
        public async Task<OperationResult> SetRoleModules(int roleId, int[] moduleIds)
        {
            Role role = await _roleRepository.GetAsync(roleId);
            if (role == null)
            {
                return new OperationResult(OperationResultType.Error, $"编号为“{roleId}”的角色信息不存在");
            }
            // Example: stored {1,2,3} and requested {2,3,3,4} give addIds {4} and removeIds {1}.
            // Except yields each id once, so a repeated request id is inserted only once.
            int[] existIds = _moduleRoleRepository.QueryAsNoTracking(m => m.RoleId == roleId).Select(m => m.ModuleId).ToArray();
            int[] addIds = moduleIds.Distinct().Except(existIds).ToArray();
            // A module stored twice for the role appears once here, and the delete below removes
            // every row for it.
            int[] removeIds = existIds.Except(moduleIds).ToArray();
            // Insert and delete both run even when their arrays are empty. An empty moduleIds
            // withdraws every module of the role, and a null moduleIds throws at Distinct.
            await _moduleRoleRepository.InsertAsync(addIds.Select(id => new ModuleRole { Id = Guid.NewGuid(), RoleId = roleId, ModuleId = id }).ToArray());
            await _moduleRoleRepository.DeleteBatchAsync(m => m.RoleId == roleId && removeIds.Contains(m.ModuleId));
            // The counts reported are the distinct ids added and removed, not rows.
            return new OperationResult(OperationResultType.Success, $"角色“{role.Name}”添加功能模块{addIds.Length}个，移除功能模块{removeIds.Length}个");
        }
    }
}
