/*
 * Generic base for the base-management API services: it puts every derived service under the
 * "Base" area and re-exposes the inherited paged Read and single-record Get so that both require a
 * logged-in caller. The type constraints tie each subclass's entity, input DTO and output DTO to
 * the HT_BASE_ bases sharing one key type. All data work is delegated to ServiceCRUDBase.
 */
using JalleLor.Admin.BasicManage.Dtos;
using JalleLor.BasicManage.Dtos;
using JalleLor.BasicManage.Entities;
using JalleLor.Core;
using JalleLor.Core.Extensions;
using JalleLor.Framework.Dapper;

using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;

using OSharp.AspNetCore;
using OSharp.AspNetCore.Mvc;
using OSharp.AspNetCore.Mvc.Filters;
using OSharp.AspNetCore.UI;
using OSharp.Authorization;
using OSharp.Authorization.Modules;
using OSharp.Collections;
using OSharp.Data;
using OSharp.Entity;
using OSharp.Filter;

using System;
using System.ComponentModel;
using System.Threading.Tasks;

namespace JalleLor.Application.Base
{

    [AreaInfo("Base", Display = "基础管理", Order = 1)]
    public abstract class BaseApiService<TEntity, TInputDto, TOutputDto, TKey> : ServiceCRUDBase<TEntity, TInputDto, TOutputDto, TKey>
        where TEntity : class, IHT_BASE_ENTITY<TKey>, new()
        where TInputDto : HT_BASE_InputDto<TKey>
        where TOutputDto : HT_BASE_OutputDto<TKey>
        where TKey : IEquatable<TKey>
    {
        /// <summary>
        /// The provider is handed straight to ServiceCRUDBase, which the subclasses use to resolve
        /// their repositories and services.
        /// </summary>
        public BaseApiService(IServiceProvider provider) : base(provider)
        {
        }

        /// <summary>
        /// 功能描述：读取列表
        /// </summary>
        [HttpPost]
        [ModuleInfo]
        [LoggedIn]
        [DependOnFunction(nameof(Get))]
        [DependOnFunction("CheckExists")]
        [Description("读取列表")]
        public override PageData<TOutputDto> Read(PageRequest request)
        {
            // The result comes unchanged from the base; this override only adds the routing, login
            // and function-dependency attributes above.
            return base.Read(request);
        }

        /// <summary>
        /// 根据编码读取数据，加登入认证
        /// </summary>
        [HttpPost]
        [LoggedIn]
        [Description("根据Key读取")]
        public override async Task<TEntity> Get(TKey id)
        {

            // Same pattern as Read: base lookup by key, now behind [LoggedIn].
            return await base.Get(id);
        }

    }
}
