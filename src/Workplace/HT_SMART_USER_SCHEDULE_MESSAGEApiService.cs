/*
 * Exposes the schedule message entity only through the actions inherited from WorkplaceApiService,
 * with no overrides. No LoggedIn attribute is set at class level in this class.
 */
using System.ComponentModel;
using JalleLor.Framework.Appsettings.Core;
using JalleLor.Workplace.Dtos;
using JalleLor.Workplace.Entities;
using OSharp.AspNetCore.Mvc.Filters;
using OSharp.AspNetCore.UI;
using OSharp.Authorization;
using OSharp.Authorization.Modules;
using OSharp.Data;
using OSharp.Filter;
using Microsoft.AspNetCore.Mvc;
using JalleLor.Workplace.Helper;
using System;

namespace JalleLor.Application.Workplace
{
    [ModuleInfo(Position = "Workplace" , PositionName = "工作台")]
    [Description("工作台-我的日程-用户日程消息")]
    public class HT_SMART_USER_SCHEDULE_MESSAGEApiService : WorkplaceApiService<HT_SMART_USER_SCHEDULE_MESSAGE, HT_SMART_USER_SCHEDULE_MESSAGEInputDto, HT_SMART_USER_SCHEDULE_MESSAGEOutputDto, string>
    {
        /// <summary>
        /// Only hands the service provider to the base service.
        /// </summary>
        public HT_SMART_USER_SCHEDULE_MESSAGEApiService(IServiceProvider provider)
            : base(provider)
        {

        }
    }
}
