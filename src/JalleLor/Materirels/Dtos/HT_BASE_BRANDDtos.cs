using JalleLor.Core;

namespace JalleLor.Materirels.Dtos
{
    /// <summary>输入DTO：物料品牌</summary>
    public class HT_BASE_BRANDInputDto : HT_BASE_InputDto<string>
    {
    }

    /// <summary>输出DTO：物料品牌</summary>
    public class HT_BASE_BRANDOutputDto : HT_BASE_OutputDto<string>
    {
    }
}
