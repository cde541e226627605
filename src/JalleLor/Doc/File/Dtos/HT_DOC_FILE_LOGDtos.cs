using JalleLor.Core;

namespace JalleLor.Doc.File.Dtos
{
    /// <summary>输入DTO：文件操作日志</summary>
    public class HT_DOC_FILE_LOGInputDto : HT_BASE_InputDto<string>
    {
    }

    /// <summary>输出DTO：文件操作日志</summary>
    public class HT_DOC_FILE_LOGOutputDto : HT_BASE_OutputDto<string>
    {
    }
}
