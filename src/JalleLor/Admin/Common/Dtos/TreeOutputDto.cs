/*
 * A tree node sent to the client and linked both ways: parentKey holds the parent's key, and
 * children nests the subtree. Because children has no initializer, it stays null unless it is
 * filled.
 */
namespace JalleLor.Admin.Common.Dtos
{
    /// <summary>树的一个节点</summary>
    public class TreeOutputDto
    {
        public int key { get; set; }

        public int parentKey { get; set; }

        public string title { get; set; }

        public bool expanded { get; set; }

        public bool isLeaf { get; set; }

        public string nodeType { get; set; }

        public List<TreeOutputDto> children { get; set; }
    }
}
