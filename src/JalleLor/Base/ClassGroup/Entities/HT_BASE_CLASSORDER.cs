/*
 * Stored rotation entry that links a shift rule and a class by int ids. CLASS_NAME is NotMapped,
 * so setting it never changes the saved row.
 */
using System.ComponentModel.DataAnnotations.Schema;
using JalleLor.Core;
using JalleLor.Core.Extensions;

namespace JalleLor.Base.ClassGroup.Entities
{
    /// <summary>工厂模型-排班顺序：一个排班规则中班组轮换的次序（Show_Order）</summary>
    public class HT_BASE_CLASSORDER : HT_BASE_ENTITY<int>
    {
        public int SHIFTRULEID { get; set; }

        public int CLASSID { get; set; }

        /// <summary>班组名称，由 CLASSID 左连接班组信息读出</summary>
        [NotMapped]
        [LeftJoin(typeof(HT_BASE_CLASS), nameof(CLASSID))]
        public string CLASS_NAME { get; set; }
    }
}
