/*
 * The current version of a document file. It keeps its folder's Id but not the folder path:
 * DOC_PATH is NotMapped and marked to be read by a left join from DOC_FOLDER_CODE to the folder's
 * DOC_FOLDER_PATH, as ToOutputs returns it. Mapping the file to a history row copies its fields by
 * name and puts its Id in DOC_CODE.
 */
using System.ComponentModel.DataAnnotations.Schema;
using JalleLor.Core;
using JalleLor.Core.Extensions;

namespace JalleLor.Doc.File.Entities
{
    /// <summary>文档管理-文件信息：文件存于 wwwroot 下其文件夹的路径中，名为 DOC_DESC</summary>
    public class HT_DOC_FILE_INFO : HT_BASE_ENTITY<string>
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

        public string ORG_CODE { get; set; }

        public string ORG_DESC { get; set; }

        public string ORG_CHILD { get; set; }

        /// <summary>所在文件夹的相对路径，由 DOC_FOLDER_CODE 左连接文件夹的 DOC_FOLDER_PATH 读出</summary>
        [NotMapped]
        [LeftJoin(typeof(HT_DOC_FILE_FOLDER), nameof(DOC_FOLDER_CODE), nameof(HT_DOC_FILE_FOLDER.DOC_FOLDER_PATH))]
        public string DOC_PATH { get; set; }
    }
}
