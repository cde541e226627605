/*
 * Input and output DTOs that add no fields to their base DTOs.
 */
using JalleLor.Core;

namespace JalleLor.Workplace.Dtos
{
    public class HT_SMART_USER_MODULE_CONInputDto : HT_BASE_InputDto<string>
    {
    }

    public class HT_SMART_USER_MODULE_CONOutputDto : HT_BASE_OutputDto<string>
    {
    }
}
