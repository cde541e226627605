/*
 * Exposes paged queries over SYS_ONLINE records as a POST action. Read adds no filtering of its
 * own and passes the PageRequest unchanged to ServiceQueryBase's Read.
 */
using JalleLor.Core;
using JalleLor.System.SysOnline.Dtos;
using JalleLor.System.SysOnline.Entities;
using Microsoft.AspNetCore.Mvc;
using OSharp.AspNetCore.Mvc;
using OSharp.Authorization.Modules;
using OSharp.Filter;
using System;
using System.ComponentModel;

namespace JalleLor.Application.System.SysOnline
{
    /// <summary>
    /// These attributes put the service under the SysOnline module of the System area, alongside
    /// the event and history query services.
    /// </summary>
    [Description("系统管理-用户在线查询")]
    [AreaInfo("System", Display = "系统管理", Order = 3)]
    [ModuleInfo(Position= "SysOnline", PositionName = "在线用户管理模块")]
    public class SysOnlineListApiService : ServiceQueryBase<SYS_ONLINE, SYS_ONLINEInputDto, SYS_ONLINEOutputDto, string >
    {
        public SysOnlineListApiService(IServiceProvider provider)
              : base(provider)
        {

        }

        /// <summary>
        /// 查询
        /// </summary>
        [HttpPost]
        [ModuleInfo]
        [Description("查询")]
        [DependOnFunction("Get")]
        [DependOnFunction("CheckExists")]
        public override PageData<SYS_ONLINEOutputDto> Read(PageRequest request)
        {
           

            // No date-range rule is rewritten here, so filter rules reach the base query exactly
            // as the client sent them.
            return base.Read(request);
        }






    }
}
