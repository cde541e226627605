using System;

using JalleLor.Core;

using OSharp.AspNetCore.Mvc;
using OSharp.AspNetCore.UI;
using OSharp.Data;
using OSharp.Entity;
using OSharp.Filter;
using OSharp.Authorization.Modules;

namespace JalleLor.Application.Admin
{
    /// <summary>
    /// 后台管理业务服务基类
    /// </summary>
    /// <typeparam name="TEntity">实体类型</typeparam>
    /// <typeparam name="TInputDto">新增输入DTO类型</typeparam>
    /// <typeparam name="TOutputDto">输出DTO类型</typeparam>
    /// <typeparam name="TKey">主键类型</typeparam>
    [AreaInfo("Admin", Display = "管理")]
    public class AdminBaseApiService<TEntity, TInputDto, TOutputDto, TKey> : ServiceCRUDBase<TEntity, TInputDto, TOutputDto, TKey>
        where TEntity : class, IEntity<TKey>, new()
        where TInputDto : IInputDto<TKey>
        where TOutputDto : IOutputDto
        where TKey : IEquatable<TKey>
    {
        /// <summary>
        /// 初始化一个<see cref="AdminBaseApiService{TEntity,TInputDto,TOutputDto,TKey}"/>类型的新实例
        /// </summary>
        public AdminBaseApiService(IServiceProvider provider)
            : base(provider)
        {
        }
    }
}
