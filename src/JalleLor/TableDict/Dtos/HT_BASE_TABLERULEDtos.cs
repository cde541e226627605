/*
 * Input and output shapes of one coding-rule segment with an int key; the entity describes how
 * each TABLERULE_TYPE uses the value, length and serial.
 */
using JalleLor.Core;

namespace JalleLor.TableDict.Dtos
{
    /// <summary>输入DTO：数据编码规则</summary>
    public class HT_BASE_TABLERULEInputDto : HT_BASE_InputDto<int>
    {
        /// <summary>
        /// Id of the owning HT_BASE_TABLEDICT, which is a string even though this rule's own key is
        /// an int.
        /// </summary>
        public string TABLEDICT_ID { get; set; }

        public string TABLERULE_TYPE { get; set; }

        public string TABLERULE_VALUE { get; set; }

        public int TABLERULE_LENGTH { get; set; }

        public int TABLERULE_SERIAL { get; set; }
    }

    /// <summary>输出DTO：数据编码规则</summary>
    public class HT_BASE_TABLERULEOutputDto : HT_BASE_OutputDto<int>
    {
        public string TABLEDICT_ID { get; set; }

        public string TABLERULE_TYPE { get; set; }

        public string TABLERULE_VALUE { get; set; }

        public int TABLERULE_LENGTH { get; set; }

        public int TABLERULE_SERIAL { get; set; }
    }
}
