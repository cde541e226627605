/*
 * Wraps an optional workflow engine as logged-in endpoints. They list flows and the current user's
 * task views (to-do, in transit, finished, approved, copied), fetch track and button data, change
 * read state and delete work. Each method writes the caller's user name into the engine input,
 * then checks whether an IWorkFlowService is registered. When none is, it returns a Success result
 * carrying only a message, so an unconfigured engine never shows up as an error. Otherwise the
 * call is forwarded and the engine's result is returned; only DeleteWorkFlow inspects that result
 * first.
 */
namespace JalleLor.Application.Flow.Workflow;



/// <summary>
/// 工作流服务接口实现
/// </summary>
[Description("工作流-通用接口"), ModuleInfo]
[LoggedIn, AreaInfo("Flow", Display = "工作流-功能应用", Order = 3)]
public class WorkFlowApiService : DynamicServiceBase
{
    /// <summary>
    /// 构造函数注入
    /// </summary>
    /// <param name="provider"></param>
    public WorkFlowApiService(IServiceProvider provider) : base(provider)
    {
    }

    /// <summary>
    /// Resolved from the provider on every access instead of being injected, so a missing
    /// registration yields null rather than a construction failure. Each method resolves it twice:
    /// once for the null check and once for the call.
    /// </summary>
    private IWorkFlowService workFlowService => ServiceProvider.GetService<IWorkFlowService>();

    /// <summary>
    /// 获取工作流列表
    /// </summary>
    /// <returns></returns>
    [HttpPost]
    [ModuleInfo]
    [Description("工作流-获取工列表")]
    public AjaxResult<List<WorkFlowList>> GetWorkFlowList()
    {
        // The input is created fresh, so Executor starts null and the ??= always assigns the
        // current user name. The list views pass no other filter.
        WorkFlowInput input = new WorkFlowInput();
        input.Executor ??= User.Identity.GetUserName();

        if (workFlowService == null)
        {
            // Success with a text message and no data. Clients cannot take Success to mean a list
            // was returned.
            return new AjaxResult<List<WorkFlowList>>("未启用工作流服务", AjaxResultType.Success);
        }
        return workFlowService.GetWorkFlowList(input);
    }

    /// <summary>
    /// 获取我的事务
    /// </summary>
    /// <returns></returns>
    [HttpPost]
    [ModuleInfo]
    [Description("工作流-获取全部我的事务")]
    public AjaxResult<WorkFlowDoList> GetWorkDoList()
    {
        WorkFlowInput input = new WorkFlowInput();
        input.Executor ??= User.Identity.GetUserName();
        if (workFlowService == null)
        {
            return new AjaxResult<WorkFlowDoList>("未启用工作流服务", AjaxResultType.Success);
        }
        return workFlowService.DoList(input);
    }

    /// <summary>
    /// 获取待办
    /// </summary>
    /// <returns></returns>
    [HttpPost]
    [ModuleInfo]
    [PollingMethod]
    [Description("工作流-获取待办列表")]
    public AjaxResult<List<WorkFlowDoTask>> GetWorkDoTask()
    {
        WorkFlowInput input = new WorkFlowInput();
        input.Executor ??= User.Identity.GetUserName();

        if (workFlowService == null)
        {
            return new AjaxResult<List<WorkFlowDoTask>>("未启用工作流服务", AjaxResultType.Success);
        }
        // Follows the same pattern as the other list views; only the engine method differs.
        return workFlowService.DoTask(input);
    }

    /// <summary>
    /// 获取在途
    /// </summary>
    /// <returns></returns>
    [HttpPost]
    [ModuleInfo]
    [Description("工作流-获取在途列表")]
    public AjaxResult<List<WorkFlowDoTask>> GetWorkDoTransit()
    {
        WorkFlowInput input = new WorkFlowInput();
        input.Executor ??= User.Identity.GetUserName();

        if (workFlowService == null)
        {
            return new AjaxResult<List<WorkFlowDoTask>>("未启用工作流服务", AjaxResultType.Success);
        }
        return workFlowService.DoTransit(input);
    }
    /// <summary>
    /// 获取已完成
    /// </summary>
    /// <returns></returns>
    [HttpPost]
    [ModuleInfo]
    [Description("工作流-获取已完成列表")]
    public AjaxResult<List<WorkFlowDoTask>> GetWorkDoFinish()
    {
        WorkFlowInput input = new WorkFlowInput();
        input.Executor ??= User.Identity.GetUserName();

        if (workFlowService == null)
        {
            return new AjaxResult<List<WorkFlowDoTask>>("未启用工作流服务", AjaxResultType.Success);
        }
        return workFlowService.DoFinish(input);
    }

    /// <summary>
    /// 获取在审
    /// </summary>
    /// <returns></returns>
    [HttpPost]
    [ModuleInfo]
    [Description("工作流-获取我审批的")]
    public AjaxResult<List<WorkFlowDoTask>> GetWorkDoApproval()
    {
        WorkFlowInput input = new WorkFlowInput();
        input.Executor ??= User.Identity.GetUserName();

        if (workFlowService == null)
        {
            return new AjaxResult<List<WorkFlowDoTask>>("未启用工作流服务", AjaxResultType.Success);
        }
        return workFlowService.DoApproval(input);
    }

    /// <summary>
    /// 获取抄送
    /// </summary>
    /// <returns></returns>
    [HttpPost]
    [ModuleInfo]
    [Description("工作流-获取抄送列表")]
    public AjaxResult<List<WorkFlowDoTask>> GetWorkCcTask()
    {
        WorkFlowInput input = new WorkFlowInput();
        input.Executor ??= User.Identity.GetUserName();

        if (workFlowService == null)
        {
            return new AjaxResult<List<WorkFlowDoTask>>("未启用工作流服务", AjaxResultType.Success);
        }

        return workFlowService.CcTask(input);
    }

    /// <summary>
    /// 获取工作流跟踪信息
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    [HttpPost]
    [ModuleInfo]
    [Description("工作流-获取工作轨迹信息")]
    public AjaxResult<List<WorkFlowTrack>> GetWorkTrack(WorkFlowInput input)
    {
        // Here the client-supplied input is reused, and Executor is overwritten unconditionally,
        // so any value sent by the client is replaced by the logged-in user's name. A null input
        // fails on this line, before the service check runs.
        input.Executor = User.Identity.GetUserName();
        if (workFlowService == null)
        {
            return new AjaxResult<List<WorkFlowTrack>>("未启用工作流服务", AjaxResultType.Success);
        }

        return workFlowService.GetWorkTrack(input);
    }

    /// <summary>
    /// 获取工作流按钮列表
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    [HttpPost]
    [ModuleInfo]
    [Description("工作流-获取流程节点按钮项")]
    public AjaxResult<List<WorkFlowToolBar>> GetWorkButtons(WorkFlowInput input)
    {
        // Executor is replaced with the current user, as in GetWorkTrack.
        input.Executor = User.Identity.GetUserName();

        if (workFlowService == null)
        {
            return new AjaxResult<List<WorkFlowToolBar>>("未启用工作流服务", AjaxResultType.Success);
        }

        return workFlowService.GetButtons(input);
    }

    /// <summary>
    /// 设置为读取状态
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    [HttpPost]
    [ModuleInfo]
    [Description("工作流-设置是此工作为读取状态")]
    public AjaxResult SetWorkRead(WorkFlowInput input)
    {
        // Executor is replaced with the current user before the engine sets the read state.
        input.Executor = User.Identity.GetUserName();
        if (workFlowService == null)
        {
            return new AjaxResult("未启用工作流服务", AjaxResultType.Success);
        }

        return workFlowService.SetWorkRead(input);
    }


    /// <summary>
    /// 设置为未读取状态
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    [HttpPost, ModuleInfo]
    [Description("工作流-设置是此工作为未读状态")]
    public AjaxResult SetWorkUnRead(WorkFlowInput input)
    {
        // Same handling as SetWorkRead, but the engine call clears the read state instead of
        // setting it.
        input.Executor = User.Identity.GetUserName();
        if (workFlowService == null)
        {
            return new AjaxResult("未启用工作流服务", AjaxResultType.Success);
        }

        return workFlowService.SetWorkUnRead(input);
    }


    /// <summary>
    /// 删除工作流
    /// </summary>
    /// <param name="workId"></param>
    /// <returns></returns>
    /// <exception cref="System.Exception"></exception>
    [HttpPost]
    [ModuleInfo]
    [Description("工作流-删除工作流")]
    public AjaxResult<List<string>> DeleteWorkFlow(string workId )
    {
        // The user name is passed as its own argument here, because deletion takes no
        // WorkFlowInput.
        var userName = User.Identity.GetUserName();
        if (workFlowService == null)
        {
            return new AjaxResult<List<string>>("未启用工作流服务", AjaxResultType.Success);
        }


        // The single id is wrapped in a list, and the result's Data holds message strings.
        var result = workFlowService.Delete(userName,new List<string>() { workId});
        // Only the first message is checked. If Data has entries and the first one is not exactly
        // "删除成功", that text is thrown so the failure reaches the client as an error. A null or
        // empty Data, or a first entry that matches, returns the engine result unchanged.
        if (result.Data != null && result.Data.Count> 0 && result.Data.FirstOrDefault() != "删除成功")
        {
            throw new Exception(result.Data.FirstOrDefault());

        }
        return result;
    }

}
