namespace JalleLor.Core.Utils
{
    /// <summary>Makes the numbers of new rows.</summary>
    public interface IGenerateService
    {
        /// <summary>The next number of a table, by its numbering rule.</summary>
        string GetTableNumber(string tableName, string prefix = "");
    }
}
