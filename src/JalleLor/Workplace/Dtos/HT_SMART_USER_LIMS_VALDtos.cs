/*
 * An output DTO that adds no fields to its base output DTO.
 */
using JalleLor.Core;

namespace JalleLor.Workplace.Dtos
{
    public class HT_SMART_USER_LIMS_VALOutputDto : HT_BASE_OutputDto<string>
    {
    }
}
