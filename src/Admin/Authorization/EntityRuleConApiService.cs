/*
 * Admin API for data rule configurations that overrides the base Update and Delete. When a rule's
 * filter JSON changes, Update rebuilds the data-auth records of each assignment head that uses the
 * rule, calling EntityRoleHeadApiService's delete and create helpers in that order. Delete refuses
 * to remove a rule while DataAuthManager still holds entity-role records that reference it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;

using JalleLor.Admin.Authorization.Dtos;
using JalleLor.Admin.Authorization.Entities;
using JalleLor.Authorization;
using JalleLor.Authorization.Entities;

using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;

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
    /// 授权-数据规则配置服务
    /// </summary>
    [Description("授权-数据规则配置")] // 接口的描述
    [ModuleInfo(Order = 6, Position = "Auth", PositionName = "权限授权模块")]
    public class EntityRuleConApiService : AdminBaseApiService<AUTH_ENTITY_RULE_CON, AUTH_ENTITY_RULE_CONInputDto, AUTH_ENTITY_RULE_CONOutputDto, string>
    {
        /// <summary>
        /// 初始化一个<see cref="EntityRuleConApiService"/>类型的新实例
        /// </summary>
        public EntityRuleConApiService(IServiceProvider provider) : base(provider) { }


        #region 属性
        /// <summary>
        /// 获取 实体角色仓储
        /// </summary>
        protected IRepository<AUTH_ENTITYROLE_HEAD, string> AUTH_ENTITYROLE_HEADRepository => ServiceProvider.GetService<IRepository<AUTH_ENTITYROLE_HEAD, string>>();

        /// <summary>
        /// 获取 组对单据行表的查询数据
        /// </summary>
        protected IRepository<AUTH_ENTITY_GROUP_CONLINE, string> AUTH_ENTITY_GROUP_CONLINERepository => ServiceProvider.GetService<IRepository<AUTH_ENTITY_GROUP_CONLINE, string>>();

        /// <summary>
        /// 获取 数据权限管理器
        /// </summary>
        protected DataAuthManager dataAuthManager => ServiceProvider.GetService<DataAuthManager>();

        /// <summary>
        /// 获取 数据规则分配服务
        /// </summary>
        protected EntityRoleHeadApiService entityRoleHeadApiService => ServiceProvider.GetService<EntityRoleHeadApiService>();

        #endregion

        #region 公开方法

    
        /// <summary>
        /// 更新
        /// </summary>
        /// <param name="dtos">模型数据集</param>
        /// <returns>json操作结果</returns>
        [HttpPost, ModuleInfo, DependOnFunction(nameof(Read)), UnitOfWork]
        [Description("更新")]
        public override async Task<AjaxResult> Update(AUTH_ENTITY_RULE_CONInputDto[] dtos)
        {
            // A null array throws before any update runs.
            Check.NotNull(dtos, nameof(dtos));

            async Task UpdateOperations(AUTH_ENTITY_RULE_CONInputDto dto, AUTH_ENTITY_RULE_CON entity)
            {
                // Assignments are rebuilt only when the JSON text differs, so edits to other rule
                // fields leave existing records untouched. The comparison is an exact string
                // match, so an edit that only changes whitespace also triggers a rebuild.
                if (entity.FILTERGROUPJSON != dto.FILTERGROUPJSON)
                {
                    // 该规则被分配时对应的分配角色
                    List<AUTH_ENTITYROLE_HEAD> roleHeads = AUTH_ENTITYROLE_HEADRepository.QueryAsNoTracking(p => p.RULE_CODE == dto.Id).ToList();
                    // Heads are handled one at a time, and each head's old records are deleted
                    // before its new ones are created.
                    foreach (var item in roleHeads)
                    {
                        await entityRoleHeadApiService.deleteEntityRole(item);
                        // The incoming JSON is passed explicitly, so the rebuilt records use the
                        // new filter whatever the rule table currently holds. Passing null for the
                        // entity ids makes the helper reload them from the head's group lines.
                        await entityRoleHeadApiService.createEntityRole(item, dto.FILTERGROUPJSON, null);
                    }
                }
            }
            // UpdateAsync is given UpdateOperations as its callback, which receives both the
            // incoming dto and the stored entity; the stored entity's FILTERGROUPJSON is the one
            // compared above.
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
            // A null id array throws before any lookup.
            Check.NotNull(ids, nameof(ids));
            async Task DeleteOperations(AUTH_ENTITY_RULE_CON entity)
            {
                // The check looks for any entity-role record whose ENTITY_RULE_CODE equals this
                // rule's Id. It goes through DataAuthManager's records, not through the assignment
                // heads.
                if (await dataAuthManager.CheckEntityRoleExists(p => p.ENTITY_RULE_CODE == entity.Id))
                {
                    // The exception is raised from the delete callback, and its message carries
                    // the rule's RULE_DESC.
                    throw new Exception($"数据权限表存在规则为{entity.RULE_DESC}的记录，不能删除！");
                }
            }
            return (await Repository.DeleteAsync(ids, DeleteOperations)).ToAjaxResult();
        }

        #endregion
    }
}
