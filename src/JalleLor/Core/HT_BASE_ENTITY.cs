using OSharp.Entity;

namespace JalleLor.Core
{
    /// <summary>An entity of the business tables.</summary>
    public interface IHT_BASE_ENTITY<TKey> : IEntity<TKey>
    {
    }

    /// <summary>The columns that every business table has: key, stop flag, order, memo and who wrote the row when.</summary>
    public abstract class HT_BASE_ENTITY<TKey> : IHT_BASE_ENTITY<TKey>
    {
        public TKey Id { get; set; }

        public int Stop_Flag { get; set; }

        public decimal? Show_Order { get; set; }

        public string Memo_Text { get; set; }

        public int? CreatedId { get; set; }

        public string CreatedUser { get; set; }

        public DateTime CreatedTime { get; set; }

        public int? LastUpdaterId { get; set; }

        public string LastUpdatedUser { get; set; }

        public DateTime? LastUpdatedTime { get; set; }
    }

    /// <summary>The input of a business table: key, stop flag, order and memo.</summary>
    public class HT_BASE_InputDto<TKey> : IInputDto<TKey>
    {
        public TKey Id { get; set; }

        public int Stop_Flag { get; set; }

        public decimal? Show_Order { get; set; }

        public string Memo_Text { get; set; }
    }

    /// <summary>The output of a business table, with who wrote the row when.</summary>
    public class HT_BASE_OutputDto<TKey> : IOutputDto
    {
        public TKey Id { get; set; }

        public int Stop_Flag { get; set; }

        public decimal? Show_Order { get; set; }

        public string Memo_Text { get; set; }

        public int? CreatedId { get; set; }

        public string CreatedUser { get; set; }

        public DateTime CreatedTime { get; set; }

        public int? LastUpdaterId { get; set; }

        public string LastUpdatedUser { get; set; }

        public DateTime? LastUpdatedTime { get; set; }
    }
}
