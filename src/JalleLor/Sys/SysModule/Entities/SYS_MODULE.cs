/*
 * Entity for a system module, keyed by string. It holds the tree, display, button and message
 * settings that its DTOs copy, plus one unmapped field read through a join.
 */
using System.ComponentModel.DataAnnotations.Schema;
using JalleLor.Core;
using JalleLor.Core.Extensions;
using JalleLor.Sys.SysApplication.Entities;

namespace JalleLor.Sys.SysModule.Entities
{
    /// <summary>系统管理-模块（菜单与按钮）</summary>
    public class SYS_MODULE : HT_BASE_ENTITY<string>
    {
        /// <summary>
        /// The LeftJoin on APPLICATION_NAME names this property through nameof, so a rename here
        /// carries into the attribute and the join keeps pointing at it.
        /// </summary>
        public string APPLICATIONID { get; set; }

        /// <summary>所属应用名称，由 APPLICATIONID 左连接应用信息读出</summary>
        [NotMapped]
        [LeftJoin(typeof(SYS_APPLICATIONS), nameof(APPLICATIONID))]
        public string APPLICATION_NAME { get; set; }

        public string F_MODULEID { get; set; }

        public string M_CODE { get; set; }

        public string M_CNAME { get; set; }

        public string M_PARENT { get; set; }

        public string M_CHILD { get; set; }

        public string M_TREEPATH { get; set; }

        public string M_DIRECTORY { get; set; }

        public string M_VIEWURL { get; set; }

        /// <summary>
        /// This and the other plain int flags below hold 0 on a new instance; M_MESSAGE_FLAG is the
        /// only nullable one.
        /// </summary>
        public int M_ISSYSTEM { get; set; }

        public string M_ICON { get; set; }

        public string M_STYLE { get; set; }

        public string M_I18N { get; set; }

        public int M_GROUP { get; set; }

        public int M_REUSE { get; set; }

        public int M_SHORTCUT { get; set; }

        public int M_BUTTON_FLAG { get; set; }

        public string M_BUTTON_ACTION { get; set; }

        public int M_BUTTON_TYPE { get; set; }

        public string M_BUTTON_CLASS { get; set; }

        public string ORDERTAB_CODE { get; set; }

        public string APP_PLATFORM { get; set; }

        public string M_ICON_COLOR { get; set; }

        public string M_FONT_COLOR { get; set; }

        public int? M_MESSAGE_FLAG { get; set; }

        public string M_MESSAGE_TYPE { get; set; }

        public string M_MESSAGE_URL { get; set; }
    }
}
