/*
 * A forum question inside a topic; it keeps its own reply count, view count and last-reply details
 * next to its text and status.
 */
using JalleLor.Core;

namespace JalleLor.Forum.Entities
{
    /// <summary>论坛-问题；状态：-1 已拒绝，0 开放，1 关闭</summary>
    public class Issue : HT_BASE_ENTITY<int>
    {
        public int TopicId { get; set; }

        public string Title { get; set; }

        public string Description { get; set; }

        public int Status { get; set; }

        public int Replies { get; set; }

        public int? Views { get; set; }

        public DateTime? LastReplyCreateTime { get; set; }

        public string LastReplyUserName { get; set; }
    }
}
