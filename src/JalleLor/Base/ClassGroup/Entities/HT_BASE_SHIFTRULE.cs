/*
 * Stored shift rule: an int key and a name.
 */
using JalleLor.Core;

namespace JalleLor.Base.ClassGroup.Entities
{
    /// <summary>工厂模型-排班规则</summary>
    public class HT_BASE_SHIFTRULE : HT_BASE_ENTITY<int>
    {
        public string SHIFTRULE_NAME { get; set; }
    }
}
