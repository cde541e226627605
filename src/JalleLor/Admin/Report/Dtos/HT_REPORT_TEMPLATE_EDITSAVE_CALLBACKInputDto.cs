/*
 * Data posted after the report designer saves a template: the template's code, its file name and
 * its parameter list. Each parameter carries only a Name.
 */
namespace JalleLor.Admin.Report.Dtos
{
    /// <summary>报表设计器保存后的回调</summary>
    public class HT_REPORT_TEMPLATE_EDITSAVE_CALLBACKInputDto
    {
        /// <summary>报表编码（模板的Id）</summary>
        public string TEMPLATE_CODE { get; set; }

        /// <summary>报表文件名</summary>
        public string TEMPLATE_DESC { get; set; }

        /// <summary>报表参数</summary>
        public List<ReportParaDto> REPORT_PARAS { get; set; }
    }

    /// <summary>一个报表参数</summary>
    public class ReportParaDto
    {
        public string Name { get; set; }
    }
}
