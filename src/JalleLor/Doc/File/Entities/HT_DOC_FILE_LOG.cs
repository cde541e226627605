using JalleLor.Core;

namespace JalleLor.Doc.File.Entities
{
    /// <summary>文档管理-文件操作日志</summary>
    public class HT_DOC_FILE_LOG : HT_BASE_ENTITY<string>
    {
    }
}
