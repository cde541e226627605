/*
 * Input and output shapes of a tag record, matching the entity field for field under a string key.
 * ORG_CODE and SERVER_NAME place the tag under an organization and a real-time database server.
 * PARENT_TAGNAME can refer to another tag by name, and VALUE_TYPE is a string code, not a number.
 */
using JalleLor.Core;

namespace JalleLor.Base.TagInfos.Dtos
{
    /// <summary>输入DTO：位号资料</summary>
    public class HT_BASE_TAGINFOInputDto : HT_BASE_InputDto<string>
    {
        public string ORG_CODE { get; set; }

        public string SERVER_NAME { get; set; }

        public string TAGINFO_NAME { get; set; }

        public string TAG_TYPE { get; set; }

        public string TAGINFO_DESC { get; set; }

        public string PARENT_TAGNAME { get; set; }

        public string TAGINFO_UNIT { get; set; }

        /// <summary>
        /// The limits and extremes are nullable decimals, so a missing value stays null rather than
        /// zero, and no order among them is checked here.
        /// </summary>
        public decimal? HIGH_LIMIT { get; set; }

        public decimal? LOW_LIMIT { get; set; }

        public decimal? TAGINFO_HIGHEXTREME { get; set; }

        public decimal? TAGINFO_LOWEXTREME { get; set; }

        public decimal? TAGINFO_LOWEREXTREME { get; set; }

        public decimal? TAGINFO_HIGHEREXTREME { get; set; }

        public string SRC_COLLECTOR { get; set; }

        /// <summary>
        /// A nullable decimal whose unit is not fixed by the type.
        /// </summary>
        public decimal? COLLECT_FREQUENCY { get; set; }

        public string SRC_TAGTYPE { get; set; }

        public string SRC_SYSTEM { get; set; }

        public string VALUE_TYPE { get; set; }
    }

    /// <summary>输出DTO：位号资料</summary>
    public class HT_BASE_TAGINFOOutputDto : HT_BASE_OutputDto<string>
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

        public string VALUE_TYPE { get; set; }
    }
}
