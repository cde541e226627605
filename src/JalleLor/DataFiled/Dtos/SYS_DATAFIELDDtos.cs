/*
 * Input and output DTOs of the data dictionary, plus an output that carries one entry together
 * with its list of values.
 */
using JalleLor.Core;
using JalleLor.DataFiled.Entities;
using JalleLor.Sys.SysFileds.Dtos;
using OSharp.Mapping;

namespace JalleLor.DataFiled.Dtos
{
    /// <summary>输入DTO：数据字典</summary>
    public class SYS_DATAFIELDInputDto : HT_BASE_InputDto<string>
    {
        public string F_CODE { get; set; }

        public string F_CURRENT_VALUE { get; set; }
    }

    /// <summary>输出DTO：数据字典</summary>
    public class SYS_DATAFIELDOutputDto : HT_BASE_OutputDto<string>
    {
        public string F_CODE { get; set; }

        public string F_CURRENT_VALUE { get; set; }
    }

    /// <summary>输出DTO：数据字典及其值（按显示顺序）</summary>
    public class SYS_DATAFIELD_KEY_VALUEOutputDto : SYS_DATAFIELDOutputDto
    {
        /// <summary>
        /// Copies the entry's properties onto this object, then maps the values in the order given,
        /// so any sorting is left to the caller; a null list leaves Values empty, never null.
        /// </summary>
        public SYS_DATAFIELD_KEY_VALUEOutputDto(SYS_DATAFIELD field, List<SYS_DATAFIELD_VALUE> values)
        {
            field.MapTo(this);
            Values = values?.MapTo<List<SYS_DATAFIELD_VALUEOutputDto>>() ?? new List<SYS_DATAFIELD_VALUEOutputDto>();
        }

        public List<SYS_DATAFIELD_VALUEOutputDto> Values { get; set; }
    }
}
