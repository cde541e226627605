using JalleLor.Core;

namespace JalleLor.Equipments.Entities
{
    /// <summary>工厂模型-设备数据</summary>
    public class HT_BASE_EQUIPMENT : HT_BASE_ENTITY<string>
    {
    }
}
