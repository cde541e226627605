using OSharp.Entity;

namespace JalleLor.Sys.SysPermission.Utils
{
    /// <summary>
    /// The SQL templates of the business permission queries, in the dialect of the database: an
    /// inner select from the table (alias t) inside an outer one (alias tt) that filters, counts and pages.
    /// </summary>
    public static class SysPermissionVal_SqlHelper
    {
        private const string Inner = "(SELECT {SelectColumns_Inner} FROM {TableName} t {WhereClause_Inner}) tt {WhereClause_Outter}";

        private static DatabaseType _databaseType = DatabaseType.Sqlite;

        public static void SetDatabaseType(DatabaseType databaseType) => _databaseType = databaseType;

        public static string NoPagedQuerySql => "SELECT {SelectColumns_Outter} FROM " + Inner;

        public static string CountQuerySql => "SELECT COUNT(*) FROM " + Inner;

        public static string PagedQuerySql => NoPagedQuerySql + (_databaseType is DatabaseType.SqlServer or DatabaseType.Oracle
            ? " ORDER BY 1 OFFSET {Offset} ROWS FETCH NEXT {RowsPerPage} ROWS ONLY"
            : " LIMIT {RowsPerPage} OFFSET {Offset}");
    }
}
