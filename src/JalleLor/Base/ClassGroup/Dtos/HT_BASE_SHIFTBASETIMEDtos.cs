using JalleLor.Core;

namespace JalleLor.Base.ClassGroup.Dtos
{
    /// <summary>输入DTO：班次基础</summary>
    public class HT_BASE_SHIFTBASETIMEInputDto : HT_BASE_InputDto<int>
    {
    }

    /// <summary>输出DTO：班次基础</summary>
    public class HT_BASE_SHIFTBASETIMEOutputDto : HT_BASE_OutputDto<int>
    {
    }
}
