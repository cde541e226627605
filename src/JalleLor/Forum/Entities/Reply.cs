/*
 * A forum answer tied to one issue by IssueId, with an optional status.
 */
using JalleLor.Core;

namespace JalleLor.Forum.Entities
{
    /// <summary>论坛-回复</summary>
    public class Reply : HT_BASE_ENTITY<int>
    {
        public int IssueId { get; set; }

        public string Content { get; set; }

        public int? Status { get; set; }
    }
}
