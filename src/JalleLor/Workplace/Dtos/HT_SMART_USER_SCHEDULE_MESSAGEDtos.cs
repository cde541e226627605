using JalleLor.Core;

namespace JalleLor.Workplace.Dtos
{
    public class HT_SMART_USER_SCHEDULE_MESSAGEInputDto : HT_BASE_InputDto<string>
    {
    }

    public class HT_SMART_USER_SCHEDULE_MESSAGEOutputDto : HT_BASE_OutputDto<string>
    {
    }
}
