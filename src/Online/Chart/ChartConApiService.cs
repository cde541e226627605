/*
 * Manages online chart configurations as master records, each with detail lines that point back to
 * it through CHART_CODE. Create and update handle the submitted masters one at a time, writing the
 * master and then its lines, and roll back and stop at the first failed write. Update replaces a
 * master's lines wholesale. GetChartInfo assembles one configuration, its columns and its data,
 * which come either from stored SQL run through Dapper with optional filters or from a stored JSON
 * array.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

using Dapper;

using JalleLor.Core;
using JalleLor.Framework.Dapper;
using JalleLor.Framework.Dapper.View;
using JalleLor.Framework.Dapper.Executor;
using JalleLor.Online.Chart.Dtos;
using JalleLor.Online.Chart.Entities;

using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;

using Newtonsoft.Json.Linq;

using OSharp.AspNetCore.Mvc;
using OSharp.AspNetCore.Mvc.Filters;
using OSharp.AspNetCore.UI;
using OSharp.Authorization.Modules;
using OSharp.Data;
using OSharp.Entity;
using OSharp.Filter;
using OSharp.Mapping;

namespace JalleLor.Application.Online.Chart
{
    /// <summary>
    /// 在线开发管理-在线图表数据配置服务
    /// <para>
    /// 在线开发管理-在线图表数据配置表
    /// </para>
    /// </summary>
    [Description("在线开发管理-在线图表数据配置")]
    [ModuleInfo(Position = "Charts", PositionName = "在线图表管理")]
    public class ChartConApiService : OnlineApiService<HT_ONLINE_CHART_CON, HT_ONLINE_CHART_CONInputDto, HT_ONLINE_CHART_CONOutputDto, string>
    {
        /// <summary>
        /// 初始化一个<see cref="ChartConApiService"/>类型的新实例
        /// </summary>
        public ChartConApiService(IServiceProvider provider) : base(provider)
        {
        }
        /// <summary>
        /// Resolved from the service provider on every read of the property, so it is null if no
        /// IDapperExecutor is registered.
        /// </summary>
        private IDapperExecutor dapper => ServiceProvider.GetService<IDapperExecutor>();

        protected IRepository<HT_ONLINE_CHART_CONLINE, string> HT_ONLINE_CHART_CONLINERepository =>
         ServiceProvider.GetService<IRepository<HT_ONLINE_CHART_CONLINE, string>>();

        /// <summary>
        /// 新增在线图表数据配置(主从)
        /// </summary>
        /// <param name="dtos">新增对象</param>
        /// <returns>通用AJAX结果</returns>
        [HttpPost]
        [ModuleInfo]
        [UnitOfWork]
        [Description("新增在线图表数据配置(主从)")]
        [DependOnFunction("Read")]
        [DependOnFunction("Create", Controller = "ChartConLine")]
        public virtual AjaxResult CreateOnlineChart(HtOnlineChartConInputDto[] dtos)
        {
            Check.NotNull(dtos, nameof(dtos));
            // Starting at Error means an empty dtos array, which never enters the loop, is
            // reported as an error; otherwise result ends as the outcome of the last write
            // attempted.
            OperationResult result = new OperationResult();
            result.ResultType = OperationResultType.Error;
            foreach (var dto in dtos)
            {
                result = Repository.Insert(new[] { dto });
                // This check demands Success, so even NoChanged from the master insert is
                // rewritten to Error and rolled back; the line insert below stops only on Error.
                if (result.ResultType != OperationResultType.Success)
                {
                    result.ResultType = OperationResultType.Error;
                    Repository.UnitOfWork.Rollback();
                    break;
                }

                var lines= dto.items.ToArray();
                foreach (var item in lines)
                {
                    // Copying the master's Id into CHART_CODE is what ties each line to its
                    // master; GetChartInfo and Delete find lines by this field.
                    item.CHART_CODE = dto.Id;
                }
                result = HT_ONLINE_CHART_CONLINERepository.Insert(lines);
                if (result.ResultType != OperationResultType.Error)
                {
                    continue;
                }
                HT_ONLINE_CHART_CONLINERepository.UnitOfWork.Rollback();
                break;
            }
            // Only a final NoChanged is turned into a message counting every submitted dto, e.g.
            // three dtos give "3个信息添加成功"; a Success result is returned as the repository produced
            // it.
            if (result.ResultType == OperationResultType.NoChanged)
            {
                result = new OperationResult(OperationResultType.Success,
                    $"{dtos.Length}个信息添加成功");
            }
            return result.ToAjaxResult();
        }







        /// <summary>
        /// 更新在线图表数据配置(主从)
        /// </summary>
        /// <param name="dtos">更新对象</param>
        /// <returns>通用AJAX结果</returns>
        [HttpPost]
        [ModuleInfo]
        [UnitOfWork]
        [Description("更新在线图表数据配置(主从)")]
        [DependOnFunction("Read")]
        [DependOnFunction("Update", Controller = "ChartConLine")]
        public virtual AjaxResult UpdateOnlineChart(HtOnlineChartConInputDto[] dtos)
        {
            Check.NotNull(dtos, nameof(dtos));

            OperationResult result = new OperationResult();
            result.ResultType = OperationResultType.Error;
            foreach (var dto in dtos)
            {
                if (string.IsNullOrEmpty(dto.Id))
                {
                    result = new OperationResult(OperationResultType.Error, "在线图表数据配置表主键不能为空");
                    break;
                }
                // Unlike create, only Error stops here; NoChanged from an unchanged master still
                // lets its lines be replaced.
                result = Repository.Update(new[] { dto });
                if (result.ResultType == OperationResultType.Error)
                {
                    Repository.UnitOfWork.Rollback();
                    break;
                }
                //删除一对多的明细记录
                HT_ONLINE_CHART_CONLINERepository.DeleteBatch(p => p.CHART_CODE == dto.Id);
                //重新新增一对多的明细记录
                var cons = dto.items.ToArray();
                // Because the old lines were deleted just above, lines left out of items are gone
                // after the update, and an empty items leaves the master with no lines.
                foreach (var con in cons)
                {
                    con.CHART_CODE = dto.Id;
                }
                // A failed line insert rolls back through the line repository's unit of work and
                // stops processing further dtos.
                result = HT_ONLINE_CHART_CONLINERepository.Insert(cons);
                if (result.ResultType == OperationResultType.Error)
                {
                    HT_ONLINE_CHART_CONLINERepository.UnitOfWork.Rollback();
                    break;
                }
            }
            if (result.ResultType == OperationResultType.NoChanged)
            {
                result = new OperationResult(OperationResultType.Success,
                    $"{dtos.Length}个信息更新成功");
            }
            return result.ToAjaxResult();
        }





        /// <summary>
        /// 读取非分页列表
        /// </summary>
        /// <param name="request">分页请求参数对象</param>
        /// <returns>分页数据</returns>
        [HttpPost]
        [ModuleInfo]
        [Description("读取非分页列表")]
        [DependOnFunction("ReadAll", Controller = "ChartConLine")]
        public virtual AjaxResult ReadAll(PageRequest request)
        {
            CheckPageRequest(ref request);
            // Count runs as its own query for Content, while Data carries the query itself,
            // executed again when it is enumerated later.
            IQueryable<HT_ONLINE_CHART_CONOutputDto> datas = GetOutputs(request);
            return new AjaxResult()
            {
                Type = AjaxResultType.Success,
                Content = datas.Count().ToString(),
                Data = datas
            };
        }







        /// <summary>
        /// 删除
        /// </summary>
        /// <param name="ids">标识列表</param>
        /// <returns>通用异步AJAX结果</returns>
        [HttpPost]
        [ModuleInfo]
        [UnitOfWork]
        [Description("删除")]
        [DependOnFunction("Read")]
        [DependOnFunction("Delete", Controller = "ChartConLine")]
        public override async Task<AjaxResult> Delete(string[] ids)
        {
            // Lines go first, matched by CHART_CODE against every given id, so no line is left
            // pointing at a deleted master.
            HT_ONLINE_CHART_CONLINERepository.DeleteBatch(a => ids.Any(p => p == a.CHART_CODE));
            return await base.Delete(ids);
        }

        /// <summary>
        /// 查询在线图表配置信息
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [ModuleInfo]
        [UnitOfWork]
        [Description("查询在线图表配置信息")]
        public virtual AjaxResult GetChartInfo(string id,FilterGroup group = null)
        {
            if (string.IsNullOrEmpty(id))
            {
                return new OperationResult(OperationResultType.Error, "查询在线图表配置信息的id参数不能为空").ToAjaxResult();
            }
            // SingleOrDefault gives null for an unknown id, which Check.NotNull below turns into
            // an exception instead of an error result; more than one match also throws.
            var cons = Repository.QueryAsNoTracking(p => p.Id == id).ToOutput().SingleOrDefault();
            Check.NotNull(cons, nameof(cons));
            var conLine = HT_ONLINE_CHART_CONLINERepository.QueryAsNoTracking(x => x.CHART_CODE == cons.Id);
            var viewdto = cons.MapTo<HtOnlineChartConOutputDto>();

            viewdto.columnsInfo = conLine.ToOutput().ToList();
            //把查询条件的字段提取出来
            viewdto.searchInfo = viewdto.columnsInfo.Where(p => p.QUERY_FLAG == 1).ToList();
            // CHART_SOURCETYPE picks the source: "SQL" runs CHART_DATASQL into datas, "JSON"
            // parses it as an array into items, and any other value returns only configuration and
            // columns.
            if (cons.CHART_SOURCETYPE == "SQL")
            {
                string sql = cons.CHART_DATASQL;
                //添加附加的where语句
                sql = addWhereSql(sql, group, out DynamicParameters param);
                viewdto.datas = dapper.FromSql<dynamic>(sql, param).ToList();
            }
            else if (cons.CHART_SOURCETYPE == "JSON")
            {
                viewdto.items = JArray.Parse(cons.CHART_DATASQL);
            }

            return new OperationResult(OperationResultType.Success, null, viewdto).ToAjaxResult(true);
        }


    

        /// <summary>
        /// Filters arbitrary stored SQL by wrapping it as a derived table, e.g. "select a, b from
        /// t" with one rule becomes "select temp.* from (select a, b from t) temp " followed by the
        /// conditions text, so rules can name the query's output columns; rule values come back in
        /// param.
        /// </summary>
        private string addWhereSql(string sql,FilterGroup group,out DynamicParameters param)
        {
            // Only top-level Rules are checked, so a group with nested groups but no rules leaves
            // the SQL untouched and param null.
            if (group==null||group.Rules.Count==0)
            {
                param= null;
                return sql;
            }
            var sqlExpression= DapperFilterHelper.GetSqlExpression(group);
            param = sqlExpression.GetParameters();
            var filter= sqlExpression.GetConditions();
            return "select temp.* from ("+sql+") temp "+ filter;
        }

    }
}
