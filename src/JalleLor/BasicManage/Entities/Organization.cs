/*
 * Entity of an organisation held as a tree: each row points to its parent by Id and carries a
 * level code.
 */
using JalleLor.Core;

namespace JalleLor.BasicManage.Entities
{
    /// <summary>基础管理-组织机构</summary>
    public class Organization : HT_BASE_ENTITY<string>
    {
        public string OrgCode { get; set; }

        public string OrgDesc { get; set; }

        /// <summary>上级组织机构的Id，顶级为空</summary>
        public string OrgParent { get; set; }

        /// <summary>层级编码：每一级三位数字，从100开始</summary>
        public string OrgChild { get; set; }
    }
}
