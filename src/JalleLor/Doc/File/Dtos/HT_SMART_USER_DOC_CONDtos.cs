/*
 * Input and output shapes of a user's bookmark, mirroring HT_SMART_USER_DOC_CON; CON_FLAG decides
 * whether DOC_CODE names a file or a folder.
 */
using JalleLor.Core;

namespace JalleLor.Doc.File.Dtos
{
    /// <summary>输入DTO：文件收藏</summary>
    public class HT_SMART_USER_DOC_CONInputDto : HT_BASE_InputDto<string>
    {
        /// <summary>
        /// Numeric id of the user who owns the bookmark.
        /// </summary>
        public int USERID { get; set; }

        /// <summary>用户昵称</summary>
        public string U_CNAME { get; set; }

        /// <summary>"file" 或 "folder"</summary>
        public string CON_FLAG { get; set; }

        /// <summary>
        /// Folder code of the bookmarked item, kept next to DOC_CODE.
        /// </summary>
        public string DOC_FOLDER_CODE { get; set; }

        /// <summary>收藏的文件或文件夹Id</summary>
        public string DOC_CODE { get; set; }

        /// <summary>
        /// Name of the bookmarked item, held on the bookmark row itself; the entity has no join
        /// that reads it.
        /// </summary>
        public string DOC_DESC { get; set; }

        public string DOC_CATEGORY_CODE { get; set; }
    }

    /// <summary>输出DTO：文件收藏</summary>
    public class HT_SMART_USER_DOC_CONOutputDto : HT_BASE_OutputDto<string>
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
