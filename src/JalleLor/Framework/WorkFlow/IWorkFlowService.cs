/*
 * Declares the workflow engine's operations: every method but Delete takes a WorkFlowInput naming
 * the flow or work, the executor and the opinion, and returns its answer wrapped in an AjaxResult.
 */
using OSharp.AspNetCore.UI;

namespace JalleLor.Framework.WorkFlow
{
    /// <summary>The workflow engine: starts works, moves them between users and lists them.</summary>
    public interface IWorkFlowService
    {
        /// <summary>
        /// Each of these five steps answers with the WorkFlowNode the work reaches and who must act
        /// on it next.
        /// </summary>
        AjaxResult<WorkFlowNode> Launch(WorkFlowInput input);

        AjaxResult<WorkFlowNode> Approval(WorkFlowInput input);

        AjaxResult<WorkFlowNode> Return(WorkFlowInput input);

        AjaxResult<WorkFlowNode> Cancel(WorkFlowInput input);

        AjaxResult<WorkFlowNode> Revoke(WorkFlowInput input);

        /// <summary>Deletes works; one message per id, "删除成功" when it was deleted.</summary>
        AjaxResult<List<string>> Delete(string userName, List<string> workIds);

        AjaxResult<List<WorkFlowList>> GetWorkFlowList(WorkFlowInput input);

        AjaxResult<WorkFlowDoList> DoList(WorkFlowInput input);

        /// <summary>
        /// These list methods return the same element type as the five lists of WorkFlowDoList.
        /// </summary>
        AjaxResult<List<WorkFlowDoTask>> DoTask(WorkFlowInput input);

        AjaxResult<List<WorkFlowDoTask>> DoTransit(WorkFlowInput input);

        AjaxResult<List<WorkFlowDoTask>> DoFinish(WorkFlowInput input);

        AjaxResult<List<WorkFlowDoTask>> DoApproval(WorkFlowInput input);

        AjaxResult<List<WorkFlowDoTask>> CcTask(WorkFlowInput input);

        AjaxResult<List<WorkFlowTrack>> GetWorkTrack(WorkFlowInput input);

        AjaxResult<List<WorkFlowToolBar>> GetButtons(WorkFlowInput input);

        AjaxResult SetWorkRead(WorkFlowInput input);

        AjaxResult SetWorkUnRead(WorkFlowInput input);
    }
}
