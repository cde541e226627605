using JalleLor.Core;

namespace JalleLor.Admin.BasicManage.Entities
{
    /// <summary>基础管理-组织机构流程图</summary>
    public class HT_BASE_ORGANIZATION_FLOWCHART : HT_BASE_ENTITY<string>
    {
        /// <summary>组织机构Id</summary>
        public string ORG_ID { get; set; }

        /// <summary>位号前缀，逗号分隔</summary>
        public string ORG_TAGPREFIX { get; set; }
    }
}
