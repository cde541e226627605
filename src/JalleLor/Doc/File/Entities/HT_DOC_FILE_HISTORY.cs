/*
 * A stored earlier version of a file, found through DOC_CODE, the Id of that file. Unlike
 * HT_DOC_FILE_INFO, its DOC_PATH has no NotMapped attribute, so the path is a column of its own.
 */
using JalleLor.Core;

namespace JalleLor.Doc.File.Entities
{
    /// <summary>文档管理-文件历史版本</summary>
    public class HT_DOC_FILE_HISTORY : HT_BASE_ENTITY<string>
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
