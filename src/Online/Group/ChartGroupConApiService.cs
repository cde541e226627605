/*
 * Serves HTTP endpoints that keep combined-report headers (HT_ONLINE_CHART_GROUP_CON) and their
 * child lines (HT_ONLINE_CHART_GROUP_CONLINE) in step. Create and update write each header through
 * the inherited Repository, then stamp every item with the header Id as GROUP_CODE and insert it
 * through the child repository. A failure rolls back the unit of work and stops the loop. Delete
 * clears child lines before headers. GetChartGroupInfo assembles one header, its lines and each
 * line's chart from ChartConApiService.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using OSharp.Data;
using OSharp.AspNetCore.UI;
using OSharp.Filter;
using OSharp.Mapping;
using OSharp.Authorization.Modules;
using OSharp.AspNetCore.Mvc;
using OSharp.Entity;
using OSharp.AspNetCore.Mvc.Filters;

using JalleLor.Online.Group.Dtos;
using JalleLor.Online.Group.Entities;
using JalleLor.Online.Chart.Dtos;
using JalleLor.Application.Online.Chart;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;

namespace JalleLor.Application.Online.Group
{
    /// <summary>
    /// Shares Position "Groups" with ChartGroupConLineApiService, whose functions the
    /// DependOnFunction entries below name.
    /// </summary>
    [ModuleInfo(Position = "Groups", PositionName = "在线组合报表")]
    [Description("在线开发管理-在线组合报表配置")]
    public class ChartGroupConApiService : OnlineApiService<HT_ONLINE_CHART_GROUP_CON, HT_ONLINE_CHART_GROUP_CONInputDto, HT_ONLINE_CHART_GROUP_CONOutputDto, string>
    {
        #region 构造函数

        /// <summary>
        /// 初始化一个<see cref="ChartGroupConApiService"/>类型的新实例
        /// </summary>
        public ChartGroupConApiService(IServiceProvider provider)
            : base(provider)
        {
        }

        /// <summary>
        /// Resolved from ServiceProvider on every access; GetService returns null when the service
        /// is not registered.
        /// </summary>
        protected ChartConApiService ChartConService => ServiceProvider.GetService<ChartConApiService>();

        /// <summary>
        /// Child-line repository, also looked up per access; its GROUP_CODE holds the owning
        /// header's Id.
        /// </summary>
        protected IRepository<HT_ONLINE_CHART_GROUP_CONLINE, string> HT_ONLINE_CHART_GROUP_CONLINERepository => ServiceProvider.GetService<IRepository<HT_ONLINE_CHART_GROUP_CONLINE, string>>();

        #endregion

        /// <summary>
        /// 新增在线组合报表数据配置(主从)
        /// </summary>
        /// <param name="dtos">在线组合报表数据配置(主从)输入DTO对象</param>
        /// <returns>通用返回信息</returns>
        [HttpPost]
        [ModuleInfo]
        [UnitOfWork]
        [DependOnFunction("Read")]
        [DependOnFunction("Create", Controller = "ChartGroupConLine")]
        [Description("新增在线组合报表数据配置(主从)")]
        public virtual AjaxResult CreateOnlineGroup(HtOnlineChartGroupConInputDto[] dtos)
        {
            Check.NotNull(dtos, nameof(dtos));
            // Starting as Error means an empty array skips the loop and the call still answers
            // with an error result.
            OperationResult result = new OperationResult(OperationResultType.Error);
            foreach (HtOnlineChartGroupConInputDto dto in dtos)
            {
                var conDto = new[] { dto };
                result = Repository.Insert(conDto);
                // Any result other than Success, NoChanged included, falls to the else branch and
                // becomes Error.
                if (result.ResultType == OperationResultType.Success)
                {                    
                    // items must not be null, since ToArray is called on it directly.
                    var lineDtos = dto.items.ToArray();
                    //新增
                    foreach (var lineDto in lineDtos)
                    {
                        // Links each line to its header, e.g. a header with Id "G1" and three
                        // items yields three lines with GROUP_CODE "G1".
                        lineDto.GROUP_CODE = dto.Id;
                    }
                    result = HT_ONLINE_CHART_GROUP_CONLINERepository.Insert(lineDtos);
                    // Only Error stops here; a NoChanged line insert lets the loop go on to the
                    // next header.
                    if (result.ResultType == OperationResultType.Error)
                    {
                        // Rolls back the unit of work, and break skips the remaining DTOs so this
                        // Error is returned.
                        HT_ONLINE_CHART_GROUP_CONLINERepository.UnitOfWork.Rollback();
                        break;
                    } 
                }
                else
                {
                    result.ResultType = OperationResultType.Error;
                    Repository.UnitOfWork.Rollback();
                    break;
                }
            }
            // Only a final NoChanged becomes Success with a count message, e.g. 3 DTOs give a
            // message starting with 3; a Success from the last insert is returned as is.
            if (result.ResultType == OperationResultType.NoChanged)
            {
                result = new OperationResult(OperationResultType.Success, $"{dtos.Length}个信息添加成功");
            }
            return result.ToAjaxResult();
        }

        /// <summary>
        /// 更新在线组合报表数据配置(主从)
        /// </summary>
        /// <param name="dtos">在线组合报表数据配置(主从)输入DTO对象</param>
        /// <returns>通用返回信息</returns>
        [HttpPost]
        [ModuleInfo]
        [UnitOfWork]
        [DependOnFunction("Read")]
        [DependOnFunction("Update", Controller = "ChartGroupConLine")]
        [Description("更新在线组合报表数据配置(主从)")]
        public virtual AjaxResult UpdateOnlineGroup(HtOnlineChartGroupConInputDto[] dtos)
        {
            Check.NotNull(dtos, nameof(dtos));
            OperationResult result = new OperationResult(OperationResultType.Error);
            foreach (HtOnlineChartGroupConInputDto dto in dtos)
            {
                // A missing key stops the loop with an Error result that carries the message.
                if (string.IsNullOrEmpty(dto.Id))
                {
                    result = new OperationResult(OperationResultType.Error, "在线组合报表数据配置表主键不能为空");
                    break;
                }
                var conDto = new[] { dto };
                result = Repository.Update(conDto);
                // Unlike create, any non-Error result, NoChanged included, goes on to replace the
                // lines.
                if (result.ResultType == OperationResultType.Error)
                {
                    Repository.UnitOfWork.Rollback();
                    break;
                }
                else
                {
                    // Removes all of this header's lines before re-inserting from items, so the
                    // stored lines become exactly the submitted list and any line left out of
                    // items is gone.
                    HT_ONLINE_CHART_GROUP_CONLINERepository.DeleteBatch(p => p.GROUP_CODE == dto.Id);
                    var lineDtos = dto.items.ToArray();
                    //新增
                    foreach (var lineDto in lineDtos)
                    {
                        lineDto.GROUP_CODE = dto.Id;
                    }
                    result = HT_ONLINE_CHART_GROUP_CONLINERepository.Insert(lineDtos);
                    if (result.ResultType == OperationResultType.Error)
                    {
                        HT_ONLINE_CHART_GROUP_CONLINERepository.UnitOfWork.Rollback();
                        break;
                    } 
                }
            }
            if (result.ResultType == OperationResultType.NoChanged)
            {
                result = new OperationResult(OperationResultType.Success, $"{dtos.Length}个信息更新成功");
            }

            return result.ToAjaxResult();
        }
        /// <summary>
        /// 读取非分页列表
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [ModuleInfo]
        [DependOnFunction("ReadAll", Controller = "ChartGroupConLine")]
        [Description("读取非分页列表")]
        public virtual AjaxResult ReadAll(PageRequest request)
        {
            // The request is passed by ref so CheckPageRequest can adjust it; Content carries the
            // output count as text.
            CheckPageRequest(ref request);
            var list = GetOutputs(request);
            return new AjaxResult()
            {
                Type = AjaxResultType.Success,
                Content = list.Count().ToString(),
                Data = list
            };
        }
        /// <summary>
        /// 删除实体信息，并返回业务（或OSharp）操作结果
        /// </summary>
        /// <param name="ids">主键的字符串形式,可实现批量删除</param>
        /// <returns>业务操作结果</returns>
        [HttpPost]
        [ModuleInfo]
        [UnitOfWork]
        [DependOnFunction("Read")]
        [DependOnFunction("Delete", Controller = "ChartGroupConLine")]
        [Description("删除")]
        public override async Task<AjaxResult> Delete(string[] ids)
        {
            // Child lines whose GROUP_CODE matches any given id go first, then base.Delete removes
            // the headers, all under the method's unit of work.
            HT_ONLINE_CHART_GROUP_CONLINERepository.DeleteBatch(
           key => ids.Any(p => p == key.GROUP_CODE));
            return await base.Delete(ids);
        }

        /// <summary>
        /// 查询在线组合报表配置信息
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [HttpPost]
        [ModuleInfo]
        [UnitOfWork]
        [DependOnFunction("GetChartInfo", Controller = "ChartCon")]
        [Description("查询在线组合报表配置信息")]
        public virtual AjaxResult GetChartGroupInfo(string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                return new OperationResult(OperationResultType.Error, $"查询在线组合报表配置信息的id参数不能为空").ToAjaxResult();
            }

            // SingleOrDefault yields null when no header matches, which makes Check.NotNull throw
            // instead of returning an error result.
            var cons = Repository.QueryAsNoTracking(p => p.Id == id).ToOutput<HT_ONLINE_CHART_GROUP_CON, HT_ONLINE_CHART_GROUP_CONOutputDto>().SingleOrDefault();
            
            Check.NotNull(cons, nameof(cons));

            var lines = HT_ONLINE_CHART_GROUP_CONLINERepository.QueryAsNoTracking(x => x.GROUP_CODE == cons.Id);

            var groupInfo = cons.MapTo<HtOnlineChartGroupConOutputDto>();
            //获取子表记录
            groupInfo.columnsInfo = lines.ToOutput<HT_ONLINE_CHART_GROUP_CONLINE, HT_ONLINE_CHART_GROUP_CONLINEOutputDto>().ToList();
            groupInfo.columnsInfo.ForEach(column => {
                // One GetChartInfo call per line; the as cast leaves Chart null when Data is not
                // an HtOnlineChartConOutputDto.
                column.Chart = ChartConService.GetChartInfo(column.Chart_Code).Data as HtOnlineChartConOutputDto;
            });
            return new OperationResult(OperationResultType.Success, null, groupInfo).ToAjaxResult(true);
        }
    }
}
