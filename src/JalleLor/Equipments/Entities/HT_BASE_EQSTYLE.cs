using JalleLor.Core;

namespace JalleLor.Equipments.Entities
{
    /// <summary>工厂模型-设备类别</summary>
    public class HT_BASE_EQSTYLE : HT_BASE_ENTITY<string>
    {
    }
}
