/*
 * Input and output DTOs for an order status; each adds only a string MODULEID to a base with a
 * string key.
 */
using JalleLor.Core;

namespace JalleLor.Sys.Order.Dtos
{
    /// <summary>输入DTO：订单状态</summary>
    public class HT_BASE_ORDERSTATUSInputDto : HT_BASE_InputDto<string>
    {
        public string MODULEID { get; set; }
    }

    /// <summary>输出DTO：订单状态</summary>
    public class HT_BASE_ORDERSTATUSOutputDto : HT_BASE_OutputDto<string>
    {
        public string MODULEID { get; set; }
    }
}
