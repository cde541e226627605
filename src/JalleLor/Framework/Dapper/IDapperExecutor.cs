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

        public IDbConnection GetDbConnection()
        {
            IDbConnection connection = new Microsoft.Data.Sqlite.SqliteConnection(_context.Database.GetConnectionString());
            connection.Open();
            return connection;
        }
    }
}
