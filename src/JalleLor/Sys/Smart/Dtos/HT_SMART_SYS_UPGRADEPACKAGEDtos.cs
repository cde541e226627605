/*
 * Input and output DTOs for an app upgrade package that repeat the entity's fields, except that
 * the input leaves out PUBLISH_FLAG, so only the output carries the publish state.
 */
using JalleLor.Core;

namespace JalleLor.Sys.Smart.Dtos
{
    /// <summary>输入DTO：APP升级包</summary>
    public class HT_SMART_SYS_UPGRADEPACKAGEInputDto : HT_BASE_InputDto<string>
    {
        public string APP_ID { get; set; }

        public string APP_NAME { get; set; }

        public string PACKAGE_PLATFORM { get; set; }

        public string PACKAGE_VERSION { get; set; }

        public string PACKAGE_TYPE { get; set; }

        public string PACKAGE_DESC { get; set; }

        public string SERVER_DOMAIN { get; set; }

        public string DOWNLOAD_URL { get; set; }

        public string ALTERNATE_DOWNLOAD_URL { get; set; }

        /// <summary>
        /// Nullable on both sides, so a request that omits it yields null rather than 0.
        /// </summary>
        public int? USE_ALTERNATE_DOWNLOAD_URL { get; set; }
    }

    /// <summary>输出DTO：APP升级包</summary>
    public class HT_SMART_SYS_UPGRADEPACKAGEOutputDto : HT_BASE_OutputDto<string>
    {
        public string APP_ID { get; set; }

        public string APP_NAME { get; set; }

        public string PACKAGE_PLATFORM { get; set; }

        public string PACKAGE_VERSION { get; set; }

        public string PACKAGE_TYPE { get; set; }

        public string PACKAGE_DESC { get; set; }

        public string SERVER_DOMAIN { get; set; }

        public string DOWNLOAD_URL { get; set; }

        public string ALTERNATE_DOWNLOAD_URL { get; set; }

        public int? USE_ALTERNATE_DOWNLOAD_URL { get; set; }

        /// <summary>
        /// A plain int, so it reads 0 when the source sets nothing; the entity's summary gives
        /// meanings only for 1 and 2.
        /// </summary>
        public int PUBLISH_FLAG { get; set; }
    }
}
