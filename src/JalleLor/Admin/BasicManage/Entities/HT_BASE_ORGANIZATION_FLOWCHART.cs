/*
 * Stored flowchart settings of an organization. The row inherits the common HT_BASE entity fields
 * under a string key, and every column of its own is free text kept exactly as given.
 */
using JalleLor.Core;

namespace JalleLor.Admin.BasicManage.Entities
{
    /// <summary>基础管理-组织机构流程图扩展配置，一个组织机构一行</summary>
    public class HT_BASE_ORGANIZATION_FLOWCHART : HT_BASE_ENTITY<string>
    {
        /// <summary>组织机构的Id</summary>
        public string ORG_ID { get; set; }

        public string ORG_TAGPREFIX { get; set; }

        public string ORG_ICON { get; set; }

        public string ORG_FLOWCHARTFOLDER { get; set; }

        public string ORG_FLOWCHARTINDEX { get; set; }

        public string ORG_EQUIPFLOWINDEX { get; set; }

        public string ORG_SUMMARY { get; set; }

        public string ORG_PATHPIC { get; set; }
    }
}
