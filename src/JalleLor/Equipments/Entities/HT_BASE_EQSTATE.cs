using JalleLor.Core;

namespace JalleLor.Equipments.Entities
{
    /// <summary>工厂模型-设备状态</summary>
    public class HT_BASE_EQSTATE : HT_BASE_ENTITY<string>
    {
    }
}
