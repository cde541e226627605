/*
 * Abstract CRUD base for the "Online" area (display 在线开发, order 4); derived services inherit the
 * area attribute, and the constructor only forwards the service provider.
 */
using System;
using JalleLor.Core;
using JalleLor.Core.Service;
using OSharp.AspNetCore.Mvc;

namespace JalleLor.Application.Online
{
    [AreaInfo("Online", Display = "在线开发", Order = 4)]
    public abstract class OnlineApiService<TEntity, TInputDto, TOutputDto, TKey> :
        ServiceCRUDBase<TEntity, TInputDto, TOutputDto, TKey>
        where TEntity : class, IHT_BASE_ENTITY<TKey>, new()
        where TInputDto : HT_BASE_InputDto<TKey>
        where TOutputDto : HT_BASE_OutputDto<TKey>
        where TKey : IEquatable<TKey>
    {
        public OnlineApiService(IServiceProvider provider)
            : base(provider)
        {
        }
    }

}
