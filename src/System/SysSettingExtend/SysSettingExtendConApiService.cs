/*
 * Declares the API service for SYS_SETTINGS_EXT_CON rows, which hold the sub-service host and port
 * entries that the overview service probes. All operations come from SystemApiService, which is
 * given JObject-typed input and output DTOs and string keys.
 */
namespace JalleLor.Application.System.SysSettingExtend
{

    using JalleLor.Application.Sys;
    using JalleLor.Core;
    using JalleLor.System.SysSettingExtend.Dtos;
    using JalleLor.System.SysSettingExtend.Entities;
    using JalleLor.System.SysSettingExtend.Infrastructure;
    using Microsoft.AspNetCore.Mvc;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using OSharp.AspNetCore.Mvc;
    using OSharp.Authorization.Modules;
    using OSharp.Entity;
    using global::System;
    using global::System.Collections.Generic;
    using global::System.ComponentModel;
    using global::System.Linq;
    using global::System.Threading.Tasks;

    [Description("系统管理-系统配置-服务配置管理")]
    [AreaInfo("System", Display = "系统管理", Order = 3)]
    [ModuleInfo(Position = "SysSetting", PositionName = "系统参数配置")]
    public class SysSettingExtendConApiService : SystemApiService<SYS_SETTINGS_EXT_CON, SYS_SETTINGS_EXT_CONInputDto<JObject>, SYS_SETTINGS_EXT_CONOutputDto<JObject>, string >
    {
        /// <summary>
        /// Only forwards the provider to the base class; the service adds no members of its own.
        /// </summary>
        public SysSettingExtendConApiService(IServiceProvider provider)
              : base(provider)
        {
        }

    }
}
