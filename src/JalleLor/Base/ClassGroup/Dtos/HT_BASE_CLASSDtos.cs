/*
 * Input and output shapes of a class (班组) with an int key from the HT_BASE DTO bases; SHIFTRULEID
 * ties the class to a shift rule.
 */
using JalleLor.Core;

namespace JalleLor.Base.ClassGroup.Dtos
{
    /// <summary>输入DTO：班组信息</summary>
    public class HT_BASE_CLASSInputDto : HT_BASE_InputDto<int>
    {
        public string CLASS_NAME { get; set; }

        public int SHIFTRULEID { get; set; }
    }

    /// <summary>输出DTO：班组信息</summary>
    public class HT_BASE_CLASSOutputDto : HT_BASE_OutputDto<int>
    {
        public string CLASS_NAME { get; set; }

        public int SHIFTRULEID { get; set; }
    }
}
