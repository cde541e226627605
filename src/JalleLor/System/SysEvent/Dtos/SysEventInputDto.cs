namespace JalleLor.System.SysEvent.Dtos
{
    /// <summary>输入DTO：一次模块访问</summary>
    public class SysEventInputDto
    {
        /// <summary>访问的模块</summary>
        public string ModuleId { get; set; }

        /// <summary>访问的地址</summary>
        public string Url { get; set; }
    }
}
