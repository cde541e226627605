using System;

using OSharp.AspNetCore.Mvc;
using OSharp.AspNetCore.UI;
using OSharp.Data;
using OSharp.Entity;
using OSharp.Filter;
using OSharp.Authorization.Modules;
using OSharp.Extensions;
using OSharp.Mapping;
using JalleLor.Core;


namespace JalleLor.Application.Admin
{
    /// <summary>
    /// 后台管理业务服务查询基类
    /// </summary>
    /// <typeparam name="TEntity">实体类型</typeparam>
    /// <typeparam name="TInputDto">新增输入DTO类型</typeparam>
    /// <typeparam name="TOutputDto">输出DTO类型</typeparam>
    /// <typeparam name="TKey">主键类型</typeparam>
    [AreaInfo("Admin", Display = "管理")]
    public class AdminBaseQueryApiService<TEntity, TInputDto, TOutputDto, TKey> : ServiceQueryBase<TEntity, TInputDto, TOutputDto, TKey>
        where TEntity : class, IEntity<TKey>, new()
        where TInputDto : IInputDto<TKey>
        where TOutputDto : IOutputDto
        where TKey : IEquatable<TKey>
    {
        /// <summary>
        /// 初始化一个<see cref="AdminBaseQueryApiService{TEntity,TInputDto,TOutputDto,TKey}"/>类型的新实例
        /// </summary>
        protected AdminBaseQueryApiService(IServiceProvider serviceProvider)
            : base(serviceProvider)
        {
        }




    }
}
