/*
 * Serves equipment records keyed by string through the shared BaseModelApiService. Its only
 * override is Read, which keeps the base paging behaviour and adds function-dependency metadata.
 * The two DependOnFunction attributes link this Read to the Read function of the Eqstyle
 * controller and to ReadAll of the Organization controller in the Base area.
 */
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
    /// 工厂模型-设备数据管理业务服务
    /// </summary>
    [ModuleInfo(Position = "Equipments", PositionName = "设备管理模块")]
    [Description("工厂模型-设备数据管理")]
    public class EquipmentApiService : BaseModelApiService<HT_BASE_EQUIPMENT, HT_BASE_EQUIPMENTInputDto, HT_BASE_EQUIPMENTOutputDto, string>
    {
        /// <summary>
        /// 初始化一个<see cref="EquipmentApiService"/>类型的新实例
        /// </summary>
        public EquipmentApiService(IServiceProvider provider)
            : base(provider)
        {
        }

        /// <summary>
        /// 读取列表
        /// </summary>
        [HttpPost]
        [ModuleInfo]
        [DependOnFunction("Read", Controller = "Eqstyle")]
        [DependOnFunction("ReadAll", Controller = "Organization", Area = "Base")]
        [Description("读取列表")]
        public override PageData<HT_BASE_EQUIPMENTOutputDto> Read(PageRequest request)
        {
          
           // Delegates unchanged to base.Read; the override exists so the attributes above apply
           // to this action.
           return base.Read(request);
        }
    }
}
