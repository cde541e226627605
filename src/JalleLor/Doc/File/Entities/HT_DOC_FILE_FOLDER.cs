/*
 * One folder in the document tree: DOC_PARENT_CODE links it to its parent ("-1" at the top),
 * DOC_CHILD encodes its place in three-digit steps, and DOC_FOLDER_PATH locates it under wwwroot.
 * DocFilePack seeds two top folders, with DOC_CHILD "100" and "101".
 */
using JalleLor.Core;

namespace JalleLor.Doc.File.Entities
{
    /// <summary>文档管理-文件夹</summary>
    public class HT_DOC_FILE_FOLDER : HT_BASE_ENTITY<string>
    {
        /// <summary>文件夹名称</summary>
        public string DOC_FOLDER_DESC { get; set; }

        /// <summary>
        /// The seeded top folders set this equal to DOC_FOLDER_DESC.
        /// </summary>
        public string DOC_FOLDER_CAPTION { get; set; }

        /// <summary>文件夹类型：0 我的文件，1 机构文档，-1 公共文档，3 收藏，4 流程图</summary>
        public int DOC_FOLDER_FLAG { get; set; }

        /// <summary>上级文件夹Id，顶级为 "-1"</summary>
        public string DOC_PARENT_CODE { get; set; }

        /// <summary>wwwroot 下的相对路径</summary>
        public string DOC_FOLDER_PATH { get; set; }

        /// <summary>层级编码：每一级三位数字</summary>
        public string DOC_CHILD { get; set; }

        public string DOC_CATEGORY_CODE { get; set; }

        /// <summary>0 为实际目录</summary>
        public int DOC_BELONG_FLAG { get; set; }

        public string ORG_CODE { get; set; }

        public string ORG_DESC { get; set; }

        public string ORG_CHILD { get; set; }
    }
}
