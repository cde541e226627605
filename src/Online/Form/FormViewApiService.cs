/*
 * Exposes HTTP POST endpoints that drive a configurable online form. Each endpoint reads a form
 * configuration record, its column lines and its parameter lines through repositories, then builds
 * SQL that runs through a Dapper executor against the table the configuration names. GetFormInfo
 * returns the configuration split into grid, form and search column sets, and GetFormData pages
 * rows from that table. CreateFormData, UpdateFormData and DeleteFormData write rows, using the
 * column line with KEY_FLAG 1 as the row key. For configurations whose FORM_CLASS is "WorkFlow",
 * creating a row first launches a flow and stores its work id and node name in WF_ columns;
 * Approval, Return, Cancel and Revoke then move the flow on through the workflow service and copy
 * its new state onto the row matched by WF_WORK_ID.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Security.Claims;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

using Dapper;

using JalleLor.Application.Flow;
using JalleLor.Core;
using JalleLor.Core.Service;
using JalleLor.Core.Utils;
using JalleLor.Framework.Core.WebForm;
using JalleLor.Framework.Dapper;
using JalleLor.Framework.Dapper.Executor;
using JalleLor.Framework.Dapper.View;
using JalleLor.Framework.Message.Data;
using JalleLor.Framework.Message.Events;
using JalleLor.Framework.WorkFlow;
using JalleLor.Identity.Entities;
using JalleLor.Online;
using JalleLor.Online.Form.Dtos;
using JalleLor.Online.Form.Entities;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using OSharp.AspNetCore.Mvc;
using OSharp.AspNetCore.Mvc.Filters;
using OSharp.AspNetCore.UI;
using OSharp.Authorization;
using OSharp.Authorization.Modules;
using OSharp.Data;
using OSharp.Entity;
using OSharp.EventBuses;
using OSharp.Exceptions;
using OSharp.Filter;
using OSharp.Identity;

namespace JalleLor.Application.Online.Form
{
    /// <summary>
    /// 在线表单预览服务类
    /// </summary>
    [AreaInfo("Online", Display = "在线开发", Order = 4)]
    [ModuleInfo(Position = "Form", PositionName = "在线表单管理")]
    [Description("在线开发管理-在线表单预览")]
    [LoggedIn]
    public class FormViewApiService : DynamicServiceBase, IFlowOperate
    {
        public FormViewApiService(IServiceProvider provider)
            : base(provider) { }

        /// <summary>
        /// Each of these expression-bodied properties asks the service provider for the service on
        /// every access rather than holding a field, so two reads within one method are two
        /// separate resolutions.
        /// </summary>
        protected IRepository<HT_ONLINE_FORM_CON, string> Repository => ServiceProvider.GetService<IRepository<HT_ONLINE_FORM_CON, string>>();
        protected IRepository<HT_ONLINE_FORM_CONLINE, string> HT_ONLINE_FORM_CONLINERepository => ServiceProvider.GetService<IRepository<HT_ONLINE_FORM_CONLINE, string>>();
        protected IRepository<HT_ONLINE_FORM_CONPARAMLINE, string> HT_ONLINE_FORM_CONPARAMLINERepository => ServiceProvider.GetService<IRepository<HT_ONLINE_FORM_CONPARAMLINE, string>>();
        private IDapperExecutor dapper => ServiceProvider.GetService<IDapperExecutor>();
        private IWorkFlowService workFlowService => ServiceProvider.GetService<IWorkFlowService>();
        protected IEventBus eventBus => ServiceProvider.GetService<IEventBus>();

        /// <summary>
        /// 查询在线表单配置信息
        /// </summary>
        /// <param name="id">在线表单配置</param>
        /// <returns>在线表单配置</returns>
        [HttpPost]
        [ModuleInfo]
        [UnitOfWork]
        [Description("查询在线表单配置信息")]
        public virtual AjaxResult GetFormInfo(string id)
        {
            // An empty id is reported as a ValidError result rather than an exception, unlike the
            // data-writing methods below, which throw.
            if (string.IsNullOrEmpty(id))
            {
                return new OperationResult(OperationResultType.ValidError, "查询在线表单配置信息的id参数不能为空").ToAjaxResult();
            }

            // SingleOrDefault gives null when no configuration has this id, and the NotNull check
            // on the next line is what stops a missing configuration before the column queries use
            // cons.Id.
            HT_ONLINE_FORM_CONOutputDto cons = Repository.QueryAsNoTracking(p => p.Id == id).ToOutput<HT_ONLINE_FORM_CON, HT_ONLINE_FORM_CONOutputDto>().SingleOrDefault();
            cons.NotNull("cons");
            // Columns are sorted by Show_Order once here, and the three filtered subsets below are
            // taken from this sorted list, so they keep the same display order.
            List<HT_ONLINE_FORM_CONLINEOutputDto> columns = HT_ONLINE_FORM_CONLINERepository.QueryAsNoTracking(x => x.FORM_CODE == cons.Id)
                .OrderBy(m => m.Show_Order).ToOutput<HT_ONLINE_FORM_CONLINE, HT_ONLINE_FORM_CONLINEOutputDto>().ToList();

            List<HT_ONLINE_FORM_CONPARAMLINEOutputDto> paramsinfo = HT_ONLINE_FORM_CONPARAMLINERepository.QueryAsNoTracking(x => x.FORM_CODE == cons.Id)
                .ToOutput<HT_ONLINE_FORM_CONPARAMLINE, HT_ONLINE_FORM_CONPARAMLINEOutputDto>().ToList();

            HtOnlineFormConOutputDto dto = cons.MapTo<HtOnlineFormConOutputDto>();
            dto.columnsInfo = columns;
            // The subsets are independent: one column line can be in the grid, form and search
            // lists at once. A flag counts only when it is exactly 1.
            dto.gridInfo = columns.Where(p => p.GRID_DISPLAY_FLAG == 1).ToList();
            dto.formInfo = columns.Where(p => p.FORM_DISPLAY_FLAG == 1).ToList();
            dto.searchInfo = columns.Where(p => p.SEARCH_QUERY_FLAG == 1).ToList();
            dto.paramsInfo = paramsinfo;
            return new OperationResult(OperationResultType.QuerySuccess, null, dto).ToAjaxResult(true);
        }

        /// <summary>
        /// 查询在线表单SQL数据
        /// </summary>
        /// <param name="dto">在线表单传参DTO</param>
        /// <returns>在线表单DTO</returns>
        [HttpPost]
        [ModuleInfo]
        [DependOnFunction("GetFormInfo")]
        [UnitOfWork]
        [Description("查询在线表单SQL数据")]
        public virtual async Task<PageData<object>> GetFormData(DynamicQueryDto dto)
        {
            // This method throws on a missing id instead of returning a ValidError result as
            // GetFormInfo does.
            if (String.IsNullOrEmpty(dto.Id))
            {
                throw new OsharpException("查询在线表单SQL数据的id参数不能为空");
            }
            // The empty parameter set is replaced by the filter's own parameters when filter rules
            // exist, so the filter values and the form parameters added further down end up in one
            // object passed to the paged query.
            DynamicParameters dynamicParam = new DynamicParameters();
            int pageIndex = dto.PageCondition.PageIndex;
            int pageSize = dto.PageCondition.PageSize;

            string strFilter = "";
            if (dto.FilterGroup.Rules.Count > 0)
            {
                SqlExpression sqlExpression = DapperFilterHelper.GetSqlExpression(dto.FilterGroup);
                strFilter = sqlExpression.GetConditions();
                dynamicParam = sqlExpression.GetParameters();
            }

            string strSortConditions = "";
            // Sort fields are joined into an ORDER BY fragment. Example: Name ascending and t.Age
            // descending give "Name ASC ,t.Age DESC ," and then, after the trailing comma is cut,
            // "Name ASC ,t.Age DESC ".
            if (dto.PageCondition.SortConditions.Length > 0)
            {
                foreach (SortCondition sort in dto.PageCondition.SortConditions)
                {
                    // Only names that start with a letter or underscore and go on with letters,
                    // digits, underscores or dots are kept. A null field or one such as "Name
                    // desc;" is skipped silently rather than rejected.
                    if (sort.SortField == null || !Regex.IsMatch(sort.SortField, @"^[A-Za-z_][A-Za-z0-9_\.]*$"))
                    {
                        continue;
                    }
                    // Any direction other than Ascending maps to DESC, so the initial "ASC" only
                    // matters until the if/else overwrites it.
                    String sortType = "ASC";
                    if (sort.ListSortDirection == ListSortDirection.Ascending)
                    {
                        sortType = "ASC";
                    }
                    else
                    {
                        sortType = "DESC";
                    }
                    strSortConditions += sort.SortField + " " + sortType + " ,";
                }
                // If every sort field was skipped, the string stays empty and no ordering fragment
                // is passed on.
                if (strSortConditions.Length > 0)
                {
                    strSortConditions = strSortConditions.Substring(0, strSortConditions.Length - 1);
                }
            }

            HT_ONLINE_FORM_CON formcon = await Repository.GetAsync(dto.Id);
            formcon.NotNull("formcon");

            List<HT_ONLINE_FORM_CONPARAMLINE> conparams = HT_ONLINE_FORM_CONPARAMLINERepository.QueryAsNoTracking(x => x.FORM_CODE == formcon.Id).ToList();

            // When the form defines parameter lines, the request's parameters are reconciled
            // against them. Example: configured A=1 and B=2, request {A:5, C:9}; C is dropped, B
            // is filled from its PARAMETER_VAL, and the query gets {A:5, B:2}. When no parameter
            // lines exist, the request's parameters pass through unchanged, or none at all if
            // Params is null.
            JObject param = dto.Params;
            if (conparams.Count > 0)
            {
                if (param == null || param.Count == 0)
                {
                    param = new JObject();
                }

                // The properties are copied with ToList first, because p.Remove changes the
                // JObject that Properties() enumerates.
                param.Properties().ToList().ForEach(p =>
                {
                    if (!conparams.Any(conp => conp.PARAMETER_CODE == p.Name))
                    {
                        p.Remove();
                    }
                });
                conparams.ForEach(p =>
                {
                    if (!param.ContainsKey(p.PARAMETER_CODE))
                    {
                        param.Add(p.PARAMETER_CODE, p.PARAMETER_VAL);
                    }
                });
            }

            // The null-conditional covers a form with no parameter lines and no Params in the
            // request. Each JSON value is turned into a CLR value before it becomes a named SQL
            // parameter.
            param?.Properties().ToList().ForEach(p =>
            {
                dynamicParam.Add(p.Name, p.Value.ToCSharpValue());
            });

            // A configured GRID_DATASQL takes precedence. Only when it is empty does the query
            // fall back to selecting every column of FORM_DATATABLE.
            string sql = string.IsNullOrEmpty(formcon.GRID_DATASQL) ? "select * from " + formcon.FORM_DATATABLE : formcon.GRID_DATASQL;

            // The executor applies the filter, the sort fragment and the page window to this SQL,
            // and reports the unpaged total through recordCount, which becomes the page's total.
            return new PageData<object>(dapper.GetListPagedFromSql<object>(sql, pageIndex, pageSize, out int recordCount, strFilter, strSortConditions, dynamicParam), recordCount);
        }

        /// <summary>
        /// 通用新增表单数据
        /// </summary>
        /// <param name="dto">在线表单传参DTO</param>
        /// <returns>在线表单DTO</returns>
        [HttpPost]
        [ModuleInfo]
        [DependOnFunction("GetFormInfo")]
        [DependOnFunction("GetFormData")]
        [UnitOfWork]
        [Description("通用新增表单数据")]
        public virtual async Task<AjaxResult> CreateFormData(DynamicInsertOrUpdateDto dto)
        {
            if (string.IsNullOrEmpty(dto.Id))
            {
                throw new OsharpException("新增表单数据时在线表单配置Id参数不能为空");
            }
            // workId is declared outside the try so that the catch block can tell whether a flow
            // was already launched and must be deleted.
            string workId = null;

            try
            {


                HT_ONLINE_FORM_CON formcon = await Repository.GetAsync(dto.Id);
                List<HT_ONLINE_FORM_CONLINE> lines = HT_ONLINE_FORM_CONLINERepository.QueryAsNoTracking(x => x.FORM_CODE == formcon.Id).ToList();
                // The insert list starts as the columns shown on the form; the key, audit and
                // workflow columns are appended further down only when this method supplies their
                // values.
                List<string> columnCodes = lines.Where(p => p.FORM_DISPLAY_FLAG == 1).Select(p => p.COLUMN_CODE).ToList();

                JObject data = dto.Data;
                DynamicParameters dynamicParam = new DynamicParameters();
                // Every form column must end up with a value: first from the posted data, then
                // from DEFAULT_VAL, otherwise the insert is refused. Example: column QTY absent
                // from data with DEFAULT_VAL "0" is inserted as "0"; absent with no default
                // throws.
                foreach (HT_ONLINE_FORM_CONLINE line in lines.Where(p => p.FORM_DISPLAY_FLAG == 1))
                {
                    if (data.ContainsKey(line.COLUMN_CODE))
                    {
                        dynamicParam.Add(line.COLUMN_CODE, data[line.COLUMN_CODE].ToCSharpValue());
                    }
                    else if (line.DEFAULT_VAL != null)
                    {
                        dynamicParam.Add(line.COLUMN_CODE, line.DEFAULT_VAL);
                    }
                    else
                    {
                        throw new OsharpException("新增表单数据时缺少字段" + line.COLUMN_CODE + "的值！");
                    }
                }
                //流程标识
                HT_ONLINE_FORM_CONLINE flowline = lines.FirstOrDefault(line => line.KEY_FLAG == 1);
                // A key value is generated only for a string key column that has not received one
                // yet. Because every form column either gets a value or throws above, this branch
                // in practice serves key columns that are not shown on the form.
                if (flowline != null && !dynamicParam.ParameterNames.Contains(flowline.COLUMN_CODE) && flowline.COLUMN_TYPE == ColumnType.String)
                {
                    var generateService = ServiceProvider.GetService<IGenerateService>();

                    // The table's own numbering rule is tried first; when it yields nothing, a
                    // sequential GUID suited to the configured database type is used instead.
                    string number_str = generateService.GetTableNumber(formcon.FORM_DATATABLE, "");
                    if (String.IsNullOrEmpty(number_str))
                    {
                        number_str = SequentialGuid.Create(dapper.GetOsharpDbContextOptions().DatabaseType).ToString();
                    }

                    // The generated key is cut to the column's length when a positive length is
                    // set. Example: a 36-character GUID string with COLUMN_LENGTH 32 keeps its
                    // first 32 characters.
                    if (flowline.COLUMN_LENGTH > 0 && number_str.Length > flowline.COLUMN_LENGTH)
                    {
                        number_str = number_str.Substring(0, flowline.COLUMN_LENGTH);
                    }
                    dynamicParam.Add(flowline.COLUMN_CODE, number_str);
                    columnCodes.Add(flowline.COLUMN_CODE);
                }
                //创建人
                if (lines.Any(p => p.COLUMN_CODE == "CREATED_ID") && !dynamicParam.ParameterNames.Contains("CREATED_ID"))
                {
                    dynamicParam.Add("CREATED_ID", this.User.Identity.GetUserId<int>());
                    columnCodes.Add("CREATED_ID");
                }
                if (lines.Any(p => p.COLUMN_CODE == "CREATED_USER") && !dynamicParam.ParameterNames.Contains("CREATED_USER"))
                {
                    // The display name prefers the nickname and falls back to the user name when
                    // the nickname is null.
                    dynamicParam.Add("CREATED_USER", this.User.Identity.GetNickName() ?? this.User.Identity.GetUserName());
                    columnCodes.Add("CREATED_USER");
                }
                if (lines.Any(p => p.COLUMN_CODE == "CREATED_TIME") && !dynamicParam.ParameterNames.Contains("CREATED_TIME"))
                {
                    dynamicParam.Add("CREATED_TIME", DateTime.Now);
                    columnCodes.Add("CREATED_TIME");
                }
                if (lines.Any(p => p.COLUMN_CODE == "STOP_FLAG") && !dynamicParam.ParameterNames.Contains("STOP_FLAG"))
                {
                    dynamicParam.Add("STOP_FLAG", false);
                    columnCodes.Add("STOP_FLAG");
                }

                //工作流启动
                string msg = null;
                // input and node are created for every form so that the notification code below
                // can read them; they are only populated for workflow forms.
                WorkFlowInput input = new WorkFlowInput();
                WorkFlowNode node = new WorkFlowNode();
                // The flow is launched before the insert so that its work id and first node name
                // can be stored in the new row. A failed launch throws while workId is still null,
                // so the catch deletes nothing.
                if (formcon.FORM_CLASS == "WorkFlow")
                {
                    input.Executor = this.User.Identity.GetUserName();
                    input.Flow_NO = formcon.FORM_FLOW_ID;
                    // The title is the current time in yyyyMMdd HH:mm:ss form, then the executor's
                    // user name, then the configured flow name; the notification texts below reuse
                    // it.
                    input.Flow_Title = $"{DateTime.Now:yyyyMMdd HH:mm:ss} {input.Executor}发起的{formcon.FORM_FLOW_NAME}";
                    AjaxResult<WorkFlowNode> result = workFlowService.Launch(input);
                    if (result.Succeeded())
                    {
                        node = result.Data;
                        msg = result.Content;
                        workId = node.WorkID.ToString();
                        columnCodes.Add("WF_WORK_ID");
                        dynamicParam.Add("WF_WORK_ID", workId);
                        columnCodes.Add("WF_NODENAME");
                        dynamicParam.Add("WF_NODENAME", node.NodeName);
                    }
                    else
                    {
                        throw new OsharpException(result.Content);
                    }
                }


                // Placeholders carry the same names as the columns. Example: columns NAME and
                // CREATED_ID give "insert into T (NAME,CREATED_ID) values (@NAME,@CREATED_ID)" on
                // SQL Server, and ":NAME,:CREATED_ID" on Oracle.
                string sql = $"insert into {formcon.FORM_DATATABLE} ({string.Join(",", columnCodes)}) values ({string.Join(",", columnCodes.Select(col => (dapper.GetOsharpDbContextOptions().DatabaseType == DatabaseType.Oracle ? ":" : "@") + col))})";

                dapper.ExecuteSqlCommand(sql, dynamicParam);
                // For workflow forms the message is the launch result's content; otherwise a fixed
                // success text is used.
                if (msg == null)
                {
                    msg = "新增数据成功！";
                }
                //消息通知
                if (workId != null)
                {
                    // The accepter list is split on commas, and each entry is looked up as a user
                    // name. Entries that match no user are skipped, and each user that is found
                    // gets one message event addressed to their e-mail.
                    string[] acceptusers = node.ToAcceptersID.Split(",");
                    var userManager = ServiceProvider.GetService<UserManager<User>>();
                    foreach (string userName in acceptusers)
                    {
                        User user = userManager.FindByNameAsync(userName).Result;
                        if (user != null)
                        {
                            eventBus.PublishAsync(new MessageSendEventData
                            {
                                ForeignId = workId,
                                MessageType = MessageType.Group,
                                Title = $"{DateTime.Now:yyyyMMdd HH:mm:ss} 您有一个{input.Flow_Title}待处理",
                                Message = $"{DateTime.Now:yyyyMMdd HH:mm:ss} {input.Flow_Title} 需要您处理。",
                                MessageAddress = user.Email
                            });
                        }
                    }
                }
                return new AjaxResult(msg);
            }
            catch (Exception)
            {
                // Any failure after a successful launch, whether in the insert or in the
                // notifications, deletes the launched flow under the current user before the
                // exception is rethrown.
                if (workId != null)
                {
                    workFlowService.Delete(this.User.Identity.GetUserName(), new List<string> { workId });
                }
                throw;
            }
        }

        /// <summary>
        /// 通用更新表单数据
        /// </summary>
        /// <param name="dto">在线表单传参DTO</param>
        /// <returns>在线表单DTO</returns>
        [HttpPost]
        [ModuleInfo]
        [DependOnFunction("GetFormInfo")]
        [DependOnFunction("GetFormData")]
        [UnitOfWork]
        [Description("通用更新表单数据")]
        public virtual async Task<AjaxResult> UpdateFormData(DynamicInsertOrUpdateDto dto)
        {
            if (string.IsNullOrEmpty(dto.Id))
            {
                throw new OsharpException("更新表单数据时在线表单配置Id参数不能为空");
            }

            try

            {

                HT_ONLINE_FORM_CON formcon = await Repository.GetAsync(dto.Id);
                List<HT_ONLINE_FORM_CONLINE> lines = HT_ONLINE_FORM_CONLINERepository.QueryAsNoTracking(x => x.FORM_CODE == formcon.Id).ToList();
                // The key column is the first line with KEY_FLAG 1. It drives the WHERE clause, so
                // the update touches only the row whose key equals the posted value.
                HT_ONLINE_FORM_CONLINE flowline = lines.FirstOrDefault(line => line.KEY_FLAG == 1);

                string prefix = this.dapper.GetOsharpDbContextOptions().DatabaseType == DatabaseType.Oracle ? ":" : "@";

                JObject data = dto.Data;
                DynamicParameters dynamicParam = new DynamicParameters();
                // The posted data must contain the key; without it there is no row to target, and
                // the update is refused before any SQL is built.
                if (!data.ContainsKey(flowline.COLUMN_CODE))
                {
                    throw new OsharpException("更新表单数据时数据主键不存在！");
                }
                dynamicParam.Add(flowline.COLUMN_CODE, data[flowline.COLUMN_CODE].ToCSharpValue());
                // Example: key column ID on SQL Server gives the condition "ID = @ID"; on Oracle
                // it gives "ID = :ID".
                string keycondition = flowline.COLUMN_CODE + " = " + prefix + flowline.COLUMN_CODE;
                List<string> columnCodes = new List<string>();
                // Each form column follows the same rule as the insert: posted value, else
                // DEFAULT_VAL, else an error. A form column left out of the request can therefore
                // be overwritten with its default. If the key column is itself on the form, it
                // also appears in the SET list, assigned its own value.
                foreach (HT_ONLINE_FORM_CONLINE line in lines.Where(p => p.FORM_DISPLAY_FLAG == 1))
                {
                    if (data.ContainsKey(line.COLUMN_CODE))
                    {
                        dynamicParam.Add(line.COLUMN_CODE, data[line.COLUMN_CODE].ToCSharpValue());
                        columnCodes.Add(line.COLUMN_CODE);
                    }
                    else if (line.DEFAULT_VAL != null)
                    {
                        dynamicParam.Add(line.COLUMN_CODE, line.DEFAULT_VAL);
                        columnCodes.Add(line.COLUMN_CODE);
                    }
                    else
                    {
                        throw new OsharpException("更新表单数据时缺少字段" + line.COLUMN_CODE + "的值！");
                    }
                }


                // LASTUPDATER_ID is taken from the provider's current user, while the name column
                // below reads this.User.
                if (lines.Any(p => p.COLUMN_CODE == "LASTUPDATER_ID") && !dynamicParam.ParameterNames.Contains("LASTUPDATER_ID"))
                {
                    dynamicParam.Add("LASTUPDATER_ID", ServiceProvider.GetCurrentUser().Identity.GetUserId<int>());
                    columnCodes.Add("LASTUPDATER_ID");
                }
                if (lines.Any(p => p.COLUMN_CODE == "LASTUPDATED_USER") && !dynamicParam.ParameterNames.Contains("LASTUPDATED_USER"))
                {
                    dynamicParam.Add("LASTUPDATED_USER", this.User.Identity.GetNickName() ?? this.User.Identity.GetUserName());
                    columnCodes.Add("LASTUPDATED_USER");
                }
                if (lines.Any(p => p.COLUMN_CODE == "LASTUPDATED_TIME") && !dynamicParam.ParameterNames.Contains("LASTUPDATED_TIME"))
                {
                    dynamicParam.Add("LASTUPDATED_TIME", DateTime.Now);
                    columnCodes.Add("LASTUPDATED_TIME");
                }
                // Example: columns NAME and LASTUPDATED_TIME with key ID give "update T set NAME =
                // @NAME,LASTUPDATED_TIME = @LASTUPDATED_TIME where ID = @ID".
                string sql = $"update {formcon.FORM_DATATABLE} set {string.Join(",", columnCodes.Select(col => col + " = " + prefix + col))} where {keycondition}";

                dapper.ExecuteSqlCommand(sql, dynamicParam);

                return new AjaxResult("更新数据成功！");

            }
            catch (Exception)
            {
                // The catch only rethrows, so no compensation happens here, unlike the create
                // path.
                throw;
            }


        }

        /// <summary>
        /// 通用删除表单数据
        /// </summary>
        /// <param name="dto">在线表单传参DTO</param>
        /// <returns>在线表单DTO</returns>
        [HttpPost]
        [ModuleInfo]
        [DependOnFunction("GetFormInfo")]
        [DependOnFunction("GetFormData")]
        [UnitOfWork]
        [Description("通用删除表单数据")]
        public virtual async Task<AjaxResult> DeleteFormData(DynamicDeleteDto dto)
        {
            if (string.IsNullOrEmpty(dto.Id))
            {
                throw new OsharpException("删除表单数据时在线表单配置Id参数不能为空");
            }

            try

            {


                HT_ONLINE_FORM_CON formcon = await Repository.GetAsync(dto.Id);
                List<HT_ONLINE_FORM_CONLINE> lines = HT_ONLINE_FORM_CONLINERepository.QueryAsNoTracking(x => x.FORM_CODE == formcon.Id).ToList();
                HT_ONLINE_FORM_CONLINE flowline = lines.FirstOrDefault(line => line.KEY_FLAG == 1);

                string prefix = this.dapper.GetOsharpDbContextOptions().DatabaseType == DatabaseType.Oracle ? ":" : "@";

                // For workflow forms, the work ids of all rows being deleted are read in one
                // query, and those flows are deleted before the rows. Dapper expands the array
                // parameter behind "in @ids" into one placeholder per element.
                if (formcon.FORM_CLASS == "WorkFlow")
                {
                    List<string> workids = dapper.FromSql<string>($"select WF_WORK_ID from {formcon.FORM_DATATABLE} where {flowline.COLUMN_CODE} in {prefix}ids", new { ids = dto.DeletedIds.Select(p => p.ToCSharpValue()).ToArray() }).ToList();
                    workFlowService.Delete(this.User.Identity.GetUserName(), workids);
                }

                // Rows are deleted one statement per id, each binding the id under the key
                // column's name.
                foreach (JToken id in dto.DeletedIds)
                {
                    DynamicParameters dynamicParam = new DynamicParameters();
                    dynamicParam.Add(flowline.COLUMN_CODE, id.ToCSharpValue());
                    string sql = $"delete from {formcon.FORM_DATATABLE} where {flowline.COLUMN_CODE} = {prefix}{flowline.COLUMN_CODE}";

                    dapper.ExecuteSqlCommand(sql, dynamicParam);
                }
                // The reported count is the number of ids supplied, not the number of rows the
                // statements affected.
                return new AjaxResult($"{dto.DeletedIds.Count}条数据删除成功！");

            }
            catch (Exception)
            {
                throw;
            }


        }

        [HttpPost]
        [ModuleInfo]
        [LoggedIn]
        [Description("流程审批")]
        public async Task<AjaxResult<WorkFlowNode>> Approval(WorkFlowInput input)
        {

            // The executor is always set to the signed-in user, replacing anything the request
            // supplied, so the step is recorded against the caller.
            input.Executor = this.User.Identity.GetUserName();
            AjaxResult<WorkFlowNode> result = workFlowService.Approval(input);
            if (!result.Succeeded()) { return result; } // a refused step leaves the row as it is
            try
            {


                // The form is found by its flow number among workflow forms. SingleOrDefault
                // throws when more than one configuration shares the flow number, and an explicit
                // error covers none.
                var formCon = Repository.QueryAsNoTracking(p => p.FORM_CLASS == "WorkFlow" && p.FORM_FLOW_ID == input.Flow_NO).SingleOrDefault();
                if (formCon == null)
                {
                    throw new OsharpException("找不到工作流对应的表单配置信息！");
                }
                List<string> columnCodes = new List<string>();
                DynamicParameters dynamicParam = new DynamicParameters();

                // Reaching the end node writes the finish columns with state 1 and a fixed node
                // label. Any other step writes the approval columns with the next node's name and
                // state 1.
                if (result.Data.IsEndNode)
                {
                    columnCodes.Add("WF_NODENAME");
                    dynamicParam.Add("WF_NODENAME", "流程结束");
                    columnCodes.Add("WF_FINISH_USER");
                    dynamicParam.Add("WF_FINISH_USER", this.User.Identity.GetNickName() ?? this.User.Identity.GetUserName());
                    columnCodes.Add("WF_FINISH_DATE");
                    dynamicParam.Add("WF_FINISH_DATE", DateTime.Now);
                    columnCodes.Add("WF_FINISH_OPINION");
                    dynamicParam.Add("WF_FINISH_OPINION", input.Opinion);
                    columnCodes.Add("WF_FINISH_STATE");
                    dynamicParam.Add("WF_FINISH_STATE", 1);
                }
                else
                {
                    columnCodes.Add("WF_NODENAME");
                    dynamicParam.Add("WF_NODENAME", result.Data.ToNodeName);
                    columnCodes.Add("WF_APPROVAL_USER");
                    dynamicParam.Add("WF_APPROVAL_USER", this.User.Identity.GetNickName() ?? this.User.Identity.GetUserName());
                    columnCodes.Add("WF_APPROVAL_DATE");
                    dynamicParam.Add("WF_APPROVAL_DATE", DateTime.Now);
                    columnCodes.Add("WF_APPROVAL_OPINION");
                    dynamicParam.Add("WF_APPROVAL_OPINION", input.Opinion);
                    columnCodes.Add("WF_APPROVAL_STATE");
                    dynamicParam.Add("WF_APPROVAL_STATE", 1);
                }
                // WF_WORK_ID is bound as a parameter but not added to columnCodes, so it appears
                // only in the WHERE clause and is never itself updated.
                dynamicParam.Add("WF_WORK_ID", input.Work_ID);


                string prefix = dapper.GetOsharpDbContextOptions().DatabaseType == DatabaseType.Oracle ? ":" : "@";

                string sql = $"update {formCon.FORM_DATATABLE} set {string.Join(",", columnCodes.Select(col => col + " = " + prefix + col))} where WF_WORK_ID = {prefix}WF_WORK_ID";

                dapper.ExecuteSqlCommand(sql, dynamicParam);
            }
            catch (Exception)
            {
                // If the row update fails after the workflow step succeeded, the opinion is
                // replaced with an error note and the step is revoked, then the original exception
                // is rethrown.
                input.Opinion = "保存数据出错，流程撤回";
                workFlowService.Revoke(input);
                throw;
            }
            // The caller receives the workflow service's result, including the node it moved to.
            return result;
        }
        [HttpPost]
        [ModuleInfo]
        [LoggedIn]
        [Description("流程退回")]
        public async Task<AjaxResult<WorkFlowNode>> Return(WorkFlowInput input)
        {
            input.Executor = this.User.Identity.GetUserName();
            // A return writes the approval columns like an ordinary approval step, but with state
            // -1 and the node the flow was sent back to.
            AjaxResult<WorkFlowNode> result = workFlowService.Return(input);
            if (!result.Succeeded()) { return result; } // a refused step leaves the row as it is
            try
            {
                var formCon = Repository.QueryAsNoTracking(p => p.FORM_CLASS == "WorkFlow" && p.FORM_FLOW_ID == input.Flow_NO).SingleOrDefault();
                if (formCon == null)
                {
                    throw new OsharpException("找不到工作流对应的表单配置信息！");
                }
                List<string> columnCodes = new List<string>();
                DynamicParameters dynamicParam = new DynamicParameters();
                columnCodes.Add("WF_NODENAME");
                // result.Data is read only after the success check above, so a refused return
                // never reaches this point.
                dynamicParam.Add("WF_NODENAME", result.Data.ToNodeName);
                columnCodes.Add("WF_APPROVAL_USER");
                dynamicParam.Add("WF_APPROVAL_USER", this.User.Identity.GetNickName() ?? this.User.Identity.GetUserName());
                columnCodes.Add("WF_APPROVAL_DATE");
                dynamicParam.Add("WF_APPROVAL_DATE", DateTime.Now);
                columnCodes.Add("WF_APPROVAL_OPINION");
                dynamicParam.Add("WF_APPROVAL_OPINION", input.Opinion);
                columnCodes.Add("WF_APPROVAL_STATE");
                dynamicParam.Add("WF_APPROVAL_STATE", -1);
                dynamicParam.Add("WF_WORK_ID", input.Work_ID);
                string prefix = dapper.GetOsharpDbContextOptions().DatabaseType == DatabaseType.Oracle ? ":" : "@";

                string sql = $"update {formCon.FORM_DATATABLE} set {string.Join(",", columnCodes.Select(col => col + " = " + prefix + col))} where WF_WORK_ID = {prefix}WF_WORK_ID";

                dapper.ExecuteSqlCommand(sql, dynamicParam);
            }
            catch (Exception)
            {
                input.Opinion = "保存数据出错，流程撤回";
                workFlowService.Revoke(input);
                throw;
            }
            return result;
        }
        [HttpPost]
        [ModuleInfo]
        [LoggedIn]
        [Description("流程取消")]
        public async Task<AjaxResult<WorkFlowNode>> Cancel(WorkFlowInput input)
        {
            input.Executor = this.User.Identity.GetUserName();
            // A cancellation writes the finish columns rather than the approval ones, with state
            // -1 and a fixed node label.
            AjaxResult<WorkFlowNode> result = workFlowService.Cancel(input);
            if (!result.Succeeded()) { return result; } // a refused step leaves the row as it is
            try
            {


                var formCon = Repository.QueryAsNoTracking(p => p.FORM_CLASS == "WorkFlow" && p.FORM_FLOW_ID == input.Flow_NO).SingleOrDefault();
                if (formCon == null)
                {
                    throw new OsharpException("找不到工作流对应的表单配置信息！");
                }
                List<string> columnCodes = new List<string>();
                DynamicParameters dynamicParam = new DynamicParameters();
                columnCodes.Add("WF_NODENAME");
                dynamicParam.Add("WF_NODENAME", "流程取消");
                columnCodes.Add("WF_FINISH_USER");
                dynamicParam.Add("WF_FINISH_USER", this.User.Identity.GetNickName() ?? this.User.Identity.GetUserName());
                columnCodes.Add("WF_FINISH_DATE");
                dynamicParam.Add("WF_FINISH_DATE", DateTime.Now);
                columnCodes.Add("WF_FINISH_OPINION");
                dynamicParam.Add("WF_FINISH_OPINION", input.Opinion);
                columnCodes.Add("WF_FINISH_STATE");
                dynamicParam.Add("WF_FINISH_STATE", -1);
                dynamicParam.Add("WF_WORK_ID", input.Work_ID);
                string prefix = dapper.GetOsharpDbContextOptions().DatabaseType == DatabaseType.Oracle ? ":" : "@";

                // As in the other flow steps, the row is found by WF_WORK_ID, not by the form's
                // key column.
                string sql = $"update {formCon.FORM_DATATABLE} set {string.Join(",", columnCodes.Select(col => col + " = " + prefix + col))} where WF_WORK_ID = {prefix}WF_WORK_ID";

                dapper.ExecuteSqlCommand(sql, dynamicParam);
            }
            catch (Exception)
            {
                input.Opinion = "保存数据出错，流程撤回";
                workFlowService.Revoke(input);
                throw;
            }
            return result;
        }
        [HttpPost]
        [ModuleInfo]
        [LoggedIn]
        [Description("流程撤回")]
        public async Task<AjaxResult<WorkFlowNode>> Revoke(WorkFlowInput input)
        {

            input.Executor = this.User.Identity.GetUserName();
            // A revoke updates only the node label on the row; the approval and finish columns
            // keep their earlier values.
            AjaxResult<WorkFlowNode> result = workFlowService.Revoke(input);
            if (!result.Succeeded()) { return result; } // a refused step leaves the row as it is
            try
            {


                var formCon = Repository.QueryAsNoTracking(p => p.FORM_CLASS == "WorkFlow" && p.FORM_FLOW_ID == input.Flow_NO).SingleOrDefault();
                if (formCon == null)
                {
                    throw new OsharpException("找不到工作流对应的表单配置信息！");
                }
                List<string> columnCodes = new List<string>();
                DynamicParameters dynamicParam = new DynamicParameters();
                columnCodes.Add("WF_NODENAME");
                dynamicParam.Add("WF_NODENAME", "流程撤回");
                dynamicParam.Add("WF_WORK_ID", input.Work_ID);
                string prefix = dapper.GetOsharpDbContextOptions().DatabaseType == DatabaseType.Oracle ? ":" : "@";

                string sql = $"update {formCon.FORM_DATATABLE} set {string.Join(",", columnCodes.Select(col => col + " = " + prefix + col))} where WF_WORK_ID = {prefix}WF_WORK_ID";

                dapper.ExecuteSqlCommand(sql, dynamicParam);
            }
            catch (Exception)
            {
                // Unlike the other flow steps, a failed row update here does not call Revoke
                // again. The opinion is changed and the exception is rethrown.
                input.Opinion = "保存数据出错";
                throw;
            }
            return result;
        }

        [HttpPost]
        [ModuleInfo]
        [LoggedIn]
        [Description("通过流程获取表单数据")]
        public async Task<AjaxResult> GetFormByFlow(WorkFlowInput input)
        {
            // Both the flow number and the work id are required; if either is missing, a
            // ValidError result is returned instead of running a query.
            if (string.IsNullOrEmpty(input.Flow_NO) || string.IsNullOrEmpty(input.Work_ID))
            {
                return new OperationResult(OperationResultType.ValidError, "通过流程获取表单数据的参数不能为空").ToAjaxResult();
            }

            HT_ONLINE_FORM_CON formCon = Repository.QueryAsNoTracking(p => p.FORM_CLASS == "WorkFlow" && p.FORM_FLOW_ID == input.Flow_NO).SingleOrDefault();
            formCon.NotNull("formCon");

            string prefix = dapper.GetOsharpDbContextOptions().DatabaseType == DatabaseType.Oracle ? ":" : "@";
            // The row is located by its work id alone, in the table named by the matching workflow
            // form configuration.
            string sql = $"select * from {formCon.FORM_DATATABLE} where WF_WORK_ID = {prefix}WF_WORK_ID";

            // FirstOrDefault yields null when no row carries this work id, and the form data in
            // the response is then null rather than an error.
            object data = dapper.FromSql<object>(sql, new { WF_WORK_ID = input.Work_ID }).ToList().FirstOrDefault();

            // Only columns shown on the form are returned, in Show_Order, matching the form subset
            // that GetFormInfo produces.
            List<HT_ONLINE_FORM_CONLINEOutputDto> dto = HT_ONLINE_FORM_CONLINERepository.QueryAsNoTracking(x => x.FORM_CODE == formCon.Id && x.FORM_DISPLAY_FLAG == 1)
                .OrderBy(m => m.Show_Order).ToOutput<HT_ONLINE_FORM_CONLINE, HT_ONLINE_FORM_CONLINEOutputDto>().ToList();

            // The response bundles the configuration, its stored JSON layout, type and style, the
            // visible columns and the row, so a caller can render the form for this flow step in
            // one round trip.
            return new AjaxResult("查询成功", new FlowFormOutputDto() { FormCon = formCon, FromJson = formCon.FROM_JSON, FromInfo = dto, FromType = formCon.FORM_TYPE, FromStyle = formCon.FORM_STYLE, FormData = data });
        }
    }
}
