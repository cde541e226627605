using JalleLor.Core;

using OSharp.AspNetCore.Mvc;
using System;

namespace JalleLor.Application.Workplace
{
    /// <summary>
    /// 工作台操作服务
    /// </summary>
    [AreaInfo("Workplace", Display = "工作台", Order = 4)]
    public abstract class WorkplaceApiService<TEntity, TInputDto, TOutputDto, TKey> : ServiceCRUDBase<TEntity, TInputDto, TOutputDto, TKey>
           where TEntity : class, IHT_BASE_ENTITY<TKey>, new()
           where TInputDto : HT_BASE_InputDto<TKey>
           where TOutputDto : HT_BASE_OutputDto<TKey>
           where TKey : IEquatable<TKey>
    {
        /// <summary>
        /// 初始化一个<see cref="WorkplaceApiService{TEntity, TInputDto, TOutputDto, TKey}"/>类型的新实例
        /// </summary>
        public WorkplaceApiService(IServiceProvider provider) : base(provider)
        {
        }
    }
}
