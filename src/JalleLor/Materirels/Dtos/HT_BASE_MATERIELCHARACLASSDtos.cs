using JalleLor.Core;

namespace JalleLor.Materirels.Dtos
{
    /// <summary>输入DTO：物料属性分类</summary>
    public class HT_BASE_MATERIELCHARACLASSInputDto : HT_BASE_InputDto<string>
    {
    }

    /// <summary>输出DTO：物料属性分类</summary>
    public class HT_BASE_MATERIELCHARACLASSOutputDto : HT_BASE_OutputDto<string>
    {
    }
}
