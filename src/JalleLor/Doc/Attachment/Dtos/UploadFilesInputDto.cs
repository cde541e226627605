/*
 * All properties are reference types, so any that a request leaves out stay null.
 */
namespace JalleLor.Doc.Attachment.Dtos
{
    /// <summary>附件上传、查询和删除的参数</summary>
    public class UploadFilesInputDto
    {
        public IFormFile file { get; set; }

        /// <summary>附件存储配置Id</summary>
        public string CON_CODE { get; set; }

        /// <summary>无配置时 UploadFiles 下的相对目录</summary>
        public string SCOPE { get; set; }

        /// <summary>
        /// These two have the same names as DOC_ORDER_KEY and DOC_ORDER_DESC of the attachment.
        /// </summary>
        public string DOC_ORDER_KEY { get; set; }

        public string DOC_ORDER_DESC { get; set; }

        /// <summary>附件Id</summary>
        public string DOC_CODE { get; set; }
    }
}
