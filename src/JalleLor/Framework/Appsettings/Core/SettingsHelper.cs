using System.Data.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using OSharp.Core.Packs;

namespace JalleLor.Framework.Appsettings.Core
{
    /// <summary>
    /// Reads and writes the program's settings file (appsettings.json in the content root, or the
    /// file that "JalleLor:AppSettings:Path" names) by dotted section paths such as "OSharp.Redis",
    /// and takes database connection strings apart and puts them together.
    /// </summary>
    public class SettingsHelper
    {
        private static readonly object FileLock = new object();
        private readonly string _file;

        public SettingsHelper(IConfiguration configuration, IWebHostEnvironment environment)
        {
            string file = configuration["JalleLor:AppSettings:Path"];
            _file = string.IsNullOrEmpty(file) ? Path.Combine(environment.ContentRootPath, "appsettings.json") : file;
        }

        /// <summary>The section at <paramref name="path"/> (the whole file for an empty path); null when there is none.</summary>
        public JToken ReadConfig(string path)
        {
            JObject root = Load();
            return string.IsNullOrEmpty(path) ? root : root.SelectToken(path);
        }

        /// <summary>Writes the sections at <paramref name="paths"/> of <paramref name="config"/> into the file, in place of what stands there.</summary>
        public void SaveApiConfig(string[] paths, JObject config)
        {
            lock (FileLock)
            {
                JObject root = Load();
                foreach (string path in paths ?? Array.Empty<string>())
                {
                    JToken value = config.SelectToken(path);
                    if (value == null)
                    {
                        continue;
                    }
                    string[] names = path.Split('.');
                    JObject parent = root;
                    foreach (string name in names[..^1])
                    {
                        if (parent[name] is not JObject child)
                        {
                            parent[name] = child = new JObject();
                        }
                        parent = child;
                    }
                    parent[names[^1]] = value.DeepClone();
                }
                File.WriteAllText(_file, root.ToString(Formatting.Indented));
            }
        }

        /// <summary>
        /// Gives every object under <paramref name="token"/> that holds a "ConnectionString" the parts of
        /// that string as ip, port, dbname, uname and pwd, the names that TestDataBaseCon takes.
        /// </summary>
        public void ConvertConnStringToIPs(JToken token)
        {
            if (token is not JContainer container)
            {
                return;
            }
            foreach (JObject section in container.DescendantsAndSelf().OfType<JObject>().Where(o => o["ConnectionString"]?.Type == JTokenType.String).ToList())
            {
                var parts = ParseConnString((string)section["ConnectionString"], (string)section["DatabaseType"]);
                section["ip"] = parts.Host;
                section["port"] = parts.Port;
                section["dbname"] = parts.Database;
                section["uname"] = parts.User;
                section["pwd"] = parts.Password;
            }
        }

        /// <summary>The parts of a connection string as a JSON object, under the given names.</summary>
        public string ReplaceDbConfigLabel(string connStr, string hostLbl, string portLbl, string dbLbl, string userLbl, string pwdLbl)
        {
            var parts = ParseConnString(connStr, null);
            return new JObject
            {
                [hostLbl] = parts.Host,
                [portLbl] = parts.Port,
                [dbLbl] = parts.Database,
                [userLbl] = parts.User,
                [pwdLbl] = parts.Password
            }.ToString(Formatting.None);
        }

        /// <summary>A connection string of the given database type (SqlServer, MySql, PostgreSql, Oracle or Sqlite).</summary>
        public string getConnStringByType(string type, string ip, string port, string db, string user, string pwd)
        {
            bool hasPort = !string.IsNullOrEmpty(port);
            return (type ?? "").ToLowerInvariant() switch
            {
                "sqlserver" => $"Server={ip}{(hasPort ? "," + port : "")};Database={db};User Id={user};Password={pwd};",
                "mysql" => $"Server={ip};{(hasPort ? $"Port={port};" : "")}Database={db};User Id={user};Password={pwd};",
                "postgresql" or "npgsql" => $"Host={ip};{(hasPort ? $"Port={port};" : "")}Database={db};Username={user};Password={pwd};",
                "oracle" => $"Data Source={ip}{(hasPort ? ":" + port : "")}/{db};User Id={user};Password={pwd};",
                "sqlite" => $"Data Source={db}",
                _ => throw new NotSupportedException($"不支持的数据库类型“{type}”")
            };
        }

        private JObject Load()
        {
            lock (FileLock)
            {
                return JObject.Parse(File.ReadAllText(_file));
            }
        }

        /// <summary>Host, port, database, user and password of a connection string; for SQLite the file is the database.</summary>
        private static (string Host, string Port, string Database, string User, string Password) ParseConnString(string connStr, string type)
        {
            var builder = new DbConnectionStringBuilder { ConnectionString = connStr ?? "" };
            string Value(params string[] keys) => keys.Where(builder.ContainsKey).Select(k => builder[k]?.ToString()).FirstOrDefault();
            string source = Value("Server", "Host", "Data Source", "Address", "Addr") ?? "";
            string database = Value("Database", "Initial Catalog");
            string port = Value("Port");
            if (string.Equals(type, "Sqlite", StringComparison.OrdinalIgnoreCase))
            {
                return (null, null, source, null, null);
            }
            int slash = source.IndexOf('/');
            if (slash >= 0)
            {
                database ??= source[(slash + 1)..];
                source = source[..slash];
            }
            int sep = source.LastIndexOfAny(new[] { ',', ':' });
            if (sep >= 0)
            {
                port ??= source[(sep + 1)..];
                source = source[..sep];
            }
            return (source, port, database, Value("User Id", "Uid", "User", "Username", "User Name"), Value("Password", "Pwd"));
        }
    }

    /// <summary>Stops the program; coming back up is left to whatever hosts it.</summary>
    public class ProcessHelper
    {
        private readonly IHostApplicationLifetime _lifetime;

        public ProcessHelper(IHostApplicationLifetime lifetime)
        {
            _lifetime = lifetime;
        }

        public void Stop() => _lifetime.StopApplication();
    }

    public class AppsettingsPack : OsharpPack
    {
        public override IServiceCollection AddServices(IServiceCollection services)
        {
            services.AddSingleton<SettingsHelper>();
            services.AddSingleton<ProcessHelper>();
            return services;
        }
    }
}
