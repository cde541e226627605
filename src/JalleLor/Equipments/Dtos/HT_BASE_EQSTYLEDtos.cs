using JalleLor.Core;

namespace JalleLor.Equipments.Dtos
{
    /// <summary>输入DTO：设备类别</summary>
    public class HT_BASE_EQSTYLEInputDto : HT_BASE_InputDto<string>
    {
    }

    /// <summary>输出DTO：设备类别</summary>
    public class HT_BASE_EQSTYLEOutputDto : HT_BASE_OutputDto<string>
    {
    }
}
