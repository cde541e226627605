/*
 * Input and output shapes of a table dictionary row; each adds only the business table name to its
 * base DTO.
 */
using JalleLor.Core;

namespace JalleLor.TableDict.Dtos
{
    /// <summary>输入DTO：数据表字典</summary>
    public class HT_BASE_TABLEDICTInputDto : HT_BASE_InputDto<string>
    {
        public string TABLEDICT_TABLENAME { get; set; }
    }

    /// <summary>输出DTO：数据表字典</summary>
    public class HT_BASE_TABLEDICTOutputDto : HT_BASE_OutputDto<string>
    {
        public string TABLEDICT_TABLENAME { get; set; }
    }
}
