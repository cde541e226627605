/*
 * Input and output shapes of a forum issue; the output adds the reply count, views and the last
 * reply, none of which the input carries.
 */
using JalleLor.Core;
using JalleLor.Forum.Entities;
using Mapster;

namespace JalleLor.Forum.Dtos
{
    /// <summary>输入DTO：问题</summary>
    public class IssueInputDto : HT_BASE_InputDto<int>
    {
        public int TopicId { get; set; }

        public string Title { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// Status code; Issue lists -1 rejected, 0 open, 1 closed.
        /// </summary>
        public int Status { get; set; }
    }

    /// <summary>输出DTO：问题</summary>
    public class IssueOutputDto : HT_BASE_OutputDto<int>
    {
        public IssueOutputDto()
        {
        }

        /// <summary>
        /// Copies the issue's same-named properties into this object through Mapster, so the output
        /// mirrors the entity.
        /// </summary>
        public IssueOutputDto(Issue issue)
        {
            issue.Adapt(this);
        }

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
