using JalleLor.Core;

namespace JalleLor.Equipments.Dtos
{
    /// <summary>输入DTO：设备状态</summary>
    public class HT_BASE_EQSTATEInputDto : HT_BASE_InputDto<string>
    {
    }

    /// <summary>输出DTO：设备状态</summary>
    public class HT_BASE_EQSTATEOutputDto : HT_BASE_OutputDto<string>
    {
    }
}
