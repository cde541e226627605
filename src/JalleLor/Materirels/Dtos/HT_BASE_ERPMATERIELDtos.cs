using JalleLor.Core;

namespace JalleLor.Materirels.Dtos
{
    /// <summary>输入DTO：ERP物料</summary>
    public class HT_BASE_ERPMATERIELInputDto : HT_BASE_InputDto<string>
    {
    }

    /// <summary>输出DTO：ERP物料</summary>
    public class HT_BASE_ERPMATERIELOutputDto : HT_BASE_OutputDto<string>
    {
    }
}
