using JalleLor.Core;

namespace JalleLor.Doc.File.Dtos
{
    /// <summary>输入DTO：文件分类</summary>
    public class HT_DOC_FILEBASE_CATEGORYInputDto : HT_BASE_InputDto<string>
    {
    }

    /// <summary>输出DTO：文件分类</summary>
    public class HT_DOC_FILEBASE_CATEGORYOutputDto : HT_BASE_OutputDto<string>
    {
    }
}
