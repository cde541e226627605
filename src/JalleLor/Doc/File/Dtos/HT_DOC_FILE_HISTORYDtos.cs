/*
 * Input and output shapes of a file's history row, field for field the same as the
 * HT_DOC_FILE_HISTORY entity, so Mapster can copy between them by name. Each row points back to
 * its file through DOC_CODE, which the mapping in DocFilePack fills from the file's Id.
 */
using JalleLor.Core;

namespace JalleLor.Doc.File.Dtos
{
    /// <summary>输入DTO：文件历史版本</summary>
    public class HT_DOC_FILE_HISTORYInputDto : HT_BASE_InputDto<string>
    {
        /// <summary>文件Id</summary>
        public string DOC_CODE { get; set; }

        /// <summary>
        /// Folder of the file this version belongs to, taken by name from the file when the row is
        /// mapped from it.
        /// </summary>
        public string DOC_FOLDER_CODE { get; set; }

        /// <summary>历史文件名，如 "a_V1.0.0.xlsx"</summary>
        public string DOC_DESC { get; set; }

        public string DOC_POSTFIX { get; set; }

        /// <summary>
        /// Version of this row, in the form the file's DOC_VERSION uses, such as "1.0.0".
        /// </summary>
        public string DOC_VERSION { get; set; }

        public int DOC_PUBLISH_FLAG { get; set; }

        public string DOC_CATEGORY_CODE { get; set; }

        /// <summary>历史文件所在的相对路径</summary>
        public string DOC_PATH { get; set; }

        public string ORG_CODE { get; set; }

        public string ORG_DESC { get; set; }

        public string ORG_CHILD { get; set; }
    }

    /// <summary>输出DTO：文件历史版本</summary>
    public class HT_DOC_FILE_HISTORYOutputDto : HT_BASE_OutputDto<string>
    {
        /// <summary>文件Id</summary>
        public string DOC_CODE { get; set; }

        public string DOC_FOLDER_CODE { get; set; }

        /// <summary>历史文件名，如 "a_V1.0.0.xlsx"</summary>
        public string DOC_DESC { get; set; }

        public string DOC_POSTFIX { get; set; }

        public string DOC_VERSION { get; set; }

        public int DOC_PUBLISH_FLAG { get; set; }

        public string DOC_CATEGORY_CODE { get; set; }

        /// <summary>历史文件所在的相对路径</summary>
        public string DOC_PATH { get; set; }

        public string ORG_CODE { get; set; }

        public string ORG_DESC { get; set; }

        public string ORG_CHILD { get; set; }
    }
}
