using System;
using System.Threading.Tasks;

using JalleLor.Framework.WorkFlow;

using OSharp.AspNetCore.UI;

namespace JalleLor.Application.Flow
{
    /// <summary> 流程操作服务,所操作流程均是btm_flow的主业务流程。
    /// <para> 1. btm_flowheader 中 FLOWNAME 不包含,/符号</para>
    /// </summary>
    public interface IFlowOperate
    {
        /// <summary>
        /// 通过 状态
        /// <br> 1、流程对象的流程状态修改为正在审批</br>
        /// <br> 2、 流程对象增加审批流程节点</br>
        /// <br> 3、调用基础UI通过服务方法，传入流程数据，修改流程节点审批状态、审批意见</br>
        ///  <br> 4、审批到最后一个关键节点时向流程对象增加关键审批记录，并设置主流程为通过</br>
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        Task<AjaxResult<WorkFlowNode>> Approval(WorkFlowInput dto);



        ///<summary> 退回 
        /// 1. 退回时填入退回退到哪个节点 RETURNNODEID,主流程状态变为 退回
        /// 2. 可退回的节点都必须是已审批节点
        /// 3. 可退回A节点的节点(前n个节点)的集合
        /// 4. 从基础UI审批通过服务方法传入流程数据并修改, 审批通过>>退回 主流程状态退回
        ///</summary>
        ///<param name="dto"></param>
        ///<returns></returns>
        Task<AjaxResult<WorkFlowNode>> Return(WorkFlowInput dto);

        /// <summary>
        /// 取消 (用户放弃自己登记的单据)
        /// <br> 1、将流程对象状态设置为 已取消</br>
        /// <br> 2、将第一个流程节点设为 已取消</br>
        ///</summary>
        ///<param name="dto"></param>
        ///<returns></returns>
        Task<AjaxResult<WorkFlowNode>> Cancel(WorkFlowInput dto);

        /// <summary> 撤销 
        /// <br> 当审批节点撤消时，应将审批过的节点状态由已审批改为未审批,发起人状态不变</br>
        /// <br>将主流程状态标记为 撤回 </br>
        /// <br>按照最新的流程节点,将前两个审批节点设为已审批,最新的流程节点设为未审批</br>
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        Task<AjaxResult<WorkFlowNode>> Revoke(WorkFlowInput dto);

        /// <summary> 通过单据流程获取表单
        /// <br>首先通过流程类获取BTMFLOW码，然后通过单据类型查询出对应的表单，然后查询出表单JSON</br>
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        Task<AjaxResult> GetFormByFlow(WorkFlowInput input);

    }

    /// <summary>
    /// This is the typed counterpart of IFlowOperate, and TEntity is the business object the flow
    /// runs on. Every hook is optional and defaults to null. Before hooks run ahead of the step
    /// with the input and the entity. After hooks also receive the resulting WorkFlowNode. The
    /// Revoke hooks do not receive the WorkFlowInput, unlike the Approval, Return and Cancel hooks.
    /// GetFormByFlow takes no hooks.
    /// </summary>
    public interface IFlowOperate<TEntity, TKey>
    {
        /// <summary>
        /// 通过 状态
        /// <br> 1、流程对象的流程状态修改为正在审批</br>
        /// <br> 2、 流程对象增加审批流程节点</br>
        /// <br> 3、调用基础UI通过服务方法，传入流程数据，修改流程节点审批状态、审批意见</br>
        ///  <br> 4、审批到最后一个关键节点时向流程对象增加关键审批记录，并设置主流程为通过</br>
        /// </summary>
        /// <param name="dto"> 流程输入类</param>
        /// <param name="beforeApprovalAction"> 流程审批前执行的操作动作 </param>
        /// <param name="afterApprovalAction"> 流程审批后执行的操作动作 </param>
        /// <returns></returns>
        Task<AjaxResult<WorkFlowNode>> Approval(WorkFlowInput dto, Func<WorkFlowInput, TEntity, Task> beforeApprovalAction = null, Func<WorkFlowInput, TEntity, WorkFlowNode, Task> afterApprovalAction = null);



        ///<summary> 退回 
        /// 2. 可退回的节点都必须是已审批节点
        ///</summary>
        ///<param name="dto"></param>
        ///<param name="beforeReturnAction"> 流程退回前执行的操作动作 </param>
        ///<param name="afterFlowReturnAction"> 流程退回后执行的操作动作 </param>
        ///<returns></returns>
        Task<AjaxResult<WorkFlowNode>> Return(WorkFlowInput dto, Func<WorkFlowInput, TEntity, Task> beforeReturnAction = null, Func<WorkFlowInput, TEntity, WorkFlowNode, Task> afterFlowReturnAction = null);

        /// <summary>
         /// 取消 (用户放弃自己登记的单据)
         /// <br> 1、将流程对象状态设置为 已取消</br>
         /// <br> 2、将第一个流程节点设为 已取消</br>
        ///</summary>
        ///<param name="dto"></param>
        ///<param name="beforeCancelAction"> 流程取消前执行的操作动作 </param>
        /// <param name="afterFlowCancelAction"> 流程取消后执行的操作动作 </param>
        ///<returns></returns>
        Task<AjaxResult<WorkFlowNode>> Cancel(WorkFlowInput dto, Func<WorkFlowInput, TEntity, Task> beforeCancelAction = null, Func<WorkFlowInput, TEntity, WorkFlowNode, Task> afterFlowCancelAction = null);

        /// <summary> 撤销 
        /// <br> 当审批节点撤消时，应将审批过的节点状态由已审批改为未审批,发起人状态不变</br>
        /// <br>将主流程状态标记为 撤回 </br>
        /// <br>按照最新的流程节点,将前两个审批节点设为已审批,最新的流程节点设为未审批</br>
        /// </summary>
        /// <param name="dto"></param>
        /// <param name="beforeRevokeAction"> 流程撤销前执行的操作动作 </param>
        /// <param name="afterRevokeAction"> 流程撤销后执行的操作动作 </param>
        /// <returns></returns>
        Task<AjaxResult<WorkFlowNode>> Revoke(WorkFlowInput dto, Func<TEntity, Task> beforeRevokeAction = null, Func<TEntity, WorkFlowNode, Task> afterRevokeAction = null);
        /// <summary>
        /// 通过单据流程获取表单 <br>首先通过流程类获取BTMFLOW码，然后通过单据类型查询出对应的表单，然后查询出表单JSON</br>
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        Task<AjaxResult> GetFormByFlow(WorkFlowInput input);

    }

}
