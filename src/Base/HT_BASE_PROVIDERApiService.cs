/*
 * Exposes supplier records under the Company module position, which the customer service shares,
 * with string keys and every endpoint inherited from BaseModelApiService.
 */
using JalleLor.BaseModal.Company.Dtos;
using JalleLor.BaseModal.Company.Entities;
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


namespace JalleLor.Application.Base
{
    /// <summary>
    /// 供应商管理
    /// </summary>
    [ModuleInfo(Position = "Company", PositionName = "公司管理")]
    [Description("工厂模型-供应商管理")]
    public class HT_BASE_PROVIDERApiService : BaseModelApiService<HT_BASE_PROVIDER, HT_BASE_PROVIDERInputDto, HT_BASE_PROVIDEROutputDto, string>
    {
        /// <summary>
        /// Holds no state of its own; the provider is passed up to ServiceCRUDBase through the base
        /// chain.
        /// </summary>
        public HT_BASE_PROVIDERApiService(IServiceProvider provider)
            : base(provider)
        {
        }
    }
}
