/*
 * Input and output shapes of a file's row, matching the HT_DOC_FILE_INFO entity field by field so
 * that they map by name. On the entity, DOC_PATH is NotMapped and is meant to be read by a left
 * join on the folder, so the output can carry a folder path while a DOC_PATH sent in on the input
 * has no column to be saved in.
 */
using JalleLor.Core;

namespace JalleLor.Doc.File.Dtos
{
    /// <summary>输入DTO：文件信息</summary>
    public class HT_DOC_FILE_INFOInputDto : HT_BASE_InputDto<string>
    {
        /// <summary>所在文件夹Id</summary>
        public string DOC_FOLDER_CODE { get; set; }

        /// <summary>文件名</summary>
        public string DOC_DESC { get; set; }

        /// <summary>后缀，如 ".xlsx"</summary>
        public string DOC_POSTFIX { get; set; }

        /// <summary>版本号，如 "1.0.0"</summary>
        public string DOC_VERSION { get; set; }

        /// <summary>1 已发布</summary>
        public int DOC_PUBLISH_FLAG { get; set; }

        /// <summary>
        /// Category of the file; a history row built from the file takes the same value by name.
        /// </summary>
        public string DOC_CATEGORY_CODE { get; set; }

        /// <summary>0 为实际文件</summary>
        public int DOC_BELONG_FLAG { get; set; }

        /// <summary>1 为机构首页流程图</summary>
        public int INDEX_FLAG { get; set; }

        public string ORG_CODE { get; set; }

        public string ORG_DESC { get; set; }

        public string ORG_CHILD { get; set; }

        /// <summary>所在文件夹的相对路径</summary>
        public string DOC_PATH { get; set; }
    }

    /// <summary>输出DTO：文件信息</summary>
    public class HT_DOC_FILE_INFOOutputDto : HT_BASE_OutputDto<string>
    {
        /// <summary>所在文件夹Id</summary>
        public string DOC_FOLDER_CODE { get; set; }

        /// <summary>文件名</summary>
        public string DOC_DESC { get; set; }

        /// <summary>后缀，如 ".xlsx"</summary>
        public string DOC_POSTFIX { get; set; }

        /// <summary>版本号，如 "1.0.0"</summary>
        public string DOC_VERSION { get; set; }

        /// <summary>1 已发布</summary>
        public int DOC_PUBLISH_FLAG { get; set; }

        public string DOC_CATEGORY_CODE { get; set; }

        /// <summary>0 为实际文件</summary>
        public int DOC_BELONG_FLAG { get; set; }

        /// <summary>1 为机构首页流程图</summary>
        public int INDEX_FLAG { get; set; }

        /// <summary>
        /// Organisation fields, which the file, its folder and its history rows all carry under the
        /// same names.
        /// </summary>
        public string ORG_CODE { get; set; }

        public string ORG_DESC { get; set; }

        public string ORG_CHILD { get; set; }

        /// <summary>所在文件夹的相对路径</summary>
        public string DOC_PATH { get; set; }
    }
}
