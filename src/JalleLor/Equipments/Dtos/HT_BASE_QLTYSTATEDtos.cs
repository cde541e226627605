using JalleLor.Core;

namespace JalleLor.Equipments.Dtos
{
    /// <summary>输入DTO：质量状态</summary>
    public class HT_BASE_QLTYSTATEInputDto : HT_BASE_InputDto<string>
    {
    }

    /// <summary>输出DTO：质量状态</summary>
    public class HT_BASE_QLTYSTATEOutputDto : HT_BASE_OutputDto<string>
    {
    }
}
