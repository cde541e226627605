/*
 * Attachment entity with a text key. It holds the original and stored file names, the suffix, path
 * and size in KB, the business, table and type codes with their texts, and the key of the business
 * row.
 */
using JalleLor.Core;

namespace JalleLor.Doc.Attachment.Entities
{
    /// <summary>文档管理-系统附件</summary>
    public class HT_DOC_ATTACHMENT : HT_BASE_ENTITY<string>
    {
        /// <summary>原文件名</summary>
        public string DOC_DESC { get; set; }

        /// <summary>
        /// These six properties share their names and types with HT_DOC_ATTACHMENT_CON and with the
        /// attachment DTOs.
        /// </summary>
        public string DOC_BUSINESS_CODE { get; set; }

        public string DOC_BUSINESS_DESC { get; set; }

        public string BUSINESS_TABLE_CODE { get; set; }

        public string BUSINESS_TABLE_DESC { get; set; }

        public string DOC_TYPE_CODE { get; set; }

        public string DOC_TYPE_DESC { get; set; }

        /// <summary>存储文件名</summary>
        public string DOC_SERVER_NAME { get; set; }

        public string DOC_POSTFIX { get; set; }

        /// <summary>如 "/UploadFiles/..."</summary>
        public string DOC_PATH { get; set; }

        /// <summary>业务数据主键</summary>
        public string DOC_ORDER_KEY { get; set; }

        public string DOC_ORDER_DESC { get; set; }

        /// <summary>KB</summary>
        public decimal? DOC_SIZE { get; set; }
    }
}
