/*
 * Input and output shapes of one column of an import configuration, matching the entity field for
 * field. TABLE_CODE ties the column to its import table, and HtBaseImportTableInputDto carries a
 * set of these in items. COLUMN_DISTINCT is an int flag in which 1 puts the column into the
 * uniqueness check.
 */
using JalleLor.Core;

namespace JalleLor.Base.Import.Dtos
{
    /// <summary>输入DTO：导入列配置</summary>
    public class HT_BASE_IMPORT_COLUMNInputDto : HT_BASE_InputDto<string>
    {
        public string COLUMN_CODE { get; set; }

        public string TABLE_CODE { get; set; }

        public string COLUMN_NAME { get; set; }

        public string COLUMN_TYPE { get; set; }

        public int COLUMN_LENGTH { get; set; }

        public string COLUMN_VAL { get; set; }

        public string COLUMN_EXECUTESQL { get; set; }

        public int COLUMN_DISTINCT { get; set; }

        public string FK_TABLE_NAME { get; set; }

        public string FK_COLUMN_NAME { get; set; }

        public string FK_WHERE { get; set; }

        /// <summary>
        /// Name of the column in the template file that the value is read from.
        /// </summary>
        public string TEMPLATE_COLUMN_NAME { get; set; }
    }

    /// <summary>输出DTO：导入列配置</summary>
    public class HT_BASE_IMPORT_COLUMNOutputDto : HT_BASE_OutputDto<string>
    {
        public string COLUMN_CODE { get; set; }

        public string TABLE_CODE { get; set; }

        public string COLUMN_NAME { get; set; }

        public string COLUMN_TYPE { get; set; }

        public int COLUMN_LENGTH { get; set; }

        public string COLUMN_VAL { get; set; }

        public string COLUMN_EXECUTESQL { get; set; }

        public int COLUMN_DISTINCT { get; set; }

        public string FK_TABLE_NAME { get; set; }

        public string FK_COLUMN_NAME { get; set; }

        public string FK_WHERE { get; set; }

        public string TEMPLATE_COLUMN_NAME { get; set; }
    }
}
