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
    /// 工厂模型-物料规则管理业务服务
    /// </summary>
    [ModuleInfo(Position = "Materiels", PositionName = "物料管理模块")]
    [Description("工厂模型-物料规则管理")]
    public class MaterielSpecApiService : BaseModelApiService<HT_BASE_MATERIELSPEC, HT_BASE_MATERIELSPECInputDto, HT_BASE_MATERIELSPECOutputDto, string>
    {
        /// <summary>
        /// 初始化一个<see cref="MaterielSpecApiService"/>类型的新实例
        /// </summary>
        public MaterielSpecApiService(IServiceProvider provider)
            : base(provider)
        {
        }
    }
}
