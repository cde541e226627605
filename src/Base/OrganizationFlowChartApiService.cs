/*
 * Exposes the organization flowchart extension rows, keyed by string, through the inherited CRUD
 * endpoints without overriding any of them. The module attribute files it under the organization
 * module, with IgnoreSysModule set.
 */
using JalleLor.Admin.BasicManage.Dtos;
using JalleLor.Admin.BasicManage.Entities;

using OSharp.Authorization.Modules;

using System;
using System.ComponentModel;

namespace JalleLor.Application.Base
{
    [ModuleInfo( Position = "Organizations", PositionName = "组织机构模块", IgnoreSysModule = true)]
    [Description("基础管理-组织机构流程图扩展配置信息")]
    public class OrganizationFlowChartApiService : BaseApiService<HT_BASE_ORGANIZATION_FLOWCHART, HT_BASE_ORGANIZATION_FLOWCHARTInputDto, HT_BASE_ORGANIZATION_FLOWCHARTOutputDto, string>
    {
        /// <summary>
        /// 初始化一个<see cref="OrganizationFlowChartApiService"/>类型的新实例
        /// </summary>
        public OrganizationFlowChartApiService(IServiceProvider provider)
            : base(provider)
        {
        }
    }
}
