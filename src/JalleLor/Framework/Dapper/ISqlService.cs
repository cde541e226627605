namespace JalleLor.Framework.Dapper
{
    /// <summary>Parses SQL text.</summary>
    public interface ISqlService
    {
        /// <summary>The columns of a table of the database.</summary>
        ParseTableResult ParseTable2(string tableName);

        /// <summary>The parameters and the result columns of a query, without running it.</summary>
        ParseSqlResult ParseSql(string sql);
    }

    public class ParseTableResult
    {
        public bool Success { get; set; }

        public string Message { get; set; }

        public List<ParseTableEntity> ParseTableEntities { get; set; } = new List<ParseTableEntity>();
    }

    /// <summary>A column of a table.</summary>
    public class ParseTableEntity
    {
        public string COLUMN_NAME { get; set; }

        public string COLUMN_COMMENT { get; set; }

        /// <summary>The type without its length, e.g. varchar for varchar(50)</summary>
        public string DATA_TYPE { get; set; }

        public long COLUMN_LENGTH { get; set; }

        public int? NUMERIC_SCALE { get; set; }

        public string COLUMN_DEFAULT { get; set; }

        public bool IS_KEY { get; set; }

        public bool IS_NULLABLE { get; set; }

        /// <summary>The position of the column in the table, from 1</summary>
        public long COLUMN_ID { get; set; }
    }

    public class ParseSqlResult
    {
        public bool Success { get; set; }

        public string Message { get; set; }

        public List<string> Params { get; set; } = new List<string>();

        public List<string> Columns { get; set; } = new List<string>();
    }
}
