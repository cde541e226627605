/*
 * Carries the page, application and first- and last-level module an online user is in; SYS_ONLINE
 * keeps the same seven fields.
 */
namespace JalleLor.System.SysOnline.Dtos
{
    /// <summary>在线用户当前所在的模块</summary>
    public class SysOnlineModuleDto
    {
        public string CURRENT_URL { get; set; }

        public string APPLICATION_ID { get; set; }

        public string APPLICATION_NAME { get; set; }

        public string MODULE_FIRST_ID { get; set; }

        public string MODULE_FIRST_NAME { get; set; }

        public string MODULE_LAST_ID { get; set; }

        public string MODULE_LAST_NAME { get; set; }
    }
}
