/*
 * Serves material attribute records keyed by string through BaseModelApiService. Read is
 * overridden only to attach a dependency on the Read function of the MaterielCharaClass
 * controller; the other endpoints are inherited unchanged.
 */
using System;
using System.ComponentModel;

using Microsoft.AspNetCore.Mvc;

using OSharp.AspNetCore.Mvc;
using OSharp.AspNetCore.Mvc.Filters;
using OSharp.AspNetCore.UI;
using OSharp.Data;
using OSharp.Authorization.Modules;
using OSharp.Filter;
using JalleLor.Materirels.Entities;
using JalleLor.Materirels.Dtos;
using OSharp.Extensions;
using Microsoft.Extensions.DependencyInjection;
using JalleLor.Core;
using OSharp.Mapping;

namespace JalleLor.Application.Base.Materiels
{
    /// <summary>
    /// 工厂模型-物料属性表业务服务
    /// </summary>
    [ModuleInfo(Position = "Materiels", PositionName = "物料管理模块")]
    [Description("工厂模型-物料属性表")]
    public class MaterielCharacterApiService : BaseModelApiService<HT_BASE_MATERIELCHARACTER, HT_BASE_MATERIELCHARACTERInputDto, HT_BASE_MATERIELCHARACTEROutputDto, string>
    {
        /// <summary>
        /// 初始化一个<see cref="MaterielCharacterApiService"/>类型的新实例
        /// </summary>
        public MaterielCharacterApiService(IServiceProvider provider)
            : base(provider)
        {
        }

        /// <summary>
        /// 读取列表
        /// </summary>
        [HttpPost]
        [ModuleInfo]
        [DependOnFunction("Read", Controller = "MaterielCharaClass")]
        [Description("读取列表")]
        public override PageData<HT_BASE_MATERIELCHARACTEROutputDto> Read(PageRequest request)
        {
            // Passes the request straight to base.Read, so the results are exactly those of the
            // base implementation.
            return base.Read(request);
        }
    }
}
