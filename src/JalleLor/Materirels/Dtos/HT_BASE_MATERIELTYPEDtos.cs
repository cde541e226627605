using JalleLor.Core;

namespace JalleLor.Materirels.Dtos
{
    /// <summary>输入DTO：物料类型</summary>
    public class HT_BASE_MATERIELTYPEInputDto : HT_BASE_InputDto<string>
    {
    }

    /// <summary>输出DTO：物料类型</summary>
    public class HT_BASE_MATERIELTYPEOutputDto : HT_BASE_OutputDto<string>
    {
    }
}
