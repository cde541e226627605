/*
 * Stored class with an int key; SHIFTRULEID names the shift rule it follows.
 */
using JalleLor.Core;

namespace JalleLor.Base.ClassGroup.Entities
{
    /// <summary>工厂模型-班组信息</summary>
    public class HT_BASE_CLASS : HT_BASE_ENTITY<int>
    {
        public string CLASS_NAME { get; set; }

        public int SHIFTRULEID { get; set; }
    }
}
