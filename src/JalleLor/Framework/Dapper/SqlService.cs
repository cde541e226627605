using System.Data;
using System.Data.Common;
using System.Text.RegularExpressions;
using OSharp.Core.Packs;

namespace JalleLor.Framework.Dapper
{
    /// <summary>Reads table columns from the SQLite catalog, and a query's parameters and columns from its prepared statement.</summary>
    public class SqlService : ISqlService
    {
        private readonly IDapperExecutor _dapper;

        public SqlService(IDapperExecutor dapper)
        {
            _dapper = dapper;
        }

        private class TableColumn
        {
            public long cid { get; set; }
            public string name { get; set; }
            public string type { get; set; }
            public long notnull { get; set; }
            public string dflt_value { get; set; }
            public long pk { get; set; }
        }

        public ParseTableResult ParseTable2(string tableName)
        {
            // A blank name skips the query; otherwise the name goes in as a parameter, not into
            // the SQL text.
            List<TableColumn> columns = string.IsNullOrWhiteSpace(tableName) ? new List<TableColumn>()
                : _dapper.FromSql<TableColumn>("select * from pragma_table_info(@tableName)", new { tableName }).ToList();
            if (columns.Count == 0)
            {
                return new ParseTableResult { Message = $"数据表“{tableName}”不存在" };
            }
            return new ParseTableResult
            {
                Success = true,
                Message = "解析成功",
                ParseTableEntities = columns.Select(c =>
                {
                    // A size such as varchar(50) or decimal(18,2) stands in the type.
                    Match size = Regex.Match(c.type ?? "", @"^([^(]*)\(\s*(\d+)\s*(?:,\s*(\d+)\s*)?\)");
                    // Example: decimal(18,2) gives DATA_TYPE decimal, length 18, scale 2;
                    // varchar(50) gives length 50 and no scale; INTEGER keeps its type with length
                    // 0. A default of 'abc' becomes abc, a key column is never nullable, and cid
                    // counts from 0.
                    return new ParseTableEntity
                    {
                        COLUMN_NAME = c.name,
                        DATA_TYPE = size.Success ? size.Groups[1].Value.Trim() : c.type,
                        COLUMN_LENGTH = size.Success ? long.Parse(size.Groups[2].Value) : 0,
                        NUMERIC_SCALE = size.Groups[3].Success ? int.Parse(size.Groups[3].Value) : null,
                        COLUMN_DEFAULT = c.dflt_value?.Trim('\''),
                        IS_KEY = c.pk > 0,
                        IS_NULLABLE = c.notnull == 0 && c.pk == 0,
                        COLUMN_ID = c.cid + 1
                    };
                }).ToList()
            };
        }

        public ParseSqlResult ParseSql(string sql)
        {
            if (string.IsNullOrWhiteSpace(sql))
            {
                return new ParseSqlResult { Message = "SQL语句不能为空" };
            }
            // Parameters are @name or :name outside the quoted texts.
            List<string> names = Regex.Matches(Regex.Replace(sql, "'[^']*'", "''"), @"(?<![\w@:])[@:]([A-Za-z_]\w*)")
                .Select(m => m.Groups[1].Value).Distinct().ToList();
            using IDbConnection connection = _dapper.GetDbConnection();
            using IDbTransaction transaction = connection.BeginTransaction();
            try
            {
                using IDbCommand command = connection.CreateCommand();
                command.Transaction = transaction;
                command.CommandText = sql;
                foreach (string name in names)
                {
                    IDbDataParameter parameter = command.CreateParameter();
                    parameter.ParameterName = name;
                    parameter.Value = DBNull.Value;
                    command.Parameters.Add(parameter);
                }
                // The statement is only prepared, and whatever it did is rolled back.
                using IDataReader reader = command.ExecuteReader(CommandBehavior.SchemaOnly);
                return new ParseSqlResult
                {
                    Success = true,
                    Message = "解析成功",
                    Params = names,
                    Columns = Enumerable.Range(0, reader.FieldCount).Select(reader.GetName).ToList()
                };
            }
            catch (DbException ex)
            {
                // Only DbException is caught, and its message, such as a syntax error, becomes the
                // result's Message.
                return new ParseSqlResult { Message = ex.Message };
            }
            finally
            {
                // Runs after the reader and command are disposed at the end of the try block, so
                // nothing the statement did is kept, whether it succeeded or failed.
                transaction.Rollback();
            }
        }
    }

    public class SqlServicePack : OsharpPack
    {
        public override PackLevel Level => PackLevel.Framework;

        public override IServiceCollection AddServices(IServiceCollection services) => services.AddScoped<ISqlService, SqlService>();
    }
}
