using JalleLor.Core;

namespace JalleLor.BaseModal.Company.Dtos
{
    /// <summary>输入DTO：供应商</summary>
    public class HT_BASE_PROVIDERInputDto : HT_BASE_InputDto<string>
    {
    }

    /// <summary>输出DTO：供应商</summary>
    public class HT_BASE_PROVIDEROutputDto : HT_BASE_OutputDto<string>
    {
    }
}
