/*
 * Serves the API for online report configurations. Each report header is stored with two child
 * sets, its column lines and its parameter lines, which point back to it through a REPORT_CODE
 * equal to the header's Id. Create and update write the header and then both child sets in one
 * unit of work, and they roll back and stop at the first failed write. Delete removes the children
 * before the header. ParseSql turns SQL text into draft column and parameter lines, and
 * GetReportData runs a stored report's SQL through Dapper with paging, filter conditions, sort
 * order and parameters merged from the request and the configured defaults.
 */
using Dapper;
using JalleLor.Core;
using JalleLor.Framework.Dapper;
using JalleLor.Framework.Dapper.Executor;
using JalleLor.Online;
using JalleLor.Online.Report;
using JalleLor.Online.Report.Dtos;
using JalleLor.Online.Report.Entities;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using OSharp.AspNetCore.Mvc;
using OSharp.AspNetCore.Mvc.Filters;
using OSharp.AspNetCore.UI;
using OSharp.Authorization.Modules;
using OSharp.Data;
using OSharp.Entity;
using OSharp.Exceptions; 
using OSharp.Filter;
using OSharp.Mapping;
using System.ComponentModel;
using System.Data;
using System.Text.RegularExpressions;
namespace JalleLor.Application.Online.Report;

/// <summary>
/// Header rows go through the inherited Repository, while the two child tables use the repositories
/// declared below.
/// </summary>
[ModuleInfo(Position = "Reports", PositionName = "在线报表管理")]
[Description("在线开发管理-在线报表数据配置")]
public class ReportConApiService : OnlineApiService<HT_ONLINE_REPORT_CON, HT_ONLINE_REPORT_CONInputDto, HT_ONLINE_REPORT_CONOutputDto, string>
{
    /// <summary>
    /// 初始化在线开发管理-在线报表数据配置模块
    /// </summary>
    public ReportConApiService(IServiceProvider provider)
        : base(provider)
    {
    }

    #region Privates
    /// <summary>
    /// Each of these properties calls ServiceProvider.GetService on every access instead of keeping
    /// the resolved instance.
    /// </summary>
    private IDapperExecutor dapper => ServiceProvider.GetService<IDapperExecutor>();
    private ISqlService sqlService => ServiceProvider.GetService<ISqlService>();
    protected IRepository<HT_ONLINE_REPORT_CONLINE, string> HT_ONLINE_REPORT_CONLINERepository => ServiceProvider.GetService<IRepository<HT_ONLINE_REPORT_CONLINE, string>>();
    protected IRepository<HT_ONLINE_REPORT_CONPARAMLINE, string> HT_ONLINE_REPORT_CONPARAMLINERepository => ServiceProvider.GetService<IRepository<HT_ONLINE_REPORT_CONPARAMLINE, string>>();
    #endregion

    #region Methods
    /// <summary>
    /// 创建在线开发管理-在线报表数据配置信息
    /// </summary>
    /// <param name="dtos">在线开发管理-在线报表数据配置传输对象列表</param>
    /// <returns>业务操作结果</returns>
    [HttpPost]
    [ModuleInfo]
    [UnitOfWork]
    [DependOnFunction("Read"), DependOnFunction("Create", Controller = "ReportConLine"), DependOnFunction("Create", Controller = "ReportConParamLine")]
    [Description("新增在线报表数据配置")]
    public virtual AjaxResult CreateOnlineReport(HtOnlineReportConInputDto[] dtos)
    {
        Check.NotNull(dtos, nameof(dtos));
        // An empty array skips the loop, so result keeps this initial Error value and the call
        // reports failure.
        OperationResult result = new OperationResult(OperationResultType.Error);
        foreach (var onlineReport in dtos)
        {
            // Children are written only after the header insert reports Success. Any other result,
            // including NoChanged, falls through to the block after this if, which forces Error
            // and rolls back.
            result = Repository.Insert(new HT_ONLINE_REPORT_CONInputDto[] { onlineReport });
            if (result.ResultType == OperationResultType.Success)
            {
                //数据行
                var lineInputs = onlineReport.lineItems.ToArray();
                foreach (var item in lineInputs)
                {
                    // Each line is tied to its header through REPORT_CODE, using the Id the dto
                    // holds after the header insert.
                    item.REPORT_CODE = onlineReport.Id;
                }
                result = HT_ONLINE_REPORT_CONLINERepository.Insert(lineInputs);
                // Only an Error result aborts here, so a NoChanged line insert still lets the
                // parameter lines be written.
                if (result.ResultType == OperationResultType.Error)
                {
                    HT_ONLINE_REPORT_CONLINERepository.UnitOfWork.Rollback();
                    break;
                }

                //参数
                var paramInputs = onlineReport.paramItems.ToArray();
                foreach (var item in paramInputs)
                {
                    item.REPORT_CODE = onlineReport.Id;
                }
                result = HT_ONLINE_REPORT_CONPARAMLINERepository.Insert(paramInputs);
                if (result.ResultType != OperationResultType.Error)
                {
                    // A fully written report moves on to the next dto and skips the forced-Error
                    // rollback below. That rollback is reached only when the header insert did not
                    // succeed.
                    continue;
                }
                HT_ONLINE_REPORT_CONPARAMLINERepository.UnitOfWork.Rollback();
                break;

            }
            result.ResultType = OperationResultType.Error;
            Repository.UnitOfWork.Rollback();
            break;
        }

        // When every report is written, result holds the last parameter insert's result. A
        // NoChanged there is rewritten as Success, with a message built from dtos.Length.
        if (result.ResultType == OperationResultType.NoChanged)
        {
            result = new OperationResult(OperationResultType.Success, $"{dtos.Length}个信息添加成功");
        }
        return result.ToAjaxResult();
    }

    /// <summary>
    /// Updates each header and replaces its children wholesale. Existing column and parameter lines
    /// whose REPORT_CODE equals the dto Id are deleted, and then the dto's lineItems and paramItems
    /// are inserted, so lines missing from the dto disappear. The first Error rolls back and stops
    /// the loop, and an empty array leaves the initial Error result.
    /// </summary>
    [HttpPost]
    [ModuleInfo]
    [UnitOfWork]
    [DependOnFunction("Read"), DependOnFunction("Update", Controller = "ReportConLine"), DependOnFunction("Update", Controller = "ReportConParamLine")]
    [Description("更新在线报表数据配置")]
    public virtual AjaxResult UpdateOnlineReport(HtOnlineReportConInputDto[] dtos)
    {
        Check.NotNull(dtos, nameof(dtos));

        OperationResult result = new OperationResult(OperationResultType.Error);

        foreach (HtOnlineReportConInputDto dto in dtos)
        {

            // A report without a key stops the loop with an Error result that carries the message.
            if (string.IsNullOrEmpty(dto.Id))
            {
                // Unlike the failed writes below, this branch stops without calling Rollback.
                result = new OperationResult(OperationResultType.Error, "在线报表数据配置表的主键不能为空");
                break;
            }

            HT_ONLINE_REPORT_CONInputDto[] reportDtos = [dto];
            result = Repository.Update(reportDtos);

            if (result.ResultType == OperationResultType.Error)
            {
                Repository.UnitOfWork.Rollback();
                break;
            }

            // Deleting before inserting keeps re-sent lines with the same REPORT_CODE from piling
            // up next to the old ones.
            HT_ONLINE_REPORT_CONLINERepository.DeleteBatch(p => p.REPORT_CODE == dto.Id);

            var lineInputs = dto.lineItems.ToArray();
            foreach (var item in lineInputs)
            {
                item.REPORT_CODE = dto.Id;
            }
            result = HT_ONLINE_REPORT_CONLINERepository.Insert(lineInputs);

            if (result.ResultType == OperationResultType.Error)
            {
                HT_ONLINE_REPORT_CONLINERepository.UnitOfWork.Rollback();
                break;
            }

            HT_ONLINE_REPORT_CONPARAMLINERepository.DeleteBatch(p => p.REPORT_CODE == dto.Id);

            var paramInputs = dto.paramItems.ToArray();
            foreach (var item in paramInputs)
            {
                item.REPORT_CODE = dto.Id;
            }
            result = HT_ONLINE_REPORT_CONPARAMLINERepository.Insert(paramInputs);

            if (result.ResultType == OperationResultType.Error)
            {
                HT_ONLINE_REPORT_CONPARAMLINERepository.UnitOfWork.Rollback();
                break;
            }

        }
        // This works as in CreateOnlineReport: a final NoChanged becomes Success with a count
        // message.
        if (result.ResultType == OperationResultType.NoChanged)
        {
            result = new OperationResult(OperationResultType.Success,
                $"{dtos.Length}个信息更新成功");
        }

        return result.ToAjaxResult();
    }

    [HttpPost]
    [ModuleInfo]
    [DependOnFunction("ReadAll", Controller = "ReportConLine"), DependOnFunction("ReadAll", Controller = "ReportConParamLine")]
    [Description("读取非分页列表")]
    public virtual AjaxResult ReadAll(PageRequest request)
    {
        // CheckPageRequest takes request by ref and may replace it. Content holds the Count()
        // result, while Data carries the IQueryable itself, which is enumerated separately.
        CheckPageRequest(ref request);
        IQueryable<HT_ONLINE_REPORT_CONOutputDto> query = GetOutputs(request);
        return new AjaxResult
        {
            Type = AjaxResultType.Success,
            Content = query.Count().ToString(),
            Data = query
        };
    }

    [HttpPost]
    [ModuleInfo]
    [UnitOfWork]
    [DependOnFunction("Read"), DependOnFunction("Delete", Controller = "ReportConLine"), DependOnFunction("Delete", Controller = "ReportConParamLine")]
    [Description("删除")]
    public override async Task<AjaxResult> Delete(string[] ids)
    {
        // Child lines whose REPORT_CODE is in ids go first, and then the base Delete removes the
        // headers, so no lines are left pointing at a removed header.
        HT_ONLINE_REPORT_CONLINERepository.DeleteBatch(a => ids.Any(p => p == a.REPORT_CODE));
        HT_ONLINE_REPORT_CONPARAMLINERepository.DeleteBatch(a => ids.Any(p => p == a.REPORT_CODE));
        return await base.Delete(ids);
    }


    [HttpPost]
    [ModuleInfo]
    [UnitOfWork]
    [Description("查询在线报表配置信息")]
    public virtual AjaxResult GetReportInfo(string id)
    {
        if (string.IsNullOrEmpty(id))
        {
            return new OperationResult(OperationResultType.Error, "查询在线报表配置信息的id参数不能为空").ToAjaxResult();
        }

        // SingleOrDefault yields null when nothing matches, and Check.NotNull then throws instead
        // of returning an error result. Two or more matches make SingleOrDefault throw.
        HT_ONLINE_REPORT_CONOutputDto cons = Repository.QueryAsNoTracking(p => p.Id == id).ToOutput().SingleOrDefault();
        Check.NotNull(cons, nameof(cons));
        var lineList = HT_ONLINE_REPORT_CONLINERepository.QueryAsNoTracking(x => x.REPORT_CODE == cons.Id).OrderBy(m => m.Show_Order).ToOutput();
        var paramList = HT_ONLINE_REPORT_CONPARAMLINERepository.QueryAsNoTracking(x => x.REPORT_CODE == cons.Id).ToOutput();

        HtOnlineReportConOutputDto obj = cons.MapTo<HtOnlineReportConOutputDto>();
        obj.columnsInfo = lineList.ToList();
        obj.paramsInfo = paramList.ToList();
        // searchInfo is the subset of columns with QUERY_FLAG equal to 1, and it keeps the
        // Show_Order sort of columnsInfo.
        obj.searchInfo = obj.columnsInfo.Where(p => p.QUERY_FLAG == 1).ToList();

        return new OperationResult(OperationResultType.Success, null, obj).ToAjaxResult(true);
    }

    /// <summary>
    /// 解析SQL
    /// </summary>
    /// <param name="sql"></param>
    /// <returns></returns>
    [HttpPost]
    [ModuleInfo]
    [UnitOfWork]
    [Description("解析SQL")]
    public AjaxResult ParseSql(string sql)
    {
        // The parse result supplies Success, Message, the parameter names and the column names. On
        // failure its Message is returned as an Error.
        var data = sqlService.ParseSql(sql);
        if (!data.Success)
        {
            return new AjaxResult(data.Message, AjaxResultType.Error);
        }
        var paramList = new List<HT_ONLINE_REPORT_CONPARAMLINEOutputDto>();
        var lineList = new List<HT_ONLINE_REPORT_CONLINEOutputDto>();
        data.Params.ToList().ForEach(p =>
        {
            var m = new HT_ONLINE_REPORT_CONPARAMLINEOutputDto();
            // Each parameter name fills the code, name and caption alike.
            m.PARAMETER_CODE = p;
            m.PARAMETER_NAME = p;
            m.PARAMETER_CAPTION = p;
            paramList.Add(m);
        });
        data.Columns.ToList().ForEach(col =>
        {
            var m = new HT_ONLINE_REPORT_CONLINEOutputDto();
            // Only column names come from the parse, so every column starts with the type String.
            m.COLUMN_TYPE = "String";
            m.COLUMN_CODE = col;
            m.COLUMN_NAME = col;
            m.COLUMN_CAPTION = col;
            lineList.Add(m);
        });
        // The keys lineItems and paramItems match the collections that CreateOnlineReport and
        // UpdateOnlineReport read from their input.
        return new AjaxResult(data.Message, new
        {
            lineItems = lineList,
            paramItems = paramList
        }, AjaxResultType.Success);
    }

    /// <summary>
    /// 查询在线报表数据
    /// </summary>
    /// <param name="dto">查询参数</param>
    /// <returns></returns>
    [HttpPost]
    [ModuleInfo]
    [UnitOfWork]
    [DependOnFunction("GetReportInfo")]
    [Description("查询在线报表SQL数据")]
    public virtual async Task<PageData<dynamic>> GetReportData(DynamicQueryDto dto)
    {
        if (string.IsNullOrEmpty(dto.Id))
        {
            throw new OsharpException("查询在线报表SQL数据的id参数不能为空");
        }

        //SQL参数集合
        DynamicParameters dynamicParam = new DynamicParameters();

        int pageIndex = dto.PageCondition.PageIndex;
        int pageSize = dto.PageCondition.PageSize;

        //Filter过滤条件处理
        string strWhere = "";
        // With no filter rules, strWhere stays empty and dynamicParam stays the fresh empty
        // object. Otherwise the conditions and their parameter values both come from the same SQL
        // expression, and the report parameters are later added to that object.
        if (dto.FilterGroup.Rules.Count != 0)
        {
            var ex = dto.FilterGroup.GetSqlExpression();
            strWhere = ex.GetConditions();
            dynamicParam = ex.GetParameters();
        }

        string strOrder = "";
        //排序参数
        if (dto.PageCondition.SortConditions.Length != 0)
        {
            foreach (SortCondition sc in dto.PageCondition.SortConditions)
            {
                // Sort fields are pasted into the SQL text as written, so only names made of word
                // characters and dots pass, and null or other names are skipped. For example, Name
                // ascending and Age descending build "Name ASC ,Age DESC ,", and the trim below
                // drops the final comma.
                if (sc.SortField == null || !Regex.IsMatch(sc.SortField, @"^[\w.]+$"))
                {
                    continue;
                }
                string sortType = "ASC";
                if (sc.ListSortDirection == ListSortDirection.Ascending)
                {
                    sortType = "ASC";
                }
                else
                {
                    sortType = "DESC";
                }
                strOrder += sc.SortField + " " + sortType + " ,";
            }
            // The length check covers the case where every field was skipped and there is nothing
            // to trim.
            if (strOrder.Length != 0)
            {
                strOrder = strOrder.Substring(0, strOrder.Length - 1);
            }
        }

        // Get loads the header by Id, and a missing header makes Check.NotNull throw.
        HT_ONLINE_REPORT_CON reportcon = await Get(dto.Id);
        Check.NotNull(reportcon, nameof(reportcon));
        //获取需要进行参数替换的参数
        var conparams = HT_ONLINE_REPORT_CONPARAMLINERepository.QueryAsNoTracking(x => x.REPORT_CODE == reportcon.Id).ToList();
        var param = dto.Params;

        //手动添加为空的树参数
        if (conparams.Count > 0)
        {
            // When the report has configured parameters, the request's params are cut down to
            // those codes, and missing codes get their PARAMETER_VAL default. For example,
            // configured a and b (default 1) turn the request {a:5, c:9} into {a:5, b:1}.
            if ((param == null) || param.Count == 0)
            {
                param = new JObject();
            }
            //移除未在参数配置中定义的数据
            param.Properties().ToList().ForEach(p =>
            {
                // ToList copies the properties first, so removing them from param does not change
                // the sequence being walked.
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

        // With no configured parameters, the request's params pass through unfiltered and may
        // still be null, hence the ?. operator. Each value is converted with ToCSharpValue before
        // it is bound.
        param?.Properties().ToList().ForEach(p =>
        {
            dynamicParam.Add(p.Name, value: p.Value.ToCSharpValue());
        });

        int recordCount;

        // The stored REPORT_DATASQL runs with the page, where clause, order and parameters.
        // recordCount comes back through out and becomes the PageData total.
        return new PageData<dynamic>(dapper.GetListPagedFromSql<dynamic>(reportcon.REPORT_DATASQL,
        pageIndex, pageSize, out recordCount, strWhere, strOrder, dynamicParam), recordCount);


    }
    #endregion
}
