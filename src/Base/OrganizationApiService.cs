/*
 * Serves organization records together with their flowchart extension rows, which are kept in a
 * separate repository keyed by ORG_ID. ReadAll loads all organizations and joins parent
 * descriptions and flowchart settings in memory. Create numbers each new organization from its
 * siblings before inserting it, then writes the flowchart rows for the whole batch. Update and
 * Delete first remove the flowchart rows for the given ids. Update then re-adds them from the
 * DTOs, and both finish with the base operation.
 */
using JalleLor.Admin.BasicManage.Entities;
using JalleLor.Admin.BasicManage.Dtos;

using JalleLor.BasicManage.Dtos;
using JalleLor.BasicManage.Entities;
using JalleLor.Core;
using JalleLor.Core.Extensions;
using JalleLor.Framework.Dapper;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.Extensions.DependencyInjection;
using OSharp.AspNetCore;
using OSharp.AspNetCore.Mvc;
using OSharp.AspNetCore.Mvc.Filters;
using OSharp.AspNetCore.UI;
using OSharp.Authorization;
using OSharp.Authorization.Modules;
using OSharp.Collections;
using OSharp.Data;
using OSharp.Entity;
using OSharp.Exceptions;
using OSharp.Filter;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace JalleLor.Application.Base
{
    [ModuleInfo( Position = "Organizations", PositionName = "组织机构模块")]
    [Description("基础管理-组织机构信息表信息")]
    public class OrganizationApiService : BaseApiService<Organization, OrganizationInputDto, OrganizationOutputDto, string>
    {
        /// <summary>
        /// 初始化一个<see cref="OrganizationApiService"/>类型的新实例
        /// </summary>
        public OrganizationApiService(IServiceProvider provider)
            : base(provider)
        {
        }
        /// <summary>
        /// 数据流程图信息
        /// </summary>
        protected IRepository<HT_BASE_ORGANIZATION_FLOWCHART, string> HT_BASE_ORGANIZATION_FLOWCHARTRepository => ServiceProvider.GetService<IRepository<HT_BASE_ORGANIZATION_FLOWCHART, string>>();

        /// <summary>
        /// 编码服务
        /// </summary>
        protected Core.Utils.IGenerateService _generate => ServiceProvider.GetService<Core.Utils.IGenerateService>();

        /// <summary>
        /// Resolved from the provider on every access, like the repository and generate-service
        /// properties above.
        /// </summary>
        private IDapperExecutor dapper => ServiceProvider.GetService<IDapperExecutor>();

        /// <summary>
        /// 查询组织机构信息表所有信息
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [HttpPost]
        [ModuleInfo]
        [LoggedIn]
        [DependOnFunction("Read", Controller = "OrganizationType")]
        [DependOnFunction("Read", Controller = "ShiftRule", Area = "BaseModel")]
        [DependOnFunction("Read", Controller = "ShiftTime", Area = "BaseModel")]
        [Description("读取组织机构信息表列表信息")]
        public virtual List<OrganizationOutputDto> ReadAll([BindNever] string subjectSql)
        {
            // [BindNever] excludes subjectSql from model binding; when it is null or empty the
            // full entity query below is used instead of SQL.
            if (string.IsNullOrEmpty(subjectSql))
            {
                // Sorted by parent and then by Show_Order, so siblings appear grouped and in
                // display order.
                var result = Repository
                    .QueryAsNoTracking()
                    .OrderBy(p => p.OrgParent)
                    .ThenBy(p => p.Show_Order)
                    .ToOutput<OrganizationOutputDto>()
                    .ToList();

                //获取组织流程图信息
                var orgFlowCharts = HT_BASE_ORGANIZATION_FLOWCHARTRepository.QueryAsNoTracking().ToList();

                // Both lookups run against the lists already in memory, so there is no query per
                // row.
                return result.Select(m =>
                {
                    // The parent is looked up in the same result list; for a root, or a parent not
                    // in the list, OrgParentDesc stays null.
                    m.OrgParentDesc = result.SingleOrDefault(q => q.Id == m.OrgParent)?.OrgDesc;
                    //获取组织机构流程图信息
                    var orgConfig = orgFlowCharts.FirstOrDefault(a => a.ORG_ID == m.Id);
                    // With no flowchart row for this organization, orgConfig is null and every
                    // flowchart field below becomes null. If several rows share an ORG_ID, the
                    // first one found is used.
                    m.OrgTagPrefix = orgConfig?.ORG_TAGPREFIX;
                    m.OrgIcon = orgConfig?.ORG_ICON;
                    m.OrgFlowChartFolder = orgConfig?.ORG_FLOWCHARTFOLDER;
                    m.OrgFlowChartIndex = orgConfig?.ORG_FLOWCHARTINDEX;
                    m.OrgEquipFlowIndex = orgConfig?.ORG_EQUIPFLOWINDEX;
                    m.OrgSummary = orgConfig?.ORG_SUMMARY;
                    m.OrgPathPic = orgConfig?.ORG_PATHPIC;

                    return m;
                }).ToList();
            }

            // The rows come from the given SQL, mapped by Dapper onto the output DTO, with no
            // parent or flowchart enrichment.
            return dapper.FromSql<OrganizationOutputDto>(subjectSql).ToList();
        }

        /// <summary>
        /// 创建组织架构，批量创建
        /// </summary>
        [HttpPost]
        [ModuleInfo]
        [UnitOfWork]
        [DependOnFunction("ReadAll")]
        [Description("新增")]
        public override async Task<AjaxResult> Create(OrganizationInputDto[] dtos)
        {
            // The OperationResult from the batch insert is turned into the AJAX response.
            return (await CreateOrganizations(dtos)).ToAjaxResult();
        }

        [NonAction]
        private async Task<OperationResult> CreateOrganizations(params OrganizationInputDto[] dtos)
        {
            // The gap added to a sibling's Show_Order, and the first order given to a parent's
            // first child.
            int showOrderStep = 1;
            List<HT_BASE_ORGANIZATION_FLOWCHARTInputDto> orgFlowCharts = new List<HT_BASE_ORGANIZATION_FLOWCHARTInputDto>();

            // This value is returned when dtos is empty, since the loop then never replaces it.
            OperationResult result = new OperationResult(OperationResultType.NoChanged);
            foreach (OrganizationInputDto dto in dtos)
            {
                //自动生成编码
                if (string.IsNullOrWhiteSpace(dto.OrgCode) || dto.OrgCode.Contains("-") && dto.OrgCode.Split("-").All(q => int.TryParse(q, out _) || q == "undefined"))
                {
                    // Reached when OrgCode is blank, or when it contains a dash and every part is
                    // an integer or "undefined", because && binds tighter than ||. For example
                    // "12-undefined" is replaced, but "A-7" is kept.
                    string strOrgCode = _generate.GetTableNumber("HT_BASE_ORGANIZATION");

                    // If the generator returns a blank code, the caller's OrgCode is kept.
                    if (!string.IsNullOrWhiteSpace(strOrgCode))
                        dto.OrgCode = strOrgCode;
                }

                //获取组织编码及序号创建,
                IQueryable<Organization> founds = Repository.QueryAsNoTracking(p => p.OrgParent == dto.OrgParent);
                // Siblings are the existing organizations with the same OrgParent. Orgs inserted
                // earlier in this batch are included, because each is inserted before the next one
                // is numbered.
                if (founds.Count() > 0)
                {
                    // The highest OrgChild is found by string order.
                    string strCode = founds.OrderBy(p => p.OrgChild).LastOrDefault()?.OrgChild;

                    string strNumber = strCode.Substring(strCode.Length - 3);

                    // The last three characters are read as a number and incremented. For example,
                    // the last sibling "100105" gives "100" + 106 = "100106".
                    dto.OrgChild = strCode.Substring(0, strCode.Length - 3) + (Convert.ToInt32(strNumber) + 1);

                    if (dto.Show_Order == null || dto.Show_Order <= 0)
                    {
                        // This applies only when the caller gave no positive order. For example,
                        // siblings ordered 1, 2 and 5 give 5 + 1 = 6.
                        dto.Show_Order = founds.OrderBy(p => p.Show_Order).Last().Show_Order + showOrderStep;
                    }
                }
                else
                {
                    // With no siblings, the child code is built from the parent's own OrgChild.
                    string strCode = Repository.QueryAsNoTracking(p => p.Id == dto.OrgParent).FirstOrDefault()?.OrgChild;

                    // This is string concatenation, not addition: parent "100" gives "100100". A
                    // missing parent makes strCode null, which gives "100".
                    dto.OrgChild = strCode + 100;

                    if (dto.Show_Order == null || dto.Show_Order <= 0)
                    {
                        // The first child under a parent gets order 1 unless the caller supplied a
                        // positive order.
                        dto.Show_Order = showOrderStep;
                    }
                }

                // Each org is inserted before the next is numbered, so the orgs of one batch under one parent get
                // consecutive OrgChild and Show_Order values.
                result = await Repository.InsertAsync(new[] { dto });
                // A failed insert returns at once: later DTOs are not inserted and no flowchart
                // rows are written.
                if (!result.Succeeded)
                {
                    return result;
                }
                // Overwritten on each pass, and always reports the whole batch size.
                result.Message = $"{dtos.Length}个信息添加成功";
            }

            //过滤掉组织机构流程图相关属性
            orgFlowCharts = dtos.Select(dto => new HT_BASE_ORGANIZATION_FLOWCHARTInputDto()
            {
                ORG_ID = dto.Id,
                ORG_TAGPREFIX = dto.OrgTagPrefix,
                ORG_ICON = dto.OrgIcon,
                ORG_FLOWCHARTFOLDER = dto.OrgFlowChartFolder,
                ORG_FLOWCHARTINDEX = dto.OrgFlowChartIndex,
                ORG_EQUIPFLOWINDEX = dto.OrgEquipFlowIndex,
                ORG_SUMMARY = dto.OrgSummary,
                ORG_PATHPIC = dto.OrgPathPic
            }).ToList();
            //重新新增
            HT_BASE_ORGANIZATION_FLOWCHARTRepository.Insert(orgFlowCharts);
            // One flowchart row is written per DTO, with ORG_ID taken from dto.Id as it stands
            // after the inserts.
            return result;
        }

        /// <summary>
        /// 更新组织机构信息，包括：修改名称，修改排序号，修改上级组织机构信息
        /// </summary>
        [HttpPost]
        [ModuleInfo]
        [UnitOfWork]
        [DependOnFunction("ReadAll")]
        [Description("更新")]
        public override Task<AjaxResult> Update(OrganizationInputDto[] dtos)
        {
            //先删除
            HT_BASE_ORGANIZATION_FLOWCHARTRepository.DeleteBatch(a => dtos.Select(b => b.Id).Any(p => a.ORG_ID == p));

            // Same field mapping as in Create: one flowchart row per DTO, replacing the rows
            // deleted above.
            List<HT_BASE_ORGANIZATION_FLOWCHARTInputDto> orgFlowCharts = new List<HT_BASE_ORGANIZATION_FLOWCHARTInputDto>();

            foreach (OrganizationInputDto organization in dtos)
            {
                HT_BASE_ORGANIZATION_FLOWCHARTInputDto orgFlowChart = new HT_BASE_ORGANIZATION_FLOWCHARTInputDto();

                orgFlowChart.ORG_ID = organization.Id;
                orgFlowChart.ORG_TAGPREFIX = organization.OrgTagPrefix;
                orgFlowChart.ORG_ICON = organization.OrgIcon;
                orgFlowChart.ORG_FLOWCHARTFOLDER = organization.OrgFlowChartFolder;
                orgFlowChart.ORG_FLOWCHARTINDEX = organization.OrgFlowChartIndex;
                orgFlowChart.ORG_EQUIPFLOWINDEX = organization.OrgEquipFlowIndex;
                orgFlowChart.ORG_SUMMARY = organization.OrgSummary;
                orgFlowChart.ORG_PATHPIC = organization.OrgPathPic;

                orgFlowCharts.Add(orgFlowChart);
            }
            //重新新增
            HT_BASE_ORGANIZATION_FLOWCHARTRepository.Insert(orgFlowCharts);
            // The organizations themselves are updated only after their flowchart rows have been
            // replaced.
            return base.Update(dtos);
        }

        /// <summary>
        /// 删除组织机构信息，同时删除其流程图配置
        /// </summary>
        [HttpPost]
        [ModuleInfo]
        [UnitOfWork]
        [DependOnFunction("ReadAll")]
        [Description("删除")]
        public override async Task<AjaxResult> Delete(string[] ids)
        {
            // Flowchart rows whose ORG_ID is in ids are removed before the organizations, all
            // within this [UnitOfWork] action.
            HT_BASE_ORGANIZATION_FLOWCHARTRepository.DeleteBatch(a => ids.Any(p => a.ORG_ID == p));
            return await base.Delete(ids);
        }
    }
}
