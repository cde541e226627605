using JalleLor.Core;

namespace JalleLor.Materirels.Dtos
{
    /// <summary>输入DTO：物料属性</summary>
    public class HT_BASE_MATERIELCHARACTERInputDto : HT_BASE_InputDto<string>
    {
    }

    /// <summary>输出DTO：物料属性</summary>
    public class HT_BASE_MATERIELCHARACTEROutputDto : HT_BASE_OutputDto<string>
    {
    }
}
