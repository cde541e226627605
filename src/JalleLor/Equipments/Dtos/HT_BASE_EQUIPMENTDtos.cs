using JalleLor.Core;

namespace JalleLor.Equipments.Dtos
{
    /// <summary>输入DTO：设备数据</summary>
    public class HT_BASE_EQUIPMENTInputDto : HT_BASE_InputDto<string>
    {
    }

    /// <summary>输出DTO：设备数据</summary>
    public class HT_BASE_EQUIPMENTOutputDto : HT_BASE_OutputDto<string>
    {
    }
}
