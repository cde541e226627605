namespace JalleLor.Application.Flow.LeaveFlow;


using JalleLor.Core.Extensions;
using JalleLor.Online.LeaveFlow;
using Newtonsoft.Json.Linq;


/// <summary>
/// WorkFlow操作服务
/// </summary> 
[Description("工作流-请假流程"), ModuleInfo]
public class LeaveFlowApiService : FlowOperateBaseApiService<HT_OA_FLOW_LEAVE, HT_OA_FLOW_LEAVEInputDto, HT_OA_FLOW_LEAVEOutputDto, string>
{
    /// <summary>
    /// 构造方法注入
    /// </summary>
    public LeaveFlowApiService(IServiceProvider provider) : base(provider)
    {
    }

    /// <summary>
    /// 保存并发起
    /// </summary>
    /// <param name="dto">工作流数据 </param>
    /// <param name="afterLaunchAction">发起后的操作</param>
    /// <returns>执行结果</returns>
    [HttpPost, ModuleInfo, UnitOfWork]//ModuleInfo 声明接口信息 ，UnitOfWork 事务控制
    [Description("工作流-保存并发起")]//API 描述 
    public override Task<AjaxResult<WorkFlowNode>> SaveLaunch(HT_OA_FLOW_LEAVEInputDto dto, Func<string, HT_OA_FLOW_LEAVEInputDto, WorkFlowNode, Task> afterLaunchAction = null)
    {
        // The callback runs after the base class has launched the flow, and it receives the
        // row's primary key, the one generated for it on a first save.
        return base.SaveLaunch(dto, async (primaryKeyValue, flowLeaveInputDto, workFlowNode) =>
        {
            OperationResult operationResult = new OperationResult();
            // Starts as Error so that a branch which never assigns a result would still be treated
            // as a failure below.
            operationResult.ResultType = OperationResultType.Error;
            //编辑表单时，我们保存表单数据的时候也会调用该方法，由于dto已包含主键，所以直接保存即可
            //如果，发起表单的时候可以保存表单也可以是空白表单；
            //首次保存空白表单会传入primaryKeyValue主键，再次保存表单会传入flowLeaveInputDto主键
            //判断flowLeaveInputDto是否保存表单的主键
            if (flowLeaveInputDto.Id == null)
            {
                // A null Id means this is the first save, so the form row takes the launch key to
                // stay linked to the flow.
                flowLeaveInputDto.Id = primaryKeyValue;
                operationResult = await Repository.InsertAsync(new[] { flowLeaveInputDto });
            }
            else
            {
                operationResult = await Repository.UpdateAsync(new[] { flowLeaveInputDto });
            }
            if (operationResult.ResultType == OperationResultType.Error)
            {
                // Throwing inside the UnitOfWork lets the launch and the form save be rolled back
                // together.
                throw new OsharpException("数据操作失败！" + operationResult.Message);
            }
        });
    }

    /// <summary>
    /// 审批操作
    /// </summary>
    /// <param name="dto">工作流数据</param>
    /// <param name="beforeApprovalAction">审批前操作</param>
    /// <param name="afterApprovalAction">审批后操作</param>
    /// <returns>执行结果</returns>
    public override Task<AjaxResult<WorkFlowNode>> Approval(WorkFlowInput dto, Func<WorkFlowInput, HT_OA_FLOW_LEAVE, Task> beforeApprovalAction = null, Func<WorkFlowInput, HT_OA_FLOW_LEAVE, WorkFlowNode, Task> afterApprovalAction = null)
    {
        try
        {
            // Only checks that Data can be deserialized into the leave DTO; any conversion
            // exception is swallowed and the result is discarded.
            var test = dto.Data?.ToObject<HT_OA_FLOW_LEAVEInputDto>();
        }
        catch (Exception)
        {
        }
        // The pre-approval hook is replaced with a no-op, so a caller's beforeApprovalAction is
        // ignored; the after-hook is passed through.
        return base.Approval(dto, async (workFlowInputDto, oaFlowLeave) =>
        {
            return;
        }, afterApprovalAction: afterApprovalAction);
    }
}
