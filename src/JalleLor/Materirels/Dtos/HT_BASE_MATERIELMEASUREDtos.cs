using JalleLor.Core;

namespace JalleLor.Materirels.Dtos
{
    /// <summary>输入DTO：物料单位换算</summary>
    public class HT_BASE_MATERIELMEASUREInputDto : HT_BASE_InputDto<string>
    {
    }

    /// <summary>输出DTO：物料单位换算</summary>
    public class HT_BASE_MATERIELMEASUREOutputDto : HT_BASE_OutputDto<string>
    {
    }
}
