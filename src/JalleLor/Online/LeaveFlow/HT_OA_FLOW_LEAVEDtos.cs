/*
 * Input and output shapes for a leave request, adding nothing to the workflow base DTOs.
 */
using JalleLor.Flow;

namespace JalleLor.Online.LeaveFlow
{
    public class HT_OA_FLOW_LEAVEInputDto : FlowBaseInputDto<string>
    {
    }

    public class HT_OA_FLOW_LEAVEOutputDto : FlowBaseOutputDto<string>
    {
    }
}
