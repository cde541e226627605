namespace JalleLor.Core.Utils
{
    /// <summary>Makes the numbers of new rows.</summary>
    public interface IGenerateService
    {
        /// <summary>The next number of a table, by its numbering rule; null when the table has no rule.</summary>
        string GetTableNumber(string tableName, string prefix = "");

        /// <summary>A new unique text key.</summary>
        string GenPrimaryKey();

        /// <summary>Fills the empty tree codes (3 digits a level) of the rows, below their parents' codes.</summary>
        void GenerateChild<T>(IEnumerable<T> rows, string childField, string parentField) where T : class;
    }
}
