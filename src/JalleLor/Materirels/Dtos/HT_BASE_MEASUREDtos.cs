using JalleLor.Core;

namespace JalleLor.Materirels.Dtos
{
    /// <summary>输入DTO：物料单位</summary>
    public class HT_BASE_MEASUREInputDto : HT_BASE_InputDto<string>
    {
    }

    /// <summary>输出DTO：物料单位</summary>
    public class HT_BASE_MEASUREOutputDto : HT_BASE_OutputDto<string>
    {
    }
}
