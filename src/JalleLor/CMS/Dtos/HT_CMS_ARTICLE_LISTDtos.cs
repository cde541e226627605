/*
 * Input and output DTOs of an article on an int key. The input DTO is also the item type of
 * ChangeArticleStatusInputDto.dtos, so a status change sends whole article inputs. The output has
 * every input field plus ART_CLOUMN_NAME, which the input lacks.
 */
using JalleLor.Core;

namespace JalleLor.CMS.Dtos
{
    /// <summary>输入DTO：文章</summary>
    public class HT_CMS_ARTICLE_LISTInputDto : HT_BASE_InputDto<int>
    {
        public string ART_CODE { get; set; }

        public string ART_TITLE { get; set; }

        public string ART_SUBTITLE { get; set; }

        /// <summary>
        /// The topping state is held as an int, not a bool, so JSON carries a number here.
        /// </summary>
        public int ART_TOPPING_FLAG { get; set; }

        public string ART_TITLE_COLOR { get; set; }

        /// <summary>
        /// The italic and bold flags are ints as well, not bools.
        /// </summary>
        public int ART_TITLE_ITALIC_FLAG { get; set; }

        public int ART_TITLE_BOLD_FLAG { get; set; }

        public string ART_DESC { get; set; }

        /// <summary>
        /// The int Id of the article's column.
        /// </summary>
        public int ART_CLOUMN_ID { get; set; }

        public int ART_PIC_FLAG { get; set; }

        public string ART_TITLE_PIC { get; set; }

        public string ART_TAGS { get; set; }

        public string ART_SRC { get; set; }

        public string ART_ATTACHMENT { get; set; }

        public string ART_CONTENT { get; set; }

        public int ART_CLICK_NUM { get; set; }

        public int ART_STAR_NUM { get; set; }

        public int ART_STATUS { get; set; }

        public int APPROVE_FLAG { get; set; }

        /// <summary>
        /// The approval time is nullable. Articles have it; the comment DTOs have no such field.
        /// </summary>
        public DateTime? APPROVE_TIME { get; set; }

        public string APPROVE_USER { get; set; }

        public string APPROVE_NOTE { get; set; }

        public string REMARK { get; set; }

        public DateTime? EDIT_DATE { get; set; }

        /// <summary>
        /// This is nullable and separate from the base audit time columns.
        /// </summary>
        public DateTime? CREATE_DATE { get; set; }
    }

    /// <summary>输出DTO：文章，含栏目名称</summary>
    public class HT_CMS_ARTICLE_LISTOutputDto : HT_BASE_OutputDto<int>
    {
        public string ART_CODE { get; set; }

        public string ART_TITLE { get; set; }

        public string ART_SUBTITLE { get; set; }

        public int ART_TOPPING_FLAG { get; set; }

        public string ART_TITLE_COLOR { get; set; }

        public int ART_TITLE_ITALIC_FLAG { get; set; }

        public int ART_TITLE_BOLD_FLAG { get; set; }

        public string ART_DESC { get; set; }

        public int ART_CLOUMN_ID { get; set; }

        /// <summary>
        /// Output only. The entity has this field too, but the input DTO has none.
        /// </summary>
        public string ART_CLOUMN_NAME { get; set; }

        public int ART_PIC_FLAG { get; set; }

        public string ART_TITLE_PIC { get; set; }

        public string ART_TAGS { get; set; }

        public string ART_SRC { get; set; }

        public string ART_ATTACHMENT { get; set; }

        public string ART_CONTENT { get; set; }

        public int ART_CLICK_NUM { get; set; }

        public int ART_STAR_NUM { get; set; }

        public int ART_STATUS { get; set; }

        public int APPROVE_FLAG { get; set; }

        public DateTime? APPROVE_TIME { get; set; }

        public string APPROVE_USER { get; set; }

        public string APPROVE_NOTE { get; set; }

        public string REMARK { get; set; }

        public DateTime? EDIT_DATE { get; set; }

        public DateTime? CREATE_DATE { get; set; }
    }
}
