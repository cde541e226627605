using System.Data;

namespace JalleLor.Core.Import
{
    /// <summary>The value of one column of an imported row.</summary>
    public class Parameter
    {
        /// <summary>The column of the target table.</summary>
        public string ParameterName { get; set; }

        public string Value { get; set; }

        public int Size { get; set; }

        public DbType DbType { get; set; }
    }

    /// <summary>The numbers (from 0) of the sheet rows that were inserted, updated and failed.</summary>
    public class ImportResult
    {
        public List<int> InsertNum { get; set; }

        public List<int> UpdateNum { get; set; }

        public List<int> ErrorNum { get; set; }

        /// <summary>What is done with a duplicate row (DISTINCT_OPTYPE of the table).</summary>
        public string UpdateType { get; set; }
    }
}
