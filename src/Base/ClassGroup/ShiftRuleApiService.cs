using JalleLor.Base.ClassGroup.Entities;
using JalleLor.Base.ClassGroup.Dtos;
using System;
using System.ComponentModel;
using System.Linq.Expressions;

using OSharp.AspNetCore;
using OSharp.AspNetCore.UI;
using OSharp.AspNetCore.Mvc;
using OSharp.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Mvc;

using OSharp.Data;
using OSharp.Core.Options;
using OSharp.Entity;
using OSharp.Authorization;
using OSharp.Authorization.Modules;
using OSharp.Filter;
using OSharp.Mapping;
using JalleLor.Core;
using Microsoft.Extensions.DependencyInjection;
using JalleLor.Core.Extensions;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Caching.Distributed;

namespace JalleLor.Application.Base.ClassGroup
{
    /// <summary>
    /// 工厂模型-排班规则管理业务服务
    /// </summary>
    [ModuleInfo(Position = "ClassGroups", PositionName = "班组排班模块")]
    [Description("工厂模型-排班规则管理")]
    public class ShiftRuleApiService : ClassGroupApiServiceBase<HT_BASE_SHIFTRULE, HT_BASE_SHIFTRULEInputDto, HT_BASE_SHIFTRULEOutputDto, int>
    {
        /// <summary>
        /// 初始化一个<see cref="ShiftRuleApiService"/>类型的新实例
        /// </summary>
        public ShiftRuleApiService(IServiceProvider provider)
            : base(provider)
        {
        }
    }
}
