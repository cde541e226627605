using JalleLor.Core;

namespace JalleLor.Doc.File.Entities
{
    /// <summary>文档管理-文件分类</summary>
    public class HT_DOC_FILEBASE_CATEGORY : HT_BASE_ENTITY<string>
    {
    }
}
