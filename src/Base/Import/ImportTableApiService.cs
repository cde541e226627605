/*
 * Exposes HTTP endpoints that keep import table configurations (HT_BASE_IMPORT_TABLE rows) in step
 * with their column rows (HT_BASE_IMPORT_COLUMN, linked to the table Id through TABLE_CODE).
 * Create and update take the incoming table DTOs one at a time and write each table through the
 * inherited Repository. They then stamp the table's Id onto its nested column DTOs and write those
 * through the column repository, rolling back the shared unit of work and stopping at the first
 * failure. Delete removes a table's columns before the base class removes the table. The seed-data
 * endpoint reads the chosen tables and their columns untracked and writes C# initializer text for
 * them to the log.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System.Net.Http;
using Newtonsoft.Json;
using OSharp.AspNetCore;
using OSharp.AspNetCore.Mvc.Filters;
using OSharp.AspNetCore.UI;
using OSharp.Authorization.Modules;
using OSharp.Data;
using OSharp.Filter;
using JalleLor.Base.Import.Entities;
using JalleLor.Base.Import.Dtos;
using JalleLor.Application.Base.Import;
using OSharp.Entity;
using OSharp.Authorization;
using System.Linq.Expressions;
using System.Text;
using System.Threading.Tasks;

namespace JalleLor.Application.Base.Import
{
    /// <summary>
    /// 业务接口: 基础管理-数据表配置Api服务
    /// </summary>
    [ModuleInfo(Position = "Import", PositionName = "导入模块")]
    [Description("基础管理-数据表配置")]
    public  class ImportTableApiService : BaseApiService<HT_BASE_IMPORT_TABLE,HT_BASE_IMPORT_TABLEInputDto,HT_BASE_IMPORT_TABLEOutputDto, string>
    {
        public ImportTableApiService(IServiceProvider provider) : base(provider)
        {
        }
        /// <summary>
        /// Resolved from ServiceProvider on every access instead of being held in a field, so each
        /// use asks the container again.
        /// </summary>
        protected IRepository<HT_BASE_IMPORT_COLUMN, string> HT_BASE_IMPORT_COLUMNRepository => ServiceProvider.GetService<IRepository<HT_BASE_IMPORT_COLUMN, string>>();
        /// <summary>
        /// 新增数据表配置
        /// </summary>
        /// <param name="dtos">数据表配置输入DTO对象数组</param>
        /// <returns>业务操作结果</returns>
        [HttpPost]
        [ModuleInfo]
        [UnitOfWork]
        [Description("新增数据表配置")]
        [DependOnFunction("Create", Controller = "ImportColumn")]
        [DependOnFunction("Read")]
        public virtual AjaxResult CreateImportTableLine(HtBaseImportTableInputDto[] dtos)
        {
            Check.NotNull(dtos, nameof(dtos));

            // The result starts as Error, so an empty dtos array skips the loop and is returned as
            // an error; a non-empty run overwrites it at each step.
            OperationResult result = new OperationResult();
            result.ResultType = OperationResultType.Error;
            foreach (HtBaseImportTableInputDto item in dtos)
            {
                // Wrapping the item in a one-element array inserts this table alone and keeps a
                // handle, tableDtos, from which its Id is read after the insert.
                var tableDtos = new HT_BASE_IMPORT_TABLEInputDto[] { item };
              
                result = Repository.Insert<HT_BASE_IMPORT_TABLEInputDto>(tableDtos);

                // Any result other than Success, NoChanged included, falls to the else branch,
                // rolls back and stops.
                if (result.ResultType == OperationResultType.Success)
                {
                    var items = item.items.ToArray();
                    foreach (HT_BASE_IMPORT_COLUMNInputDto column in items)
                    {
                        // Each column is tied to its table by copying the table DTO's Id into
                        // TABLE_CODE before the columns are inserted.
                        column.TABLE_CODE = tableDtos.FirstOrDefault().Id;
                    }
                    result = HT_BASE_IMPORT_COLUMNRepository.Insert<HT_BASE_IMPORT_COLUMNInputDto>(items);
                    // Only Error stops here; Success or NoChanged from the column insert moves on
                    // to the next table.
                    if (result.ResultType == OperationResultType.Error)
                    {
                        this.Repository.UnitOfWork.Rollback();
                        break;
                    }
                    else
                    {
                        continue;
                    }
                }
                else
                {
                    this.Repository.UnitOfWork.Rollback();
                    break;
                }

            }

            // A final NoChanged becomes Success with a count of all input tables, e.g. three DTOs
            // give "3个信息添加成功"; a final Success keeps the repository's own message.
            if (result.ResultType == OperationResultType.NoChanged)
            {
                result = new OperationResult(OperationResultType.Success, $"{dtos.Length}个信息添加成功");
            }
            return result.ToAjaxResult();
        }

        /// <summary>
        /// 更新数据表配置
        /// </summary>
        /// <param name="dtos">数据表配置输入DTO对象数组</param>
        /// <returns>业务操作结果</returns>
        [HttpPost]
        [ModuleInfo]
        [UnitOfWork]
        [Description("更新数据表配置")]
        [DependOnFunction("Update", Controller = "ImportColumn")]
        [DependOnFunction("UploadExcel", Controller = "ImportManager")]
        [DependOnFunction("Read")]
        public virtual AjaxResult UpdateImportTableLine(HtBaseImportTableInputDto[] dtos)
        {
            Check.NotNull(dtos, nameof(dtos));
            OperationResult result = new OperationResult();
            // As in create, starting from Error means an empty dtos array comes back as an error.
            result.ResultType = OperationResultType.Error;
            foreach (HtBaseImportTableInputDto item in dtos)
            {
                // A missing Id stops the loop with an Error with this message, so the tables
                // updated before it are rolled back.
                if (string.IsNullOrEmpty(item.Id))
                {
                    result = new OperationResult(OperationResultType.Error, "数据表配置主表的主键参数不能为空");
                    break;
                }
                //更新主表信息
                var tableDtos = new HT_BASE_IMPORT_TABLEInputDto[] { item };
                // Unlike create, only Error stops the loop here, so a table whose update reports
                // NoChanged still has its columns replaced.
                result = Repository.Update<HT_BASE_IMPORT_TABLEInputDto>(tableDtos);


                if (result.ResultType == OperationResultType.Error)
                {
                    this.Repository.UnitOfWork.Rollback();
                    break;
                }

                //删除子表信息
                this.HT_BASE_IMPORT_COLUMNRepository.DeleteBatch(x => x.TABLE_CODE == item.Id);

                //新增子表信息
                var items = item.items.ToArray();
                foreach (HT_BASE_IMPORT_COLUMNInputDto column in items)
                {
                    column.TABLE_CODE = tableDtos.FirstOrDefault().Id;
                }
                result = HT_BASE_IMPORT_COLUMNRepository.Insert<HT_BASE_IMPORT_COLUMNInputDto>(items);
                if (result.ResultType == OperationResultType.Error)
                {
                    this.Repository.UnitOfWork.Rollback();
                    break;
                }
            }

            // Same conversion as in create: a final NoChanged becomes Success with the input
            // count, e.g. two DTOs give "2个信息更新成功".
            if (result.ResultType == OperationResultType.NoChanged)
            {
                result = new OperationResult(OperationResultType.Success, $"{dtos.Length}个信息更新成功");
            }
            return result.ToAjaxResult();
        }

        /// <summary>
        /// 读取非分页实体列表
        /// </summary>
        /// <param name="request">Json字符串格式的对象，服务器端自动识别参数</param>
        /// <returns>实体对象集</returns>
        [HttpPost]
        [ModuleInfo]
        [Description("读取非分页列表")]
        [DependOnFunction("ReadAll", Controller = "ImportColumn")]
        public virtual AjaxResult ReadAll(PageRequest request)
        {
            // CheckPageRequest takes the request by ref, so it can replace or adjust it before
            // GetOutputs builds the query from it.
            CheckPageRequest(ref request);
            IQueryable<HT_BASE_IMPORT_TABLEOutputDto> entitys = GetOutputs(request);
            // Content carries the row count as text; Count() is evaluated on the query here, while
            // the query itself is passed as Data.
            return new AjaxResult() { Type = AjaxResultType.Success, Content = entitys.Count().ToString(), Data = entitys };
        }

        /// <summary>
        /// 删除
        /// </summary>
        /// <param name="ids">Id数组</param>
        /// <returns>业务操作结果</returns>
        [HttpPost]
        [ModuleInfo]
        [UnitOfWork]
        [Description("删除")]
        [DependOnFunction("Delete", Controller = "ImportColumn")]
        [DependOnFunction("Read")]
        public override async Task<AjaxResult> Delete(string[] ids)
        {
            // Columns are deleted first, matching TABLE_CODE against every requested id. Only then
            // does the base delete remove the tables, so no columns are left pointing at removed
            // tables.
            this.HT_BASE_IMPORT_COLUMNRepository.DeleteBatch(a => ids.Any(p => p == a.TABLE_CODE));

            return await base.Delete(ids);
        }

        /// <summary>
        /// 生成种子数据
        /// </summary>
        [ModuleInfo]
        [HttpPost]
        [Description("生产导入种子数据")]
        [DependOnFunction("Read", Controller = "ImportColumn")]
        [LoggedIn]
        public virtual AjaxResult<object> GeneImportSeedData(string[] importIds)
        {
            // Appends one table as a comment line holding IMPORT_DESC, then a new
            // HT_BASE_IMPORT_TABLE() initializer ending in "},"; a null Show_Order is written as
            // 0.
            StringBuilder getStrTable(StringBuilder strBuilder, HT_BASE_IMPORT_TABLE table)
            {
                strBuilder.AppendFormat("//{0}", table.IMPORT_DESC);
                strBuilder.Append(Environment.NewLine);
                strBuilder.Append("new HT_BASE_IMPORT_TABLE() {");
                strBuilder.AppendFormat("Id = \"{0}\", TABLE_NAME= \"{1}\", IMPORT_CODE= \"{2}\", IMPORT_DESC= \"{3}\", IMPORT_LOCALTION= \"{4}\", PRIMARY_KEY= \"{5}\", DISTINCT_FLAG= {6}, DISTINCT_OPTYPE= \"{7}\", Memo_Text= \"{8}\", Stop_Flag= {9}, Show_Order= {10}",
                    table.Id, table.TABLE_NAME, table.IMPORT_CODE, table.IMPORT_DESC, table.IMPORT_LOCALTION, table.PRIMARY_KEY, table.DISTINCT_FLAG, table.DISTINCT_OPTYPE,
                    table.Memo_Text, table.Stop_Flag, table.Show_Order.HasValue ? Convert.ToInt32(table.Show_Order) : 0);
                strBuilder.Append("},");
                strBuilder.Append(Environment.NewLine);
                return strBuilder;
            }

            // Same for one column row, without the comment line; flag and numeric fields are
            // written bare, text fields inside quotes, and a null Show_Order becomes 0.
            StringBuilder getStrColums(StringBuilder strBuilder, HT_BASE_IMPORT_COLUMN column)
            {
                strBuilder.Append("new HT_BASE_IMPORT_COLUMN() {");
                strBuilder.AppendFormat("Id = \"{0}\", COLUMN_CODE= \"{1}\", TABLE_CODE= \"{2}\", COLUMN_DISTINCT= {3}, COLUMN_LENGTH= {4}, COLUMN_NAME= \"{5}\", COLUMN_TYPE= \"{6}\", COLUMN_VAL= \"{7}\", COLUMN_EXECUTESQL= \"{8}\", FK_TABLE_NAME= \"{9}\", FK_COLUMN_NAME= \"{10}\", FK_WHERE= \"{11}\", TEMPLATE_COLUMN_NAME= \"{12}\", Memo_Text= \"{13}\", Stop_Flag= {14}, Show_Order= {15}",
                    column.Id, column.COLUMN_CODE, column.TABLE_CODE, column.COLUMN_DISTINCT, column.COLUMN_LENGTH, column.COLUMN_NAME, column.COLUMN_TYPE, column.COLUMN_VAL,
                    column.COLUMN_EXECUTESQL, column.FK_TABLE_NAME, column.FK_COLUMN_NAME, column.FK_WHERE, column.TEMPLATE_COLUMN_NAME,
                    column.Memo_Text, column.Stop_Flag, column.Show_Order.HasValue ? Convert.ToInt32(column.Show_Order) : 0);
                strBuilder.Append("},");
                strBuilder.Append(Environment.NewLine);
                return strBuilder;
            }

            try
            {
                // Tables are chosen by Id and columns by TABLE_CODE from the same importIds, so
                // the column list holds every column of the selected tables; both queries are
                // untracked because the rows are only read.
                var tables = Repository.QueryAsNoTracking().Where(x => importIds.Contains(x.Id)).ToList();
                var columns = HT_BASE_IMPORT_COLUMNRepository.QueryAsNoTracking().Where(y => importIds.Contains(y.TABLE_CODE)).ToList();
                StringBuilder strTable = new StringBuilder();
                StringBuilder strColumn = new StringBuilder();

                foreach (var item in tables)
                {
                    strTable = getStrTable(strTable, item);
                }

                // Tables and columns go into separate builders, so the output lists all tables and
                // then all columns, not grouped table by table.
                foreach (var item in columns)
                {
                    strColumn = getStrColums(strColumn, item);
                }
                // The generated text only reaches the log at Information level; the response
                // itself carries just a success message.
                Logger.LogInformation(strTable.ToString());
                Logger.LogInformation(strColumn.ToString());

                return AjaxResult<object>.Success("生成成功");
            }
            catch (Exception ex)
            {
                // Any exception from the queries or the formatting is returned as an error result
                // carrying its message instead of propagating.
                return AjaxResult<object>.Error(ex.Message);
            }
         
         
            
        }
    }
}
