/*
 * Input and output DTOs of the attachment storage config, both with the same properties as
 * HT_DOC_ATTACHMENT_CON. LIMIT_SIZE and ALLOW_POSTFIX are kept as text with their units and dots,
 * as given, not as parsed numbers or lists.
 */
using JalleLor.Core;

namespace JalleLor.Doc.Attachment.Dtos
{
    /// <summary>输入DTO：附件存储配置</summary>
    public class HT_DOC_ATTACHMENT_CONInputDto : HT_BASE_InputDto<string>
    {
        /// <summary>0 仅上传，1 存附件表，2 自定义附件表</summary>
        public string DOC_SAVE_TYPE { get; set; }

        /// <summary>大小上限，如 "500kb"、"10mb"</summary>
        public string LIMIT_SIZE { get; set; }

        /// <summary>允许的后缀，如 ".jpg,.png"</summary>
        public string ALLOW_POSTFIX { get; set; }

        /// <summary>
        /// These six properties share their names with the attachment entity and DTOs, so a
        /// config's codes can be copied onto an attachment by name.
        /// </summary>
        public string DOC_BUSINESS_CODE { get; set; }

        public string DOC_BUSINESS_DESC { get; set; }

        public string BUSINESS_TABLE_CODE { get; set; }

        public string BUSINESS_TABLE_DESC { get; set; }

        public string DOC_TYPE_CODE { get; set; }

        public string DOC_TYPE_DESC { get; set; }
    }

    /// <summary>输出DTO：附件存储配置</summary>
    public class HT_DOC_ATTACHMENT_CONOutputDto : HT_BASE_OutputDto<string>
    {
        /// <summary>0 仅上传，1 存附件表，2 自定义附件表</summary>
        public string DOC_SAVE_TYPE { get; set; }

        /// <summary>大小上限，如 "500kb"、"10mb"</summary>
        public string LIMIT_SIZE { get; set; }

        /// <summary>允许的后缀，如 ".jpg,.png"</summary>
        public string ALLOW_POSTFIX { get; set; }

        /// <summary>
        /// These are the same six shared properties as on the input DTO.
        /// </summary>
        public string DOC_BUSINESS_CODE { get; set; }

        public string DOC_BUSINESS_DESC { get; set; }

        public string BUSINESS_TABLE_CODE { get; set; }

        public string BUSINESS_TABLE_DESC { get; set; }

        public string DOC_TYPE_CODE { get; set; }

        public string DOC_TYPE_DESC { get; set; }
    }
}
