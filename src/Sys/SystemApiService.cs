using System;

using OSharp.AspNetCore;
using OSharp.AspNetCore.Mvc;
using OSharp.Filter;
using OSharp.Identity;

using JalleLor.Core;
using OSharp.Authorization.Modules;
using OSharp.Exceptions;

namespace JalleLor.Application.Sys
{
    /// <summary>
    /// 区域：系统管理
    /// </summary>
    [AreaInfo("System", Display = "系统管理", Order = 3)]
    public abstract class SystemApiService<TEntity, TInputDto, TOutputDto, TKey> : ServiceCRUDBase<TEntity, TInputDto, TOutputDto, TKey>
        where TEntity : class, IHT_BASE_ENTITY<TKey>, new()
        where TInputDto : HT_BASE_InputDto<TKey>
        where TOutputDto : HT_BASE_OutputDto<TKey>
        where TKey : IEquatable<TKey>
    {

        /// <summary>
        /// 初始化一个<see cref="SystemApiService{TEntity, TInputDto, TOutputDto, TKey}"/>类型的新实例
        /// </summary>
        public SystemApiService(IServiceProvider provider)
            : base(provider)
        { }
    }
}
