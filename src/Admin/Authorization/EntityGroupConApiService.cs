/*
 * Admin API for entity group configurations. The base service handles the group headers, and the
 * detail lines (conlines) are linked to a header by a GROUP_CODE equal to its Id. Update copies
 * the header description and caption into each matching line. Delete refuses any group that a
 * data-auth entity role still references, then removes that group's lines. SaveConline replaces a
 * group's lines from a comma-separated entity list, then deletes and recreates the entity roles of
 * every role head in that group. Collaborators are resolved from ServiceProvider on each property
 * access.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using JalleLor.Admin.Authorization.Dtos;
using JalleLor.Admin.Authorization.Entities;

using JalleLor.Authorization.Entities;

using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using System.ComponentModel;

using OSharp.AspNetCore.Mvc.Filters;
using OSharp.AspNetCore.UI;
using OSharp.Authorization.Modules;
using OSharp.Data;
using OSharp.Entity;
using OSharp.Filter;

namespace JalleLor.Application.Admin.Authorization
{
    /// <summary>
    /// 授权关键模块：实体分组配置服务接口实现
    /// </summary>
    [Description("授权-实体分组配置")]
    [ModuleInfo(Position = "Auth", PositionName = "权限授权模块", Order = 6)]
    public class EntityGroupConApiService: AdminBaseApiService<AUTH_ENTITY_GROUP_CON, AUTH_ENTITY_GROUP_CONInputDto, AUTH_ENTITY_GROUP_CONOutputDto, string>
    {
        /// <summary>
        /// Each access asks ServiceProvider again; Delete uses it to test whether any entity role
        /// still points at a group.
        /// </summary>
        protected JalleLor.Authorization.DataAuthManager dataAuthManager
        {
            get { return ServiceProvider.GetService<JalleLor.Authorization.DataAuthManager>(); }
        }

        /// <summary>
        /// Resolved on each access; SaveConline uses it to delete and recreate the entity roles of
        /// each role head.
        /// </summary>
        protected EntityRoleHeadApiService entityRoleHeadApiService
        {
            get { return ServiceProvider.GetService<EntityRoleHeadApiService>(); }
        }

        /// <summary>
        /// SaveConline reads it to find the role heads whose GROUP_CODE matches the saved group.
        /// </summary>
        protected IRepository<AUTH_ENTITYROLE_HEAD, string> AUTH_ENTITYROLE_HEADRepository
        {
            get { return ServiceProvider.GetService<IRepository<AUTH_ENTITYROLE_HEAD, string>>(); }
        }

        /// <summary>
        /// Detail lines of a group; a line's GROUP_CODE holds the Id of its header.
        /// </summary>
        protected IRepository<AUTH_ENTITY_GROUP_CONLINE, string> conlineRepository
        {
            get { return ServiceProvider.GetService<IRepository<AUTH_ENTITY_GROUP_CONLINE, string>>(); }
        }

        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="provider"></param>
        public EntityGroupConApiService(IServiceProvider provider)
            :base(provider)
        { }

        /// <summary>
        /// 获取列表操作，以分页方式获取筛选的结果
        /// </summary>
        /// <param name="request">分页请求</param>
        /// <returns></returns>
        [HttpPost]
        [ModuleInfo]
        [DependOnFunction(nameof(Get))]
        [DependOnFunction(nameof(CheckExists))]
        [DependOnFunction(nameof(ReadConline))]
        [Description("读取列表")]
        public override PageData<AUTH_ENTITY_GROUP_CONOutputDto> Read(PageRequest request)
        {
            return base.Read(request);
        }

        /// <summary>
        /// 更新数据实体集合操作
        /// 用于批量更新数据集合
        /// </summary>
        /// <param name="dtos"></param>
        /// <returns></returns>
        [HttpPost]
        [ModuleInfo]
        [DependOnFunction(nameof(Read))]
        [DependOnFunction(nameof(ReadConline))]
        [DependOnFunction(nameof(SaveConline))]
        [UnitOfWork]
        [Description("更新")]
        public override async Task<AjaxResult> Update(AUTH_ENTITY_GROUP_CONInputDto[] dtos)
        {
            Check.NotNull(dtos, nameof(dtos));

            // Headers are written first; the returned result comes from this call only, not from
            // the line updates that follow.
            var result = Repository.Update(dtos);

            foreach (var item in dtos)
            {
                // The lines are read without tracking, so the edits below are stored only through
                // the explicit Update call after the loop.
                var conlines = conlineRepository.QueryAsNoTracking(c => c.GROUP_CODE == item.Id).ToArray();
                foreach (var conline in conlines)
                {
                    // Each line keeps its own copy of the header's description and caption, so
                    // they are refreshed here; a group with no lines passes an empty array to
                    // Update.
                    conline.GROUP_DESC = item.GROUP_DESC;
                    conline.GROUP_CAPTION = item.GROUP_CAPTION;
                }
                conlineRepository.Update(conlines);
            }

            return result.ToAjaxResult();
        }

        /// <summary>
        /// 删除数据实体操作
        /// 根据传入已存在实体主键编号集合，批量删除实体
        /// </summary>
        /// <param name="ids">要删除的实体</param>
        /// <returns></returns>
        [HttpPost]
        [ModuleInfo]
        [DependOnFunction(nameof(Read))]
        [UnitOfWork]
        [Description("删除")]
        public override async Task<AjaxResult> Delete(string[] ids)
        {
            Check.NotNull(ids, nameof(ids));

            //如果存在其他表依赖此列表，则不能删除
            var result = await Repository.DeleteAsync(ids, async entity =>
            {
                // The check runs for each entity before it is removed. For ids ["A","B"] where an
                // entity role uses group B, the throw aborts the delete with a message naming B's
                // GROUP_DESC.
                if (await dataAuthManager.CheckEntityRoleExists(p => p.ENTITY_GROUP_CODE == entity.Id))
                {
                    throw new Exception("数据权限表存在分组为" + entity.GROUP_DESC + "的记录，不能删除！");
                }
            }, null);
            // This step is reached only when the delete returns without throwing; it collects the
            // lines whose GROUP_CODE matches any deleted id.
            string[] conlineids = conlineRepository.QueryAsNoTracking(c => ids.Contains(c.GROUP_CODE)).Select(c => c.Id).ToArray();
            conlineRepository.Delete(conlineids);

            return result.ToAjaxResult();
        }

        /// <summary>
        /// 读取分组配置明细数据
        /// 分页的结果
        /// </summary>
        ///<param name="group_code">查询条件分组编码</param>
        /// <returns></returns>
        [HttpPost]
        [UnitOfWork]
        [Description("读取分组配置明细数据")]
        public PageData<AUTH_ENTITY_GROUP_CONLINEOutputDto> ReadConline(string group_code)
        {
            var entities = conlineRepository.QueryAsNoTracking(c => c.GROUP_CODE == group_code);
            var outputs = entities.ToOutput<AUTH_ENTITY_GROUP_CONLINE, AUTH_ENTITY_GROUP_CONLINEOutputDto>(false);

            // No paging is applied: Rows holds every line of the group, and Total counts them by
            // enumerating outputs.
            return new PageData<AUTH_ENTITY_GROUP_CONLINEOutputDto>
            {
                Rows = outputs,
                Total = outputs.Count()
            };
        }

        /// <summary>
        /// 保存分组配置明细数据
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        [HttpPost]
        [UnitOfWork]
        [Description("保存分组配置明细数据")]
        public async Task<AjaxResult> SaveConline(AUTH_ENTITY_GROUP_CONLINEInputDto dto)
        {
            AjaxResult ajax = new AjaxResult();
            // The result starts as Error and becomes Success only after every step finishes; an
            // exception leaves the method without returning it.
            ajax.Type = AjaxResultType.Error;
            // 删除原分组对应所有数据
            conlineRepository.DeleteBatch(c => c.GROUP_CODE == dto.GROUP_CODE);

            // 添加新分组对应所有数据
            var entityIds = dto.ENTITYID.Split(",", StringSplitOptions.RemoveEmptyEntries);
            // Empty entries are dropped, so ENTITYID "E1,,E2" gives ["E1","E2"]. Each id becomes
            // one new line carrying the group's code, caption and description; repeated ids are
            // kept.
            var entitys = new List<AUTH_ENTITY_GROUP_CONLINEInputDto>();
            foreach (var item in entityIds)
            {
                entitys.Add(new AUTH_ENTITY_GROUP_CONLINEInputDto()
                {
                    GROUP_CODE = dto.GROUP_CODE,
                    GROUP_CAPTION = dto.GROUP_CAPTION,
                    GROUP_DESC = dto.GROUP_DESC,
                    ENTITYID = item
                });
            }
            // The insert follows the batch delete, so the group's lines are fully replaced; an
            // empty id list leaves the group with no lines.
            conlineRepository.Insert(entitys);
            var heads = AUTH_ENTITYROLE_HEADRepository
                .QueryAsNoTracking(p => p.GROUP_CODE == dto.GROUP_CODE)
                .ToList();
            // The heads are handled one at a time, and for each one deletion is awaited before
            // creation. The roles are then rebuilt from the new entity id list, so they follow the
            // saved configuration.
            foreach (var head in heads)
            {
                await entityRoleHeadApiService.deleteEntityRole(head);
                await entityRoleHeadApiService.createEntityRole(head, null, entityIds.ToList());
            }
            ajax.Type = AjaxResultType.Success;
            ajax.Message = "配置成功";
            return ajax;
        }
    }
}
