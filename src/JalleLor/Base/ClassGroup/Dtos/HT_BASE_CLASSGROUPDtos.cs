using JalleLor.Core;

namespace JalleLor.Base.ClassGroup.Dtos
{
    /// <summary>输入DTO：班组分组</summary>
    public class HT_BASE_CLASSGROUPInputDto : HT_BASE_InputDto<int>
    {
    }

    /// <summary>输出DTO：班组分组</summary>
    public class HT_BASE_CLASSGROUPOutputDto : HT_BASE_OutputDto<int>
    {
    }
}
