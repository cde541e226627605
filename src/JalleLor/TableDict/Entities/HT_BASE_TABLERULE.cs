using JalleLor.Core;

namespace JalleLor.TableDict.Entities
{
    /// <summary>
    /// 基础管理-数据编码规则：一张业务表编码的一段，按 Show_Order 依次拼接。
    /// TABLERULE_TYPE "0" 固定文字（TABLERULE_VALUE），"1" 日期（TABLERULE_VALUE 为格式，如 yyyyMMdd），
    /// "2" 流水号（TABLERULE_LENGTH 位，补零；TABLERULE_SERIAL 为上次发出的号）。
    /// </summary>
    public class HT_BASE_TABLERULE : HT_BASE_ENTITY<int>
    {
        /// <summary>所属数据表字典的 Id</summary>
        public string TABLEDICT_ID { get; set; }

        public string TABLERULE_TYPE { get; set; }

        public string TABLERULE_VALUE { get; set; }

        public int TABLERULE_LENGTH { get; set; }

        public int TABLERULE_SERIAL { get; set; }
    }
}
