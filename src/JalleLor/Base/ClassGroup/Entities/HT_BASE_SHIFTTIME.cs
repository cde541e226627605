/*
 * Stored shift belonging to a shift rule. Start and end are kept as strings, so ordering them or
 * doing arithmetic on them needs parsing first. The NotMapped rule name is left out of the saved
 * row.
 */
using System.ComponentModel.DataAnnotations.Schema;
using JalleLor.Core;
using JalleLor.Core.Extensions;

namespace JalleLor.Base.ClassGroup.Entities
{
    /// <summary>工厂模型-班次信息：一个排班规则中的班次时段（"hh:mm"）</summary>
    public class HT_BASE_SHIFTTIME : HT_BASE_ENTITY<int>
    {
        public int SHIFTRULEID { get; set; }

        public string SHIFTTIME_NAME { get; set; }

        public string SHIFTTIME_START { get; set; }

        public string SHIFTTIME_END { get; set; }

        /// <summary>排班规则名称，由 SHIFTRULEID 左连接排班规则读出</summary>
        [NotMapped]
        [LeftJoin(typeof(HT_BASE_SHIFTRULE), nameof(SHIFTRULEID))]
        public string SHIFTRULE_NAME { get; set; }
    }
}
