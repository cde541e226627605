/*
 * Serves the material characteristic class records as a plain string-keyed CRUD service of the
 * Materiels module. MaterielApiService.Read names Read under the controller name
 * MaterielCharaClass as one of its dependencies.
 */
using JalleLor.Doc.File.Dtos;
using JalleLor.Doc.File.Entities;
using OSharp.AspNetCore.Mvc.Filters;
using System;
using System.ComponentModel;
using JalleLor.Core.Utils;
using JalleLor.Core;
using OSharp.Filter;
using OSharp.Entity;
using OSharp.Data;
using OSharp.AspNetCore.UI;
using OSharp.AspNetCore;
using Microsoft.AspNetCore.Mvc;
using OSharp.Authorization.Modules;
using JalleLor.Materirels.Entities;
using JalleLor.Materirels.Dtos;

namespace JalleLor.Application.Base
{
    /// <summary>
    /// 物料属性类型服务接口
    /// </summary>
    [ModuleInfo(Position = "Materiels", PositionName = "物料管理模块")]
    [Description("工厂模型-物料属性分类")]
    public class MaterielCharaClassApiService : BaseModelApiService<HT_BASE_MATERIELCHARACLASS, HT_BASE_MATERIELCHARACLASSInputDto, HT_BASE_MATERIELCHARACLASSOutputDto, string>
    {
        /// <summary>
        /// Adds nothing beyond forwarding the provider to the base.
        /// </summary>
        public MaterielCharaClassApiService(IServiceProvider provider)
            : base(provider)
        {
        }
    }
}
