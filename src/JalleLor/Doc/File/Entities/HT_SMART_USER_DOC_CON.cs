/*
 * A bookmark of one user on one file or folder, told apart by CON_FLAG; it holds the item's Id,
 * folder code and name in its own columns.
 */
using JalleLor.Core;

namespace JalleLor.Doc.File.Entities
{
    /// <summary>文档管理-用户收藏的文件和文件夹</summary>
    public class HT_SMART_USER_DOC_CON : HT_BASE_ENTITY<string>
    {
        public int USERID { get; set; }

        /// <summary>用户昵称</summary>
        public string U_CNAME { get; set; }

        /// <summary>"file" 或 "folder"</summary>
        public string CON_FLAG { get; set; }

        public string DOC_FOLDER_CODE { get; set; }

        /// <summary>收藏的文件或文件夹Id</summary>
        public string DOC_CODE { get; set; }

        public string DOC_DESC { get; set; }

        public string DOC_CATEGORY_CODE { get; set; }
    }
}
