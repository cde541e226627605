/*
 * A flat select-list option that, unlike the tree node, has no parent or children.
 */
namespace JalleLor.Admin.Common.Dtos
{
    /// <summary>下拉选择的一项：键、标题、是否选中</summary>
    public class childrens
    {
        public int key { get; set; }

        public string title { get; set; }

        public bool value { get; set; }
    }
}
