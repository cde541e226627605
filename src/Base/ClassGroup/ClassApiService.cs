/*
 * Exposes paged reading, plus the inherited create, update and delete endpoints, for class (班组)
 * records keyed by int, through the shared ClassGroup base service. Read adjusts the incoming sort
 * conditions and then passes the request to the base implementation.
 */
using JalleLor.Base.ClassGroup.Entities;
using JalleLor.Base.ClassGroup.Dtos;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;

using OSharp.AspNetCore;
using OSharp.AspNetCore.UI;
using OSharp.AspNetCore.Mvc;
using OSharp.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Mvc;

using OSharp.Data;
using OSharp.Core.Options;
using OSharp.Entity;
using OSharp.Authorization;
using OSharp.Authorization.Modules;
using OSharp.Filter;
using OSharp.Mapping;
using JalleLor.Core;
using Microsoft.Extensions.DependencyInjection;
using JalleLor.Core.Extensions;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Caching.Distributed;

namespace JalleLor.Application.Base.ClassGroup
{
    /// <summary>
    /// 工厂模型-班组信息管理业务服务
    /// </summary>
    [ModuleInfo(Position = "ClassGroups", PositionName = "班组排班模块")]
    [Description("工厂模型-班组信息管理")]
    public class ClassApiService : ClassGroupApiServiceBase<HT_BASE_CLASS, HT_BASE_CLASSInputDto, HT_BASE_CLASSOutputDto, int>
    {
        /// <summary>
        /// 初始化一个<see cref="ClassApiService"/>类型的新实例
        /// </summary>
        public ClassApiService(IServiceProvider provider)
            : base(provider)
        {
        }

        /// <summary>
        /// 读取
        /// </summary>
        [HttpPost]
        [ModuleInfo]
        [Description("读取")]
        public override PageData<HT_BASE_CLASSOutputDto> Read(PageRequest request)
        {
            // Throws on a null request before its page condition is read.
            Check.NotNull(request, nameof(request));
            // The Show_Order ordering is added only when no sort condition names SHIFTRULEID; a
            // request that already sorts by SHIFTRULEID keeps its conditions unchanged.
            if (request.PageCondition.SortConditions.All(x => x.SortField != "SHIFTRULEID"))
            {
                // SortConditions is an array, so it is copied to a list, appended to, and written
                // back.
                List<SortCondition> sortConditions = request.PageCondition.SortConditions.ToList();
                // The descending Show_Order condition goes after the caller's conditions, so a
                // request sorted by Name becomes Name, then Show_Order descending.
                sortConditions.Add(new SortCondition("Show_Order", ListSortDirection.Descending));
                request.PageCondition.SortConditions = sortConditions.ToArray();
            }

            // The request object itself was modified, so the base Read sees the extended sort
            // list.
            return base.Read(request);
        }
    }
}
