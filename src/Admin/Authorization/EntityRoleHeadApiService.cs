/*
 * Admin API for assignment heads, each of which links a data rule (RULE_CODE), an entity group
 * (GROUP_CODE) and a role (ROLEID). Create, Update and Delete each hand a per-item callback to the
 * base repository call, and those callbacks keep DataAuthManager's entity-role records in step
 * with the heads. createEntityRole expands one head into Read, Update and Delete records for each
 * entity id in the group, all sharing the rule's filter group. deleteEntityRole removes each
 * record that matches the head's role, rule and group. Both helpers are public, so the rule
 * configuration service can rebuild assignments when a rule's filter changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

using JalleLor.Admin.Authorization.Dtos;
using JalleLor.Admin.Authorization.Entities;
using JalleLor.Authorization;
using JalleLor.Authorization.Dtos;
using JalleLor.Authorization.Entities;

using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;

using OSharp;
using OSharp.Authorization;
using OSharp.Authorization.Modules;
using OSharp.AspNetCore.Mvc.Filters;
using OSharp.AspNetCore.UI;
using OSharp.Data;
using OSharp.Entity;
using OSharp.Extensions;
using OSharp.Filter;





namespace JalleLor.Application.Admin.Authorization
{
    /// <summary>
    /// 授权-数据规则分配分配服务
    /// </summary>
    [Description("授权-数据规则分配")] // 接口的描述
    [ModuleInfo(Order = 6, Position = "Auth", PositionName = "权限授权模块")]
    public class EntityRoleHeadApiService : AdminBaseApiService<AUTH_ENTITYROLE_HEAD, AUTH_ENTITYROLE_HEADInputDto, AUTH_ENTITYROLE_HEADOutputDto, string>
    {
        /// <summary>
        /// 初始化一个<see cref="EntityRoleHeadApiService"/>类型的新实例
        /// </summary>
        public EntityRoleHeadApiService(IServiceProvider provider) : base(provider) { }

        #region 属性

        /// <summary>
        /// 获取 规则头表仓储
        /// </summary>
        protected IRepository<AUTH_ENTITY_RULE_CON, string> AUTH_ENTITY_RULE_CONRepository => ServiceProvider.GetService<IRepository<AUTH_ENTITY_RULE_CON, string>>();

        /// <summary>
        /// 获取 用户组订定表仓储
        /// </summary>
        protected IRepository<AUTH_ENTITY_GROUP_CON, string> AUTH_ENTITY_GROUP_CONRepository => ServiceProvider.GetService<IRepository<AUTH_ENTITY_GROUP_CON, string>>();

        /// <summary>
        /// 获取 组对单据行表的查询数据
        /// </summary>
        protected IRepository<AUTH_ENTITY_GROUP_CONLINE, string> AUTH_ENTITY_GROUP_CONLINERepository => ServiceProvider.GetService<IRepository<AUTH_ENTITY_GROUP_CONLINE, string>>();

        /// <summary>
        /// 获取 数据权限管理器
        /// </summary>
        protected DataAuthManager dataAuthManager => ServiceProvider.GetService<DataAuthManager>();


        /// <summary>
        /// 获取 实体分配角色仓储
        /// </summary>
        protected IRepository<EntityRole, Guid> entityRoleRepository => ServiceProvider.GetService<IRepository<EntityRole, Guid>>();

        #endregion

        #region 公开方法

        /// <summary>
        /// 读取列表
        /// </summary>
        /// <param name="request">请求数据</param>
        /// <returns>数据列表</returns>
        [HttpPost, ModuleInfo, DependOnFunction(nameof(Get)), DependOnFunction(nameof(CheckExists))]
        [Description("读取列表")]
        public override PageData<AUTH_ENTITYROLE_HEADOutputDto> Read(PageRequest request)
        {
            // A default order is applied only when the client sent no sort conditions; a
            // client-supplied sort is left as it is.
            if (request.PageCondition.SortConditions.Length == 0)
            {
                // The default order is rule code, then group code, then role id, so heads for the
                // same rule and group are listed together.
                List<SortCondition> list = new List<SortCondition>()
                {
                    new SortCondition(nameof(AUTH_ENTITYROLE_HEADOutputDto.RULE_CODE)),
                    new SortCondition(nameof(AUTH_ENTITYROLE_HEADOutputDto.GROUP_CODE)),
                    new SortCondition(nameof(AUTH_ENTITYROLE_HEADOutputDto.ROLEID))
                };
                request.PageCondition.SortConditions = list.ToArray();
            }
            return base.Read(request);
        }

        /// <summary>
        /// 新增
        /// </summary>
        /// <param name="dtos">模型数据集</param>
        /// <returns>json操作结果</returns>
        [HttpPost, ModuleInfo, DependOnFunction(nameof(Read)), UnitOfWork]
        [Description("新增")]
        public override async Task<AjaxResult> Create(AUTH_ENTITYROLE_HEADInputDto[] dtos)
        {
            async Task CreateOperations(AUTH_ENTITYROLE_HEADInputDto dto)
            {
                await createEntityRole(dto);
            }
            // InsertAsync is given CreateOperations as its per-dto callback, and the resulting
            // OperationResult is turned into the JSON response.
            return (await Repository.InsertAsync(dtos, CreateOperations)).ToAjaxResult();
        }

        /// <summary>
        /// 更新
        /// </summary>
        /// <param name="dtos">模型数据集</param>
        /// <returns>json操作结果</returns>
        [HttpPost, ModuleInfo, DependOnFunction(nameof(Read)), UnitOfWork]
        [Description("更新")]
        public override async Task<AjaxResult> Update(AUTH_ENTITYROLE_HEADInputDto[] dtos)
        {
            // A null array throws here, before any repository work starts.
            Check.NotNull(dtos, nameof(dtos));

            async Task UpdateOperations(AUTH_ENTITYROLE_HEADInputDto dto, AUTH_ENTITYROLE_HEAD entity)
            {
                // The old records are removed by the stored entity's role, rule and group before
                // new ones are built from the incoming dto. In the reverse order, the delete would
                // also remove the freshly created records whenever those three keys are unchanged.
                await deleteEntityRole(entity);
                await createEntityRole(dto);
            }
            return (await Repository.UpdateAsync(dtos, UpdateOperations)).ToAjaxResult();
        }


        /// <summary>
        /// 删除
        /// </summary>
        /// <param name="ids">标识列表</param>
        /// <returns>json操作结果</returns>
        [HttpPost, ModuleInfo, DependOnFunction(nameof(Read)), UnitOfWork]
        [Description("删除")]
        public override async Task<AjaxResult> Delete(string[] ids)
        {
            Check.NotNull(ids, nameof(ids));

            async Task DeleteOperations(AUTH_ENTITYROLE_HEAD entity)
            {
                // Deleting a head also removes the data-auth records that were created for it.
                await deleteEntityRole(entity);
            }
            return (await Repository.DeleteAsync(ids, DeleteOperations)).ToAjaxResult();
        }

        /// <summary>
        /// 新增实体分配角色记录
        /// </summary>
        /// <param name="dto">规则头表模型</param>
        /// <param name="filterGroupJson">查询时传递的虚拟字段json字符造啊</param>
        /// <param name="entityIds">实体Ids</param>
        /// <returns>异步任务</returns>
        [NonAction]
        public async Task createEntityRole(IAUTH_ENTITYROLE_HEAD dto, string filterGroupJson = null, List<string> entityIds = null)
        {
            // A null head is a no-op, not an error.
            if (dto is null)
            {
                return;
            }
            // Callers may pass the filter JSON directly. Otherwise it is read from the rule whose
            // Id equals the head's RULE_CODE, and it stays null if no such rule exists.
            if (filterGroupJson is null)
            {
                filterGroupJson = AUTH_ENTITY_RULE_CONRepository.QueryAsNoTracking(p => p.Id == dto.RULE_CODE).Select(p => p.FILTERGROUPJSON).FirstOrDefault();
            }
            FilterGroup filterGroup = filterGroupJson?.FromJsonString<FilterGroup>();
            // Entity ids likewise default to the ENTITYID of each line in the head's group.
            if (entityIds is null)
            {
                entityIds = this.AUTH_ENTITY_GROUP_CONLINERepository.QueryAsNoTracking(p => p.GROUP_CODE == dto.GROUP_CODE).Select(p => p.ENTITYID).ToList();
            }
            // Nothing is created when the filter JSON is missing or empty or the group has no
            // entities, so a head can exist without any data-auth records.
            if (string.IsNullOrEmpty(filterGroupJson) || entityIds is null || entityIds.Count == 0)
            {
                return;
            }
            // Each entity id yields three records, one each for Read, Update and Delete. For
            // example, a group with 2 entity ids produces 6 records that share the same role,
            // rule, group and filter group.
            var dtos = entityIds.SelectMany(delegate (string id)
            {
                return new List<EntityRoleInputDto>
                {
                    new EntityRoleInputDto
                    {
                        // new Guid throws a FormatException if an ENTITYID value is not a valid
                        // GUID string.
                        EntityId = new Guid(id),
                        ENTITY_GROUP_CODE = dto.GROUP_CODE,
                        MODULE_CODE = "",
                        ENTITY_RULE_CODE = dto.RULE_CODE,
                        RoleId = dto.ROLEID,
                        FilterGroup = filterGroup,
                        Operation = DataAuthOperation.Read
                    },
                    new EntityRoleInputDto
                    {
                        EntityId = new Guid(id),
                        ENTITY_GROUP_CODE = dto.GROUP_CODE,
                        MODULE_CODE = "",
                        ENTITY_RULE_CODE = dto.RULE_CODE,
                        RoleId = dto.ROLEID,
                        FilterGroup = filterGroup,
                        Operation = DataAuthOperation.Update
                    },
                    new EntityRoleInputDto
                    {
                        EntityId = new Guid(id),
                        ENTITY_GROUP_CODE = dto.GROUP_CODE,
                        MODULE_CODE = "",
                        ENTITY_RULE_CODE = dto.RULE_CODE,
                        RoleId = dto.ROLEID,
                        FilterGroup = filterGroup,
                        Operation = DataAuthOperation.Delete
                    }
                };
            }).ToArray();
            OperationResult result = await dataAuthManager.CreateEntityRoles(dtos);
            // A failed result is turned into an exception, so the failure propagates out to the
            // Create, Update or Delete callback that called this helper.
            if (result.Error)
            {
                throw new Exception(result.Message);
            }
        }
        /// <summary>
        /// 删除实体分配角色记录
        /// </summary>
        /// <param name="entity">规则头表实体</param>
        /// <returns></returns>
        [NonAction]
        public async Task deleteEntityRole(IAUTH_ENTITYROLE_HEAD entity)
        {
            if (entity is null)
            {
                return;
            }
            // The query matches on all three keys, so records for the same role under a different
            // rule or group are kept. Only the ids are selected.
            var ids = entityRoleRepository.Query(p =>
                p.RoleId == entity.ROLEID &&
                p.ENTITY_RULE_CODE == entity.RULE_CODE &&
                p.ENTITY_GROUP_CODE == entity.GROUP_CODE).Select(p => p.Id).ToArray();
            // The id array is passed on even when no record matched and it is empty.
            var result = await dataAuthManager.DeleteEntityRoles(ids);
            if (result.Error)
            {
                throw new Exception(result.Message);
            }
        }

        #endregion
    }
}
