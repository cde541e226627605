/*
 * Gives the factory-model CRUD services a common generic base: all CRUD behaviour comes from
 * ServiceCRUDBase, and Read and Get are re-declared only to attach routing and permission
 * attributes, which every concrete service in this area then inherits.
 */
using JalleLor.Core;
using JalleLor.Core.Utils;
using JalleLor.Materirels.Dtos;
using Microsoft.AspNetCore.Mvc;
using OSharp.AspNetCore.UI;
using OSharp.AspNetCore;
using OSharp.Authorization;
using OSharp.Entity;
using OSharp.Filter;
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using OSharp;
using OSharp.AspNetCore.Mvc;
using System.Linq.Expressions;
using JalleLor.BaseModal.Company.Entities;
using JalleLor.BaseModal.Company.Dtos;
using JalleLor.Doc.File.Entities;
using OSharp.Data;
using OSharp.AspNetCore.Mvc.Filters;
using OSharp.Authorization.Modules;

namespace JalleLor.Application.Base
{
    /// <summary>
    /// 业务应用服务
    /// </summary>
    [AreaInfo("BaseModel", Display = "工厂模型", Order = 2)]
    public abstract class BaseModelApiService<TEntity, TInputDto, TOutputDto, TKey> : ServiceCRUDBase<TEntity, TInputDto, TOutputDto, TKey>
        where TEntity : class, IHT_BASE_ENTITY<TKey>, new()
        where TInputDto : HT_BASE_InputDto<TKey>
        where TOutputDto : HT_BASE_OutputDto<TKey>
        where TKey : IEquatable<TKey>
    {
        /// <summary>
        /// Passes the provider straight to ServiceCRUDBase; each subclass constructor does the
        /// same.
        /// </summary>
        public BaseModelApiService(IServiceProvider provider)
            : base(provider)
        {
        }


        [HttpPost]
        [ModuleInfo]
        [LoggedIn]
        [DependOnFunction("Get")]
        [DependOnFunction("CheckExists")]
        [Description("读取列表")]
        public override PageData<TOutputDto> Read(PageRequest request)
        {
            // Read is marked as a module function that needs a signed-in user and names Get and
            // CheckExists as functions it depends on; the body adds nothing to base.Read.
            return base.Read(request);
        }


        [HttpPost]
        [LoggedIn]
        [Description("根据Key读取")]
        public override async Task<TEntity> Get(TKey id)
        {
            // Get returns the entity itself rather than TOutputDto, and carries no ModuleInfo, so
            // only HttpPost and LoggedIn apply here.
            return await base.Get(id);
        }

    }
}
