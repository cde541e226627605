/*
 * Input and output DTOs that add no fields to their base DTOs.
 */
using JalleLor.Core;

namespace JalleLor.Workplace.Dtos
{
    public class HT_SMART_USER_LIMS_CONInputDto : HT_BASE_InputDto<string>
    {
    }

    public class HT_SMART_USER_LIMS_CONOutputDto : HT_BASE_OutputDto<string>
    {
    }
}
