using JalleLor.Core;

namespace JalleLor.Online.Form.Entities
{
    /// <summary>实体：在线表单数据配置</summary>
    public class HT_ONLINE_FORM_CON : HT_BASE_ENTITY<string>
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
}
