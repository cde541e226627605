/*
 * Imports spreadsheet rows into database tables, stores uploaded import templates and returns a
 * template's configuration record. ImportData reads the uploaded file into a DataTable through
 * importHandler, loads every configuration row with the import code and the active column settings
 * of the first of them, then, for each source row and each configured table, builds a parameter
 * list column by column from SQL lookups, $…$ code expressions, {…} cell placeholders, foreign-key
 * queries, generated primary keys and default values. A condition assembled from the distinct
 * columns decides whether the row is inserted, replaced, skipped or updated, and row indexes are
 * collected in an ImportResult. UploadExcel saves the file under the web root, points the template
 * record at it and deletes the previous file once the record is saved.
 */
using JalleLor.Base.Import.Dtos;
using JalleLor.Base.Import.Entities;
using JalleLor.Core.Import;
using JalleLor.Core.Utils;
using JalleLor.Framework.Dapper;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using OSharp.AspNetCore.UI;
using OSharp.Authorization;
using OSharp.Authorization.Modules;
using OSharp.Data;
using OSharp.Entity;
using System.Data;
using OSharp.AspNetCore.Mvc.Filters;
using System.ComponentModel;
using System.Text.RegularExpressions;
using OSharp.Exceptions;
using Microsoft.AspNetCore.Hosting;

namespace JalleLor.Application.Base.Import
{
    /// <summary>
    /// 导入管理服务
    /// </summary>
    [ModuleInfo(Position = "Import", PositionName = "导入模块")]
    [Description("基础管理-数据导入管理")]
    public class ImportManagerApiService : BaseApiService<HT_BASE_IMPORT_TABLE, HT_BASE_IMPORT_TABLEInputDto, HT_BASE_IMPORT_TABLEOutputDto, string>
    {
        /// <summary>
        /// sql执行器
        /// </summary>
        private IDapperExecutor dapper
        {
            // Resolved from the service provider on every access. It is read only in
            // getPrimaryKeyFromConfig, to get the database type for the fallback sequential GUID.
            get { return ServiceProvider.GetService<IDapperExecutor>(); }
        }

        private IEFConvertService efConvert
        {
            // Resolved on every access. Given a table name, it returns an entity type or null;
            // when that type implements ISoftDeletable, GetColumnName supplies the DeletedTime
            // column so queries can exclude soft-deleted rows.
            get { return ServiceProvider.GetService<IEFConvertService>(); }
        }

        /// <summary>
        /// Every spreadsheet read, cell conversion (ReplaceChar), $…$ code evaluation and raw SQL
        /// statement in ImportData goes through this handler.
        /// </summary>
        private readonly IImportHandler importHandler;

        /// <summary>获取 导入列 仓储</summary>
        protected IRepository<HT_BASE_IMPORT_COLUMN, string> HT_BASE_IMPORT_COLUMNRepository
        {
            // Column configuration repository, resolved on every access. ImportData keeps only
            // columns whose Stop_Flag is 0.
            get { return ServiceProvider.GetService<IRepository<HT_BASE_IMPORT_COLUMN, string>>(); }
        }

        /// <summary>
        /// Used by UploadExcel to find the web root. UploadExcel writes WebRootPath back when it is
        /// blank, so later requests reuse the derived path.
        /// </summary>
        private readonly IWebHostEnvironment hostingEnvironment;


        /// <summary>
        /// 初始化一个<see cref="ImportManagerApiService"/>类型的新实例
        /// </summary>
        public ImportManagerApiService(IServiceProvider provider, IImportHandler _importHandler, IWebHostEnvironment environment)
            : base(provider)
        {
            importHandler = _importHandler;
            hostingEnvironment = environment;
        }

        /// <summary>
        /// 数据导入管理导入数据
        /// </summary>
        [HttpPost]
        [ModuleInfo]
        [LoggedIn]
        [Description("数据导入管理导入数据")]
        public virtual AjaxResult ImportData(string importCode, IFormFile file)
        {
            // A null or row-less result skips the whole import and returns the empty-data error
            // from the else branch.
            DataTable dtSource = importHandler.ExcelToDataTable(file);
            if (dtSource != null && dtSource.Rows.Count > 0)
            {
                // Every configuration row with this import code is applied to each source row, in
                // list order. The table name, the primary key name and the column list below come
                // from the first row only, yet they are used for every table in tableData.
                List<HT_BASE_IMPORT_TABLE> tableData = Repository.QueryAsNoTracking().Where(x => x.IMPORT_CODE == importCode).ToList();
                // Stops the request when no configuration matches, before FirstOrDefault could
                // return null below.
                Check.NotNullOrEmpty(tableData, nameof(tableData));
                string tableName = tableData.FirstOrDefault().TABLE_NAME;
                string primarykey = tableData.FirstOrDefault().PRIMARY_KEY;
                // Column order matters: param grows as columns are resolved, and ExecuteCode only
                // receives the parameters of columns handled earlier in this list.
                List<HT_BASE_IMPORT_COLUMN> tableColumns = HT_BASE_IMPORT_COLUMNRepository.QueryAsNoTracking().Where(y => y.TABLE_CODE == tableData.FirstOrDefault().Id && y.Stop_Flag == 0).ToList();
                Check.NotNull(tableColumns, nameof(tableColumns));
                // Zero-based index of the current source row. It is the value recorded in
                // InsertNum, UpdateNum and ErrorNum and is incremented once per row.
                int dataRownum = 0;
                // The lists start empty so the Add and Remove calls below never hit null.
                ImportResult data = new ImportResult();
                data.InsertNum = new List<int>();
                data.UpdateNum = new List<int>();
                data.ErrorNum = new List<int>();

                int attempNum = 0;
                int splitAttemptNum = 0;
                string errorLog = string.Empty;
                // chRes is rebuilt for each row and holds one DataTable per table name. Because it
                // is filled with Dictionary.Add, the same TABLE_NAME must not occur twice in
                // tableData, or the second Add throws.
                Dictionary<string, DataTable> chRes = null;
                // Caches foreign-key query results for the whole import, keyed by FK table name,
                // so repeated lookup values avoid another query.
                Dictionary<string, DataTable> dFkMapping = new Dictionary<string, DataTable>();
                foreach (DataRow row in dtSource.Rows)
                {
                    // Reset per row, so the message returned at the end reflects only the last
                    // source row.
                    errorLog = string.Empty;
                    bool resultFlag = false;
                    chRes = new Dictionary<string, DataTable>();

                    string executeLog = string.Empty;


                    foreach (var item in tableData)
                    {
                        // Overwritten for each configuration row, so the result carries the
                        // DISTINCT_OPTYPE of the last one.
                        data.UpdateType = item.DISTINCT_OPTYPE;
                        // Reset for each table, so only the last table's outcome reaches the
                        // duplicate/failure message after this loop.
                        resultFlag = true;
                        string distictSql = string.Empty;
                        bool IsInsert = false;
                        List<Parameter> param = new List<Parameter>();

                        // A value is chosen in this order: COLUMN_EXECUTESQL if set, otherwise
                        // TEMPLATE_COLUMN_NAME, otherwise a generated key for the primary key
                        // column, otherwise COLUMN_VAL, otherwise an empty string. Foreign-key and
                        // default handling below can still replace it.
                        foreach (var Column_Model in tableColumns)
                        {
                            //解析导入参数
                            Parameter info = new Parameter();
                            info.ParameterName = Column_Model.COLUMN_NAME;
                            if (!string.IsNullOrEmpty(Column_Model.COLUMN_EXECUTESQL))
                            {
                                // Square brackets are removed first. Every "?" then becomes the
                                // mapped cell's ReplaceChar result inside single quotes, so
                                // "select ID from T where CODE=?" turns into "... where
                                // CODE='<cell>'".
                                string parametesql = Column_Model.COLUMN_EXECUTESQL.Replace("[", "").Replace("]", "");
                                if (!string.IsNullOrEmpty(Column_Model.TEMPLATE_COLUMN_NAME) && dtSource.Columns.Contains(Column_Model.TEMPLATE_COLUMN_NAME))
                                {
                                    parametesql = parametesql.Replace("?", "'" + importHandler.ReplaceChar(row[Column_Model.TEMPLATE_COLUMN_NAME]) + "'");
                                }
                                //如果是自定义的，执行相应的方法
                                string findstr = string.Empty;
                                // Each $…$ segment is passed without its dollar signs to
                                // ExecuteCode, together with the table name and the parameters so
                                // far. When the result contains "soure." (checked in lower case),
                                // the remaining text names a source column and that cell replaces
                                // the segment. For example, "$X$" returning "soure.Code" is
                                // replaced by the Code cell.
                                if (parametesql.IndexOf("$") != -1)
                                {
                                    var pattern = "\\$(?<content>[^\\[\\]].*?)\\$";
                                    var mstr = "";
                                    foreach (var m in Regex.Matches(parametesql, pattern, RegexOptions.IgnoreCase | RegexOptions.Compiled))
                                    {
                                        findstr = m.ToString();
                                        mstr = importHandler.ExecuteCode(findstr.Replace("$", ""), item.TABLE_NAME, param);
                                        if (mstr.ToLower().IndexOf("soure.") != -1)
                                        {
                                            mstr = importHandler.ReplaceChar(row[mstr.Replace("soure.", "")]);
                                        }
                                        parametesql = parametesql.Replace(findstr, mstr);
                                    }
                                }

                                // Each {Name} placeholder is replaced by the source cell of column
                                // Name. A missing column (the indexer throws) or an empty cell
                                // leaves the placeholder text unchanged in the SQL.
                                if (parametesql.IndexOf("{") != -1 && parametesql.IndexOf("}") != -1)
                                {
                                    string formPattern = "\\{(?<content>[^\\[\\]].*?)\\}";
                                    MatchCollection mc1 = Regex.Matches(parametesql, formPattern, RegexOptions.IgnoreCase | RegexOptions.Compiled);
                                    string value = string.Empty;
                                    foreach (Match m in mc1)
                                    {
                                        findstr = m.ToString();
                                        try
                                        {
                                            value = importHandler.ReplaceChar(row[findstr.Replace("{", "").Replace("}", "")]);
                                        }
                                        catch
                                        {
                                            value = string.Empty;
                                        }
                                        if (!string.IsNullOrEmpty(value))
                                        {
                                            parametesql = parametesql.Replace(findstr, value);
                                        }
                                        value = string.Empty;
                                    }
                                }

                                if (!string.IsNullOrEmpty(parametesql))
                                {
                                    // The finished SQL is run, and its single string result
                                    // becomes the column value.
                                    info.Value = importHandler.GetDataRowValue(parametesql);
                                }
                            }
                            else if (!string.IsNullOrEmpty(Column_Model.TEMPLATE_COLUMN_NAME))
                            {
                                // A "$" anywhere in the template name makes the whole name, minus
                                // dollar signs, a code expression rather than a column name.
                                if (Column_Model.TEMPLATE_COLUMN_NAME.IndexOf("$") != -1)
                                {
                                    info.Value = importHandler.ExecuteCode(Column_Model.TEMPLATE_COLUMN_NAME.Replace("$", ""), item.TABLE_NAME, param);
                                }
                                else if (dtSource.Columns.Contains(Column_Model.TEMPLATE_COLUMN_NAME))
                                {
                                    info.Value = importHandler.ReplaceChar(row[Column_Model.TEMPLATE_COLUMN_NAME]);
                                }
                                else if (Column_Model.COLUMN_NAME == primarykey)
                                {
                                    // When the spreadsheet has no such column and this is the
                                    // primary key, a key is generated. An empty key aborts the
                                    // whole import at this row with a configuration error.
                                    string pid = getPrimaryKeyFromConfig(Column_Model, tableName);
                                    if (!string.IsNullOrEmpty(pid))
                                    {
                                        info.Value = pid;
                                    }
                                    else
                                    {
                                        return new OperationResult(OperationResultType.Error, "请先为表：" + tableName + "配置主键生成规则！").ToAjaxResult();
                                    }
                                }
                                else if (!string.IsNullOrEmpty(Column_Model.COLUMN_VAL))
                                {
                                    info.Value = Column_Model.COLUMN_VAL;
                                }
                                else
                                {
                                    info.Value = string.Empty;
                                }
                            }
                            else if (Column_Model.COLUMN_NAME == primarykey)
                            {
                                // Columns with no SQL and no template column still receive a
                                // generated key when they are the primary key. The same abort
                                // applies when none is produced.
                                string pid = getPrimaryKeyFromConfig(Column_Model, tableName);
                                if (!string.IsNullOrEmpty(pid))
                                {
                                    info.Value = pid;
                                }
                                else
                                {
                                    return new OperationResult(OperationResultType.Error, "请先为表：" + tableName + "配置主键生成规则！").ToAjaxResult();
                                }
                            }
                            else if (!string.IsNullOrEmpty(Column_Model.COLUMN_VAL))
                            {
                                info.Value = Column_Model.COLUMN_VAL;
                            }
                            else
                            {
                                info.Value = string.Empty;
                            }

                            //解析外键
                            if (!string.IsNullOrEmpty(Column_Model.FK_COLUMN_NAME) && !string.IsNullOrEmpty(Column_Model.FK_TABLE_NAME) && !string.IsNullOrEmpty(Column_Model.FK_WHERE))
                            {
                                string pidvalue = null;
                                bool ignoreQuery = false;
                                //将查询出来的结果，不用每次都查询
                                if (dFkMapping.Any(x => x.Key == Column_Model.FK_TABLE_NAME))
                                {
                                    // The cache is consulted only when FK_WHERE is a plain column
                                    // name and not a format string. Cached rows are scanned for
                                    // one whose FK_WHERE column equals the raw cell of the
                                    // template column.
                                    if (!Column_Model.FK_WHERE.Contains("{"))
                                    {
                                        var pair = dFkMapping.First(x => x.Key == Column_Model.FK_TABLE_NAME);
                                        var dtrs = pair.Value;
                                        if (dtrs != null && dtrs.Rows.Count > 0)
                                        {
                                            foreach (DataRow dr in dtrs.Rows)
                                            {
                                                if (!string.IsNullOrEmpty(Column_Model.TEMPLATE_COLUMN_NAME) && dr[Column_Model.FK_WHERE]?.ToString() == row[Column_Model.TEMPLATE_COLUMN_NAME]?.ToString())
                                                {
                                                    pidvalue = dr[Column_Model.FK_COLUMN_NAME]?.ToString();
                                                    ignoreQuery = true;
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }
                                if (!ignoreQuery && string.IsNullOrEmpty(pidvalue))
                                {
                                    if (!string.IsNullOrEmpty(Column_Model.TEMPLATE_COLUMN_NAME))
                                    {
                                        // This trims the shared configuration object itself, so
                                        // the trimmed name is used for every later row and table.
                                        Column_Model.TEMPLATE_COLUMN_NAME = Column_Model.TEMPLATE_COLUMN_NAME.Trim();
                                    }
                                    string fkTableSql = "select * from " + Column_Model.FK_TABLE_NAME + " where 1=1";
                                    // The raw cell is the lookup value. If it is empty, COLUMN_VAL
                                    // is used, or an empty string when that is null.
                                    string pValueTemp = string.IsNullOrEmpty(Column_Model.TEMPLATE_COLUMN_NAME) ? null : row[Column_Model.TEMPLATE_COLUMN_NAME]?.ToString();
                                    if (string.IsNullOrEmpty(pValueTemp))
                                    {
                                        pValueTemp = Column_Model.COLUMN_VAL ?? "";
                                    }
                                    // Doubling single quotes keeps a quote in the value from
                                    // closing the SQL literal. For example, A'1 becomes A''1.
                                    pValueTemp = pValueTemp.Replace("'", "''");
                                    // FK_WHERE containing "{" is used as a format string with the
                                    // value as argument 0, and must supply its own quotes, e.g.
                                    // "NAME='{0}'". Otherwise FK_WHERE is a column name, e.g.
                                    // "CODE" gives " and CODE = 'A1'".
                                    if (Column_Model.FK_WHERE.Contains("{"))
                                    {
                                        fkTableSql += " and " + string.Format(Column_Model.FK_WHERE, pValueTemp);
                                    }
                                    else
                                    {
                                        fkTableSql += $" and {Column_Model.FK_WHERE} = '{pValueTemp}'";
                                    }

                                    //导入时区分已删除也未删除
                                    var entityType = efConvert.GetEntityType(Column_Model.FK_TABLE_NAME);

                                    //判断是否需要加软删除条件
                                    if (entityType != null && typeof(ISoftDeletable).IsAssignableFrom(entityType))
                                    {
                                        string deletedTimeCol = efConvert.GetColumnName(entityType, "DeletedTime");
                                        fkTableSql += $" and {deletedTimeCol} IS NULL";
                                    }

                                    try
                                    {
                                        var dt = importHandler.ExecuteQueryTable(fkTableSql);
                                        if (dt != null && dt.Rows.Count > 0)
                                        {
                                            // Only the first returned row is used. Its
                                            // FK_COLUMN_NAME cell becomes the column value.
                                            pidvalue = dt.Rows[0][Column_Model.FK_COLUMN_NAME]?.ToString();

                                            // Results are cached only for plain-column conditions,
                                            // because only those can be matched again at the cache
                                            // lookup above. A second query on the same FK table
                                            // appends its rows to the cached table.
                                            if (!Column_Model.FK_WHERE.Contains("{"))
                                            {
                                                if (!dFkMapping.Any(x => x.Key == Column_Model.FK_TABLE_NAME))
                                                {
                                                    dFkMapping.Add(Column_Model.FK_TABLE_NAME, dt);
                                                }
                                                else
                                                {
                                                    var pair = dFkMapping.First(x => x.Key == Column_Model.FK_TABLE_NAME);
                                                    foreach (DataRow dr in dt.Rows)
                                                    {
                                                        pair.Value.ImportRow(dr);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        // A failing lookup query ends the whole import. The error
                                        // message carries the generated SQL.
                                        Logger.LogError(ex, ex.Message);
                                        return new OperationResult(OperationResultType.Error, "外键条件错误：" + fkTableSql).ToAjaxResult();
                                    }
                                }
                                if (!string.IsNullOrEmpty(pidvalue))
                                {
                                    info.Value = pidvalue;
                                }
                            }
                            else if (string.IsNullOrEmpty(info.Value) && !string.IsNullOrEmpty(Column_Model.COLUMN_VAL))
                            {
                                info.Value = Column_Model.COLUMN_VAL;
                            }

                            //赋值
                            if (string.IsNullOrEmpty(Column_Model.COLUMN_EXECUTESQL))
                            {
                                if (!string.IsNullOrEmpty(Column_Model.TEMPLATE_COLUMN_NAME))
                                {
                                    if (string.IsNullOrEmpty(info.Value))
                                    {
                                        if (Column_Model.TEMPLATE_COLUMN_NAME.IndexOf("$") != -1)
                                        {
                                            info.Value = importHandler.ExecuteCode(Column_Model.TEMPLATE_COLUMN_NAME.Replace("$", ""), item.TABLE_NAME, param);
                                        }
                                        else if (dtSource.Columns.Contains(Column_Model.TEMPLATE_COLUMN_NAME))
                                        {
                                            info.Value = importHandler.ReplaceChar(row[Column_Model.TEMPLATE_COLUMN_NAME]);
                                        }
                                        else
                                        {
                                            info.Value = string.Empty;
                                        }
                                    }
                                }
                            }

                            //解析唯一性条件
                            if (Column_Model.COLUMN_DISTINCT == 1)
                            {
                                if (distictSql != string.Empty)
                                {
                                    if (string.IsNullOrEmpty(info.Value))
                                    {
                                        if (!string.IsNullOrEmpty(Column_Model.FK_WHERE) && string.IsNullOrEmpty(Column_Model.FK_TABLE_NAME))
                                        {
                                            distictSql += $" and (({Column_Model.COLUMN_NAME} is null or {Column_Model.COLUMN_NAME} = '') and {Column_Model.FK_WHERE}) ";
                                        }
                                        else
                                        {
                                            distictSql += $" and ({Column_Model.COLUMN_NAME} is null or {Column_Model.COLUMN_NAME} = '') ";
                                        }
                                    }
                                    else
                                    {
                                        if (!string.IsNullOrEmpty(Column_Model.FK_WHERE) && string.IsNullOrEmpty(Column_Model.FK_TABLE_NAME))
                                        {
                                            distictSql += $" and ({Column_Model.COLUMN_NAME}='{info.Value}' and {Column_Model.FK_WHERE})";
                                        }
                                        else
                                        {
                                            distictSql += $" and {Column_Model.COLUMN_NAME}='{info.Value}'";
                                        }
                                    }
                                }
                                else
                                {
                                    if (string.IsNullOrEmpty(info.Value))
                                    {
                                        if (!string.IsNullOrEmpty(Column_Model.FK_WHERE) && string.IsNullOrEmpty(Column_Model.FK_TABLE_NAME))
                                        {
                                            distictSql = $"(({Column_Model.COLUMN_NAME} is null or {Column_Model.COLUMN_NAME} = '') and {Column_Model.FK_WHERE})";
                                        }
                                        else
                                        {
                                            distictSql = $"({Column_Model.COLUMN_NAME} is null or {Column_Model.COLUMN_NAME} = '')";
                                        }
                                    }
                                    else
                                    {
                                        if (!string.IsNullOrEmpty(Column_Model.FK_WHERE) && string.IsNullOrEmpty(Column_Model.FK_TABLE_NAME))
                                        {
                                            distictSql = $"({Column_Model.COLUMN_NAME}='{info.Value}' and {Column_Model.FK_WHERE})";
                                        }
                                        else
                                        {
                                            distictSql = Column_Model.COLUMN_NAME + "='" + info.Value + "'";
                                        }
                                    }
                                }
                            }

                            info.Size = Column_Model.COLUMN_LENGTH;

                            info.DbType = importHandler.StringToDbType(Column_Model.COLUMN_TYPE);
                            // A DateTime column with an empty value is left out of param, so it is
                            // not written. Every other value is trimmed and added.
                            if (info.DbType == DbType.DateTime && info.Value == string.Empty)
                            {
                            }
                            else
                            {
                                info.Value = info.Value.Trim();
                                param.Add(info);
                            }
                        }
                        // The duplicate check runs only when the table is flagged for it and at
                        // least one distinct column was configured. Otherwise the row is always
                        // inserted.
                        if (item.DISTINCT_FLAG == 1 && distictSql != string.Empty)//唯一性检查
                        {
                            //解析唯一性条件
                            var pm = Regex.Matches(distictSql, "\\{(.*?)\\}", RegexOptions.Singleline);
                            foreach (Match m in pm.ToList())
                            {
                                string Value = param.Where(p => p.ParameterName == m.Groups[1].Value)?.FirstOrDefault()?.Value;
                                if (Value == null)
                                {
                                    throw new OsharpException("唯一性条件的占位符需在列配置内");
                                }

                                distictSql = distictSql.Replace(m.Groups[0].Value, Value);
                            }

                            //导入时，区分已删除
                            var entityType = efConvert.GetEntityType(item.TABLE_NAME);

                            //判断是否需要加软删除条件
                            if (entityType != null && typeof(ISoftDeletable).IsAssignableFrom(entityType))
                            {
                                string deletedTimeCol = efConvert.GetColumnName(entityType, "DeletedTime");
                                // The whole condition is wrapped in parentheses so any OR inside
                                // it cannot bypass the DeletedTime filter.
                                distictSql = $"({distictSql}) and {deletedTimeCol} IS NULL";
                            }


                            string selectsql = "select count(0) from " + item.TABLE_NAME + " where " + distictSql;
                            // The count comes back as text. int.Parse throws if the query yields
                            // anything non-numeric.
                            int count = int.Parse(importHandler.GetDataRowValue(selectsql));
                            if (count > 0)
                            {
                                // Type "0" deletes the matching rows and inserts again only if the
                                // delete affected rows. Type "1" skips the duplicate. Any other
                                // type updates the existing record by primary key. In each case
                                // the index goes to UpdateNum.
                                if (item.DISTINCT_OPTYPE == "0")//更新
                                {
                                    string deletesql = "delete from " + item.TABLE_NAME + " where " + distictSql;
                                    // Zero affected rows marks this table as failed for the row.
                                    // The matching rows are still fetched into chRes and the index
                                    // stays in UpdateNum.
                                    IsInsert = importHandler.ExecuteSql(deletesql) > 0;
                                    if (!IsInsert)
                                    {
                                        attempNum++;
                                        executeLog = "sql:[" + deletesql + "]执行失败";
                                        resultFlag = false;
                                        selectsql = "select * from " + item.TABLE_NAME + " where " + distictSql;
                                        var dt = importHandler.ExecuteQueryTable(selectsql);
                                        if (dtSource != null && dtSource.Rows.Count > 0)
                                        {
                                            chRes.Add(item.TABLE_NAME, dt);
                                        }
                                        data.UpdateNum.Add(dataRownum);
                                    }
                                    else
                                    {
                                        data.UpdateNum.Add(dataRownum);
                                    }
                                }
                                else if (item.DISTINCT_OPTYPE == "1")//重复不导入
                                {
                                    attempNum++;
                                    // A skipped duplicate leaves executeLog empty, which later
                                    // selects the duplicate message rather than the failure
                                    // message.
                                    resultFlag = false;
                                    selectsql = "select * from " + item.TABLE_NAME + " where " + distictSql;
                                    var dt = importHandler.ExecuteQueryTable(selectsql);
                                    if (dtSource != null && dtSource.Rows.Count > 0)
                                    {
                                        chRes.Add(item.TABLE_NAME, dt);
                                    }
                                    data.UpdateNum.Add(dataRownum);
                                }
                                else
                                {
                                    data.UpdateNum.Add(dataRownum);
                                    IsInsert = false;
                                }
                            }
                            else
                            {
                                // No matching record, so the row is inserted.
                                data.InsertNum.Add(dataRownum);
                                IsInsert = true;
                            }
                        }
                        else
                        {
                            data.InsertNum.Add(dataRownum);
                            IsInsert = true;
                        }


                        if (resultFlag)
                        {
                            DataTable dtPID = new DataTable();
                            if (IsInsert)
                            {
                                //执行sql语句
                                string seq = string.Empty;
                                errorLog = "导入失败";
                                // true selects insert mode, with an empty key argument. On
                                // success, the table returned through dtPID is kept in chRes for
                                // this row.
                                if (importHandler.ExecutoSql(item.TABLE_NAME, true, param, item.PRIMARY_KEY, seq, ref dtPID, ref executeLog))
                                {
                                    executeLog += "&nbsp;&nbsp;导入新记录成功！";
                                    errorLog = "导入成功";
                                    chRes.Add(item.TABLE_NAME, dtPID);
                                    attempNum++;
                                }
                                else
                                {
                                    // List.Remove drops only the first occurrence. With two
                                    // tables, row 3 may appear twice in InsertNum, and one failure
                                    // removes one copy while adding 3 to ErrorNum.
                                    data.InsertNum.Remove(dataRownum);
                                    data.UpdateNum.Remove(dataRownum);
                                    data.ErrorNum.Add(dataRownum);
                                }
                            }
                            else
                            {
                                // The update target is the key of the record matched by the same
                                // condition, including any soft-delete filter. It is read as a
                                // single value through GetDataRowValue.
                                string selectsql = "select " + item.PRIMARY_KEY + " from " + item.TABLE_NAME + " where " + distictSql;
                                string pid = importHandler.GetDataRowValue(selectsql);
                                errorLog = "更新失败";
                                // false selects update mode against the looked-up key. Failure
                                // moves the index to ErrorNum, as in the insert branch.
                                if (importHandler.ExecutoSql(item.TABLE_NAME, false, param, item.PRIMARY_KEY, pid, ref dtPID, ref executeLog))
                                {
                                    executeLog += "&nbsp;&nbsp;更新记录成功！";
                                    errorLog = "更新成功";
                                    chRes.Add(item.TABLE_NAME, dtPID);
                                    attempNum++;
                                }
                                else
                                {
                                    data.InsertNum.Remove(dataRownum);
                                    data.UpdateNum.Remove(dataRownum);
                                    data.ErrorNum.Add(dataRownum);
                                }
                            }
                        }
                    }
                    if (!resultFlag)
                    {
                        // An empty executeLog means the last table was skipped as a duplicate. A
                        // filled one means its delete failed.
                        errorLog = executeLog == string.Empty ? "导入重复" : "导入失败";
                    }
                    attempNum = 0;
                    splitAttemptNum++;

                    dataRownum++;
                }

                // Success is returned even when rows failed. Callers must inspect InsertNum,
                // UpdateNum and ErrorNum, and the message is only the last row's errorLog.
                return new OperationResult(OperationResultType.Success, errorLog, data).ToAjaxResult(true);
            }
            else
            {
                return new OperationResult(OperationResultType.Error, "读取数据为空！").ToAjaxResult();
            }
        }


        /// <summary>
        /// 文件上传服务器
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [UnitOfWork]
        [ModuleInfo]
        [Description("文件上传服务器")]
        public async Task<AjaxResult> UploadExcel(string importCode, IFormFile file)
        {
            OperationResult result = new OperationResult();
            // The result starts as an error, so each early return only needs a message.
            result.ResultType = OperationResultType.Error;

            if (file == null)
            {
                result.Message = "请选择模板";
                return result.ToAjaxResult();
            }

            // The entity is fetched with tracking because it is updated below.
            HT_BASE_IMPORT_TABLE tableData = Repository.Query(x => x.IMPORT_CODE == importCode).FirstOrDefault();

            if (tableData == null)
            {
                result.Message = "模板Key错误";
                return result.ToAjaxResult();
            }


            if (string.IsNullOrWhiteSpace(hostingEnvironment.WebRootPath))
            {
                // When the host has no web root configured, a wwwroot folder under the content
                // root is assumed and written back to the environment.
                hostingEnvironment.WebRootPath = ElroTia.Combine(hostingEnvironment.ContentRootPath, "wwwroot");
            }
            var webRootPath = hostingEnvironment.WebRootPath;

            // The upload folder sits under the web root. It is created on first use.
            string uploadPath = "UploadFiles\\Import\\";

            var path = ElroTia.Combine(webRootPath, uploadPath);
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            // The extension is kept without its dot so it can be appended after the new name's own
            // dot.
            string extension = Path.GetExtension(file.FileName).Trim('.');

            // The name is IMPORT_DESC, IMPORT_CODE and a month-day-hour-minute-second-millisecond
            // stamp, joined by underscores, e.g. "<desc>_<code>_<MMddHHmmssfff>.xlsx".
            string newFileName = $"{tableData.IMPORT_DESC}_{tableData.IMPORT_CODE}_{DateTime.Now:MMddHHmmssfff}.{extension}";
            string filePath = ElroTia.Combine(path, newFileName);

            // FileMode.Create overwrites a file that already has the same name.
            using (FileStream stream = new FileStream(filePath, FileMode.Create))
            {
                await file.CopyToAsync(stream);
            }

            string oldPath = tableData.IMPORT_LOCALTION;
            // The stored location is relative, with a leading backslash. It is joined back onto
            // the web root whenever the file is deleted.
            string savePath = @"\" + uploadPath + newFileName;
            tableData.IMPORT_LOCALTION = savePath;
            // The old template file is deleted only after the record points at the new one. If the
            // update changes nothing, the new file is removed, and the result stays an error
            // without a message.
            if (Repository.Update(tableData) > 0)
            {
                if (!string.IsNullOrEmpty(oldPath))
                {
                    global::System.IO.File.Delete(ElroTia.Combine(webRootPath, oldPath));
                }
                result.Message = "上传成功！";
                result.ResultType = OperationResultType.Success;
            }
            else
            {
                global::System.IO.File.Delete(ElroTia.Combine(webRootPath, savePath));
                result.ResultType = OperationResultType.Error;
            }

            return result.ToAjaxResult();
        }


        /// <summary>
        /// 获取模板信息
        /// </summary>
        [HttpPost]
        [ModuleInfo]
        [LoggedIn]
        [Description("获取模板信息")]
        public virtual AjaxResult GetInfoByImportCode(string importCode)
        {
            // A null code throws. An unknown code still returns Success, with null Data.
            Check.NotNull(importCode, nameof(importCode));

            // Only the first configuration row with this code is returned.
            var tableData = Repository.Query(x => x.IMPORT_CODE == importCode).FirstOrDefault();

            AjaxResult ajaxResult = new AjaxResult();
            ajaxResult.Type = AjaxResultType.Success;
            ajaxResult.Data = tableData;

            return ajaxResult;
        }


        /// <summary>
        /// Builds a primary key for tableName. It tries IGenerateService first, falls back to a
        /// sequential GUID for the configured database type, and shortens the key to COLUMN_LENGTH
        /// when that is positive. Only COLUMN_LENGTH is read from the column model.
        /// </summary>
        private string getPrimaryKeyFromConfig(HT_BASE_IMPORT_COLUMN Column_Model, string tableName)
        {
            string id = ServiceProvider.GetService<IGenerateService>().GetTableNumber(tableName);
            if (string.IsNullOrEmpty(id))
            {
                id = SequentialGuid.Create(dapper.GetOsharpDbContextOptions().DatabaseType).ToString();
            }
            // A positive length caps the key. For example, a 36-character GUID string with
            // COLUMN_LENGTH 20 keeps its first 20 characters, while 0 or less leaves it whole.
            if ((Column_Model.COLUMN_LENGTH > 0) && (id.Length > Column_Model.COLUMN_LENGTH))
            {
                id = id.Substring(0, Column_Model.COLUMN_LENGTH);
            }
            return id;
        }


    }
}
