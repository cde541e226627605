/*
 * Declares the API service for SYS_SETTINGS_EXT_LOG records, under the same SysSetting module as
 * the configuration service. Its operations come from SystemApiService, with the shared
 * HT_BASE_InputDto<string> as input type, a dedicated output DTO and string keys.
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

    [Description("系统管理-系统配置-服务配置日志")]
    [AreaInfo("System", Display = "系统管理", Order = 3)]
    [ModuleInfo(Position = "SysSetting", PositionName = "系统参数配置")]
    public class SysSettingExtendLogApiService : SystemApiService<SYS_SETTINGS_EXT_LOG, HT_BASE_InputDto<string>, SYS_SETTINGS_EXT_LOGOutputDto, string >
    {
        /// <summary>
        /// The empty constructor passes the service provider straight to the base class; this class
        /// defines no other members.
        /// </summary>
        public SysSettingExtendLogApiService(IServiceProvider provider)
              : base(provider)
        {
            
        }


    }
}
