using JalleLor.Core;

namespace JalleLor.Forum.Entities
{
    /// <summary>论坛-主题，可有上级主题</summary>
    public class Topic : HT_BASE_ENTITY<int>
    {
        public string Name { get; set; }

        public string Description { get; set; }

        public string Code { get; set; }

        public int? ParentId { get; set; }

        public bool IsDisabled { get; set; }

        /// <summary>Two topics are the same when their ids are, as for the framework's entities.</summary>
        public override bool Equals(object obj) => obj is Topic topic && topic.Id == Id;

        public override int GetHashCode() => Id.GetHashCode();
    }
}
