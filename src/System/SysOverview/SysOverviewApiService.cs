/*
 * Backs the system overview page with two kinds of data. Scheduled-task lists and run history come
 * over HTTP from a task service whose base URL is set in configuration. Reachability of configured
 * sub-services is checked by opening TCP connections. The repository and the HTTP service are
 * resolved from the service provider each time their properties are read. GetChildServiceList and
 * CheckConnect both read SYS_SETTINGS_EXT_CON and share TryConnect, which reports whether a
 * connection completes within a timeout given in milliseconds.
 */
using JalleLor.Application.Sys;
using JalleLor.Core.Service;
using JalleLor.Framework.Extensions;
using JalleLor.Framework.Http;
using JalleLor.System.SysSettingExtend.Entities;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using OSharp.AspNetCore.Mvc;
using OSharp.Authorization;
using OSharp.Authorization.Modules;
using OSharp.Entity;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net.Sockets;
using System.Threading.Tasks;


namespace JalleLor.Application.System.SysOverview
{
    [Description("系统管理-系统信息概览")]
    [AreaInfo("System", Display = "系统管理", Order = 3)]
    [ModuleInfo(Position = "SysOverview", PositionName = "系统信息概览")]
    public class SysOverviewApiService : DynamicServiceBase
    {
        private readonly IConfiguration _configuration;
        private readonly string url;
        public SysOverviewApiService(IServiceProvider serviceProvider, IConfiguration configuration) : base(serviceProvider)
        {
            _configuration = configuration;
            // Read once at construction and joined directly to paths such as
            // TaskBackGround/GetJobs, so a base URL without a trailing slash would run into the
            // path.
            url = _configuration["JalleLor:Http:Task:BaseUrl"];
        }

        protected IRepository<SYS_SETTINGS_EXT_CON, string> SYS_SETTINGS_EXT_CONRepository => ServiceProvider.GetService<IRepository<SYS_SETTINGS_EXT_CON, string>>();

        /// <summary>
        /// 定时任务HTTP请求
        /// </summary>
        public IDefaultHttpService defaultHttpService => ServiceProvider.GetService<IDefaultHttpService>();

        /// <summary>
        /// 获取定时任务信息
        /// </summary>
        [HttpGet]
        [ModuleInfo]
        [Description("获取定时任务信息")]
        [LoggedIn]
        public async Task<object[]> GetTaskList()
        {
            return await defaultHttpService.Get<object[]>($"{url}TaskBackGround/GetJobs", true);
        }

        /// <summary>
        /// 获取定时任务历史
        /// </summary>
        [HttpPost]
        [ModuleInfo]
        [Description("获取定时任务历史")]
        [LoggedIn]
        public async Task<TaskHistory[]> GetTaskHistories(TaskParams taskParams)
        {
            // Query values are URL-encoded, so a task or group name containing '&' or '=' stays one
            // parameter.
            return await defaultHttpService.Post<TaskHistory[]>($"{url}TaskBackGround/GetRunLog?taskName={Uri.EscapeDataString(taskParams.taskName ?? "")}&groupName={Uri.EscapeDataString(taskParams.groupName ?? "")}&page={taskParams.page}", null, true);
        }

        /// <summary>
        /// 获取子服务通信状态列表
        /// </summary>
        [HttpPost]
        [ModuleInfo]
        [Description("获取子服务通信状态列表")]
        [LoggedIn]
        public List< System_Extend> GetChildServiceList(int total = 1000) {
            // Only rows with Stop_Flag 0 are probed, ordered by S_GROUP_CODE and capped at total
            // (1000 by default). Each row is tested in turn with a 100 ms timeout, so 20 silent
            // hosts add about 2 seconds to the request.
            var systemConfig = SYS_SETTINGS_EXT_CONRepository.QueryAsNoTracking().Where(x => x.Stop_Flag == 0).OrderBy(y => y.S_GROUP_CODE).Take(total).ToList();
            var systemExtends = new List< System_Extend>();
            foreach (var item in systemConfig)
            {
                systemExtends.Add(new System_Extend() {
                    ip = item.S_HOST,
                    port = item.S_PORT,
                    title = item.S_DESC,
                    status = TryConnect(item.S_HOST, item.S_PORT, 100)
                });
            }
            return systemExtends;
        }

        /// <summary>
        /// 获取单个子服务通信状态
        /// </summary>
        [HttpPost]
        [ModuleInfo]
        [Description("获取单个子服务通信状态")]
        [LoggedIn]
        public bool CheckConnect( string ipString,  int port, int waitTime =100)
        {
            // The host and port must match a configured row exactly before any connection is
            // tried. Any other endpoint is answered false without probing.
            bool configured = SYS_SETTINGS_EXT_CONRepository.QueryAsNoTracking().Any(x => x.S_HOST == ipString && x.S_PORT == port);
            if (!configured)
            {
                return false;
            }
            return TryConnect(ipString, port, waitTime);
        }

        private static bool TryConnect(string ipString, int port, int waitTime)
        {
            using var client = new TcpClient();

            try
            {
                // Wait returns false when the timeout passes first. A refused or failed connection
                // is raised from Wait as an AggregateException and mapped to false below. The
                // using declaration disposes the client in every case.
                return client.ConnectAsync(ipString, port).Wait(waitTime);
            }
            catch (Exception e)
            {
                return false;
            }
        }



    }
}
