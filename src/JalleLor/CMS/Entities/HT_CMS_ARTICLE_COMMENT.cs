/*
 * Entity of a comment on an article, on an int key. It has approval fields and its own nullable
 * edit and create dates beside the base audit columns.
 */
using JalleLor.Core;

namespace JalleLor.CMS.Entities
{
    /// <summary>CMS-文章评论</summary>
    public class HT_CMS_ARTICLE_COMMENT : HT_BASE_ENTITY<int>
    {
        public string COM_CAPTION { get; set; }

        public string COM_CODE { get; set; }

        public string COM_DESC { get; set; }

        public int COM_ART_ID { get; set; }

        public string COM_IP { get; set; }

        public int COM_STATUS { get; set; }

        public int APPROVE_FLAG { get; set; }

        public string APPROVE_USER { get; set; }

        public string APPROVE_NOTE { get; set; }

        public string REMARK { get; set; }

        public DateTime? EDIT_DATE { get; set; }

        public DateTime? CREATE_DATE { get; set; }
    }
}
