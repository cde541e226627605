/*
 * Two abstract bases for the "Personal" area (个人管理, order 10). The first is a generic CRUD base
 * with the shared entity, DTO and key constraints. The second, over DynamicServiceBase, serves
 * services that bind no entity type, such as the personal center.
 */
using System;
using JalleLor.Core;
using JalleLor.Core.Service;
using OSharp.AspNetCore.Mvc;

namespace JalleLor.Application.Personal
{
    [AreaInfo("Personal", Display = "个人管理", Order = 10)]
    public abstract class PersonalApiService<TEntity, TInputDto, TOutputDto, TKey> :
        ServiceCRUDBase<TEntity, TInputDto, TOutputDto, TKey>
        where TEntity : class, IHT_BASE_ENTITY<TKey>, new()
        where TInputDto : HT_BASE_InputDto<TKey>
        where TOutputDto : HT_BASE_OutputDto<TKey>
        where TKey : IEquatable<TKey>
    {
        public PersonalApiService(IServiceProvider provider)
            : base(provider)
        {
        }
    }

    /// <summary>
    /// This repeats the same area attribute, so both bases fall in one area.
    /// </summary>
    [AreaInfo("Personal", Display = "个人管理", Order = 10)]
    public abstract class PersonalBaseApiService : DynamicServiceBase
    {
        public PersonalBaseApiService(IServiceProvider provider)
            : base(provider)
        {
        }
    }
}
