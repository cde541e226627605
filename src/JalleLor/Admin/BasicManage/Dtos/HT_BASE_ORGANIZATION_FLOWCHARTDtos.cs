/*
 * Input and output shapes of an organization's flowchart settings, built on the project's HT_BASE
 * DTO bases with a string key. Both types carry the same eight string fields as the entity, and
 * none of them is checked or converted here.
 */
using JalleLor.Core;

namespace JalleLor.Admin.BasicManage.Dtos
{
    /// <summary>输入DTO：组织机构流程图扩展配置</summary>
    public class HT_BASE_ORGANIZATION_FLOWCHARTInputDto : HT_BASE_InputDto<string>
    {
        /// <summary>
        /// Id of the organization these settings belong to; the entity keeps one row for each
        /// organization.
        /// </summary>
        public string ORG_ID { get; set; }

        public string ORG_TAGPREFIX { get; set; }

        public string ORG_ICON { get; set; }

        public string ORG_FLOWCHARTFOLDER { get; set; }

        public string ORG_FLOWCHARTINDEX { get; set; }

        public string ORG_EQUIPFLOWINDEX { get; set; }

        public string ORG_SUMMARY { get; set; }

        public string ORG_PATHPIC { get; set; }
    }

    /// <summary>输出DTO：组织机构流程图扩展配置</summary>
    public class HT_BASE_ORGANIZATION_FLOWCHARTOutputDto : HT_BASE_OutputDto<string>
    {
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
