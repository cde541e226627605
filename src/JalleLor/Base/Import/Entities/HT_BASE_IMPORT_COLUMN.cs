/*
 * Stored column mapping of an import table under a string key. COLUMN_TYPE and COLUMN_LENGTH
 * describe the target column, and the three FK fields work together to name the lookup table, its
 * column and a where condition.
 */
using JalleLor.Core;

namespace JalleLor.Base.Import.Entities
{
    /// <summary>基础管理-导入列配置：目标表的一列从模板的哪一列、哪条SQL或哪个外键取值</summary>
    public class HT_BASE_IMPORT_COLUMN : HT_BASE_ENTITY<string>
    {
        public string COLUMN_CODE { get; set; }

        /// <summary>所属导入表配置的Id</summary>
        public string TABLE_CODE { get; set; }

        public string COLUMN_NAME { get; set; }

        public string COLUMN_TYPE { get; set; }

        public int COLUMN_LENGTH { get; set; }

        public string COLUMN_VAL { get; set; }

        public string COLUMN_EXECUTESQL { get; set; }

        /// <summary>1：参与唯一性检查</summary>
        public int COLUMN_DISTINCT { get; set; }

        public string FK_TABLE_NAME { get; set; }

        public string FK_COLUMN_NAME { get; set; }

        public string FK_WHERE { get; set; }

        public string TEMPLATE_COLUMN_NAME { get; set; }
    }
}
