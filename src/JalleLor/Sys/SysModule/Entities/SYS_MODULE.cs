using System.ComponentModel.DataAnnotations.Schema;
using JalleLor.Core;
using JalleLor.Core.Extensions;
using JalleLor.Sys.SysApplication.Entities;

namespace JalleLor.Sys.SysModule.Entities
{
    /// <summary>系统模块（菜单）</summary>
    public class SYS_MODULE : HT_BASE_ENTITY<string>
    {
        /// <summary>所属应用</summary>
        public string APPLICATIONID { get; set; }

        /// <summary>所属应用名称，由 APPLICATIONID 左连接应用信息读出</summary>
        [NotMapped]
        [LeftJoin(typeof(SYS_APPLICATIONS), nameof(APPLICATIONID))]
        public string APPLICATION_NAME { get; set; }

        /// <summary>模块名称</summary>
        public string M_CNAME { get; set; }

        /// <summary>父模块</summary>
        public string M_PARENT { get; set; }

        /// <summary>按钮标识：0 模块，1 按钮</summary>
        public int M_BUTTON_FLAG { get; set; }
    }
}
