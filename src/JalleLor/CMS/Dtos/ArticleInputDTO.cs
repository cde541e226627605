/*
 * A plain key/value pair with no base class and no Id of its own.
 */
namespace JalleLor.CMS.Dtos
{
    /// <summary>一个栏目及其是否选中</summary>
    public class ArticleInputDTO
    {
        public int key { get; set; }

        public bool value { get; set; }
    }
}
