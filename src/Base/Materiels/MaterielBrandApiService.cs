using JalleLor.Materirels.Entities;
using JalleLor.Materirels.Dtos;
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

namespace JalleLor.Application.Base.Materiels
{
    /// <summary>
    /// 工厂模型-物料品牌业务服务
    /// </summary>
    [ModuleInfo(Position = "Materiels", PositionName = "物料管理模块")]
    [Description("工厂模型-物料品牌")]
    public class MaterielBrandApiService : BaseModelApiService<HT_BASE_BRAND, HT_BASE_BRANDInputDto, HT_BASE_BRANDOutputDto, string>
    {
        /// <summary>
        /// 初始化一个<see cref="MaterielBrandApiService"/>类型的新实例
        /// </summary>
        public MaterielBrandApiService(IServiceProvider provider)
            : base(provider)
        {
        }
    }
}
