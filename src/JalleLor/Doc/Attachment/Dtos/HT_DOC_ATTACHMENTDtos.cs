/*
 * Input and output DTOs of an attachment, with the properties of the entity HT_DOC_ATTACHMENT
 * under the same names and types. Only the output adds DOC_URL, so a URL sent in is not part of
 * the input.
 */
using JalleLor.Core;

namespace JalleLor.Doc.Attachment.Dtos
{
    /// <summary>输入DTO：系统附件</summary>
    public class HT_DOC_ATTACHMENTInputDto : HT_BASE_InputDto<string>
    {
        /// <summary>原文件名</summary>
        public string DOC_DESC { get; set; }

        /// <summary>
        /// These six business, table and type properties share their names and types with the
        /// storage config HT_DOC_ATTACHMENT_CON.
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

        /// <summary>
        /// Like DOC_ORDER_KEY above, this name also appears on UploadFilesInputDto.
        /// </summary>
        public string DOC_ORDER_DESC { get; set; }

        /// <summary>KB</summary>
        public decimal? DOC_SIZE { get; set; }
    }

    /// <summary>输出DTO：系统附件</summary>
    public class HT_DOC_ATTACHMENTOutputDto : HT_BASE_OutputDto<string>
    {
        /// <summary>原文件名</summary>
        public string DOC_DESC { get; set; }

        /// <summary>
        /// These are the same six properties as on the input, also shared with
        /// HT_DOC_ATTACHMENT_CON.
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

        /// <summary>ServerUrl + DOC_PATH</summary>
        public string DOC_URL { get; set; }
    }
}
