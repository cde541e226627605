/*
 * Turns an uploaded sheet into a DataTable of strings, resolves import codes, and writes rows
 * through Dapper. ExcelToDataTable reads each cell through CellText. ExecutoSql builds insert or
 * update SQL with numbered parameters and converts each Parameter's text by its DbType through
 * ToValue. It then commits or rolls back the unit of work for that row and reads the written row
 * back into dtPID. ExecuteSql opens a transaction on the shared DbContext when none is open.
 * ImportPack registers the import and export handlers as scoped.
 */
using System.Data;
using System.Globalization;
using Dapper;
using JalleLor.Core.Export;
using JalleLor.Framework.Dapper;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using NPOI.SS.UserModel;
using OSharp.Core.Packs;
using OSharp.Entity;
using OSharp.Identity;

namespace JalleLor.Core.Import
{
    /// <summary>
    /// The import handler on NPOI (Excel) and the request's database connection. A row written lasts
    /// at once, with what the request wrote before it (such as the delete of the row it replaces and
    /// the numbers of new keys), as an import is no unit of work; a row that fails takes those back.
    /// </summary>
    public class ImportHandler : IImportHandler
    {
        private readonly IDapperExecutor _dapper;
        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly IUnitOfWork _unitOfWork;
        private readonly DbContext _context;

        public ImportHandler(IDapperExecutor dapper, IHttpContextAccessor httpContextAccessor, IUnitOfWork unitOfWork, DbContext context)
        {
            _dapper = dapper;
            _httpContextAccessor = httpContextAccessor;
            _unitOfWork = unitOfWork;
            _context = context;
        }

        public DataTable ExcelToDataTable(IFormFile file)
        {
            // A missing or empty upload gives null, not an empty table.
            if (file == null || file.Length == 0)
            {
                return null;
            }
            using Stream stream = file.OpenReadStream();
            // WorkbookFactory tells .xls from .xlsx by the stream's content; only the first sheet
            // is read.
            ISheet sheet = WorkbookFactory.Create(stream).GetSheetAt(0);
            // The header is the first physical row. On an empty sheet it is null, and the table
            // gets no columns.
            IRow header = sheet.GetRow(sheet.FirstRowNum);
            DataTable table = new DataTable();
            var columns = new List<(int Index, DataColumn Column)>();
            foreach (ICell cell in header?.Cells ?? new List<ICell>())
            {
                string name = CellText(cell).Trim();
                if (name.Length > 0)
                {
                    // Each column keeps its sheet index, so a header in A and C with B blank reads
                    // its data from A and C. A repeated header name makes Columns.Add throw.
                    columns.Add((cell.ColumnIndex, table.Columns.Add(name)));
                }
            }
            // A row missing from the sheet gives null here; all its cells then read as "" and the
            // row is dropped below.
            for (int r = sheet.FirstRowNum + 1; r <= sheet.LastRowNum; r++)
            {
                IRow row = sheet.GetRow(r);
                DataRow dataRow = table.NewRow();
                foreach (var (index, column) in columns)
                {
                    dataRow[column] = CellText(row?.GetCell(index));
                }
                // A row whose cells are all blank or only spaces is dropped.
                if (columns.Any(c => ((string)dataRow[c.Column]).Trim().Length > 0))
                {
                    table.Rows.Add(dataRow);
                }
            }
            return table;
        }

        private static string CellText(ICell cell)
        {
            // A formula cell is read by the type of its cached result; a null cell counts as blank
            // and gives "".
            CellType type = cell?.CellType == CellType.Formula ? cell.CachedFormulaResultType : cell?.CellType ?? CellType.Blank;
            // Numbers use the invariant culture, so 3.5 gives "3.5". Dates give "yyyy-MM-dd
            // HH:mm:ss", and booleans give "True" or "False".
            return type switch
            {
                CellType.Numeric when DateUtil.IsCellDateFormatted(cell) => cell.DateCellValue?.ToString("yyyy-MM-dd HH:mm:ss") ?? "",
                CellType.Numeric => cell.NumericCellValue.ToString(CultureInfo.InvariantCulture),
                CellType.Boolean => cell.BooleanCellValue.ToString(),
                CellType.String => cell.StringCellValue,
                _ => ""
            };
        }

        public string ReplaceChar(object cellValue)
        {
            // Both null and DBNull give "".
            return cellValue == null || cellValue == DBNull.Value ? "" : cellValue.ToString().Replace("\r", "").Replace("\n", "").Trim();
        }

        /// <summary>
        /// GUID/NEWID: a new key; NOW, TODAY: the time, the date; USERID, USERNAME: the signed-in user; the
        /// name of a column set before in the row: its value; any other code stands for itself (so
        /// "soure.X" names the sheet column X).
        /// </summary>
        public string ExecuteCode(string code, string tableName, List<Parameter> param)
        {
            // The user is null outside a request, and then USERID and USERNAME give "".
            var user = _httpContextAccessor.HttpContext?.User?.Identity;
            // Codes are trimmed and compared without regard to case, so " now " matches NOW.
            switch (code.Trim().ToUpperInvariant())
            {
                case "GUID":
                case "NEWID":
                    // The "N" format gives 32 hex digits without hyphens.
                    return Guid.NewGuid().ToString("N");
                case "NOW":
                    return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                case "TODAY":
                    return DateTime.Today.ToString("yyyy-MM-dd");
                case "USERID":
                    return user?.GetUserId() ?? "";
                case "USERNAME":
                    return user?.GetUserName() ?? "";
            }
            // The lookup ignores case, e.g. a parameter NAME="Bob" and the code "name" give "Bob";
            // without a match the code itself is returned.
            return param.FirstOrDefault(p => string.Equals(p.ParameterName, code.Trim(), StringComparison.OrdinalIgnoreCase))?.Value ?? code;
        }

        public string GetDataRowValue(string sql)
        {
            // Each Dapper dynamic row is a dictionary of column name to value. With no rows, the
            // result is "".
            var row = (IDictionary<string, object>)_dapper.FromSql<dynamic>(sql).FirstOrDefault();
            return row?.Values.FirstOrDefault()?.ToString() ?? "";
        }

        /// <summary>Runs <paramref name="sql"/> in the request's transaction, kept or taken back with the row written next.</summary>
        public int ExecuteSql(string sql)
        {
            // A transaction is begun only when none is open, so several calls share one;
            // ExecutoSql's commit or rollback ends it.
            if (_context.Database.CurrentTransaction == null)
            {
                _context.Database.BeginTransaction();
            }
            return _dapper.ExecuteSqlCommand(sql);
        }

        public DataTable ExecuteQueryTable(string sql) => ToTable(_dapper.FromSql<dynamic>(sql));

        /// <summary>
        /// Columns are added in the order their names are first seen, and each row's values are
        /// placed by position. With no rows, the table has no columns.
        /// </summary>
        private static DataTable ToTable(IEnumerable<dynamic> rows)
        {
            DataTable table = new DataTable();
            foreach (IDictionary<string, object> row in rows)
            {
                foreach (string name in row.Keys.Where(k => !table.Columns.Contains(k)))
                {
                    table.Columns.Add(name, typeof(object));
                }
                table.Rows.Add(row.Values.Select(v => v ?? DBNull.Value).ToArray());
            }
            return table;
        }

        public DbType StringToDbType(string typeName)
        {
            // A size is cut off, e.g. "varchar(50)" becomes "varchar".
            string name = (typeName ?? "").Split('(')[0].Trim();
            // Names are matched to DbType without regard to case, e.g. "datetime" gives
            // DbType.DateTime. Plain numbers such as "11" are turned away, since Enum.TryParse
            // would accept them.
            if (Enum.TryParse(name, true, out DbType type) && !int.TryParse(name, out _))
            {
                return type;
            }
            // The names in this switch are not DbType names, e.g. "int" gives Int32, and any other
            // name falls back to String.
            return name.ToLowerInvariant() switch
            {
                "int" or "integer" => DbType.Int32,
                "bigint" or "long" => DbType.Int64,
                "number" or "numeric" or "money" => DbType.Decimal,
                "float" or "real" => DbType.Double,
                "bit" or "bool" => DbType.Boolean,
                "timestamp" => DbType.DateTime,
                _ => DbType.String
            };
        }

        public bool ExecutoSql(string tableName, bool isInsert, List<Parameter> param, string primaryKey, string pidOrSeq, ref DataTable dtPID, ref string executeLog)
        {
            // An update keeps the row's key: the key of the sheet row is only for new rows.
            List<Parameter> columns = isInsert ? param : param.Where(p => !string.Equals(p.ParameterName, primaryKey, StringComparison.OrdinalIgnoreCase)).ToList();
            // With columns A and B, an insert is "insert into T (A,B) values (@p0,@p1)". An update
            // is "update T set A = @p0,B = @p1 where K = @pid". Table and column names go into the
            // text as given.
            string sql = isInsert
                ? $"insert into {tableName} ({string.Join(",", columns.Select(c => c.ParameterName))}) values ({string.Join(",", columns.Select((c, i) => "@p" + i))})"
                : $"update {tableName} set {string.Join(",", columns.Select((c, i) => $"{c.ParameterName} = @p{i}"))} where {primaryKey} = @pid";
            try
            {
                // pid is always added; an insert's SQL does not use it.
                var values = new DynamicParameters(new { pid = pidOrSeq });
                for (int i = 0; i < columns.Count; i++)
                {
                    // The DbType is passed explicitly. A size is set only when it is positive.
                    values.Add("p" + i, ToValue(columns[i]), columns[i].DbType, size: columns[i].Size > 0 ? columns[i].Size : null);
                }
                // No affected rows counts as a failure, e.g. an update whose key matches no row.
                if (_dapper.ExecuteSqlCommand(sql, values) == 0)
                {
                    executeLog = "sql:[" + sql + "]未写入数据";
                    _unitOfWork.Rollback();
                    return false;
                }
                // Each row is committed on its own, as soon as it is written.
                _unitOfWork.Commit();
                // The key to read back is the primary-key parameter's value on an insert, or
                // pidOrSeq on an update. On an insert without such a parameter it is null, and
                // dtPID is left as it was.
                string key = isInsert ? param.FirstOrDefault(p => string.Equals(p.ParameterName, primaryKey, StringComparison.OrdinalIgnoreCase))?.Value : pidOrSeq;
                if (!string.IsNullOrEmpty(primaryKey) && key != null)
                {
                    // The row is read back after the commit and replaces what dtPID held.
                    dtPID = ToTable(_dapper.FromSql<dynamic>($"select * from {tableName} where {primaryKey} = @key", new { key }));
                }
                return true;
            }
            catch (Exception ex)
            {
                // The log keeps the SQL text and the error. Conversion errors from ToValue land
                // here too, since they are raised inside the try.
                executeLog = "sql:[" + sql + "]执行失败：" + ex.Message;
                _unitOfWork.Rollback();
                return false;
            }
        }

        /// <summary>The value of a parameter as its type: empty is null, except for text.</summary>
        private static object ToValue(Parameter parameter)
        {
            string value = parameter.Value;
            // Text types keep an empty string as is; other types turn empty into null below.
            if (parameter.DbType is DbType.String or DbType.AnsiString or DbType.StringFixedLength or DbType.AnsiStringFixedLength or DbType.Xml)
            {
                return value;
            }
            if (string.IsNullOrEmpty(value))
            {
                return null;
            }
            // Booleans: "1" gives true, "0" gives false, and anything else goes to bool.Parse.
            // Integers are parsed as long with Float style, so "1E3" gives 1000. Double and Single
            // are parsed as decimal as well.
            return parameter.DbType switch
            {
                DbType.Boolean => value == "1" || value != "0" && bool.Parse(value),
                DbType.Date or DbType.DateTime or DbType.DateTime2 or DbType.DateTimeOffset => DateTime.Parse(value, CultureInfo.InvariantCulture),
                DbType.Byte or DbType.Int16 or DbType.Int32 or DbType.Int64 => long.Parse(value, NumberStyles.Float, CultureInfo.InvariantCulture),
                DbType.Decimal or DbType.Currency or DbType.VarNumeric or DbType.Double or DbType.Single => decimal.Parse(value, NumberStyles.Float, CultureInfo.InvariantCulture),
                _ => value
            };
        }
    }

    /// <summary>Registers the import and export handlers.</summary>
    public class ImportPack : OsharpPack
    {
        public override IServiceCollection AddServices(IServiceCollection services)
        {
            // Scoped, so both handlers share the request's DbContext and unit of work.
            services.AddScoped<IImportHandler, ImportHandler>();
            services.AddScoped<IExportHandler, ExportHandler>();
            return services;
        }
    }
}
