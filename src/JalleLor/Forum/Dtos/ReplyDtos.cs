/*
 * Input and output shapes of a forum reply, with the same fields as the Reply entity.
 */
using JalleLor.Core;

namespace JalleLor.Forum.Dtos
{
    /// <summary>输入DTO：回复</summary>
    public class ReplyInputDto : HT_BASE_InputDto<int>
    {
        /// <summary>
        /// Id of the issue the reply answers.
        /// </summary>
        public int IssueId { get; set; }

        public string Content { get; set; }

        public int? Status { get; set; }
    }

    /// <summary>输出DTO：回复</summary>
    public class ReplyOutputDto : HT_BASE_OutputDto<int>
    {
        public int IssueId { get; set; }

        public string Content { get; set; }

        public int? Status { get; set; }
    }
}
