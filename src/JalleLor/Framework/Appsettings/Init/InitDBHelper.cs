using Microsoft.Data.Sqlite;
using OSharp.Core.Packs;

namespace JalleLor.Framework.Appsettings.Init
{
    /// <summary>Checks the databases that the settings point at.</summary>
    public interface IInitDBHelper
    {
        /// <summary>Whether a connection of the given database type opens and answers a query.</summary>
        bool TestDBAccessible(string databaseType, string connString);
    }

    /// <summary>
    /// Opens SQLite databases, the one kind the program has a driver for: an existing file, opened for
    /// reading and writing. Other types have no driver here and are not accessible.
    /// </summary>
    public class InitDBHelper : IInitDBHelper
    {
        private readonly ILogger<InitDBHelper> _logger;

        public InitDBHelper(ILogger<InitDBHelper> logger)
        {
            _logger = logger;
        }

        public bool TestDBAccessible(string databaseType, string connString)
        {
            if (!string.Equals(databaseType, "Sqlite", StringComparison.OrdinalIgnoreCase))
            {
                _logger.LogWarning("没有{DatabaseType}数据库的驱动", databaseType);
                return false;
            }
            try
            {
                var builder = new SqliteConnectionStringBuilder(connString) { Mode = SqliteOpenMode.ReadWrite, Pooling = false };
                using var connection = new SqliteConnection(builder.ConnectionString);
                connection.Open();
                using SqliteCommand command = connection.CreateCommand();
                command.CommandText = "SELECT 1";
                command.ExecuteScalar();
                return true;
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "数据库无法连接");
                return false;
            }
        }
    }

    public class InitDBPack : OsharpPack
    {
        public override IServiceCollection AddServices(IServiceCollection services)
        {
            services.AddSingleton<IInitDBHelper, InitDBHelper>();
            return services;
        }
    }
}
