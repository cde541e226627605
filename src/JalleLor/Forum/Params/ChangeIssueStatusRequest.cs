/*
 * Ids of rows and the one Status they should all take.
 */
namespace JalleLor.Forum.Params
{
    /// <summary>把一组问题或回复改为同一状态</summary>
    public class ChangeIssueStatusRequest
    {
        public int[] Ids { get; set; }

        public int Status { get; set; }
    }
}
