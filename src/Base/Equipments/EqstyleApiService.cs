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
    /// 工厂模型-设备分类管理业务服务
    /// </summary>
    [ModuleInfo(Position = "Equipments", PositionName = "设备管理模块")]
    [Description("工厂模型-设备分类管理")]
    public class EqstyleApiService : BaseModelApiService<HT_BASE_EQSTYLE, HT_BASE_EQSTYLEInputDto, HT_BASE_EQSTYLEOutputDto, string>
    {
        /// <summary>
        /// 初始化一个<see cref="EqstyleApiService"/>类型的新实例
        /// </summary>
        public EqstyleApiService(IServiceProvider provider)
            : base(provider)
        {
        }
    }
}
