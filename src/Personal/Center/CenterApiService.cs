/*
 * Permission module for the personal center whose four POST actions have empty bodies, so each
 * action exists only to carry a description and DependOnFunction attributes naming the functions
 * in other areas and controllers it depends on. Read lists the most, spanning messages, schedules,
 * workflow tasks, articles, issues, comments, replies and topics, while Create, Update and Delete
 * list fewer.
 */
using System;
using JalleLor.Core.Service;
using System.ComponentModel;
using Microsoft.AspNetCore.Mvc;
using OSharp.Authorization;
using OSharp.Authorization.Modules;

namespace JalleLor.Application.Personal.Center
{
    [ModuleInfo]
    [Description("个人管理-个人中心")]
    /// <summary>
    /// 个人中心
    /// </summary>
    public class CenterApiService : PersonalBaseApiService
    {
        public CenterApiService(IServiceProvider provider)
            : base(provider)
        {
        }

        /// <summary>
        /// Read depends on thirteen functions: plain Read entries plus GetUnreadMessage,
        /// GetWorkDoTask, ReadById, ReadStatusAmount and ReadTree, spread across the Messages,
        /// Workplace, Flow and Base areas.
        /// </summary>
        [Description("查看")]
        [HttpPost]
        [ModuleInfo]
        [DependOnFunction("Read", Area = "Messages", Controller = "UserHistory")]
        [DependOnFunction("GetUnreadMessage", Area = "Messages", Controller = "UserHistory")]
        [DependOnFunction("Read", Area = "Workplace", Controller = "HT_SMART_USER_SCHEDULE_CON")]
        [DependOnFunction("GetWorkDoTask", Area = "Flow", Controller = "WorkFlow")]
        [DependOnFunction("Read", Area = "Base", Controller = "ArticleList")]
        [DependOnFunction("Read", Area = "Workplace", Controller = "HT_SMART_USER_MODULE_CON")]
        [DependOnFunction("Read", Area = "Base", Controller = "Issue")]
        [DependOnFunction("ReadById", Area = "Base", Controller = "Issue")]
        [DependOnFunction("ReadStatusAmount", Area = "Base", Controller = "Issue")]
        [DependOnFunction("Read", Area = "Base", Controller = "ArticleComment")]
        [DependOnFunction("Read", Area = "Base", Controller = "Reply")]
        [DependOnFunction("ReadTree", Area = "Base", Controller = "Topic")]
        [DependOnFunction("ReadById", Area = "Base", Controller = "Topic")]
        public void Read()
        { }

        /// <summary>
        /// Create covers schedules and modules in Workplace plus article comments and issues in
        /// Base.
        /// </summary>
        [Description("新增")]
        [HttpPost]
        [ModuleInfo]
        [DependOnFunction("Create", Area = "Workplace", Controller = "HT_SMART_USER_SCHEDULE_CON")]
        [DependOnFunction("Create", Area = "Workplace", Controller = "HT_SMART_USER_MODULE_CON")]
        [DependOnFunction("Create", Area = "Base", Controller = "ArticleComment")]
        [DependOnFunction("Create", Area = "Base", Controller = "Issue")]
        public void Create()
        { }

        /// <summary>
        /// Update and the Delete action below reach only the two Workplace controllers; the article
        /// comments and issues listed under Create are not among them.
        /// </summary>
        [Description("更新")]
        [HttpPost]
        [ModuleInfo]
        [DependOnFunction("Update", Area = "Workplace", Controller = "HT_SMART_USER_SCHEDULE_CON")]
        [DependOnFunction("Update", Area = "Workplace", Controller = "HT_SMART_USER_MODULE_CON")]
        public void Update()
        { }

        [Description("删除")]
        [HttpPost]
        [ModuleInfo]
        [DependOnFunction("Delete", Area = "Workplace", Controller = "HT_SMART_USER_SCHEDULE_CON")]
        [DependOnFunction("Delete", Area = "Workplace", Controller = "HT_SMART_USER_MODULE_CON")]
        public void Delete()
        { }
    }
}
