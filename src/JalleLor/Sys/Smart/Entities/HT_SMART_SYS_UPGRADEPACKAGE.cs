/*
 * Entity for an app upgrade package, keyed by string, holding the app, platform, version and
 * download addresses, and the publish flag.
 */
using JalleLor.Core;

namespace JalleLor.Sys.Smart.Entities
{
    /// <summary>系统管理-APP升级包；PUBLISH_FLAG 1 已发布，2 已下架</summary>
    public class HT_SMART_SYS_UPGRADEPACKAGE : HT_BASE_ENTITY<string>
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
        /// Non-nullable, so a new instance holds 0 until set, which is neither of the two values
        /// named above.
        /// </summary>
        public int PUBLISH_FLAG { get; set; }
    }
}
