/*
 * Shapes of forum topics: plain input and output, and a tree node that merges a topic with its
 * TopicAttach statistics and holds its child nodes. Both constructors copy by name through Mapster
 * and skip a null source, so a node can stand without statistics, its counts left at zero and the
 * rest null.
 */
using JalleLor.Core;
using JalleLor.Forum.Entities;
using Mapster;

namespace JalleLor.Forum.Dtos
{
    /// <summary>输入DTO：主题</summary>
    public class TopicInputDto : HT_BASE_InputDto<int>
    {
        public string Name { get; set; }

        public string Description { get; set; }

        public string Code { get; set; }

        public int? ParentId { get; set; }

        public bool IsDisabled { get; set; }
    }

    /// <summary>输出DTO：主题</summary>
    public class TopicOutputDto : HT_BASE_OutputDto<int>
    {
        public TopicOutputDto()
        {
        }

        /// <summary>The topic's values; an empty output when there is no topic.</summary>
        public TopicOutputDto(Topic topic)
        {
            topic?.Adapt(this);
        }

        public string Name { get; set; }

        public string Description { get; set; }

        public string Code { get; set; }

        public int? ParentId { get; set; }

        public bool IsDisabled { get; set; }
    }

    /// <summary>主题树的一个节点，含主题的统计信息和子主题</summary>
    public class TreeTopicOutputDto : TopicOutputDto
    {
        public TreeTopicOutputDto(Topic topic, TopicAttach attach) : base(topic)
        {
            attach?.Adapt(this);
        }

        public int Issues { get; set; }

        public int OpenIssues { get; set; }

        public int? Replies { get; set; }

        public int? LastIssueId { get; set; }

        public string LastIssueTitle { get; set; }

        public string LastIssueUserName { get; set; }

        public DateTime? LastIssueCreateTime { get; set; }

        /// <summary>
        /// Child nodes; neither constructor sets this list, so it stays null until the caller fills
        /// it.
        /// </summary>
        public List<TreeTopicOutputDto> Children { get; set; }
    }
}
