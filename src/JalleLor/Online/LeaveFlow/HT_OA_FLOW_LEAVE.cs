using JalleLor.Flow;

namespace JalleLor.Online.LeaveFlow
{
    /// <summary>请假单</summary>
    public class HT_OA_FLOW_LEAVE : FlowBaseEntity<string>
    {
    }
}
