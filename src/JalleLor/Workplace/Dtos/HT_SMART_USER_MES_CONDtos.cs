/*
 * The input carries a KPI name and EQ_UNIT_CODE. The output repeats both and adds RPT_VAL and
 * RPT_DATE, both kept as strings rather than as number or date types.
 */
using JalleLor.Core;

namespace JalleLor.Workplace.Dtos
{
    public class HT_SMART_USER_MES_CONInputDto : HT_BASE_InputDto<string>
    {
        public string KPI_NAME { get; set; }

        public string EQ_UNIT_CODE { get; set; }
    }

    public class HT_SMART_USER_MES_CONOutputDto : HT_BASE_OutputDto<string>
    {
        public string KPI_NAME { get; set; }

        public string EQ_UNIT_CODE { get; set; }

        public string RPT_VAL { get; set; }

        public string RPT_DATE { get; set; }
    }
}
