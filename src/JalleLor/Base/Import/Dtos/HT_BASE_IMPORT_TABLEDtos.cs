/*
 * Input and output shapes of an import table configuration with a string key.
 * HtBaseImportTableInputDto extends the input with items, so one request can carry a table and its
 * columns together; the output type has no such list.
 */
using JalleLor.Core;

namespace JalleLor.Base.Import.Dtos
{
    /// <summary>输入DTO：导入表配置</summary>
    public class HT_BASE_IMPORT_TABLEInputDto : HT_BASE_InputDto<string>
    {
        public string TABLE_NAME { get; set; }

        public string IMPORT_CODE { get; set; }

        public string IMPORT_DESC { get; set; }

        public string IMPORT_LOCALTION { get; set; }

        public string PRIMARY_KEY { get; set; }

        /// <summary>
        /// DISTINCT_FLAG is an int in which 1 turns the uniqueness check on, while DISTINCT_OPTYPE
        /// is a string code that chooses what happens to a duplicate.
        /// </summary>
        public int DISTINCT_FLAG { get; set; }

        public string DISTINCT_OPTYPE { get; set; }
    }

    /// <summary>输入DTO：导入表配置及其列</summary>
    public class HtBaseImportTableInputDto : HT_BASE_IMPORT_TABLEInputDto
    {
        public IEnumerable<HT_BASE_IMPORT_COLUMNInputDto> items { get; set; }
    }

    /// <summary>输出DTO：导入表配置</summary>
    public class HT_BASE_IMPORT_TABLEOutputDto : HT_BASE_OutputDto<string>
    {
        public string TABLE_NAME { get; set; }

        public string IMPORT_CODE { get; set; }

        public string IMPORT_DESC { get; set; }

        public string IMPORT_LOCALTION { get; set; }

        public string PRIMARY_KEY { get; set; }

        public int DISTINCT_FLAG { get; set; }

        public string DISTINCT_OPTYPE { get; set; }
    }
}
