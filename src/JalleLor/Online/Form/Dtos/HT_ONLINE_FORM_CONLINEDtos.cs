/*
 * Input and output shapes for one field of an online form. Both carry the fourteen members of the
 * form field entity under the same names and types.
 */
using JalleLor.Core;

namespace JalleLor.Online.Form.Dtos
{
    /// <summary>输入DTO：在线表单字段配置</summary>
    public class HT_ONLINE_FORM_CONLINEInputDto : HT_BASE_InputDto<string>
    {
        public string FORM_CODE { get; set; }

        public string COLUMN_CODE { get; set; }

        public string COLUMN_NAME { get; set; }

        public string COLUMN_CAPTION { get; set; }

        public string COLUMN_TYPE { get; set; }

        /// <summary>
        /// COLUMN_LENGTH is a plain int while COLUMN_DIGITS is int?. A missing length therefore
        /// binds to 0, but missing digits stay null.
        /// </summary>
        public int COLUMN_LENGTH { get; set; }

        public int? COLUMN_DIGITS { get; set; }

        public string DEFAULT_VAL { get; set; }

        public string COLUMN_VAL { get; set; }

        /// <summary>
        /// The five flags are non-nullable ints. A flag left out of a request binds to 0, which is
        /// not the value 1 that marks yes.
        /// </summary>
        public int KEY_FLAG { get; set; }

        public int NULL_FLAG { get; set; }

        public int GRID_DISPLAY_FLAG { get; set; }

        public int FORM_DISPLAY_FLAG { get; set; }

        public int SEARCH_QUERY_FLAG { get; set; }
    }

    /// <summary>输出DTO：在线表单字段配置</summary>
    public class HT_ONLINE_FORM_CONLINEOutputDto : HT_BASE_OutputDto<string>
    {
        /// <summary>
        /// The output mirrors the input exactly, so a field row read out can be sent back
        /// unchanged.
        /// </summary>
        public string FORM_CODE { get; set; }

        public string COLUMN_CODE { get; set; }

        public string COLUMN_NAME { get; set; }

        public string COLUMN_CAPTION { get; set; }

        public string COLUMN_TYPE { get; set; }

        public int COLUMN_LENGTH { get; set; }

        public int? COLUMN_DIGITS { get; set; }

        public string DEFAULT_VAL { get; set; }

        public string COLUMN_VAL { get; set; }

        public int KEY_FLAG { get; set; }

        public int NULL_FLAG { get; set; }

        public int GRID_DISPLAY_FLAG { get; set; }

        public int FORM_DISPLAY_FLAG { get; set; }

        public int SEARCH_QUERY_FLAG { get; set; }
    }
}
