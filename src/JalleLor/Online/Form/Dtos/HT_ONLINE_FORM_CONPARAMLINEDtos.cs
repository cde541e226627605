/*
 * Input and output shapes for one SQL parameter of an online form. Each holds the form's Id in
 * FORM_CODE, plus the parameter's name, caption and default value, all as strings.
 */
using JalleLor.Core;

namespace JalleLor.Online.Form.Dtos
{
    /// <summary>输入DTO：在线表单参数配置</summary>
    public class HT_ONLINE_FORM_CONPARAMLINEInputDto : HT_BASE_InputDto<string>
    {
        public string FORM_CODE { get; set; }

        /// <summary>
        /// PARAMETER_CODE names the SQL parameter. The default in PARAMETER_VAL is kept as text
        /// whatever the parameter's type.
        /// </summary>
        public string PARAMETER_CODE { get; set; }

        public string PARAMETER_NAME { get; set; }

        public string PARAMETER_CAPTION { get; set; }

        public string PARAMETER_VAL { get; set; }
    }

    /// <summary>输出DTO：在线表单参数配置</summary>
    public class HT_ONLINE_FORM_CONPARAMLINEOutputDto : HT_BASE_OutputDto<string>
    {
        public string FORM_CODE { get; set; }

        public string PARAMETER_CODE { get; set; }

        public string PARAMETER_NAME { get; set; }

        public string PARAMETER_CAPTION { get; set; }

        public string PARAMETER_VAL { get; set; }
    }
}
