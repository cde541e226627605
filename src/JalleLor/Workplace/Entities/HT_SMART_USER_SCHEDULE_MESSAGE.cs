using JalleLor.Core;

namespace JalleLor.Workplace.Entities
{
    /// <summary>工作台-用户日程消息</summary>
    public class HT_SMART_USER_SCHEDULE_MESSAGE : HT_BASE_ENTITY<string>
    {
    }
}
