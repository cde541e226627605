using JalleLor.Core;

namespace JalleLor.Materirels.Dtos
{
    /// <summary>输入DTO：物料信息</summary>
    public class HT_BASE_MATERIELInputDto : HT_BASE_InputDto<string>
    {
    }

    /// <summary>输出DTO：物料信息</summary>
    public class HT_BASE_MATERIELOutputDto : HT_BASE_OutputDto<string>
    {
    }
}
