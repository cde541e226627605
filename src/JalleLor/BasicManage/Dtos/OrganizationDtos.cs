/*
 * Input and output DTOs of an organisation on a string key. Both carry the tree fields of the
 * Organization entity plus flow-chart, icon, summary and picture settings as plain strings; only
 * the output adds OrgParentDesc.
 */
using JalleLor.Core;

namespace JalleLor.BasicManage.Dtos
{
    /// <summary>输入DTO：组织机构，含其流程图配置</summary>
    public class OrganizationInputDto : HT_BASE_InputDto<string>
    {
        public string OrgCode { get; set; }

        public string OrgDesc { get; set; }

        /// <summary>
        /// The parent's Id, as on Organization.OrgParent; empty for a top-level organisation.
        /// </summary>
        public string OrgParent { get; set; }

        /// <summary>
        /// The level code, as on Organization.OrgChild: three digits per level, starting at 100.
        /// </summary>
        public string OrgChild { get; set; }

        public string OrgTagPrefix { get; set; }

        public string OrgIcon { get; set; }

        public string OrgFlowChartFolder { get; set; }

        public string OrgFlowChartIndex { get; set; }

        public string OrgEquipFlowIndex { get; set; }

        public string OrgSummary { get; set; }

        public string OrgPathPic { get; set; }
    }

    /// <summary>输出DTO：组织机构，含上级名称和流程图配置</summary>
    public class OrganizationOutputDto : HT_BASE_OutputDto<string>
    {
        public string OrgCode { get; set; }

        public string OrgDesc { get; set; }

        public string OrgParent { get; set; }

        /// <summary>
        /// Only on the output; the input DTO has no field of this name.
        /// </summary>
        public string OrgParentDesc { get; set; }

        public string OrgChild { get; set; }

        public string OrgTagPrefix { get; set; }

        public string OrgIcon { get; set; }

        public string OrgFlowChartFolder { get; set; }

        public string OrgFlowChartIndex { get; set; }

        public string OrgEquipFlowIndex { get; set; }

        public string OrgSummary { get; set; }

        public string OrgPathPic { get; set; }
    }
}
