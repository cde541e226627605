/*
 * Stored tag record with a string key and the common HT_BASE entity fields. The high and low
 * limits and the four extremes are nullable decimals. The source fields record the collector, tag
 * type and system of the tag, and COLLECT_FREQUENCY records how often it is collected.
 */
using JalleLor.Core;

namespace JalleLor.Base.TagInfos
{
    /// <summary>工厂模型-位号资料（从实时数据库导入）</summary>
    public class HT_BASE_TAGINFO : HT_BASE_ENTITY<string>
    {
        public string ORG_CODE { get; set; }

        public string SERVER_NAME { get; set; }

        public string TAGINFO_NAME { get; set; }

        public string TAG_TYPE { get; set; }

        public string TAGINFO_DESC { get; set; }

        public string PARENT_TAGNAME { get; set; }

        public string TAGINFO_UNIT { get; set; }

        public decimal? HIGH_LIMIT { get; set; }

        public decimal? LOW_LIMIT { get; set; }

        public decimal? TAGINFO_HIGHEXTREME { get; set; }

        public decimal? TAGINFO_LOWEXTREME { get; set; }

        public decimal? TAGINFO_LOWEREXTREME { get; set; }

        public decimal? TAGINFO_HIGHEREXTREME { get; set; }

        public string SRC_COLLECTOR { get; set; }

        public decimal? COLLECT_FREQUENCY { get; set; }

        public string SRC_TAGTYPE { get; set; }

        public string SRC_SYSTEM { get; set; }

        /// <summary>"0" 模拟量，"1" 开关量，"2" 文本</summary>
        public string VALUE_TYPE { get; set; }
    }
}
