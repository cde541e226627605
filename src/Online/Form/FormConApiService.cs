/*
 * Serves create, update, delete and read requests for online form configuration headers, each with
 * child column rows and parameter rows linked back by FORM_CODE set to the header Id. The create
 * and update actions walk the submitted headers in order. For each one they write the header
 * first, then its column rows, then its parameter rows, and they stop at the first failed write
 * after rolling back that repository's unit of work. Delete removes child rows before the headers.
 * ParseTable and ParseSql use ISqlService to turn a database table or SQL text into unsaved column
 * and parameter DTOs, and GetDataType maps database types onto form field types.
 */
using JalleLor.Core;
using JalleLor.Online.Form.Dtos;
using JalleLor.Online.Form.Entities;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using OSharp.AspNetCore.Mvc.Filters;
using OSharp.AspNetCore.UI;
using OSharp.Authorization.Modules;
using OSharp.Data;
using OSharp.Entity;
using OSharp.Filter;
using System.ComponentModel;
using JalleLor.Framework.Dapper;
using JalleLor.Framework.Core;

namespace JalleLor.Application.Online.Form
{
    /// <summary>
    /// 在线表单数据配置表应用服务契约
    /// </summary>
    [ModuleInfo(Position = "Form", PositionName = "在线表单管理")]
    [Description("在线开发管理-在线表单数据配置")]
    public class FormConApiService : OnlineApiService<HT_ONLINE_FORM_CON, HT_ONLINE_FORM_CONInputDto, HT_ONLINE_FORM_CONOutputDto, string>
    { 

        /// <summary>
        ///  SQL服务接口
        /// </summary>
        ISqlService sqlService => ServiceProvider.GetService<ISqlService>();


        /// <summary>
        /// 获取 在线表单子表配置表仓储
        /// </summary>
        protected IRepository<HT_ONLINE_FORM_CONLINE, string> HT_ONLINE_FORM_CONLINERepository => ServiceProvider.GetService<IRepository<HT_ONLINE_FORM_CONLINE, string>>();


        /// <summary>
        /// 获取 在线表单参数配置表仓储
        /// </summary>
        protected IRepository<HT_ONLINE_FORM_CONPARAMLINE, string> HT_ONLINE_FORM_CONPARAMLINERepository => ServiceProvider.GetService<IRepository<HT_ONLINE_FORM_CONPARAMLINE, string>>();

        /// <summary>
        /// 构造在线表单数据配置表
        /// </summary>
        /// <param name="provider"></param>
        public FormConApiService(IServiceProvider provider)
            : base(provider)
        {
        }

        /// <summary>
        /// 创建在线表单
        /// </summary>
        /// <param name="dtos">在线表单包含所选在线表单子表的实体数据</param>
        [HttpPost]
        [ModuleInfo]
        [UnitOfWork]
        [DependOnFunction(nameof(Read))]
        [DependOnFunction(nameof(FormConLineApiService.Create), Controller = "FormConLine")]
        [DependOnFunction(nameof(FormConParamLineApiService.Create), Controller = "FormConParamLine")]
        [Description("新增在线表单数据配置")]
        public virtual AjaxResult CreateOnlineForm(HtOnlineFormConInputDto[] dtos)
        {
            Check.NotNull(dtos, nameof(dtos));
            // Starts as Error, so an empty dtos array skips the loop and comes back as an Error
            // result.
            OperationResult result = new() { ResultType = OperationResultType.Error };
            foreach (var item in dtos)
            {
                // Wraps the single header in an array for the repository's batch Insert; its
                // lineItems and paramItems are written separately below.
                HT_ONLINE_FORM_CONInputDto[] dtoItems = new HT_ONLINE_FORM_CONInputDto[] { item };
                result = Repository.Insert(dtoItems);
                // Only Success lets the child rows be written; any other outcome, NoChanged
                // included, goes to the else branch, which forces Error, rolls back and stops.
                if (result.ResultType == OperationResultType.Success)
                {
                    var lineitem = item.lineItems.ToArray();
                    foreach (var itm in lineitem)
                    {
                        // Links each column row to its header by copying the header Id into
                        // FORM_CODE before the batch insert.
                        itm.FORM_CODE = item.Id;
                    }
                    result = HT_ONLINE_FORM_CONLINERepository.Insert(lineitem);

                    // A failed column insert rolls back and stops the remaining headers, and the
                    // Error result is returned as is.
                    if (result.ResultType == OperationResultType.Error)
                    {
                        HT_ONLINE_FORM_CONLINERepository.UnitOfWork.Rollback();//回滚操作
                        break;
                    }
                    var paramitem = item.paramItems.ToArray();
                    foreach (var itm in paramitem)
                    {
                        itm.FORM_CODE = item.Id;
                    }
                    result = HT_ONLINE_FORM_CONPARAMLINERepository.Insert(paramitem);
                    // When the parameter insert does not fail, the loop moves to the next header,
                    // so result ends up holding the outcome of the last parameter insert.
                    if (result.ResultType != OperationResultType.Error)
                    {
                        continue;
                    }
                    else
                    {
                        HT_ONLINE_FORM_CONPARAMLINERepository.UnitOfWork.Rollback();//回滚操作
                        break;
                    }

                }
                else
                {
                    result.ResultType = OperationResultType.Error;
                    Repository.UnitOfWork.Rollback();//回滚操作
                    break;
                }
            }
            // Only a final NoChanged outcome is replaced by a success message counting every
            // submitted header (three headers give a message starting with 3); a final Success
            // keeps its own message.
            if (result.ResultType == OperationResultType.NoChanged)
            {
                result = new OperationResult(OperationResultType.Success, $"{dtos.Length}个信息添加成功");
            }
            return result.ToAjaxResult();
        }


      

        /// <summary>
        /// 更新在线表单
        /// </summary>
        /// <param name="dtos">在线表单包含所选在线表单子表的实体数据</param>
        [HttpPost]
        [ModuleInfo]
        [UnitOfWork]
        [DependOnFunction(nameof(Read))]
        [DependOnFunction(nameof(FormConLineApiService.Update), Controller = "FormConLine")]
        [DependOnFunction(nameof(FormConParamLineApiService.Update), Controller = "FormConParamLine")]
        [Description("更新在线表单数据配置")]
        public virtual AjaxResult UpdateOnlineForm(HtOnlineFormConInputDto[] dtos)
        {
            Check.NotNull(dtos, nameof(dtos));
            // Starts as Error, so an empty dtos array returns an Error result.
            OperationResult result = new() { ResultType = OperationResultType.Error };
            foreach (var item in dtos)
            {
                // A header without an Id ends the whole batch with an Error, even though headers
                // earlier in the array have already been processed.
                if (string.IsNullOrEmpty(item.Id))
                {
                    result = new OperationResult(OperationResultType.Error, "在线表单数据配置表的主键不能为空");
                    break;
                }
                HT_ONLINE_FORM_CONInputDto[] dtoItems = new HT_ONLINE_FORM_CONInputDto[] { item };
                result = Repository.Update(dtoItems);
                // Only an Error outcome aborts here, so a header update that reports NoChanged
                // still goes on to replace its child rows.
                if (result.ResultType == OperationResultType.Error)
                {
                    Repository.UnitOfWork.Rollback();//回滚操作
                    break;
                }

                // Replaces the column rows wholesale: every stored row for this header is deleted
                // and the submitted set inserted, so rows left out of lineItems disappear.
                HT_ONLINE_FORM_CONLINERepository.DeleteBatch(c => c.FORM_CODE == item.Id); // 先删除
                var lineitem = item.lineItems.ToArray();
                foreach (var itm in lineitem)
                {
                    itm.FORM_CODE = item.Id;
                }
                result = HT_ONLINE_FORM_CONLINERepository.Insert(lineitem);

                if (result.ResultType == OperationResultType.Error)
                {
                    HT_ONLINE_FORM_CONLINERepository.UnitOfWork.Rollback();//回滚操作
                    break;
                }
                // Parameter rows get the same delete-then-insert replacement as column rows.
                HT_ONLINE_FORM_CONPARAMLINERepository.DeleteBatch(c => c.FORM_CODE == item.Id); // 先删除
                var paramitem = item.paramItems.ToArray();
                foreach (var itm in paramitem)
                {
                    itm.FORM_CODE = item.Id;
                }
                result = HT_ONLINE_FORM_CONPARAMLINERepository.Insert(paramitem);

                if (result.ResultType == OperationResultType.Error)
                {
                    HT_ONLINE_FORM_CONPARAMLINERepository.UnitOfWork.Rollback();//回滚操作
                    break;
                }
            }
            // As in create, a final NoChanged becomes a success message carrying the submitted
            // count.
            if (result.ResultType == OperationResultType.NoChanged)
            {
                result = new OperationResult(OperationResultType.Success, $"{dtos.Length}个信息更新成功");
            }
            return result.ToAjaxResult();
        }

        /// <summary>
        ///更新高级表单json数据
        /// </summary>
        /// <param name="dtos">在线表单包含所选在线表单子表的实体数据</param>
        [HttpPost]
        [ModuleInfo]
        [UnitOfWork]
        [DependOnFunction(nameof(Read))]
        [Description("更新在线高级表单数据配置")]
        public virtual AjaxResult UpdateOnlineAdvancedFormJson(HtOnlineFormConInputDto[] dtos)
        {
            Check.NotNull(dtos, nameof(dtos));
            // Stays Error with no message when dtos is empty.
            OperationResult result = new() { ResultType = OperationResultType.Error };
            foreach (var item in dtos)
            {
                if (string.IsNullOrEmpty(item.Id))
                {
                    result = new OperationResult(OperationResultType.Error, "在线表单数据配置表的主键不能为空");
                    break;
                }
                // Loads the stored header so that only FROM_JSON is changed; Check.NotNull stops
                // the request when no header has this Id.
                var entity = Repository.Get(item.Id);
                Check.NotNull(entity, nameof(entity));
                entity.FROM_JSON = item.FROM_JSON;
                // Success depends on a positive affected-row count. Each header overwrites result,
                // so the returned result reflects only the last header processed.
                if (Repository.Update(entity)>0)
                {
                    result.ResultType = OperationResultType.Success;
                    result.Message = "表单设计保存成功";
                }
                else
                {
                    result.ResultType = OperationResultType.Error;
                    result.Message = "表单设计保存失败";
                }
            }
          
            return result.ToAjaxResult();
        }


        /// <summary>
        /// 读取表单
        /// </summary>
        /// <returns>AJAX操作结果</returns>
        [HttpPost]
        [ModuleInfo]
        [DependOnFunction(nameof(FormConLineApiService.ReadAll), Controller = "FormConLine")]
        [DependOnFunction(nameof(FormConParamLineApiService.ReadAll), Controller = "FormConParamLine")]
        [Description("读取非分页列表")]
        public virtual AjaxResult ReadAll(PageRequest request)
        {
            CheckPageRequest(ref request);
            IQueryable<HT_ONLINE_FORM_CONOutputDto> query = GetOutputs(request);
            // Content carries the query's row count as text, for example "12", and Data carries
            // the query itself.
            return new AjaxResult
            {
                Type = AjaxResultType.Success,
                Content = query.Count().ToString(),
                Data = query
            };
        }


        /// <summary>
        /// 删除操作
        /// </summary>
        /// <param name="ids">要删除的实体主键</param>
        /// <returns>删除操作结果</returns>
        [HttpPost]
        [ModuleInfo]
        [UnitOfWork]
        [DependOnFunction(nameof(Read))]
        [DependOnFunction(nameof(FormConLineApiService.Delete), Controller = "FormConLine")]
        [DependOnFunction(nameof(FormConParamLineApiService.Delete), Controller = "FormConParamLine")]
        [Description("删除")]
        public override async Task<AjaxResult> Delete(string[] ids)
        {
            // Deletes child column and parameter rows whose FORM_CODE is among ids before the base
            // implementation deletes the headers themselves.
            HT_ONLINE_FORM_CONLINERepository.DeleteBatch(e => ids.Any(p => p == e.FORM_CODE));
            HT_ONLINE_FORM_CONPARAMLINERepository.DeleteBatch(e => ids.Any(p => p == e.FORM_CODE));

            return await base.Delete(ids);
        }


        #region 解析数据库

        /// <summary>
        /// 解析Table
        /// </summary>
        /// <param name="tableName">要解析的表名</param>
        /// <returns>AJAX操作结果</returns>
        [HttpPost]
        [ModuleInfo]
        [UnitOfWork]
        [Description("解析Table")]
        public AjaxResult ParseTable(string tableName)
        {
            ParseTableResult result = sqlService.ParseTable2(tableName);
            // On failure the service's message is returned as an Error result and no columns are
            // mapped.
            if (!result.Success)
            {
                return new AjaxResult(result.Message, AjaxResultType.Error);
            }

            List<HT_ONLINE_FORM_CONLINEOutputDto> list = result.ParseTableEntities
                .Select(x =>
                {
                    // COLUMN_CODE and COLUMN_CAPTION keep the raw column name. COLUMN_NAME prefers
                    // the column comment: a column ORDER_NO commented "Order number" shows that
                    // comment, and falls back to ORDER_NO when the comment is empty.
                    HT_ONLINE_FORM_CONLINEOutputDto item = new()
                    {
                        COLUMN_CODE = x.COLUMN_NAME,
                    };
                    item.COLUMN_NAME = string.IsNullOrEmpty(x.COLUMN_COMMENT) ? x.COLUMN_NAME : x.COLUMN_COMMENT;
                    item.COLUMN_CAPTION = x.COLUMN_NAME;
                    item.COLUMN_TYPE = GetDataType(x.DATA_TYPE, x.COLUMN_LENGTH);
                    // Lengths that do not fit in an int are stored as -1, so 4294967296 becomes -1
                    // while 255 stays 255.
                    item.COLUMN_LENGTH = x.COLUMN_LENGTH > int.MaxValue ? -1 : Convert.ToInt32(x.COLUMN_LENGTH);
                    // The column default seeds both the default value and the initial field value.
                    item.DEFAULT_VAL = x.COLUMN_DEFAULT;
                    item.COLUMN_VAL = x.COLUMN_DEFAULT;
                    item.KEY_FLAG = x.IS_KEY ? 1 : 0;
                    item.NULL_FLAG = x.IS_NULLABLE ? 1 : 0;
                    // Show_Order is taken from COLUMN_ID and drives the OrderBy below, so the
                    // field order follows COLUMN_ID.
                    item.Show_Order = Convert.ToDecimal(x.COLUMN_ID);
                    item.COLUMN_DIGITS = x.NUMERIC_SCALE;
                    return item;
                })
                .OrderBy(p => p.Show_Order)
                .ToList();
            // The list is wrapped in an anonymous object, so the response data exposes it as a
            // list property.
            return new AjaxResult(result.Message, new { list });
        }

        /// <summary>
        /// 解析SQL
        /// </summary>
        /// <param name="sql">要解析的SQL语句</param>
        /// <returns>AJAX操作结果</returns>
        [HttpPost]
        [ModuleInfo]
        [UnitOfWork]
        [Description("解析SQL")]
        public AjaxResult ParseSql(string sql)
        {
            // The service returns parameter and result column names as plain strings; each one
            // becomes a DTO whose code, name and caption are all that same name.
            var result = sqlService.ParseSql(sql);
            if (!result.Success)
            {
                return new AjaxResult(result.Message, AjaxResultType.Error);
            }

            List<HT_ONLINE_FORM_CONPARAMLINEOutputDto> paramList = new();
            List<HT_ONLINE_FORM_CONLINEOutputDto> lineList = new();
            result.Params.ToList().ForEach(p =>
            {
                HT_ONLINE_FORM_CONPARAMLINEOutputDto param = new();
                param.PARAMETER_CODE = p;
                param.PARAMETER_NAME = p;
                param.PARAMETER_CAPTION = p;
                paramList.Add(param);
            });

            result.Columns.ToList().ForEach(col =>
            {
                HT_ONLINE_FORM_CONLINEOutputDto item = new();
                // No type information comes from the SQL analysis, so every result column is typed
                // String.
                item.COLUMN_TYPE = "String";
                item.COLUMN_CODE = col;
                item.COLUMN_NAME = col;
                item.COLUMN_CAPTION = col;
                lineList.Add(item);
            });
            // Both lists are returned unsaved; nothing is written to the repositories here.
            return new AjaxResult(result.Message, new { lineList, paramList });
        }

        /// <summary>
        /// 根据数据库字段类型获取表单字段类型
        /// </summary>
        /// <param name="dataType">数据库字段类型</param>
        /// <param name="columnLength">字段长度</param>
        /// <returns>表单字段类型</returns>
        internal static string GetDataType(string dataType, long columnLength)
        {
            // A null or empty database type maps to String.
            if (string.IsNullOrEmpty(dataType))
            {
                return "String";
            }
            // Matching is a lowercase substring test, so the order of checks decides overlapping
            // names; datetime, for example, hits the date rule first and gives Date.
            dataType = dataType.ToLower();
            if (dataType.Contains("date"))
            {
                return "Date";
            }
            // Checked before the int rule because tinyint contains int. A number type counts as
            // Boolean only with length 1: NUMBER with length 1 gives Boolean, and with length 10
            // it falls through to Integer.
            if (dataType.Contains("tinyint") || dataType.Contains("bit") || (dataType.Contains("number") && columnLength == 1))
            {
                return "Boolean";
            }
            // bigint must be tested before the plain int check, which would otherwise match it as
            // Integer.
            if (dataType.Contains("bigint"))
            {
                return "Long";
            }
            // Catches int, integer, smallint and number types of any other length; decimal, float,
            // char and text types fall through to String.
            if (dataType.Contains("int") || dataType.Contains("number"))
            {
                return "Integer";
            }
            return "String";
        }

        #endregion
    }
}
