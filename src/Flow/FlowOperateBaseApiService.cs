/*
 * Provides generic web API actions that keep a table's records in step with instances in an
 * external workflow engine reached through workFlowService. Each action loads the record from
 * Repository, calls the engine (Launch, Approval, Return, Cancel, Revoke or Delete), and then
 * writes the returned node name and status fields back to the record. When the engine step
 * succeeds but the record cannot be saved, the actions try to undo the engine side: they revoke
 * the step, or delete work instances that no stored row refers to. Optional before and after
 * callbacks let subclasses add checks, and an after callback takes over saving the record. Errors
 * are caught and returned as error AjaxResults instead of being thrown to the caller.
 */
using JalleLor.Core;
using JalleLor.Flow;
using JalleLor.Framework.Dapper;
using JalleLor.Framework.WorkFlow;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using OSharp.AspNetCore.Mvc.Filters;
using OSharp.AspNetCore.UI;
using OSharp.Authorization;
using OSharp.Authorization.Modules;
using OSharp.Data;
using OSharp.Extensions;
using OSharp.Entity;
using OSharp.Exceptions;
using OSharp.Identity;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using OSharp.Filter;
using System.Threading.Tasks;

namespace JalleLor.Application.Flow
{
    /// <summary>
    /// 工作流形式业务接口服务基类
    /// </summary>
    /// <typeparam name="TEntity">实体类型</typeparam>
    /// <typeparam name="TInputDto">输入DTO类型</typeparam>
    /// <typeparam name="TOutputDto">输出DTO类型</typeparam>
    /// <typeparam name="TKey">实体主键类型</typeparam>
    public abstract class FlowOperateBaseApiService<TEntity,TInputDto, TOutputDto,TKey>: FlowApiService<TEntity, TInputDto, TOutputDto, TKey>,IFlowOperate<TEntity,TKey>
        where TEntity:  FlowBaseEntity<TKey>, new()
        where TInputDto: FlowBaseInputDto<TKey>
        where TOutputDto: FlowBaseOutputDto<TKey>
        where TKey:  IEquatable<TKey>
    {
        /// <summary>
        /// Passes the provider to the base service, which supplies Repository, workFlowService,
        /// GenerateService, User and Logger to every action below.
        /// </summary>
        public FlowOperateBaseApiService(IServiceProvider provider)
            : base(provider)
        {
        }
        /// <summary>
        /// Only delegates to the base Read, so that this endpoint carries the POST, module and
        /// description attributes of the workflow actions.
        /// </summary>
        [HttpPost]
        [ModuleInfo]
        [Description("工作流-读取列表")]
        public override PageData<TOutputDto> Read(PageRequest request)
        {
            return base.Read(request);
        }
        /// <summary>
        /// Resolved from the service provider each time it is read, so no instance is stored on
        /// this service; SaveLaunch uses it to turn TEntity into its database table name.
        /// </summary>
        public IEFConvertService efConvertService
        {
            get { return ServiceProvider.GetService<IEFConvertService>(); }
        }

        /// <summary>
        /// Delegates to the base Create; Create and Update do not call the workflow engine, so a
        /// record saved here has no WF_WORK_ID until SaveLaunch or Launch runs.
        /// </summary>
        [HttpPost]
        [ModuleInfo]
        [UnitOfWork]
        [Description("工作流-新增")]
        public override async Task<AjaxResult> Create(TInputDto[] dto)
        {
            return await base.Create(dto);
        }

        /// <summary>
        /// Delegates to the base Update; workflow status fields come through unchanged from the
        /// DTOs, and nothing here syncs them with the engine.
        /// </summary>
        [HttpPost]
        [ModuleInfo]
        [UnitOfWork]
        [Description("工作流-修改")]
        public override async Task<AjaxResult> Update(TInputDto[] dto)
        {
            return await base.Update(dto);
        }

        /// <summary>
        /// Deletes rows by key and hands DeleteAfterAction to the repository, so each deleted
        /// entity's work instance is also removed from the engine.
        /// </summary>
        [HttpPost]
        [ModuleInfo]
        [UnitOfWork]
        [Description("工作流-删除")]
        public override async Task<AjaxResult> Delete(TKey[] ids)
        {
            // A null ids array fails here, before any repository call.
            Check.NotNull(ids, nameof(ids));
            return (await Repository.DeleteAsync(ids, DeleteAfterAction)).ToAjaxResult();
        }
        /// <summary>
        /// Takes one deleted entity and asks the engine to delete its work instance as the current
        /// user. Engine failures are only logged and never thrown, so the row deletion stands even
        /// when the engine keeps its instance.
        /// </summary>
        private Task DeleteAfterAction(TEntity entity)
        {
         
            // Passes a one-item list, so the engine's reply list is read as the outcome for this
            // single work ID.
            AjaxResult<List<string>> resultWorkflowDel = workFlowService.Delete(User.Identity.GetUserName(), new List<string>{ entity.WF_WORK_ID });
            // A failed call logs the engine's Content message.
            if (!resultWorkflowDel.Succeeded())
            {
                Logger.LogError("流程删除失败。" + resultWorkflowDel.Content);
            }
            else if (resultWorkflowDel.Data != null)
            {
                // A successful call can still report per-item failures: any returned message other
                // than the exact text "删除成功" is treated as a failure and all messages are logged
                // joined by "；".
                if (resultWorkflowDel.Data.Any(p => p != "删除成功"))
                {
                    Logger.LogError("流程删除失败。" + string.Join("；", resultWorkflowDel.Data));
                }
            }
            // Returns an already completed task, since nothing in this method is awaited.
            return Task.FromResult(0);
        }
        /// <summary>
        /// 工作流-保存并发起
        /// </summary>
        /// <param name="dto"></param>
        /// <param name="afterLaunchAction">启动工作流后执行步骤</param>
        /// <returns></returns>
        [HttpPost]
        [ModuleInfo]
        [UnitOfWork]
        [Description("工作流-保存并发起")]
        public virtual async Task<AjaxResult<WorkFlowNode>> SaveLaunch(TInputDto dto,  Func<TKey,TInputDto,WorkFlowNode, Task> afterLaunchAction = null)
        {
            // Saves a record and starts or resubmits its workflow in one call; it returns the
            // engine's node result or an error AjaxResult carrying the exception message.
            Check.NotNull(dto, nameof(dto));
            try
            {
                // Stays empty unless the record is new; it then holds the generated key, used in
                // the default title and as the new Id.
                string workTableNumber = "";
                AjaxResult<WorkFlowNode> resultWorkflow = null;
                string executor = User.Identity.GetUserName();
                // A null Id means a new record: a key is generated from the table name and a fresh
                // workflow is launched before anything is inserted.
                if (dto.Id == null)
                {
                    string table = efConvertService.GetTableName<TEntity>();
                    // Builds the key from the entity's table name; an empty result aborts before
                    // the engine is called, so no work instance is created.
                    workTableNumber = GenerateService.GetTableNumber(table, "");
                    if (string.IsNullOrEmpty(workTableNumber))
                    {
                        throw new OsharpException($"未能生成主键值(数据库表名[{table}])，请检查主键生成规则。");
                    }
                    // The ?? binds looser than +, so the default title is the flow name followed
                    // by the bracketed key, e.g. name "Leave" and key "L0007" give "Leave[L0007]"
                    // when WF_TITLE is null.
                    var proc = new WorkFlowInput
                    {
                        Flow_NO = dto.WF_FK_FLOW,
                        Executor = executor,
                        Flow_Title = dto.WF_TITLE ?? dto.WF_FLOWNAME + "[" + workTableNumber + "]",
                        Condition = dto.WF_CONDITION
                    };
                    resultWorkflow = workFlowService.Launch(proc);
                }
                else
                {
                    // An existing record that already has a work ID is resubmitted as an approval
                    // step on that instance, with opinion "重新发起", instead of starting a new one.
                    var entity = Repository.GetFirst(c => c.Id.Equals(dto.Id));
                    if (entity != null && !string.IsNullOrEmpty(entity.WF_WORK_ID))
                    {
                        //重新提交审批
                        var proc = new WorkFlowInput
                        {
                            Executor = User.Identity.GetUserName(),
                            Work_ID = entity.WF_WORK_ID,
                            Flow_Title = dto.WF_TITLE ?? $"{entity.WF_FLOWNAME}[{entity.Id}]",
                            Condition = dto.WF_CONDITION,
                            Opinion = "重新发起"
                        };
                        // Resubmission sends no Flow_NO, so the flow stays the one bound to the
                        // existing work ID; the stored WF_FLOWNAME and Id make the default title.
                        resultWorkflow = workFlowService.Approval(proc);
                    }
                    else
                    {
                        // An existing record with no work ID, or an Id with no matching row, gets
                        // a fresh launch titled from the DTO's own flow name and Id.
                        var proc = new WorkFlowInput
                        {
                            Flow_NO = dto.WF_FK_FLOW,
                            Executor = executor,
                            Flow_Title = dto.WF_TITLE ?? dto.WF_FLOWNAME + "[" + dto.Id + "]",
                            Condition = dto.WF_CONDITION
                        };
                        resultWorkflow = workFlowService.Launch(proc);
                    }
                }
                // On success the DTO carries the engine's work ID and node name, the Running
                // state, and the current user and time as the launcher, ready for the insert or
                // update below.
                if (resultWorkflow.Succeeded())
                {
                    dto.WF_WORK_ID = resultWorkflow.Data.WorkID.ToString();
                    dto.WF_NODENAME = resultWorkflow.Data.NodeName;
                    dto.WF_DATA_STATE = ((int)FlowStatus.Running).ToString();
                    // The user id claim is converted to int; a non-numeric value throws here and
                    // leads to the catch block after the engine instance exists.
                    dto.LAUNCH_USER_ID = Convert.ToInt32(User.Identity.GetUserId());
                    dto.LAUNCH_USER = User.Identity.GetUserName();
                    dto.LAUNCH_TIME = DateTime.Now;
                }
                else
                {
                    // An engine failure is turned into an exception so the catch block builds the
                    // error result from its Content.
                    throw new OsharpException(resultWorkflow.Content);
                }
                // When a callback is given it replaces the insert or update below, so it must save
                // the DTO itself; it gets the key as its first argument because dto.Id is still
                // null there for a new record.
                if (afterLaunchAction != null)
                {
                    await afterLaunchAction(dto.Id == null ? workTableNumber.CastTo<TKey>() : dto.Id, dto,resultWorkflow.Data);
                }
                else
                {
                    // Starts as Error so that an error is reported if neither branch sets a
                    // result.
                    var result = new OperationResult { ResultType = OperationResultType.Error };
                    if (dto.Id == null)
                    {
                        // The generated key string is cast to TKey only now, after the engine
                        // launch has succeeded.
                        dto.Id = workTableNumber.CastTo<TKey>();
                        result = await Repository.InsertAsync(new[] { dto });
                    }
                    else
                    {
                        result = await Repository.UpdateAsync(new[] { dto });
                    }
                    // A failed insert or update throws, which sends control to the catch block
                    // that removes the just-created engine instance.
                    if (result.ResultType == OperationResultType.Error)
                    {
                        throw new OsharpException("数据操作失败！" + result.Message);
                    }
                }
                return resultWorkflow;
            }
            catch (Exception ex)
            {
                // Cleanup deletes the engine instance only if the DTO has a work ID that no stored
                // row uses yet. A resubmitted record whose row already holds the ID keeps its
                // instance.
                if(!string.IsNullOrWhiteSpace(dto.WF_WORK_ID) && !Repository.CheckExists(c => c.WF_WORK_ID == dto.WF_WORK_ID))
                {
                    workFlowService.Delete(User.Identity.GetUserName(), new List<string> { dto.WF_WORK_ID });

                }
                return new AjaxResult<WorkFlowNode>(ex.Message ?? "", AjaxResultType.Error);
            }
        }

        /// <summary>
        /// 工作流-流程发起
        /// </summary>
        /// <param name="ids">流程主键数组</param>
        /// <param name="beforeLaunchAction">发起前执行动作</param>
        /// <param name="afterLaunchAction">发起后执行动作</param>
        /// <returns></returns>
        [HttpPost]
        [ModuleInfo]
        [UnitOfWork]
        [Description("工作流-流程发起")]
        public virtual async Task<AjaxResult> Launch(TKey[] ids,  Func<TKey[],List<TEntity>, Task> beforeLaunchAction = null,  Func<TKey[], List<TEntity>, Task> afterLaunchAction = null)
        {
            // Launches the workflow for several stored records; processing stops at the first
            // engine failure, and the whole call then returns an error.
            Check.NotNull(ids, nameof(ids));
            List<TEntity> entities = null;
            var suc = new List<string>();
            try
            {
                // Loaded without tracking, so the status changes made in the loop reach the
                // database only through the UpdateAsync call or the after callback.
                entities = Repository.QueryAsNoTracking(c => ids.Contains(c.Id)).ToList();
                // Ids that match no rows, including an empty array, end as the error "暂无可操作的数据！"
                // via the catch block.
                if (entities == null || entities.Count < 1)
                {
                    throw new OsharpException("暂无可操作的数据！");
                }
                // The before callback sees all loaded entities before any engine call; an
                // exception from it aborts the batch with no instances created.
                if (beforeLaunchAction != null)
                {
                    await beforeLaunchAction(ids, entities);
                }
                foreach (var flowEntity in entities)
                {
                    AjaxResult<WorkFlowNode> resultWorkflow = new AjaxResult<WorkFlowNode>();

                    // An entity with no work ID is launched fresh; one with a work ID is
                    // resubmitted as an approval with opinion "重新发起", as in SaveLaunch.
                    if (string.IsNullOrEmpty(flowEntity.WF_WORK_ID))
                    {
                        //首次提交审批
                        var proc = new WorkFlowInput
                        {
                            Flow_NO = flowEntity.WF_FK_FLOW,
                            Executor = User.Identity.GetUserName(),
                            Flow_Title = flowEntity.WF_TITLE??$"{flowEntity.WF_FLOWNAME}[{flowEntity.Id}]",
                            Condition = flowEntity.WF_CONDITION
                        }; 
                        resultWorkflow = workFlowService.Launch(proc);
                    }
                    else
                    {
                       
                        //重新提交审批
                        var proc = new WorkFlowInput
                        {
                            Executor = User.Identity.GetUserName(),
                            Work_ID = flowEntity.WF_WORK_ID,
                            Flow_Title = flowEntity.WF_TITLE ?? $"{flowEntity.WF_FLOWNAME}[{flowEntity.Id}]",
                            Condition = flowEntity.WF_CONDITION,
                            Opinion = "重新发起"
                        };
                        resultWorkflow = workFlowService.Approval(proc);
                    }
                
                    // Each success stamps the entity in memory and adds the engine's message to
                    // suc, which is returned as the data of the success result.
                    if (resultWorkflow.Succeeded())
                    {
                        flowEntity.WF_WORK_ID = resultWorkflow.Data.WorkID.ToString();
                        flowEntity.WF_NODENAME = resultWorkflow.Data.NodeName;
                        flowEntity.WF_DATA_STATE = ((int)FlowStatus.Running).ToString();
                        flowEntity.LAUNCH_USER_ID = Convert.ToInt32(User.Identity.GetUserId());
                        flowEntity.LAUNCH_USER = User.Identity.GetUserName();
                        flowEntity.LAUNCH_TIME = DateTime.Now;
                        suc.Add(resultWorkflow.Content);
                    }
                    else
                    {
                        // Throwing partway leaves earlier entities with engine instances; the
                        // catch block deletes those whose work ID is not yet in any stored row.
                        throw new OsharpException(resultWorkflow.Content);
                    }
                }
                // A given after callback replaces the default UpdateAsync and is responsible for
                // saving the stamped entities.
                if (afterLaunchAction != null)
                {
                    await afterLaunchAction(ids, entities);
                }
                else
                {
                    await Repository.UpdateAsync(entities.ToArray());
                }
                return new AjaxResult("操作成功", AjaxResultType.Success,suc);
            }
            catch (Exception ex)
            {
                if (entities != null)
                {
                    // Each entity is checked on its own, so resubmitted entities whose work ID is
                    // already stored keep their instances, while ones launched in this call are
                    // deleted from the engine.
                    workFlowService.Delete(User.Identity.GetUserName(), entities.Where(p => !string.IsNullOrEmpty(p.WF_WORK_ID) && !Repository.CheckExists(c => c.WF_WORK_ID == p.WF_WORK_ID)).Select(p => p.WF_WORK_ID).ToList());
                }
                return new AjaxResult(ex.Message ?? "", AjaxResultType.Error);
            }
        }

        /// <summary>
        /// 工作流-流程执行入口
        /// </summary>
        /// <param name="dto">流程信息</param>
        /// <returns></returns>
        [HttpPost]
        [ModuleInfo]
        [UnitOfWork]
        [Description("工作流-流程执行入口")]
        public virtual async Task<AjaxResult<WorkFlowNode>> Invoke(FlowInokeInputDto<TKey> dto)
        {
            // Runs one engine operation (approval, return or cancel) chosen by the text in
            // dto.Operation, then records the outcome on the entity.
            AjaxResult<WorkFlowNode> resultWorkFlow;
            try
            {
                TEntity entity = default(TEntity);
                // The record key wins; the work ID is used only when Id is null, and a missing
                // record gives an error without calling the engine.
                if (dto.Id!=null)
                {
                    entity = await Repository.GetAsync(dto.Id);
                } 
                else if(!string.IsNullOrWhiteSpace(dto.WorkID))
                {
                    entity = Repository.GetFirst(c => c.WF_WORK_ID==dto.WorkID);
                }
                if (entity == null)
                {
                    return new AjaxResult<WorkFlowNode>($"获取对象失败！", AjaxResultType.Error);
                }
                var proc = new WorkFlowInput
                {
                    Executor = User.Identity.GetUserName(),
                    Work_ID = entity.WF_WORK_ID,
                    Opinion = dto.Opinion,
                    Condition = dto.Condition,
                    ReturnFK_Node = dto.ReturnNode
                };
                // Enum.Parse throws on an unknown name, and that throw becomes an error result in
                // the catch block; a defined value other than the three handled cases gets the
                // default branch's error.
                var operationType = (FlowOperationType)Enum.Parse(typeof(FlowOperationType), dto.Operation);
                switch (operationType)
                {
                    case FlowOperationType.Approval:
                        resultWorkFlow = workFlowService.Approval(proc);
                        break;
                    case FlowOperationType.Return:
                        resultWorkFlow = workFlowService.Return(proc);
                        break;
                    case FlowOperationType.Cancel:
                        resultWorkFlow = workFlowService.Cancel(proc);
                        break;
                    default:
                        return new AjaxResult<WorkFlowNode>($"暂未找到正确的执行方法！", AjaxResultType.Error);
                }
                if (!resultWorkFlow.Succeeded())
                {
                    throw new OsharpException(resultWorkFlow.Content ?? "流程执行失败！");
                }
                else
                {

                    // Reaching an end node or cancelling closes the record: WF_FINISH_STATE
                    // becomes 1 for an end node and -1 for a cancel at a non-end node, with data
                    // state Approved or Cancel to match.
                    if (resultWorkFlow.Data.IsEndNode || operationType == FlowOperationType.Cancel)
                    {
                        entity.WF_FINISH_STATE = resultWorkFlow.Data.IsEndNode ? 1 : -1;
                        entity.WF_FINISH_OPINION = dto.Opinion;
                        entity.WF_FINISH_DATE = DateTime.Now;
                        // The finishing user is the nickname when one is set, otherwise the user
                        // name; the approval fields below use the same rule.
                        entity.WF_FINISH_USER = string.IsNullOrEmpty(User.Identity.GetNickName())
                            ? User.Identity.GetUserName()
                            : User.Identity.GetNickName();
                        entity.WF_DATA_STATE = (resultWorkFlow.Data.IsEndNode
                            ? (int)FlowStatus.Approved
                            : (int)FlowStatus.Cancel).ToString();
                    }
                    else
                    {
                        // Stores the enum's numeric value as the approval state, so it is the
                        // operation that last moved the record.
                        entity.WF_APPROVAL_STATE = (int)operationType;
                        entity.WF_APPROVAL_OPINION = dto.Opinion;
                        entity.WF_APPROVAL_DATE = DateTime.Now;
                        entity.WF_APPROVAL_USER = string.IsNullOrEmpty(User.Identity.GetNickName())
                            ? User.Identity.GetUserName()
                            : User.Identity.GetNickName();
                        // Only a return marks the data as Reject; an approval that does not reach
                        // the end node leaves WF_DATA_STATE unchanged here.
                        if (entity.WF_APPROVAL_STATE == (int)FlowOperationType.Return)

                        {
                            entity.WF_DATA_STATE = ((int)FlowStatus.Reject).ToString();
                        }
                    }
                    entity.WF_NODENAME = resultWorkFlow.Data.NodeName;
                    // UpdateAsync returns an affected-row count; below 1, the engine step is
                    // revoked and the throw turns into the error "数据提交失败！".
                    var resultUpdate = await Repository.UpdateAsync(entity);
                    if (resultUpdate < 1)
                    {
                        resultWorkFlow = workFlowService.Revoke(proc);
                        throw new OsharpException("数据提交失败！");
                    }
                }
            }
            catch (Exception ex)
            {
                return new AjaxResult<WorkFlowNode>(ex.Message ?? "", AjaxResultType.Error);
            }
            // Reached only on success, returning the engine's node result unchanged.
            return resultWorkFlow;
        }

        /// <summary>
        /// 工作流-流程审批
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [ModuleInfo]
        [UnitOfWork]
        [LoggedIn]
        [Description("工作流-流程审批")]
        public virtual async Task<AjaxResult<WorkFlowNode>> Approval(WorkFlowInput dto, Func<WorkFlowInput, TEntity, Task> beforeApprovalAction = null, Func<WorkFlowInput, TEntity, WorkFlowNode, Task> afterApprovalAction = null)
        {
            // Approves the record's current step in the engine; the record is looked up only by
            // dto.Work_ID, and only the engine-relevant fields of dto are forwarded.
            AjaxResult<WorkFlowNode> suc;
            try
            {
                TEntity entity = default(TEntity);
                if (!string.IsNullOrWhiteSpace(dto.Work_ID))
                {
                    entity = Repository.GetFirst(c => c.WF_WORK_ID==dto.Work_ID);
                }
                if (entity == null)
                {
                    return new AjaxResult<WorkFlowNode>($"获取对象失败！", AjaxResultType.Error);
                }
                if (beforeApprovalAction != null)
                {
                    // Runs before the engine call, so an exception from the callback leaves the
                    // engine untouched and becomes the returned error.
                    await beforeApprovalAction(dto, entity);
                }
                var proc = new WorkFlowInput
                {
                    Executor = User.Identity.GetUserName(),
                    Work_ID = entity.WF_WORK_ID,
                    Opinion = dto.Opinion,
                    ReturnFK_Node = dto.ReturnFK_Node,
                    Condition = dto.Condition
                };
                suc = workFlowService.Approval(proc);
                if (!suc.Succeeded())
                {
                    throw new OsharpException(suc.Content ?? "流程执行失败！");
                }
                else
                {

                    // At an end node the record is closed as finished with state 1 and Approved;
                    // otherwise approval state 1 is stored and the data state is set back to
                    // Running.
                    if (suc.Data.IsEndNode)
                    {
                        entity.WF_FINISH_STATE = 1;
                        entity.WF_FINISH_OPINION = dto.Opinion;
                        entity.WF_FINISH_DATE = DateTime.Now;
                        entity.WF_FINISH_USER = string.IsNullOrEmpty(User.Identity.GetNickName())
                            ? User.Identity.GetUserName()
                            : User.Identity.GetNickName();
                        entity.WF_DATA_STATE = ((int)FlowStatus.Approved).ToString();
                    }
                    else
                    {
                        entity.WF_APPROVAL_STATE = 1;
                        entity.WF_APPROVAL_OPINION = dto.Opinion;
                        entity.WF_APPROVAL_DATE = DateTime.Now;
                        entity.WF_APPROVAL_USER = string.IsNullOrEmpty(User.Identity.GetNickName())
                            ? User.Identity.GetUserName()
                            : User.Identity.GetNickName();
                        entity.WF_DATA_STATE = ((int)FlowStatus.Running).ToString();
                    }
                    entity.WF_NODENAME = suc.Data.NodeName;
                    // With an after callback, saving is left to it and no revoke happens here if
                    // its save fails; without one, a zero-row update revokes the approval.
                    if (afterApprovalAction != null)
                    {
                        await afterApprovalAction(dto, entity, suc.Data);
                    }
                    else
                    {
                        var resultUpdate = await Repository.UpdateAsync(entity);
                        if (resultUpdate < 1)
                        {
                            suc = workFlowService.Revoke(proc);
                            throw new OsharpException("数据提交失败！");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                return new AjaxResult<WorkFlowNode>(ex.Message ?? "", AjaxResultType.Error);
            }
            return suc;
        }

        /// <summary>
        /// 工作流-流程退回
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [ModuleInfo]
        [LoggedIn]
        [UnitOfWork]
        [Description("工作流-流程退回")]
        public virtual async Task<AjaxResult<WorkFlowNode>> Return(WorkFlowInput dto, Func<WorkFlowInput, TEntity, Task> beforeReturnAction = null, Func<WorkFlowInput, TEntity, WorkFlowNode, Task> afterFlowReturnAction = null)
        {
            // Returns the record's work instance to an earlier node and records the step as
            // approval state -1; Condition is not forwarded to the engine here, unlike in
            // Approval.
            AjaxResult<WorkFlowNode> suc;
            try
            {
                TEntity entity = default(TEntity);
                if (!string.IsNullOrWhiteSpace(dto.Work_ID))
                {
                    entity = Repository.GetFirst(c => c.WF_WORK_ID==dto.Work_ID);
                }
                if (entity == null)
                {
                    return new AjaxResult<WorkFlowNode>($"获取对象失败！", AjaxResultType.Error);
                }

                if (beforeReturnAction != null)
                {
                    await beforeReturnAction(dto, entity);
                }
                var proc = new WorkFlowInput
                {
                    Executor = User.Identity.GetUserName(),
                    Work_ID = entity.WF_WORK_ID,
                    Opinion = dto.Opinion,
                    ReturnFK_Node = dto.ReturnFK_Node
                };
                suc = workFlowService.Return(proc);
                if (!suc.Succeeded())
                {
                    throw new OsharpException(suc.Content ?? "流程执行失败！");
                }
                else
                {

                    // Every successful return stores approval state -1, whatever node it went back
                    // to.
                    entity.WF_APPROVAL_STATE = -1;
                    entity.WF_APPROVAL_OPINION = dto.Opinion;
                    entity.WF_APPROVAL_DATE = DateTime.Now;
                    entity.WF_APPROVAL_USER = string.IsNullOrEmpty(User.Identity.GetNickName())
                        ? User.Identity.GetUserName()
                        : User.Identity.GetNickName();
                    entity.WF_NODENAME = suc.Data.NodeName;
                    // The data state depends on the target node number's last digit: ToFK_Node 102
                    // gives 102 % 10 = 2 > 1, so state 1; 101 or 110 gives 1 or 0, so state stays
                    // -1.
                    var dataState = -1;
                    if (suc.Data.ToFK_Node % 10 > 1)
                    {
                        dataState = 1;
                    }
                    entity.WF_DATA_STATE = dataState.ToString();
                    // As in Approval, a given after callback replaces the save and the revoke on a
                    // failed save.
                    if (afterFlowReturnAction != null)
                    {
                        await afterFlowReturnAction(dto, entity, suc.Data);
                    }
                    else
                    {
                        var resultUpdate = await Repository.UpdateAsync(entity);
                        if (resultUpdate < 1)
                        {
                            suc = workFlowService.Revoke(proc);
                            throw new OsharpException("数据提交失败！");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                return new AjaxResult<WorkFlowNode>(ex.Message ?? "", AjaxResultType.Error);
            }
            return suc;
        }

        /// <summary>
        /// 工作流-流程取消
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [ModuleInfo]
        [UnitOfWork]
        [LoggedIn]
        [Description("工作流-流程取消")]
        public virtual async Task<AjaxResult<WorkFlowNode>> Cancel(WorkFlowInput dto, Func<WorkFlowInput, TEntity, Task> beforeCancelAction = null, Func<WorkFlowInput, TEntity, WorkFlowNode, Task> afterFlowCancelAction = null)
        {
            // Cancels the record's work instance and closes the record with finish state -1 and
            // data state Cancel; ReturnFK_Node is forwarded as given.
            AjaxResult<WorkFlowNode> suc;
            try
            {
                TEntity entity = default(TEntity);
                if (!string.IsNullOrWhiteSpace(dto.Work_ID))
                {
                    entity = Repository.GetFirst(c => c.WF_WORK_ID==dto.Work_ID);
                }
                if (entity == null)
                {
                    return new AjaxResult<WorkFlowNode>($"获取对象失败！", AjaxResultType.Error);
                }
                if (beforeCancelAction != null)
                {
                    await beforeCancelAction(dto, entity);
                }
                var proc = new WorkFlowInput
                {
                    Executor = User.Identity.GetUserName(),
                    Work_ID = entity.WF_WORK_ID,
                    Opinion = dto.Opinion,
                    ReturnFK_Node = dto.ReturnFK_Node
                };
                suc = workFlowService.Cancel(proc);
                if (!suc.Succeeded())
                {
                    throw new OsharpException(suc.Content ?? "流程执行失败！");
                }
                else
                {
                    // Cancel always fills the finish fields and never the approval fields, unlike
                    // Invoke's cancel branch, which uses the same fields.
                    entity.WF_FINISH_STATE = -1;
                    entity.WF_FINISH_OPINION = dto.Opinion;
                    entity.WF_FINISH_DATE = DateTime.Now;
                    entity.WF_FINISH_USER = string.IsNullOrEmpty(User.Identity.GetNickName())
                        ? User.Identity.GetUserName()
                        : User.Identity.GetNickName();
                    entity.WF_NODENAME = suc.Data.NodeName;
                    entity.WF_DATA_STATE = ((int)FlowStatus.Cancel).ToString();
                    if (afterFlowCancelAction != null)
                    {
                        await afterFlowCancelAction(dto, entity, suc.Data);
                    }
                    else
                    {
                        var resultUpdate = await Repository.UpdateAsync(entity);
                        if (resultUpdate < 1)
                        {
                            suc = workFlowService.Revoke(proc);
                            throw new OsharpException("数据提交失败！");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                return new AjaxResult<WorkFlowNode>(ex.Message ?? "", AjaxResultType.Error);
            }
            return suc;
        }

        /// <summary>
        /// 工作流-流程撤回
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [ModuleInfo]
        [UnitOfWork]
        [LoggedIn]
        [Description("工作流-流程撤回")]
        public virtual async Task<AjaxResult<WorkFlowNode>> Revoke(WorkFlowInput dto, Func<TEntity, Task> beforeRevokeAction = null, Func<TEntity,WorkFlowNode, Task> afterRevokeAction = null)
        {
            // Withdraws the last step of the record's work instance and puts the record back to
            // WaitCommit so it can be launched again.
            AjaxResult<WorkFlowNode> suc;
            try
            {
                TEntity entity = default(TEntity);
                if (!string.IsNullOrWhiteSpace(dto.Work_ID))
                {
                    entity = Repository.GetFirst(c => c.WF_WORK_ID==dto.Work_ID);
                }
                if (entity == null)
                {
                    return new AjaxResult<WorkFlowNode>($"获取对象失败！", AjaxResultType.Error);
                }
                if (beforeRevokeAction != null)
                {
                    await beforeRevokeAction(entity);
                }
                var proc = new WorkFlowInput
                {
                    Executor = User.Identity.GetUserName(),
                    Work_ID = entity.WF_WORK_ID
                };
                suc = workFlowService.Revoke(proc);
                // A reply counts as success only if it is Succeeded and its Content contains "成功";
                // any other reply is raised as an error with the engine's message.
                if (!suc.Succeeded()||!suc.Content.Contains("成功"))
                {
                    throw new OsharpException(suc.Content ?? "流程执行失败！");
                }
                else
                {
                    entity.WF_NODENAME = suc.Data.NodeName;
                    // Only the node name and data state change; approval and finish fields keep
                    // their earlier values.
                    entity.WF_DATA_STATE = ((int)FlowStatus.WaitCommit).ToString();
                    if (afterRevokeAction != null)
                    {
                        await afterRevokeAction(entity,suc.Data);
                    }
                    else
                    {
                        // Without a callback, a zero-row update calls the engine's Revoke again on
                        // the same instance before reporting "数据提交失败！".
                        var resultUpdate = await Repository.UpdateAsync(entity);
                        if (resultUpdate < 1)
                        {
                            suc = workFlowService.Revoke(proc);
                            throw new OsharpException("数据提交失败！");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                return new AjaxResult<WorkFlowNode>(ex.Message ?? "", AjaxResultType.Error);
            }
            return suc;
        }

        /// <summary>
        /// 工作流-获取实体
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [ModuleInfo]
        [UnitOfWork]
        [LoggedIn]
        [Description("工作流-获取实体")]
        public virtual async Task<AjaxResult> GetFormByFlow(WorkFlowInput input)
        {
            // A blank work ID is rejected; otherwise the result is a success even when no row
            // matches, in which case its data is null.
            if (string.IsNullOrWhiteSpace(input.Work_ID))
            {
                return new AjaxResult("参数值不能为空！", AjaxResultType.Error);
            }
            var value= Repository.GetFirst(c => c.WF_WORK_ID == input.Work_ID);
            return new AjaxResult("获取成功！", AjaxResultType.Success,value);
        }
        /// <summary>
        /// Excluded from routing by NonAction, so only subclass code can call it; it launches a
        /// flow without reading or writing any record.
        /// </summary>
        [NonAction]
        public AjaxResult<WorkFlowNode> FlowLaunch(string fk_Flow, string flowName, string flowTitle)
        {
            string executor = User.Identity.GetUserName();
            // An empty title is replaced by the current time in "yyyyMMdd HH:mm:ss" format, a
            // space, the executor, "发起的" and the flow name; no Condition is sent.
            var proc = new WorkFlowInput
            {
                Flow_NO = fk_Flow,
                Executor = executor,
                Flow_Title = string.IsNullOrEmpty(flowTitle) ? DateTime.Now.ToString("yyyyMMdd HH:mm:ss") + " " + executor + "发起的" + flowName : flowTitle
            };
            // The engine result is returned as is, so callers must check Succeeded and store the
            // work ID themselves.
            return workFlowService.Launch(proc);
        }
    }
}
