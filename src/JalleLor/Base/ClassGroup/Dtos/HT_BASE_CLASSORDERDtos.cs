/*
 * Input and output shapes of one entry in a shift rule's class rotation. Unlike the entity, they
 * carry no CLASS_NAME, which the entity reads by left join.
 */
using JalleLor.Core;

namespace JalleLor.Base.ClassGroup.Dtos
{
    /// <summary>输入DTO：排班顺序</summary>
    public class HT_BASE_CLASSORDERInputDto : HT_BASE_InputDto<int>
    {
        public int SHIFTRULEID { get; set; }

        public int CLASSID { get; set; }
    }

    /// <summary>输出DTO：排班顺序</summary>
    public class HT_BASE_CLASSORDEROutputDto : HT_BASE_OutputDto<int>
    {
        public int SHIFTRULEID { get; set; }

        public int CLASSID { get; set; }
    }
}
