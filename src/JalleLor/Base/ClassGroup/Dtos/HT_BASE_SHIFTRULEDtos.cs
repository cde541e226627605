/*
 * Input and output shapes of a shift rule, which holds only a name beyond the common HT_BASE DTO
 * fields and its int key.
 */
using JalleLor.Core;

namespace JalleLor.Base.ClassGroup.Dtos
{
    /// <summary>输入DTO：排班规则</summary>
    public class HT_BASE_SHIFTRULEInputDto : HT_BASE_InputDto<int>
    {
        public string SHIFTRULE_NAME { get; set; }
    }

    /// <summary>输出DTO：排班规则</summary>
    public class HT_BASE_SHIFTRULEOutputDto : HT_BASE_OutputDto<int>
    {
        public string SHIFTRULE_NAME { get; set; }
    }
}
