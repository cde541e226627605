/*
 * Counts and latest issue of one topic, stored apart from the topic; TreeTopicOutputDto copies
 * them by name onto the topic's tree node.
 */
using OSharp.Entity;

namespace JalleLor.Forum.Entities
{
    /// <summary>论坛-主题的统计信息，Id与主题的Id相同</summary>
    public class TopicAttach : IEntity<int>
    {
        public int Id { get; set; }

        public int Issues { get; set; }

        public int OpenIssues { get; set; }

        public int? Replies { get; set; }

        public int? LastIssueId { get; set; }

        public string LastIssueTitle { get; set; }

        public string LastIssueUserName { get; set; }

        public DateTime? LastIssueCreateTime { get; set; }
    }
}
