using JalleLor.Core;

namespace JalleLor.Materirels.Dtos
{
    /// <summary>输入DTO：物料规格</summary>
    public class HT_BASE_MATERIELSPECInputDto : HT_BASE_InputDto<string>
    {
    }

    /// <summary>输出DTO：物料规格</summary>
    public class HT_BASE_MATERIELSPECOutputDto : HT_BASE_OutputDto<string>
    {
    }
}
