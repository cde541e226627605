/*
 * Serves message base type records through the generic CRUD service it inherits, keyed by string.
 * Its only override, Read, adds no logic of its own. It carries endpoint attributes that mark the
 * paged list as an HTTP POST action needing a logged-in caller, and declare dependencies on the
 * Get and CheckExists functions.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;

using JalleLor.Core;
using JalleLor.Messages.Dtos;
using JalleLor.Messages.Entities;

using Microsoft.AspNetCore.Mvc;

using OSharp.AspNetCore.Mvc;
using OSharp.AspNetCore.UI;
using OSharp.Authorization;
using OSharp.Authorization.Modules;
using OSharp.Filter;

namespace JalleLor.Application.Messages
{
    /// <summary>
    /// 消息管理-消息类型配置服务
    /// <para>
    /// 消息模块设置-消息类型配置
    /// </para>
    /// </summary>
    [Description("消息管理-消息类型配置")]
    [ModuleInfo]
    public class BaseTypeApiService : MessageApiService<HT_MESSAGE_BASE_TYPE, HT_MESSAGE_BASE_TYPEInputDto, HT_MESSAGE_BASE_TYPEOutputDto, string>
    {
        /// <summary>
        /// 初始化一个<see cref="BaseTypeApiService"/>类型的新实例
        /// </summary>
        public BaseTypeApiService(IServiceProvider provider) : base(provider)
        {
        }


        /// <summary>
        /// 读取列表
        /// </summary>
        /// <param name="request">分页请求参数对象</param>
        /// <returns>分页数据</returns>
        [HttpPost]
        [ModuleInfo]
        [LoggedIn]
        [Description("读取列表")]
        [DependOnFunction("Get")]
        [DependOnFunction(nameof(CheckExists))]

        public override PageData<HT_MESSAGE_BASE_TYPEOutputDto> Read(PageRequest request)
        {
            // Delegates unchanged, so paging, filtering and mapping to output DTOs all come from
            // the base Read.
            return base.Read(request);
        }
    }
}
