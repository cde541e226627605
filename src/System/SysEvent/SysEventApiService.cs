/*
 * Records which menu module a signed-in user opens and keeps that user's online-session row
 * pointing at it. Create and UpdateOnlineModule both load the non-button modules from a
 * short-lived distributed cache and find the requested module. Each then climbs the module's
 * M_PARENT chain to its top-level ancestor. Create first stores a SYS_EVENT with user,
 * organization and client details and then updates the session, while UpdateOnlineModule only
 * updates the session. Both run inside Task.Run and log exceptions without rethrowing them.
 * updateOnlineUserModule finds the session row by user id and client id.
 */
using System.ComponentModel;
using System.Linq.Expressions;

using JalleLor.BasicManage.Entities;
using JalleLor.BasicManage.Provider.System;
using JalleLor.Core;
using JalleLor.Core.Extensions;
using JalleLor.Identity.Entities;
using JalleLor.Sys.SysModule.Entities;
using JalleLor.System.SysEvent.Dtos;
using JalleLor.System.SysEvent.Entities;
using JalleLor.System.SysOnline.Dtos;
using JalleLor.System.SysOnline.Entities;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Caching.Distributed;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Net.Http.Headers;

using OSharp.AspNetCore;
using OSharp.AspNetCore.Mvc;
using OSharp.AspNetCore.Mvc.Filters;
using OSharp.Authorization;
using OSharp.Caching;
using OSharp.Core;
using OSharp.Core.Packs;
using OSharp.Data;
using OSharp.Entity;
using OSharp.Filter;
using OSharp.Identity;
using OSharp.Mapping;
using OSharp.Net;


namespace JalleLor.Application.System.SysEvent
{
    /// <summary>
    /// 业务操作日志信息管理
    /// </summary>
    [Description("系统管理-访问审计管理")]
    [AreaInfo("System", Order = 3, Display = "系统管理")]
    [LoggedIn]
    public class SysEventApiService : JalleLor.Core.Service.DynamicServiceBase
    {
        /// <summary>
        /// 初始化一个<see cref="SysEventApiService"/>类型的新实例
        /// </summary>
        public SysEventApiService(IServiceProvider provider): base(provider)
        { }

        /// <summary>
        /// 获取 操作事件消息仓储
        /// </summary>
        protected IRepository<SYS_EVENT, string> sysEventRepository => ServiceProvider.GetService<IRepository<SYS_EVENT, string>>();

        /// <summary>
        /// 获取 用户在线信息仓储
        /// </summary>
        protected IRepository<SYS_ONLINE, string> sysOnlineRepository => ServiceProvider.GetService<IRepository<SYS_ONLINE, string>>();

        /// <summary>
        /// 获取 模块信息仓储对象
        /// </summary>
        protected IRepository<SYS_MODULE, string> sysModuleRepository => ServiceProvider.GetService<IRepository<SYS_MODULE, string>>();

        /// <summary>
        /// 获取 组织机构信息仓储对象
        /// </summary>
        protected IRepository<Organization, string> orgRepository => ServiceProvider.GetService<IRepository<Organization, string>>();

        /// <summary>
        /// 获取 用户访问令牌管理器
        /// </summary>
        protected ISysOnlineService sysOnlineService => ServiceProvider.GetService<ISysOnlineService>();

        /// <summary>
        /// 获取 用户管理器
        /// </summary>
        protected UserManager<User> userManager => ServiceProvider.GetService<UserManager<User>>();

        /// <summary>
        /// 获取 缓存服务
        /// </summary>
        protected IDistributedCache cache => ServiceProvider.GetService<IDistributedCache>();

        /// <summary>
        /// 新增
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        [HttpPost]
        [UnitOfWork]
        [Description("新增")]
        public virtual async Task Create(SysEventInputDto dto)
        {
            // An empty ModuleId fails here, before any background work starts. A null dto fails on
            // the property access, unlike in UpdateOnlineModule, which returns early on null.
            Check.NotNullOrEmpty(dto.ModuleId, nameof(dto.ModuleId));

            // The recording runs inside Task.Run and is awaited, so the request still waits for
            // it. Because the try/catch is inside the task, its errors never reach the caller.
            await Task.Run(async () =>
            {
                try
                {
                    // Only modules with M_BUTTON_FLAG 0 are loaded, so the id of a button-level
                    // module finds nothing. The list is cached under CacheKey.SysEventModuleKey
                    // with a 60-second sliding expiration. The entry therefore survives until 60
                    // seconds pass without a read, and module edits are not seen while it lasts.
                    List<SYS_MODULE> modules = cache.Get(CacheKey.SysEventModuleKey, () => sysModuleRepository.QueryAsNoTracking(p => p.M_BUTTON_FLAG == 0)
                               .AddLeftJoinProperty().ToList(), new DistributedCacheEntryOptions()
                               {
                                   SlidingExpiration = TimeSpan.FromSeconds(60),
                               });//获取模块基本信息

                    // An id that is not in the list writes no event and no session update, and
                    // raises no error.
                    SYS_MODULE module = modules.FirstOrDefault(p => p.Id == dto.ModuleId);
                    if (module != null)
                    {
                        SYS_MODULE parentModule = modules.FirstOrDefault(p => p.Id == module.M_PARENT);
                        //获取父模块
                        SYS_MODULE firstParentModule = module;

                        // The loop climbs parent ids until a parent is not in the list, which
                        // leaves firstParentModule at the top-level ancestor. For a chain C → B →
                        // A where A's parent is missing, it ends at A. A module with no listed
                        // parent is its own first module.
                        while (parentModule != null)
                        {
                            firstParentModule = parentModule;
                            parentModule = modules.FirstOrDefault(p => p.Id == parentModule.M_PARENT);
                        }
                        if (module != null && firstParentModule != null)
                        {
                            // The user is loaded by the current principal's id claim, so the event
                            // carries the stored name, nickname and organization rather than claim
                            // values.
                            User user = await userManager.FindByIdAsync(User.Identity.GetUserId());

                            string userAgentstr = HttpContext.Request.Headers[HeaderNames.UserAgent].FirstOrDefault();
                            UserAgent userAgent = null;
                            // Without a User-Agent header, the OS and browser fields stay null.
                            if (userAgentstr != null)
                            {
                                userAgent = new UserAgent(userAgentstr);
                            }
                            // START_TIME holds the current local time and CREATED_DATE only its
                            // date part, while END_TIME starts as null. ORG_CHILD comes from the
                            // organization matching the user's OrgCode. It is null when the user
                            // has no code or no such organization exists.
                            SYS_EVENT model = new SYS_EVENT
                            {
                                USER_ID = user.Id,
                                USER_NAME = user.UserName,
                                USER_NICKNAME = user.NickName,
                                APPLICATION_ID = module?.APPLICATIONID,
                                APPLICATION_NAME = module?.APPLICATION_NAME,
                                MODULE_FIRST_ID = firstParentModule?.Id,
                                MODULE_FIRST_NAME = firstParentModule?.M_CNAME,
                                MODULE_LAST_ID = module?.Id,
                                MODULE_LAST_NAME = module?.M_CNAME,
                                ORG_CODE = user.OrgCode,
                                ORG_DESC = user.OrgDesc,
                                ORG_CHILD = user.OrgCode == null ? null : orgRepository.GetFirst(p => p.OrgCode == user.OrgCode)?.OrgChild,
                                CLIENT_IP = HttpContext.GetClientIp(),
                                CLIENT_OS = userAgent?.GetSystem(),
                                CLIENT_BROWSER = userAgent?.GetBrowser(),
                                CLIENT_USERAGENT = userAgentstr,
                                START_TIME = DateTime.Now,
                                END_TIME = null,
                                CREATED_DATE = DateTime.Now.Date
                            };
                            //添加操作事件
                            int result = await sysEventRepository.InsertAsync(model);
                            // The session row is updated only after the event insert reports at
                            // least one affected row.
                            if (result > 0)
                            {
                                updateOnlineUserModule(new SysOnlineModuleDto()
                                {
                                    CURRENT_URL = dto.Url,
                                    APPLICATION_ID = module?.APPLICATIONID,
                                    APPLICATION_NAME = module?.APPLICATION_NAME,
                                    MODULE_FIRST_ID = firstParentModule?.Id,
                                    MODULE_FIRST_NAME = firstParentModule?.M_CNAME,
                                    MODULE_LAST_ID = module?.Id,
                                    MODULE_LAST_NAME = module?.M_CNAME
                                });
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Errors are logged and swallowed, so the audit step cannot fail the request.
                    Logger.LogError(ex, ex.Message);
                }
            });
        }
        /// <summary>
        /// 更新
        /// </summary>
        /// <param name="dto"></param>
        [HttpPost]
        [UnitOfWork]
        [Description("更新")]
        public virtual void Update(SysEventInputDto dto)
        {
        }

        /// <summary>
        /// 清空
        /// </summary>
        [HttpPost]
        [AllowAnonymous]
        [Description("清空")]
        public virtual void Clear()
        {
        }


        /// <summary>
        /// 更新用户当前访问的模块
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        [HttpPost]
        [UnitOfWork]
        [Description("更新用户当前访问的模块")]
        public virtual async Task UpdateOnlineModule(SysEventInputDto dto)
        {
            // A null dto is a silent no-op here.
            if (dto == null)
            {
                return;
            }
            Check.NotNullOrEmpty(dto.ModuleId, nameof(dto.ModuleId));

            await Task.Run(() =>
            {
                try
                {
                    List<SYS_MODULE> modules = cache.Get(CacheKey.SysEventModuleKey, () => sysModuleRepository.QueryAsNoTracking(p => p.M_BUTTON_FLAG == 0)
                              .AddLeftJoinProperty().ToList(), new DistributedCacheEntryOptions()
                              {
                                  SlidingExpiration = TimeSpan.FromSeconds(60),
                              });//获取模块基本信息

                    // This is the same module lookup and parent climb as in Create, but no event
                    // is stored; only the session row changes.
                    SYS_MODULE module = modules.FirstOrDefault(p => p.Id == dto.ModuleId);
                    SYS_MODULE firstParentModule = module;

                    if (module != null)
                    {
                        SYS_MODULE parentModule = modules.FirstOrDefault(p => p.Id == module.M_PARENT);
                        //获取父模块

                        while (parentModule != null)
                        {
                            firstParentModule = parentModule;
                            parentModule = modules.FirstOrDefault(p => p.Id == parentModule.M_PARENT);
                        }
                        // The session row is touched only when the module is found in the cached
                        // list.
                        updateOnlineUserModule(new JalleLor.System.SysOnline.Dtos.SysOnlineModuleDto()
                        {
                            CURRENT_URL = dto.Url,
                            APPLICATION_ID = module?.APPLICATIONID,
                            APPLICATION_NAME = module?.APPLICATION_NAME,
                            MODULE_FIRST_ID = firstParentModule?.Id,
                            MODULE_FIRST_NAME = firstParentModule?.M_CNAME,
                            MODULE_LAST_ID = module?.Id,
                            MODULE_LAST_NAME = module?.M_CNAME
                        });
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogError(ex, ex.Message);
                }
            });
        }


        /// <summary>
        /// 更新用户当前访问的模块
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        private OperationResult updateOnlineUserModule(SysOnlineModuleDto dto)
        {
            try
            {
                // The session row is matched by user id together with a refresh-token name built
                // from the clientId claim. For example, clientId "web" gives "RefreshToken_web",
                // so each client of the same user is matched separately.
                string clientId = User.Identity!.GetClaimValueFirstOrDefault("clientId");
                int userId = User.Identity!.GetUserId<int>();

                SYS_ONLINE model = sysOnlineRepository.Query(a => a.USER_ID == userId && a.REFRESH_TOKEN_NAME == string.Format("RefreshToken_{0}", clientId)).FirstOrDefault();
                if (model != null)
                {
                    // MapTo copies the dto's URL and module fields onto the found row. The change
                    // is committed at once through the repository's unit of work.
                    model = dto.MapTo(model);
                    sysOnlineRepository.Update(model);
                    sysOnlineRepository.UnitOfWork.Commit();
                }
                else
                {
                    // When no row exists, a new session is created for this user and client. The
                    // module and URL in dto are not applied to it in this call.
                    sysOnlineService.CreateOnline(userId.ToString(), clientId);
                }

                // Both callers ignore the returned OperationResult, so failures show up only in
                // the log.
                return new OperationResult(OperationResultType.Success);
            }
            catch (Exception ex)
            {
                Logger.LogError("更新用户当前访问模块失败:" + ex.Message + " ", ex);
                return new OperationResult(OperationResultType.Error, ex.Message);
            }
        }
    }
}
