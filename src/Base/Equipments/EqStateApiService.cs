using JalleLor.Equipments.Entities;
using JalleLor.Equipments.Dtos;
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

namespace JalleLor.Application.Base.Equipments
{
    /// <summary>
    /// 工厂模型-设备状态管理业务服务
    /// </summary>
    [ModuleInfo(Position = "Equipments", PositionName = "设备管理模块")]
    [Description("工厂模型-设备状态管理")]
    public class EqStateApiService : BaseModelApiService<HT_BASE_EQSTATE, HT_BASE_EQSTATEInputDto, HT_BASE_EQSTATEOutputDto, string>
    {
        /// <summary>
        /// 初始化一个<see cref="EqStateApiService"/>类型的新实例
        /// </summary>
        public EqStateApiService(IServiceProvider provider)
            : base(provider)
        {
        }
    }
}
