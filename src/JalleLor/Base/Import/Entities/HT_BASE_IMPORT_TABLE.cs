/*
 * Stored import target under a string key. Its columns are HT_BASE_IMPORT_COLUMN rows whose
 * TABLE_CODE holds this Id, and PRIMARY_KEY names the key used when a duplicate is updated by key.
 */
using JalleLor.Core;

namespace JalleLor.Base.Import.Entities
{
    /// <summary>基础管理-导入表配置：一个导入编码写入的目标表</summary>
    public class HT_BASE_IMPORT_TABLE : HT_BASE_ENTITY<string>
    {
        public string TABLE_NAME { get; set; }

        public string IMPORT_CODE { get; set; }

        public string IMPORT_DESC { get; set; }

        /// <summary>模板文件路径（wwwroot下）</summary>
        public string IMPORT_LOCALTION { get; set; }

        public string PRIMARY_KEY { get; set; }

        /// <summary>1：导入前检查唯一性</summary>
        public int DISTINCT_FLAG { get; set; }

        /// <summary>重复时："0" 删除后导入，"1" 不导入，其它 按主键更新</summary>
        public string DISTINCT_OPTYPE { get; set; }
    }
}
