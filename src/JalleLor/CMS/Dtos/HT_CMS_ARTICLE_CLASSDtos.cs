/*
 * Input and output shapes of a CMS column, on an int key.
 */
using JalleLor.Core;

namespace JalleLor.CMS.Dtos
{
    /// <summary>输入DTO：栏目</summary>
    public class HT_CMS_ARTICLE_CLASSInputDto : HT_BASE_InputDto<int>
    {
        /// <summary>
        /// The parent column's Id; 0 for a top-level column, as on the entity.
        /// </summary>
        public int CLASS_PID { get; set; }

        public string CLASS_DESC { get; set; }
    }

    /// <summary>输出DTO：栏目</summary>
    public class HT_CMS_ARTICLE_CLASSOutputDto : HT_BASE_OutputDto<int>
    {
        public int CLASS_PID { get; set; }

        public string CLASS_DESC { get; set; }
    }
}
