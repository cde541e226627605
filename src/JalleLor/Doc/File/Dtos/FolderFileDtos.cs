/*
 * DTOs of one item in a folder listing, which TYPE_FLAG marks as a file or a folder. The input
 * carries only the type, name, category and favourite record, while the output adds the path,
 * suffix, version, flags, folder and favourite date.
 */
using JalleLor.Core;

namespace JalleLor.Doc.File.Dtos
{
    /// <summary>输入DTO：文件夹中的一项（文件或文件夹）</summary>
    public class FolderFileInputDto : HT_BASE_InputDto<string>
    {
        /// <summary>"file" 或 "folder"</summary>
        public string TYPE_FLAG { get; set; }

        public string DOC_DESC { get; set; }

        public string DOC_CATEGORY_CODE { get; set; }

        /// <summary>收藏记录Id</summary>
        public string COLLECT_ID { get; set; }
    }

    /// <summary>输出DTO：文件夹中的一项（文件或文件夹）</summary>
    public class FolderFileOutputDto : HT_BASE_OutputDto<string>
    {
        /// <summary>"file" 或 "folder"</summary>
        public string TYPE_FLAG { get; set; }

        /// <summary>文件名或文件夹名</summary>
        public string DOC_DESC { get; set; }

        public string DOC_PATH { get; set; }

        public string DOC_POSTFIX { get; set; }

        public string DOC_VERSION { get; set; }

        /// <summary>
        /// This is a plain int, so it reads 0 when nothing sets it; the same holds for INDEX_FLAG.
        /// </summary>
        public int DOC_PUBLISH_FLAG { get; set; }

        public string DOC_FOLDER_CODE { get; set; }

        public string DOC_CATEGORY_CODE { get; set; }

        public int INDEX_FLAG { get; set; }

        /// <summary>收藏时间</summary>
        public DateTime? COLLECT_DATE { get; set; }

        /// <summary>收藏记录Id</summary>
        public string COLLECT_ID { get; set; }
    }
}
