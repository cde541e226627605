/*
 * Serves organization type records through the inherited CRUD endpoints, under the same
 * organization module as the organization service. Its only override redeclares the paged Read
 * with login required, without the function dependencies that the base class declares on its Read.
 */
using JalleLor.BasicManage.Dtos;
using JalleLor.BasicManage.Entities;

using Microsoft.AspNetCore.Mvc;
using OSharp.AspNetCore;
using OSharp.AspNetCore.Mvc;
using OSharp.AspNetCore.UI;
using OSharp.Authorization;
using OSharp.Authorization.Modules;
using OSharp.Filter;

using System;
using System.ComponentModel;

namespace JalleLor.Application.Base
{
    [ModuleInfo( Position = "Organizations", PositionName = "组织机构模块")]
    [Description("基础管理-组织机构分类信息表信息")]
    public class OrganizationTypeApiService : BaseApiService<OrganizationType, OrganizationTypeInputDto, OrganizationTypeOutputDto,string>
    {
        /// <summary>
        /// 初始化一个<see cref="OrganizationTypeApiService"/>类型的新实例
        /// </summary>
        public OrganizationTypeApiService(IServiceProvider provider)
            : base(provider)
        {
        }

        /// <summary>
        /// 读取组织机构分类表数据
        /// </summary>
        [HttpPost]
        [ModuleInfo]
        [LoggedIn]
        [Description("读取组织机构分类信息")]
        public override PageData<OrganizationTypeOutputDto> Read(PageRequest request)
        {
            // Paging, filtering and mapping all come unchanged from the base Read.
            return base.Read(request);
        }
    }
}
