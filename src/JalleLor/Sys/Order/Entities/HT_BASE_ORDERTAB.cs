/*
 * Order-tab entity with a string key, adding only MODULEID to its base.
 */
using JalleLor.Core;

namespace JalleLor.Sys.Order.Entities
{
    /// <summary>基础管理-订单页签，属于一个系统模块</summary>
    public class HT_BASE_ORDERTAB : HT_BASE_ENTITY<string>
    {
        public string MODULEID { get; set; }
    }
}
