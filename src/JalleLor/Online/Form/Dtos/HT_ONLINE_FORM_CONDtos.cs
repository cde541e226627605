/*
 * Shapes for an online form configuration: a flat input and output, a save input that adds the
 * design JSON and the field and parameter rows, and a read output that splits the field rows into
 * all, grid, form and search lists beside the parameters. FlowFormOutputDto bundles, for a
 * workflow task, a form entity, its design JSON, its displayed fields, its type and style, and a
 * record's data. Because only the derived input declares FROM_JSON, an update through the flat
 * input cannot carry the design JSON.
 */
using JalleLor.Core;
using JalleLor.Online.Form.Entities;

namespace JalleLor.Online.Form.Dtos
{
    /// <summary>输入DTO：在线表单数据配置（表单设计JSON只随新增和设计保存写入）</summary>
    public class HT_ONLINE_FORM_CONInputDto : HT_BASE_InputDto<string>
    {
        /// <summary>列表数据SQL（空：整张数据表）</summary>
        public string GRID_DATASQL { get; set; }

        /// <summary>数据表</summary>
        public string FORM_DATATABLE { get; set; }

        /// <summary>表单类别（WorkFlow：流程表单）</summary>
        public string FORM_CLASS { get; set; }

        /// <summary>流程编号</summary>
        public string FORM_FLOW_ID { get; set; }

        /// <summary>流程名称</summary>
        public string FORM_FLOW_NAME { get; set; }

        /// <summary>表单类型</summary>
        public string FORM_TYPE { get; set; }

        /// <summary>表单样式</summary>
        public string FORM_STYLE { get; set; }
    }

    /// <summary>输出DTO：在线表单数据配置</summary>
    public class HT_ONLINE_FORM_CONOutputDto : HT_BASE_OutputDto<string>
    {
        /// <summary>表单设计JSON</summary>
        public string FROM_JSON { get; set; }

        /// <summary>列表数据SQL（空：整张数据表）</summary>
        public string GRID_DATASQL { get; set; }

        /// <summary>数据表</summary>
        public string FORM_DATATABLE { get; set; }

        /// <summary>表单类别（WorkFlow：流程表单）</summary>
        public string FORM_CLASS { get; set; }

        /// <summary>流程编号</summary>
        public string FORM_FLOW_ID { get; set; }

        /// <summary>流程名称</summary>
        public string FORM_FLOW_NAME { get; set; }

        /// <summary>表单类型</summary>
        public string FORM_TYPE { get; set; }

        /// <summary>表单样式</summary>
        public string FORM_STYLE { get; set; }
    }

    /// <summary>输入DTO：在线表单数据配置及其字段和参数</summary>
    public class HtOnlineFormConInputDto : HT_ONLINE_FORM_CONInputDto
    {
        /// <summary>表单设计JSON</summary>
        public string FROM_JSON { get; set; }

        /// <summary>
        /// lineItems and paramItems are the child rows saved with the form. Each row points back to
        /// the form through FORM_CODE.
        /// </summary>
        public List<HT_ONLINE_FORM_CONLINEInputDto> lineItems { get; set; }

        public List<HT_ONLINE_FORM_CONPARAMLINEInputDto> paramItems { get; set; }
    }

    /// <summary>输出DTO：在线表单配置，及其字段（全部、列表、表单、查询）和参数</summary>
    public class HtOnlineFormConOutputDto : HT_ONLINE_FORM_CONOutputDto
    {
        /// <summary>
        /// All four field lists use the same row type. gridInfo, formInfo and searchInfo line up
        /// with the GRID_DISPLAY_FLAG, FORM_DISPLAY_FLAG and SEARCH_QUERY_FLAG of a field row.
        /// </summary>
        public List<HT_ONLINE_FORM_CONLINEOutputDto> columnsInfo { get; set; }

        public List<HT_ONLINE_FORM_CONLINEOutputDto> gridInfo { get; set; }

        public List<HT_ONLINE_FORM_CONLINEOutputDto> formInfo { get; set; }

        public List<HT_ONLINE_FORM_CONLINEOutputDto> searchInfo { get; set; }

        public List<HT_ONLINE_FORM_CONPARAMLINEOutputDto> paramsInfo { get; set; }
    }

    /// <summary>输出DTO：流程工作的表单及其数据</summary>
    public class FlowFormOutputDto
    {
        /// <summary>
        /// FormCon holds the form entity itself rather than an output DTO. FromJson, FromType and
        /// FromStyle sit beside it as separate members.
        /// </summary>
        public HT_ONLINE_FORM_CON FormCon { get; set; }

        public string FromJson { get; set; }

        public List<HT_ONLINE_FORM_CONLINEOutputDto> FromInfo { get; set; }

        public string FromType { get; set; }

        public string FromStyle { get; set; }

        /// <summary>
        /// FormData is typed object, so a record of any shape can be returned. Reading it requires
        /// knowing the form's data table.
        /// </summary>
        public object FormData { get; set; }
    }
}
