/*
 * Serves read-only access to the detail lines of a permission configuration, returning every
 * matching row in one of two shapes. Both methods check the request, fetch outputs through the
 * base helper and differ only in the wrapper: a page object or an ajax result carrying the count
 * as text.
 */
using System;
using System.ComponentModel;
using System.Linq;

using JalleLor.Core;
using JalleLor.Sys.SysPermission.Dtos;

using Microsoft.AspNetCore.Mvc;

using OSharp.AspNetCore.UI;
using OSharp.Authorization.Modules;
using OSharp.Data;
using OSharp.Filter;

using Entities = JalleLor.Sys.SysPermission.Entities;

namespace JalleLor.Application.Sys.SysPermission
{
    /// <summary>
    /// 系统管理-业务权限配置子表应用服务
    /// </summary>
    [ModuleInfo(Position = "SysPermission", PositionName = "权限管理模块", IgnoreSysModule = true)]
    [Description("系统管理-业务权限配置子表")]
    public class SysPermissionConLineApiService :
        SystemApiService<Entities.SYS_PERMISSION_CONLINE, SYS_PERMISSION_CONLINEInputDto, SYS_PERMISSION_CONLINEOutputDto, int>
    {
        /// <summary>
        /// 初始化一个<see cref="SysPermissionConLineApiService"/>类型的新实例
        /// </summary>
        public SysPermissionConLineApiService(IServiceProvider provider) : base(provider)
        {
        }

        /// <summary>
        /// 读取全部数据（分页格式）
        /// </summary>
        [HttpPost]
        [ModuleInfo]
        [Description("读取全部数据（分页格式）")]
        public virtual PageData<SYS_PERMISSION_CONLINEOutputDto> ReadAll_PageData(PageRequest request)
        {
            CheckPageRequest(ref request);
            var outputs = GetOutputs(request);
            
            // The total passed to PageData is the number of rows returned, so it always equals the
            // length of this page.
            return new PageData<SYS_PERMISSION_CONLINEOutputDto>(outputs, outputs.Count());
        }

        /// <summary>
        /// 读取全部数据（非分页格式）
        /// </summary>
        [HttpPost]
        [ModuleInfo]
        [Description("读取全部数据（非分页格式）")]
        public virtual AjaxResult ReadAll(PageRequest request)
        {
            // Same steps as ReadAll_PageData; only the response shape differs.
            CheckPageRequest(ref request);
            var outputs = GetOutputs(request);
            return new AjaxResult()
            {
                Type = AjaxResultType.Success,
                Content = outputs.Count().ToString(),
                Data = outputs
            };
        }
    }
}
