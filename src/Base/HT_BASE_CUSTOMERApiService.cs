/*
 * Exposes customer records of the Company module through the inherited CRUD endpoints; the class
 * adds only its module position and display name and relies on BaseModelApiService for Read and
 * Get.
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
    /// （学校/医院/场馆...等)使用单位管理
    /// </summary>
    [ModuleInfo(Position = "Company", PositionName = "公司管理")]
    [Description("工厂模型-客户管理")]
    public class HT_BASE_CUSTOMERApiService : BaseModelApiService<HT_BASE_CUSTOMER, HT_BASE_CUSTOMERInputDto, HT_BASE_CUSTOMEROutputDto, string>
    {
        /// <summary>
        /// Only forwards the provider; there is no extra state.
        /// </summary>
        public HT_BASE_CUSTOMERApiService(IServiceProvider provider)
            : base(provider)
        {
        }
    }
}
