using JalleLor.Core;

namespace JalleLor.BaseModal.Company.Dtos
{
    /// <summary>输入DTO：客户</summary>
    public class HT_BASE_CUSTOMERInputDto : HT_BASE_InputDto<string>
    {
    }

    /// <summary>输出DTO：客户</summary>
    public class HT_BASE_CUSTOMEROutputDto : HT_BASE_OutputDto<string>
    {
    }
}
