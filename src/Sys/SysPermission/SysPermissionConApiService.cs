/*
 * Maintains business permission configuration headers with their detail lines, and announces cache
 * refreshes on the event bus after successful writes. Create and update handle the submitted
 * headers one at a time. Each header is written through the base repository, its key is copied
 * onto its detail lines, and those lines are written through a second repository. The first Error
 * result stops the loop. Write callbacks collect cache items into one event object, published once
 * at the end only when the final result succeeded and items exist. Delete removes lines, headers
 * and permission values, collecting reset items for each caption first.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;

using JalleLor.Core;
using JalleLor.Sys.SysPermission.Dtos;
using JalleLor.System.SysPermission;

using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;

using OSharp.AspNetCore.Mvc.Filters;
using OSharp.AspNetCore.UI;
using OSharp.Authorization.Modules;
using OSharp.Data;
using OSharp.Entity;
using OSharp.EventBuses;
using OSharp.Filter;

using Entities = JalleLor.Sys.SysPermission.Entities;

namespace JalleLor.Application.Sys.SysPermission
{
    /// <summary>
    /// 系统管理-业务权限配置应用服务
    /// </summary>
    [ModuleInfo(Position = "SysPermission", PositionName = "权限管理模块")]
    [Description("系统管理-业务权限配置")]
    public class SysPermissionConApiService :
        SystemApiService<Entities.SYS_PERMISSION_CON, SYS_PERMISSION_CONInputDto, SYS_PERMISSION_CONOutputDto, string>
    {
        private readonly IEventBus _eventBus;
        /// <summary>
        /// 初始化一个<see cref="SysPermissionConApiService"/>类型的新实例
        /// </summary>
        public SysPermissionConApiService(IServiceProvider provider, IEventBus eventBus)
            : base(provider)
        {
            _eventBus = eventBus;
        }

        /// <summary>
        /// Resolved from the service provider on every access rather than injected; GetService
        /// returns null when no repository for the line entity is registered.
        /// </summary>
        protected IRepository<Entities.SYS_PERMISSION_CONLINE, int> SYS_PERMISSION_CONLINERepository => ServiceProvider.GetService<IRepository<Entities.SYS_PERMISSION_CONLINE, int>>();

        /// <summary>
        /// 读取列表
        /// </summary>
        [HttpPost]
        [ModuleInfo]
        [DependOnFunction(nameof(ICrudApiService.Get))]
        [DependOnFunction(nameof(ICrudApiService.CheckExists))]
        [DependOnFunction(nameof(ICrudApiService.Read), Controller = "SysPermissionConLine")]
        [Description("读取列表")]
        public override PageData<SYS_PERMISSION_CONOutputDto> Read(PageRequest request)
        {
            // Only the attributes differ from the base method: reading here also depends on Get,
            // CheckExists and the line controller's Read.
            return base.Read(request);
        }

        /// <summary>
        /// 新增业务权限配置
        /// </summary>		
        [HttpPost]
        [ModuleInfo]
        [UnitOfWork]
        [DependOnFunction(nameof(Read))]
        [DependOnFunction(nameof(ICrudApiService.Create), Controller = "SysPermissionConLine")]
        [Description("新增业务权限配置")]
        public virtual AjaxResult CreateConConLine(SysPermissionConInputDto[] dtos)
        {
            Check.NotNull(dtos, nameof(dtos));

            // Starts as Error, so an empty array skips the loop, is not turned into Success,
            // publishes nothing and reports an error.
            OperationResult result = new OperationResult() { ResultType = OperationResultType.Error };
            // One event object gathers the cache items of every header written in this call.
            var eventData = new BusinessAuthCacheRefreshEventData();
            foreach (var data in dtos)
            {
                //将部分字段转大写
                data.TABLE_CODE = data.TABLE_CODE?.ToUpper();
                // Uppercasing happens before Insert, so both the stored caption and the P_ACCESS
                // of the cache items get the uppercased value; a null caption stays null.
                data.CON_CAPTION = data.CON_CAPTION?.ToUpper();

                // Each header is wrapped in a one-element array so it is inserted alone and its
                // key can be read back from the same object for its lines.
                var datas = new[] { data };
                result = Repository.Insert(datas, dto =>
                {
                    // Every inserted header records two items keyed by its caption: Stop_Flag
                    // under BusinessAuthState and APPLYALL_FLAG, with null counted as 0, under
                    // BusinessAuthApplyAll.
                    eventData.BusinessAuthConItems.Add(new BusinessAuthCacheItem() { P_MASTER = "BusinessAuthState", P_MASTERKEY = dto.Stop_Flag, P_ACCESS = dto.CON_CAPTION, Operation = OSharp.Authorization.BusinessAuthOperation.Update });
                    eventData.BusinessAuthConItems.Add(new BusinessAuthCacheItem() { P_MASTER = "BusinessAuthApplyAll", P_MASTERKEY = dto.APPLYALL_FLAG ?? 0, P_ACCESS = dto.CON_CAPTION, Operation = OSharp.Authorization.BusinessAuthOperation.Update });
                });

                //明细
                if (result.ResultType == OperationResultType.Error)
                    break;
                //明细关联赋值
                foreach (var line in data.items)
                {
                    // Any Id sent with a line is discarded by resetting it to 0.
                    line.Id = 0;
                    // The header key is read from the dto after Insert has run on it and written
                    // into each line's CON_CODE.
                    line.CON_CODE = datas.FirstOrDefault()!.Id;//新增返回的id 与 行对象的id 一致 
                }
                // result now holds only the line insert's outcome; the header's outcome survives
                // only when it was an Error and the loop stopped.
                result = SYS_PERMISSION_CONLINERepository.Insert(data.items.ToArray());

                if (result.ResultType == OperationResultType.Error)
                    break;
            }
            // A NoChanged outcome from the last step is reported as Success with the number of
            // submitted headers, e.g. three headers give "3个信息添加成功".
            if (result.ResultType == OperationResultType.NoChanged)
                result = new OperationResult(OperationResultType.Success, $"{dtos.Length}个信息添加成功");
            //发布缓存刷新
            if (result.Succeeded && eventData.HasData()) _eventBus.Publish(eventData);
            return result.ToAjaxResult();
        }

        /// <summary>
        /// 更新业务权限配置
        /// </summary>		
        [HttpPost]
        [ModuleInfo]
        [UnitOfWork]
        [DependOnFunction(nameof(Read))]
        [DependOnFunction(nameof(ICrudApiService.Update), Controller = "SysPermissionConLine")]
        [Description("更新业务权限配置")]
        public virtual AjaxResult UpdateConConLine(SysPermissionConInputDto[] dtos)
        {
            Check.NotNull(dtos, nameof(dtos));

            // As in create, an empty array ends as an Error with nothing published.
            OperationResult result = new OperationResult() { ResultType = OperationResultType.Error };
            var eventData = new BusinessAuthCacheRefreshEventData();
            foreach (var data in dtos)
            {
                // A header without a key ends the loop with an Error result and this message, also
                // after earlier headers were updated.
                if (string.IsNullOrEmpty(data.Id))
                {
                    result = new OperationResult(OperationResultType.Error, "权限配置主表的主键参数不能为空");
                    break;
                }
                //将部分字段转大写
                data.TABLE_CODE = data.TABLE_CODE?.ToUpper();
                data.CON_CAPTION = data.CON_CAPTION?.ToUpper();

                var datas = new[] { data };
                // The callback receives the submitted dto as a and the corresponding entity as
                // entity.
                result = Repository.Update(datas, (a, entity) =>
                {
                    // When the captions differ, the entity's caption first gets reset items, -1
                    // for state and 0 for apply-all, and then the dto's caption gets its current
                    // values; an unchanged caption records only the two current items.
                    if (a.CON_CAPTION != entity.CON_CAPTION)
                    {
                        eventData.BusinessAuthConItems.Add(new BusinessAuthCacheItem() { P_MASTER = "BusinessAuthState", P_MASTERKEY = -1, P_ACCESS = entity.CON_CAPTION, Operation = OSharp.Authorization.BusinessAuthOperation.Update });
                        eventData.BusinessAuthConItems.Add(new BusinessAuthCacheItem() { P_MASTER = "BusinessAuthApplyAll", P_MASTERKEY = 0, P_ACCESS = entity.CON_CAPTION, Operation = OSharp.Authorization.BusinessAuthOperation.Update });
                    }

                    eventData.BusinessAuthConItems.Add(new BusinessAuthCacheItem() { P_MASTER = "BusinessAuthState", P_MASTERKEY = a.Stop_Flag, P_ACCESS = a.CON_CAPTION, Operation = OSharp.Authorization.BusinessAuthOperation.Update });
                    eventData.BusinessAuthConItems.Add(new BusinessAuthCacheItem() { P_MASTER = "BusinessAuthApplyAll", P_MASTERKEY = a.APPLYALL_FLAG ?? 0, P_ACCESS = a.CON_CAPTION, Operation = OSharp.Authorization.BusinessAuthOperation.Update });

                });

                //明细
                if (result.ResultType == OperationResultType.Error)
                    break;
                //删除原有明细
                SYS_PERMISSION_CONLINERepository.DeleteBatch(p => p.CON_CODE == data.Id);

                //明细关联赋值
                foreach (var line in data.items)
                {
                    // Lines are replaced rather than merged: all lines of this header were deleted
                    // just above, and the submitted ones are inserted as new rows with Id 0.
                    line.Id = 0;
                    line.CON_CODE = datas.FirstOrDefault()!.Id;//主键 与 行对象的id 一致             
                }
                result = SYS_PERMISSION_CONLINERepository.Insert(data.items.ToArray());

                if (result.ResultType == OperationResultType.Error)
                    break;
            }
            // e.g. two headers give "2个信息更新成功".
            if (result.ResultType == OperationResultType.NoChanged)
                result = new OperationResult(OperationResultType.Success, $"{dtos.Length}个信息更新成功");
            //发布缓存刷新
            if (result.Succeeded && eventData.HasData()) _eventBus.Publish(eventData);
            return result.ToAjaxResult();
        }

        /// <summary>
        /// 读取非分页列表
        /// </summary>
        [HttpPost]
        [ModuleInfo]
        [Description("读取非分页列表")]
        public virtual AjaxResult ReadAll(PageRequest request)
        {
            // The request is passed by ref, so CheckPageRequest can adjust it before the outputs
            // are fetched.
            CheckPageRequest(ref request);
            var outputs = GetOutputs(request);
            // Content carries the number of returned rows as text and Data the rows themselves.
            return new AjaxResult()
            {
                Type = AjaxResultType.Success,
                Content = outputs.Count().ToString(),
                Data = outputs
            };
        }


        /// <summary>
        /// 删除
        /// </summary>
        [HttpPost]
        [ModuleInfo]
        [UnitOfWork]
        [DependOnFunction(nameof(Read))]
        [DependOnFunction(nameof(ICrudApiService.Delete), Controller = "SysPermissionConLine")]
        [DependOnFunction(nameof(ICrudApiService.Delete), Controller = "SysPermissionVal")]
        [Description("删除")]
        public override async Task<AjaxResult> Delete(string[] ids)
        {
            // Cache items are collected before anything is deleted, from headers that still exist.
            var eventData = new BusinessAuthCacheRefreshEventData();

            //删除子表
            SYS_PERMISSION_CONLINERepository.DeleteBatch(a => ids.Any(p => p == a.CON_CODE));

            // Headers are read untracked before their deletion because their captions feed the
            // cache items and the entities feed the value cleanup below; ids with no header add
            // nothing.
            Entities.SYS_PERMISSION_CON[] entitys = Repository.QueryAsNoTracking().Where(p => ids.Contains(p.Id)).ToArray();
            foreach (var en in entitys)
            {
                // Each deleted caption is reset with state key -1 and apply-all key 0, the same
                // values update uses for a replaced caption.
                eventData.BusinessAuthConItems.Add(new BusinessAuthCacheItem() { P_MASTER = "BusinessAuthState", P_MASTERKEY = -1, P_ACCESS = en.CON_CAPTION, Operation = OSharp.Authorization.BusinessAuthOperation.Update });
                eventData.BusinessAuthConItems.Add(new BusinessAuthCacheItem() { P_MASTER = "BusinessAuthApplyAll", P_MASTERKEY = 0, P_ACCESS = en.CON_CAPTION, Operation = OSharp.Authorization.BusinessAuthOperation.Update });
            }
            // Order is lines first, then headers, then permission values.
            var result = await Repository.DeleteAsync(ids);

            //删除权限值
            var conValService = ServiceProvider.GetService<SysPermissionValApiService>();
            // Values are removed by the loaded header entities, after the header delete and
            // regardless of its result.
            await conValService.DeleteByCon(entitys!);

            //发布缓存刷新
            if (result.Succeeded && eventData.HasData()) _eventBus.Publish(eventData);
            return result.ToAjaxResult();
        }
    }
}
