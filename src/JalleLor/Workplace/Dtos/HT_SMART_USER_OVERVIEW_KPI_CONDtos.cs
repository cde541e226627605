/*
 * The input adds a KPI_PARAMS string to the base fields; the output DTO adds nothing.
 */
using JalleLor.Core;

namespace JalleLor.Workplace.Dtos
{
    public class HT_SMART_USER_OVERVIEW_KPI_CONInputDto : HT_BASE_InputDto<string>
    {
        public string KPI_PARAMS { get; set; }
    }

    public class HT_SMART_USER_OVERVIEW_KPI_CONOutputDto : HT_BASE_OutputDto<string>
    {
    }
}
