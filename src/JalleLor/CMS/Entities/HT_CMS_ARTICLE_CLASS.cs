/*
 * A CMS column that can be soft-deleted. DeletedTime holds when the row was deleted and stays null
 * while the row is live.
 */
using JalleLor.Core;
using OSharp.Entity;

namespace JalleLor.CMS.Entities
{
    /// <summary>CMS-栏目，顶级栏目的上级Id为0</summary>
    public class HT_CMS_ARTICLE_CLASS : HT_BASE_ENTITY<int>, ISoftDeletable
    {
        public int CLASS_PID { get; set; }

        public string CLASS_DESC { get; set; }

        public DateTime? DeletedTime { get; set; }
    }
}
