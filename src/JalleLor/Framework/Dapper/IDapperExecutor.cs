using System.Data;
using Dapper;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using OSharp.Core.Options;
using OSharp.Entity;

namespace JalleLor.Framework.Dapper
{
    /// <summary>Runs SQL through Dapper on the connection and transaction of the request's database context.</summary>
    public interface IDapperExecutor
    {
        DatabaseType CurrentDatabaseType { get; }

        OsharpDbContextOptions GetOsharpDbContextOptions();

        IEnumerable<T> FromSql<T>(string sql, object param = null);

        int ExecuteSqlCommand(string sql, object param = null);

        /// <summary>
        /// One page of the rows of <paramref name="sql"/> that meet <paramref name="conditions"/> ("where ..."), sorted by
        /// <paramref name="orderBy"/> (a column list); <paramref name="recordCount"/> is the number of all of them.
        /// </summary>
        IEnumerable<T> GetListPagedFromSql<T>(string sql, int pageIndex, int pageSize, out int recordCount, string conditions = null, string orderBy = null, object param = null);

        /// <summary>A new connection to the same database; the caller disposes it.</summary>
        IDbConnection GetDbConnection();
    }

    public class DapperExecutor : IDapperExecutor
    {
        private readonly DbContext _context;

        public DapperExecutor(DbContext context)
        {
            _context = context;
        }

        public DatabaseType CurrentDatabaseType => DatabaseType.Sqlite;

        public OsharpDbContextOptions GetOsharpDbContextOptions() => new OsharpDbContextOptions { DatabaseType = CurrentDatabaseType };

        private IDbConnection Connection
        {
            get
            {
                _context.Database.OpenConnection();
                return _context.Database.GetDbConnection();
            }
        }

        private IDbTransaction Transaction => _context.Database.CurrentTransaction?.GetDbTransaction();

        public IEnumerable<T> FromSql<T>(string sql, object param = null) => Connection.Query<T>(sql, param, Transaction);

        public int ExecuteSqlCommand(string sql, object param = null) => Connection.Execute(sql, param, Transaction);

        public IEnumerable<T> GetListPagedFromSql<T>(string sql, int pageIndex, int pageSize, out int recordCount, string conditions = null, string orderBy = null, object param = null)
        {
            string rows = $"select t.* from ({sql}) t {conditions}";
            recordCount = Connection.ExecuteScalar<int>($"select count(*) from ({rows}) c", param, Transaction);
            var parameters = new DynamicParameters(param);
            // A page size of 0 or less gives every row.
            parameters.Add("PageSize", pageSize > 0 ? pageSize : -1);
            parameters.Add("PageOffset", pageSize > 0 ? (Math.Max(pageIndex, 1) - 1) * pageSize : 0);
            string order = string.IsNullOrWhiteSpace(orderBy) ? "" : " order by " + orderBy;
            return Connection.Query<T>($"{rows}{order} limit @PageSize offset @PageOffset", parameters, Transaction);
        }

        public IDbConnection GetDbConnection()
        {
            IDbConnection connection = new Microsoft.Data.Sqlite.SqliteConnection(_context.Database.GetConnectionString());
            connection.Open();
            return connection;
        }
    }
}
