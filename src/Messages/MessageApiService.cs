using System;

using JalleLor.Core;

using OSharp.AspNetCore.Mvc;
using OSharp.AspNetCore.UI;
using OSharp.Authorization.Modules;

namespace JalleLor.Application.Messages
{
    /// <summary>
    /// 消息管理服务
    /// </summary>
    [AreaInfo("Messages", Display = "消息管理", Order = 5)]
    public abstract class MessageApiService<TEntity, TInputDto, TOutputDto, TKey> : ServiceCRUDBase<TEntity, TInputDto, TOutputDto, TKey>
        where TEntity : class, IHT_BASE_ENTITY<TKey>, new()
        where TInputDto : HT_BASE_InputDto<TKey>
        where TOutputDto : HT_BASE_OutputDto<TKey>
        where TKey : IEquatable<TKey>
    {
        /// <summary>
        /// 初始化一个<see cref="MessageApiService{TEntity, TInputDto, TOutputDto, TKey}"/>类型的新实例
        /// </summary>
        public MessageApiService(IServiceProvider provider) : base(provider)
        { }
    }
}
