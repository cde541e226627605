using JalleLor.Core;

namespace JalleLor.TableDict.Entities
{
    /// <summary>基础管理-数据表字典：一张业务表，其编码规则见 <see cref="HT_BASE_TABLERULE"/></summary>
    public class HT_BASE_TABLEDICT : HT_BASE_ENTITY<string>
    {
        /// <summary>业务表名</summary>
        public string TABLEDICT_TABLENAME { get; set; }
    }
}
