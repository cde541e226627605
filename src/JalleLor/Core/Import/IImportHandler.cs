using System.Data;
using Microsoft.AspNetCore.Http;

namespace JalleLor.Core.Import
{
    /// <summary>Reads an uploaded Excel sheet and writes its rows with SQL.</summary>
    public interface IImportHandler
    {
        /// <summary>The first sheet of an .xls or .xlsx file: its first row names the columns, each later row that is not blank is a row.</summary>
        DataTable ExcelToDataTable(IFormFile file);

        /// <summary>The text of a cell, trimmed, without line breaks.</summary>
        string ReplaceChar(object cellValue);

        /// <summary>The value of a custom code ($code$) of an import column.</summary>
        string ExecuteCode(string code, string tableName, List<Parameter> param);

        /// <summary>The first value of the first row that <paramref name="sql"/> gives, as text; empty when none.</summary>
        string GetDataRowValue(string sql);

        int ExecuteSql(string sql);

        DataTable ExecuteQueryTable(string sql);

        DbType StringToDbType(string typeName);

        /// <summary>Inserts a row, or updates the row whose key is <paramref name="pidOrSeq"/>; the row written goes to <paramref name="dtPID"/>, an error to <paramref name="executeLog"/>.</summary>
        bool ExecutoSql(string tableName, bool isInsert, List<Parameter> param, string primaryKey, string pidOrSeq, ref DataTable dtPID, ref string executeLog);
    }
}
