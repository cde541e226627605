/*
 * Common base for the class-group services (班组, 班次, 排班规则 and the like). It narrows the generic
 * BaseModelApiService to HT_BASE entity and DTO types and adds a GET endpoint that reads one
 * record by id. Every ClassGroup service shown inherits from it, so ReadById is available on each
 * of them.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;

using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;

using OSharp.AspNetCore.Mvc;
using OSharp.AspNetCore.Mvc.Filters;
using OSharp.AspNetCore.UI;
using OSharp.AspNetCore;
using OSharp.Data;
using OSharp.Authorization.Modules;
using OSharp.Filter;
using OSharp.Mapping;
using JalleLor.Core;
using OSharp.Entity;
using JalleLor.Core.Extensions;
using JalleLor.Base.ClassGroup.Entities;

namespace JalleLor.Application.Base.ClassGroup
{
    /// <summary>
    /// 工厂模型-班组基类
    /// </summary>
    /// <typeparam name="TEntity">业务实体类型</typeparam>
    /// <typeparam name="TInputDto">输入DTO类型</typeparam>
    /// <typeparam name="TOutputDto">输出DTO类型</typeparam>
    /// <typeparam name="TKey">业务实体主键类型</typeparam>
    public abstract class ClassGroupApiServiceBase<TEntity, TInputDto, TOutputDto, TKey> : BaseModelApiService<TEntity, TInputDto, TOutputDto, TKey>
        where TEntity : HT_BASE_ENTITY<TKey>, new()
        where TInputDto : HT_BASE_InputDto<TKey>
        where TOutputDto : HT_BASE_OutputDto<TKey>
        where TKey : IEquatable<TKey>
    {
        /// <summary>
        /// 初始化一个<see cref="ClassGroupApiServiceBase{TEntity,TInputDto,TOutputDto,TKey}"/>类型的新实例
        /// </summary>
        public ClassGroupApiServiceBase(IServiceProvider provider)
            : base(provider)
        {
        }

        /// <summary>
        /// 由Id读取数据
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [HttpGet]
        [ModuleInfo]
        [Description("由Id读取数据")]
        public virtual TOutputDto ReadById(TKey id)
        {
            // Blocks on the task returned by Get through .Result instead of awaiting it, then maps
            // the entity to the output DTO with MapTo, so the action itself stays synchronous.
            return Get(id).Result.MapTo<TOutputDto>();
        }
    }
}
