/*
 * Serves the module-management API: it stores menu and button rows (SYS_MODULE), links them to
 * roles through SYS_MODULEROLE, and keeps each role's permissions in the separate Module layer in
 * step with those links. A row points into that layer through F_MODULEID, which is matched against
 * Module.TreePath. Create, update and button saving first run CheckAndGenTreePath to fill in
 * derived fields. Any write that changes which rows a role reaches, or what those rows point to,
 * then calls UpdateRoleFModules to rebuild the linked Module ids of each affected role. The read
 * endpoints build menu lists, role-checked trees and default button lists from the same tables.
 */
using JalleLor.Authorization;
using JalleLor.Authorization.Dtos;
using JalleLor.Authorization.Entities;
using JalleLor.Core;
using JalleLor.Identity.Entities;
using JalleLor.Sys.SysModule.Dtos;
using JalleLor.Sys.SysModule.Entities;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Controllers;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using OSharp.AspNetCore.Mvc.Filters;
using OSharp.AspNetCore.UI;
using OSharp.Authorization;
using OSharp.Authorization.Modules;
using OSharp.Collections;
using OSharp.Data;
using OSharp.Entity;
using OSharp.Extensions;
using OSharp.Filter;
using OSharp.Linq;
using System.ComponentModel;
using System.Data.Common;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;
using Action = OSharp.Authorization.Modules.Action;
using Module = JalleLor.Authorization.Entities.Module;

namespace JalleLor.Application.Sys.SysModule
{
    /// <summary>
    /// 业务接口实现：系统管理-模块管理
    /// </summary>
    [ModuleInfo(Position = "SysModules", PositionName = "模块管理")]
    [Description("系统管理-模块管理")]
    public class SysModuleApiService : SystemApiService<SYS_MODULE, SYS_MODULEInputDto, SYS_MODULEOutputDto,string>
    {
        /// <summary>
        /// Receives the role-to-Module permission sets; both SetRoleModules and UpdateRoleFModules
        /// pass their computed Module ids to it, and its error result stops the calling endpoint.
        /// </summary>
        private readonly FunctionAuthManager _functionAuthorizationManager;

        /// <summary>
        /// The authorization manager is injected directly, while the repositories below are
        /// resolved on demand from the provider passed to the base class.
        /// </summary>
        public SysModuleApiService(IServiceProvider provider, FunctionAuthManager functionAuthorizationManager) : base(provider)
        {
            _functionAuthorizationManager = functionAuthorizationManager;

        }

         
        /// <summary>
        /// Each of these repository properties resolves a fresh lookup from ServiceProvider on
        /// every access, so repeated use inside one method asks the container each time.
        /// </summary>
        protected IRepository<Module,int> ModuleRepository => ServiceProvider.GetService<IRepository<Module,int>>();
        protected IRepository<ModuleRole,Guid> ModuleRoleRepository => ServiceProvider.GetService<IRepository<ModuleRole,Guid>>();
        protected IRepository<Role, int> RoleRepository => ServiceProvider.GetService<IRepository<Role, int>>();
        protected IRepository<SYS_MODULEROLE,int> SysModuleRoleRepository => ServiceProvider.GetService<IRepository<SYS_MODULEROLE,int>>();
         
        /// <summary>
        /// 业务接口：新增
        /// </summary>
        [HttpPost]
        [ModuleInfo]
        [DependOnFunction(nameof(Action.Read))]
        [DependOnFunction(nameof(Action.Read), Controller = "Module", Area = "Admin")]
        [DependOnFunction(nameof(Action.Read), Controller = "OrderTab", Area = "Base")]
        [UnitOfWork]
        [Description("新增")]
        public override async Task<AjaxResult> Create(SYS_MODULEInputDto[] dtos)
        {
            // A null array is rejected before any tree-path work or insert happens.
            Check.NotNull(dtos, nameof(dtos));

            OperationResult result = new OperationResult() { ResultType = OperationResultType.Error };
            // CheckAndGenTreePath fills M_DIRECTORY, M_CODE and M_TREEPATH in place and fails if
            // any F_MODULEID does not match a Module tree path, so nothing is inserted when one
            // dto is bad.
            result = CheckAndGenTreePath(ref dtos);
            if (result.ResultType != OperationResultType.Success)
            {
                return result.ToAjaxResult();
            }
            // Create does not refresh role permissions, because a new row has no SYS_MODULEROLE
            // links yet.
            result = await Repository.InsertAsync(dtos);
            return result.ToAjaxResult();
        }

        /// <summary>
        /// 业务接口：更新
        /// </summary>
        [HttpPost]
        [ModuleInfo]
        [DependOnFunction(nameof(Action.Read))]
        [UnitOfWork]
        [Description("更新")]
        public override async Task<AjaxResult> Update(SYS_MODULEInputDto[] dtos)
        {
            Check.NotNull(dtos, nameof(dtos));

            OperationResult result = new OperationResult() { ResultType = OperationResultType.Error };
            // The same validation and filling as Create runs before the base update so the stored
            // rows already carry the derived fields.
            result = CheckAndGenTreePath(ref dtos);
            if (result.ResultType != OperationResultType.Success)
            {
                return result.ToAjaxResult();
            }

            // The role refresh must come after this update, because UpdateRoleFModules reads the
            // stored F_MODULEID values and would otherwise push the old links.
            AjaxResult ajaxResultUpdate = await base.Update(dtos);
            if (!ajaxResultUpdate.Succeeded())
            {
                return ajaxResultUpdate;
            }
            // Collects every role linked to any of the updated rows; Distinct keeps a role that
            // reaches several of them from being refreshed more than once.
            IEnumerable<string> ids = (from p in dtos select p.Id);
            var SysModuleRoleIdsArray = SysModuleRoleRepository.QueryAsNoTracking(
                a => ids.Contains(a.MODULEID)).Select(a => a.ROLE_ID).Distinct().ToArray();

            AjaxResult ajaxResult = await UpdateRoleFModules(SysModuleRoleIdsArray);
            if (ajaxResult.Errored())
            {
                // The base update has already succeeded at this point, so the error content names
                // the updated modules and reports only that the permission refresh failed.
                ajaxResult.Content = $"[“{((from a in dtos select a.M_CNAME).ExpandAndToString(","))}”]模块信息更新成功,刷新拥有模块访问权限的角色的权限列表失败";
                return ajaxResult;
            }

            return ajaxResultUpdate;
        }

        /// <summary>
        /// 业务接口：删除
        /// </summary>
        [HttpPost]
        [ModuleInfo]
        [UnitOfWork]
        [Description("删除")]
        public override async Task<AjaxResult> Delete(string[] ids)
        {
            Check.NotNull(ids, nameof(ids));

            OperationResult result = new OperationResult() { ResultType = OperationResultType.Error };
            //检查是否含有子节点，如果含有，不允许删除
            foreach (var id in ids)
            {
                // A row whose Id appears as another row's M_PARENT is a parent; the whole request
                // is refused at the first such id, before anything is deleted.
                int childCount = Repository.QueryAsNoTracking(a => a.M_PARENT == id).Count();
                if (childCount > 0)
                {
                    var sys_module = Repository.QueryAsNoTracking(a => a.Id == id).FirstOrDefault();

                    result.Message = $"模块{sys_module?.M_CNAME}存在子模块，不能删除";
                    return result.ToAjaxResult();
                }
            }

            //删除module与role关系
            var modules = Repository.QueryAsNoTracking(a => ids.Any(p => p == a.Id)).ToList();
            // Role ids are read before the link rows are removed, since once the links are gone
            // this query would find no affected roles.
            var roleIds = SysModuleRoleRepository.QueryAsNoTracking(
                a => ids.Any(p => p == a.MODULEID)).Select(p => p.ROLE_ID).Distinct().ToList();
            // Link rows go first so no SYS_MODULEROLE row is left pointing at a deleted module.
            SysModuleRoleRepository.DeleteBatch(a => ids.Any(p => p == a.MODULEID));

            AjaxResult ajaxResult = await base.Delete(ids);

            // Runs after the links are gone, so each affected role is rebuilt without the deleted
            // modules; an error here replaces the delete result.
            AjaxResult ajaxResultMove = await UpdateRoleFModules(roleIds.ToArray());
            if (ajaxResultMove.Errored())
            {
                return ajaxResultMove;
            }

            return ajaxResult;
        }

        /// <summary>
        /// 业务接口：读取全部数据（分页格式）
        /// </summary>
        [HttpPost]
        [ModuleInfo]
        [DependOnFunction(nameof(Action.ReadAll), Controller = "SysApplications")]
        [LoggedIn]
        [Description("读取全部数据（分页格式）")]
        public virtual PageData<SYS_MODULEOutputDto> ReadAll_PageData(PageRequest request)
        {
            // The request is normalised by the base class helper before GetOutputs turns it into a
            // filtered query.
            CheckPageRequest(ref request);
            IQueryable<SYS_MODULEOutputDto> outputs = GetOutputs(request);

            // The total passed to PageData is the count of the same output query, so it reflects
            // the filter in the request.
            return new PageData<SYS_MODULEOutputDto>(outputs, outputs.Count());
        }

        /// <summary>
        /// 业务接口：生产模块种子数据
        /// </summary>
        [HttpPost]
        [ModuleInfo]
        [DependOnFunction(nameof(Action.ReadAll), Controller = "SysApplications")]
        [LoggedIn]
        [Description("生产模块种子数据")]
        public virtual AjaxResult<object> GeneModuleSeedData(string moduleId)
        {
            // Writes C# object-initializer text for one module and up to three levels of
            // descendants to the log; the caller gets only a success message, not the text itself.
            try
            {
                // First throws when no row has this id, and the catch below turns that into an
                // error result with the exception message.
                var module = Repository.QueryAsNoTracking().First(x => x.Id == moduleId);

                StringBuilder seedData = new StringBuilder();
                if (module != null)
                {
                    seedData.AppendFormat("//{0}", module.M_CNAME);
                    seedData.Append(Environment.NewLine);
                    // Each level is read with its own query filtered by M_PARENT, so the log text
                    // follows parent-before-children order down four levels.
                    seedData = getStrB(seedData, module);
                    // 二级菜单
                    foreach (var m2 in Repository.QueryAsNoTracking().Where(x => x.M_PARENT == module.Id).ToList())
                    {
                        seedData.AppendFormat("//{0}", m2.M_CNAME);
                        seedData.Append(Environment.NewLine);
                        seedData = getStrB(seedData, m2);

                        // 三级菜单
                        foreach (var m3 in Repository.QueryAsNoTracking().Where(x => x.M_PARENT == m2.Id).ToList())
                        {
                            seedData.AppendFormat("//{0}", m3.M_CNAME);
                            seedData.Append(Environment.NewLine);
                            seedData = getStrB(seedData, m3);

                            // 四级菜单
                            foreach (var m4 in Repository.QueryAsNoTracking().Where(x => x.M_PARENT == m3.Id).ToList())
                            {
                                // Fourth-level rows are appended without the "//name" header line
                                // that the three upper levels get.
                                seedData = getStrB(seedData, m4);
                            }
                        }
                    }
                }

                Logger.LogInformation(seedData.ToString());
                // Local function that appends one initializer per row; it returns the same builder
                // it was given, so the reassignments at the call sites keep the same instance.
                StringBuilder getStrB(StringBuilder strBuilder, SYS_MODULE b)
                {
                    strBuilder.Append(@"new SYS_MODULE()  {");
                    strBuilder.AppendFormat(@"Id = ""{0}"", APPLICATIONID= ""{1}"", F_MODULEID= ""{2}"", M_CODE= ""{3}"", M_CNAME= ""{4}"", M_PARENT= ""{5}"", M_CHILD= ""{6}"", M_TREEPATH= ""{7}"", M_DIRECTORY= ""{8}"", M_VIEWURL= ""{9}"", M_ISSYSTEM= {10}, M_ICON= ""{11}"", M_STYLE= ""{12}"", M_I18N= ""{13}"", M_GROUP= {14}, M_REUSE= {15}, M_SHORTCUT= {16}, M_BUTTON_FLAG= {17}, M_BUTTON_ACTION= ""{18}"", M_BUTTON_TYPE= {19}, M_BUTTON_CLASS= ""{20}"", ORDERTAB_CODE= ""{21}"", APP_PLATFORM= ""{22}"", Stop_Flag= {23}, Show_Order= {24} ",
                        b.Id, b.APPLICATIONID, b.F_MODULEID, b.M_CODE, b.M_CNAME, b.M_PARENT, b.M_CHILD, b.M_TREEPATH, b.M_DIRECTORY, b.M_VIEWURL, b.M_ISSYSTEM, b.M_ICON, b.M_STYLE, b.M_I18N, b.M_GROUP, b.M_REUSE, b.M_SHORTCUT, b.M_BUTTON_FLAG, b.M_BUTTON_ACTION, b.M_BUTTON_TYPE, b.M_BUTTON_CLASS, b.ORDERTAB_CODE, b.APP_PLATFORM, b.Stop_Flag, (b.Show_Order.HasValue ? Convert.ToInt32(b.Show_Order) : 0));
                    strBuilder.Append("},");
                    strBuilder.Append(Environment.NewLine);
                    return strBuilder;
                }

                return AjaxResult<object>.Success("生成成功");
            }
            catch (Exception ex)
            {
                return AjaxResult<object>.Error(ex.Message);
            }
        }

        /// <summary>
        /// 业务接口：读取全部数据（非分页格式）
        /// </summary>
        [HttpPost]
        [ModuleInfo]
        [Description("读取全部数据（非分页格式）")]
        public virtual AjaxResult ReadAll(PageRequest request)
        {
            CheckPageRequest(ref request);
            IQueryable<SYS_MODULEOutputDto> outputs = GetOutputs(request);
            // Unlike ReadAll_PageData, the count goes into Content as a string and the query
            // itself is returned as Data.
            return new AjaxResult()
            {
                Type = AjaxResultType.Success,
                Content = outputs.Count().ToString(),
                Data = outputs
            };
        }





        /// <summary>
        /// 业务接口：获取系统菜单
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [AllowAnonymous]
        [Description("获取系统菜单")]
        public object ReadSysMenu(string appPlatform = "")
        {

            IQueryable<SYS_MODULE> whereSet;
            // An empty value or "PC" selects every non-button, non-stopped row whose platform is
            // not "SMART"; any other value selects only "SMART" rows.
            if (string.IsNullOrWhiteSpace(appPlatform) || appPlatform == "PC")
            {
                whereSet = Repository.QueryAsNoTracking(a => a.M_BUTTON_FLAG == 0 && a.Stop_Flag == 0 && a.APP_PLATFORM != "SMART");
            }
            else
            {
                whereSet = Repository.QueryAsNoTracking(a => a.M_BUTTON_FLAG == 0 && a.Stop_Flag == 0 && a.APP_PLATFORM == "SMART");
            }

            // Rows are ordered by Show_Order and projected into the client menu shape; the
            // endpoint allows anonymous callers.
            return whereSet.OrderBy(m => m.Show_Order) .Select(m => new
            {
                Id = m.Id,
                key = m.Id,
                //增加所属菜单
                parent_id = string.IsNullOrEmpty(m.M_PARENT) ? "0" : m.M_PARENT,
                text = m.M_CNAME,
                acl = m.M_TREEPATH,
                i18n = m.M_I18N ?? "",
                link = m.M_DIRECTORY,
                group = m.M_GROUP,
                reuse = m.M_REUSE,
                hide = false,
                shortcut = m.M_SHORTCUT,
                stop_flag = m.Stop_Flag,
                icon = m.M_ICON,
                show_order = m.Show_Order,
                remark = m.Memo_Text,
                mstyle = m.M_STYLE,
                target = (m.M_STYLE == "Open" || m.M_STYLE == "Frame-Open") ? "_Blank" : "",
                externalLink = (m.M_STYLE == "Frame-Open") ? m.M_VIEWURL : "",
                mviewurl = m.M_VIEWURL,
                missystem = m.M_ISSYSTEM,
                app_platform = string.IsNullOrWhiteSpace(m.APP_PLATFORM) ? "PC" : m.APP_PLATFORM,
                m_icon_color=m.M_ICON_COLOR,
                m_font_color=m.M_FONT_COLOR,
                m_message_flag=m.M_MESSAGE_FLAG,
                m_message_type=m.M_MESSAGE_TYPE,
                m_message_url=m.M_MESSAGE_URL,
            }).ToList();
        }




        /// <summary>
        /// 业务接口：按钮初始化
        /// </summary>
        /// <param name="request">分页请求</param>
        [HttpPost]
        [ModuleInfo]
        [Description("按钮初始化")]
        public virtual PageData<SYS_MODULEOutputDto> InitModuleButton(PageRequest request)
        {
            // Builds proposed button rows for one menu row without saving them; the list stays
            // empty unless the filter carries both an M_PARENT and an F_MODULEID rule.
            Check.NotNull(request, nameof(request));

            FilterRule fr = request.FilterGroup.Rules.FirstOrDefault(r => r.Field == "M_PARENT");
            FilterRule fid = request.FilterGroup.Rules.FirstOrDefault(r => r.Field == "F_MODULEID");

            string fModuleId = null;
            List<SYS_MODULEOutputDto> fModuleItems = new List<SYS_MODULEOutputDto>();
            if (fr != null && fid != null)
            {
                // 查找数据库关联模块，自动创建其按钮。
                fModuleId = fid.Value.ToString();
                // Drops every segment wrapped in dollar signs, so "Root.Sales.$Grid$" becomes
                // "Root.Sales", which is then looked up as a Module tree path.
                fModuleId = string.Join(".", fModuleId.Split(".").Where(p => !(p.StartsWith("$") && p.EndsWith("$"))));
                string mparent = fr.Value.ToString();
                var fModules = new List<Module>();

                var fModule = ModuleRepository.GetFirst(m => m.TreePath == fModuleId);
                // Only direct children of the matched Module are examined, and of those only the
                // ones with no children of their own become buttons.
                fModules = ModuleRepository.QueryAsNoTracking(a => a.ParentId == fModule.Id).ToList();
                if (fModules.Count() > 0)
                {
                    foreach (var module in fModules)
                    {
                        var childModules = ModuleRepository.QueryAsNoTracking(a => a.ParentId == module.Id).Count();
                        if (childModules == 0)
                        {
                            // 最子级的模块创建其按钮。

                            fModuleItems.Add(new SYS_MODULEOutputDto
                            {
                                Show_Order=fModuleItems.Count()+1,
                                M_PARENT =mparent,
                                F_MODULEID=module.TreePath,
                                M_BUTTON_FLAG=1,
                                M_CODE=module.Code,
                                M_CNAME = module.Name,
                                M_BUTTON_TYPE = (module.Code == "Create" || module.Code == "Delete") ? 0 : 1,
                                M_ICON = module.Code == "Create" ? "plus" : module.Code == "Delete" ? "delete" : ""
                            });
                        }
                    }
                }


                // 自动增加Import,Export,Report,Print四个按钮
               
                fModuleItems.AddRange(getDefaultModuleItems(mparent, fModuleItems.Count,fModuleId));
                // Each default button's tree path is the cleaned F_MODULEID plus its code, for
                // example "Root.Sales.Import".
                SYS_MODULEOutputDto[] getDefaultModuleItems(string mparent,int orderMax,string t)
                {
                    return new SYS_MODULEOutputDto[4] {new SYS_MODULEOutputDto { Show_Order=orderMax+1,   M_PARENT = mparent,M_BUTTON_FLAG=1,
                            M_BUTTON_TYPE=0,   M_CODE = "Import", M_CNAME = "导入",M_ICON = "import",M_TREEPATH=t+".Import"},
                        new SYS_MODULEOutputDto { Show_Order=orderMax+2,   M_PARENT = mparent, M_BUTTON_FLAG=1,
                            M_BUTTON_TYPE=0,   M_CODE = "Export", M_CNAME = "导出",M_ICON = "export" ,M_TREEPATH=t+".Export"},
                        new SYS_MODULEOutputDto { Show_Order=orderMax+3,   M_PARENT = mparent, M_BUTTON_FLAG=1,
                            M_BUTTON_TYPE=0,    M_CODE = "Report", M_CNAME = "报表",M_ICON = "bar-chart",M_TREEPATH=t+".Report" },
                        new SYS_MODULEOutputDto {Show_Order=orderMax+4,   M_PARENT = mparent ,M_BUTTON_FLAG=1,
                        M_BUTTON_TYPE=0,   M_CODE = "Print", M_CNAME = "打印",M_ICON = "printer",M_TREEPATH=t+".Print"},
                    };
                }


            }

            return new PageData<SYS_MODULEOutputDto>(fModuleItems, fModuleItems.Count);
        }

        /// <summary>
        /// 业务接口：按钮新增
        /// </summary>
        /// <param name="dtos"></param>
        [HttpPost]
        [ModuleInfo]
        [UnitOfWork]
        [Description("按钮新增")]
        public virtual async Task<AjaxResult> CreateModuleButton(SYS_MODULEInputDto[] dtos)
        {
            // Saves the full button set for each parent row: stored buttons missing from the
            // request are deleted, dtos with an Id are updated, and dtos without one are inserted.
            Check.NotNull(dtos, nameof(dtos));

            OperationResult result = new OperationResult() { ResultType = OperationResultType.Error };

            // Work is grouped by parent, and only parents that have at least one button dto in the
            // request are processed.
            var mParents = (from a in dtos where a.M_BUTTON_FLAG == 1 select a.M_PARENT).Distinct().ToList();
            foreach (var mParent in mParents)
            {
                var entity = Repository.GetFirst(p => p.Id == mParent);

                // When the parent's last tree-path segment contains "$", that segment is appended
                // to each button path; for example parent "Root.Sales.$Grid$" and button
                // "Root.Sales.Order.Create" give "Root.Sales.Order.Create.$Grid$".
                if (entity.M_TREEPATH.Split(".").Last().Contains("$"))
                {
                    var ucControl = entity.M_TREEPATH.Split(".").Last();
                    foreach (var dto in dtos.Where(p => p.M_PARENT == mParent&&p.M_BUTTON_FLAG==1))
                    {
                        // A button without a tree path first takes its F_MODULEID so the "$"
                        // segment has something to attach to.
                        if(string.IsNullOrEmpty(dto.M_TREEPATH))
                        {
                            dto.M_TREEPATH = dto.F_MODULEID;
                        }
                        // A path whose last segment already contains "$" is left alone, so saving
                        // the same dtos again does not append the segment twice.
                        if (!string.IsNullOrEmpty(dto.M_TREEPATH) && !dto.M_TREEPATH.Split(".").Last().Contains("$"))
                        {
                            dto.M_TREEPATH = dto.M_TREEPATH + "." + ucControl;
                        }


                    }
                }



                // Stored buttons of this parent whose ids are not in the request are the ones to
                // remove.
                var storedButtonIds = Repository.QueryAsNoTracking(
            m => m.M_PARENT.Equals(mParent)&&m.M_BUTTON_FLAG==1).Select(m => m.Id).ToArray();
                var updateModuleIds = dtos.Where(a => a.M_PARENT == mParent && !string.IsNullOrWhiteSpace(a.Id)&&a.M_BUTTON_FLAG==1).Select(m => m.Id).ToArray();
                var removeModuleIds = storedButtonIds.Except(updateModuleIds).ToArray();
                var insertModuleIds = dtos.Where(a => a.M_PARENT == mParent && string.IsNullOrWhiteSpace(a.Id)&&a.M_BUTTON_FLAG==1).Select(m => m.Id).ToArray();
                // Roles are collected from both kept and removed buttons before any deletion,
                // because the links of removed buttons are deleted just below.
                var roleIds = SysModuleRoleRepository.QueryAsNoTracking(a => updateModuleIds.Union(removeModuleIds).Any(c => c == a.MODULEID)).Select(a => a.ROLE_ID).Distinct().ToArray();

                bool isRefreshAuth = false;
                if (removeModuleIds != null && removeModuleIds.Length != 0)
                {
                    isRefreshAuth = true;
                    // The button rows and their role links are removed together.
                    Repository.DeleteBatch(a => removeModuleIds.Any(p => p == a.Id));
                    SysModuleRoleRepository.DeleteBatch(a => removeModuleIds.Any(p => p == a.MODULEID));

                }

                // This set covers every dto under the parent that has an Id, whether or not its
                // button flag is set.
                var updateDtos = dtos.Where(a => a.M_PARENT == mParent && !string.IsNullOrWhiteSpace(a.Id)).ToArray();
                if (updateDtos != null && updateDtos.Length != 0)
                {
                    isRefreshAuth = true;
                    result = CheckAndGenTreePath(ref updateDtos);
                    if (result.ResultType != OperationResultType.Success)
                    {
                        return result.ToAjaxResult();
                    }
                    result = await Repository.UpdateAsync(updateDtos);
                    if (result.Error)
                    {
                        return result.ToAjaxResult();
                    }
                }

                var createDtos = dtos.Where(a => a.M_PARENT == mParent && string.IsNullOrWhiteSpace(a.Id)).ToArray();
                if (createDtos != null && createDtos.Length != 0)
                {
                    result = CheckAndGenTreePath(ref createDtos);
                    if (result.ResultType != OperationResultType.Success)
                    {
                        return result.ToAjaxResult();
                    }
                    result = await Repository.InsertAsync(createDtos);
                    if (result.Error)
                    {
                        return result.ToAjaxResult();
                    }
                }

                // Roles are refreshed only when buttons were removed or updated; inserts alone
                // create no role links.
                if (isRefreshAuth)
                {
                    var ajaxResult = await UpdateRoleFModules(roleIds);
                    if (ajaxResult.Errored())
                    {
                        return ajaxResult;
                    }
                }
            }

            // The result returned is the one from the last repository step that ran.
            return result.ToAjaxResult();
        }

        /// <summary>
        /// 业务接口：清空按钮
        /// </summary>
        /// <param name="pids"></param>
        [HttpPost]
        [ModuleInfo]
        [UnitOfWork]
        [Description("清空按钮")]
        public virtual async Task<AjaxResult> ClearModuleButton(string[] pids)
        {
            Check.NotNull(pids, nameof(pids));

            OperationResult result = new OperationResult() { ResultType = OperationResultType.Error };

            foreach (var pid in pids)
            {
                // 查找其按钮
                var mButtons = Repository.Query(a => pid == a.M_PARENT && a.M_BUTTON_FLAG == 1).ToList();
                if (mButtons != null && mButtons.Count > 0)
                {
                    var mButtonIds = mButtons.Select(p => p.Id);
                    var deletedCount = await Repository.DeleteAsync(mButtons.ToArray());
                    if (deletedCount > 0)
                    {
                        Expression<Func<SYS_MODULEROLE, bool>> predicate = null;
                        // Builds an OR of Contains checks over slices of 1000 ids: 2500 ids give
                        // 2500/1000+1 = 3 slices (1000, 1000, 500), and exactly 1000 ids give a
                        // second, empty slice that matches nothing.
                        for (int i = 0; i < mButtonIds.Count() / 1000 + 1; i++)
                        {
                            var arrKeys = mButtonIds.Skip(i * 1000).Take(1000);
                            Expression<Func<SYS_MODULEROLE, bool>> where = m => arrKeys.Contains(m.MODULEID);
                            predicate = predicate == null ? where : predicate.Or(where);
                        }
                        // Affected roles are read with the same predicate before the links are
                        // deleted, since they cannot be found afterwards.
                        var roleIds = SysModuleRoleRepository.QueryAsNoTracking(predicate).Select(a => a.ROLE_ID).Distinct().ToArray();

                        // The role refresh runs only when at least one link row was actually
                        // deleted.
                        if (SysModuleRoleRepository.DeleteBatch(predicate) > 0)
                        {
                            var ajaxResult = await UpdateRoleFModules(roleIds);
                            if (ajaxResult.Errored())
                            {
                                return ajaxResult;
                            }
                        }
                    }
                }
            }

            return new AjaxResult("清空按钮成功", AjaxResultType.Success);
        }

        /// <summary>
        /// 业务接口：读取模块[角色]树数据
        /// </summary>
        /// <param name="roleId">角色Id</param>
        [HttpGet]
        [ModuleInfo]
        [Description("读取模块[角色]树数据")]
        public List<object> ReadRoleModules(int roleId)
        {
            // Role ids must be greater than 0.
            Check.GreaterThan(roleId, nameof(roleId), 0);
            string[] checkedModuleIds = SysModuleRoleRepository.QueryAsNoTracking(m => m.ROLE_ID == roleId).Select(m => m.MODULEID).ToArray();
            // Top-level rows are those whose M_PARENT is null, in Show_Order order.
            string[] rootIds = Repository.QueryAsNoTracking(m => m.M_PARENT == null).OrderBy(p => p.Show_Order).Select(m => m.Id).ToArray();

            // All module rows are loaded once and the tree is built in memory from that list.
            return GetModulesWithChecked(rootIds, checkedModuleIds, Repository.QueryAsNoTracking().ToList());
        }

        /// <summary>
        /// Builds one tree level for the given ids and recurses into each node's children, reading
        /// only the in-memory list; isSelect marks rows already linked to the role.
        /// </summary>
        private List<object> GetModulesWithChecked(string[] rootIds, string[] checkedModuleIds, List<SYS_MODULE> sysModules)
        {
            // Child ids are collected per node in Show_Order order, so every level of the tree
            // keeps the same ordering as the roots.
            var modules = (from m in sysModules.Where(m => rootIds.Contains(m.Id)).OrderBy(m => m.Show_Order)
                           select new { m.Id, m.M_CNAME, m.Show_Order, m.Memo_Text, m.F_MODULEID, APP_PLATFORM = string.IsNullOrWhiteSpace(m.APP_PLATFORM) ? "PC" : m.APP_PLATFORM, ChildIds = (from n in sysModules.Where(n => n.M_PARENT == m.Id).OrderBy(n => n.Show_Order) select n.Id).ToList() }).ToList();

            var treeNodes = new List<object>();
            foreach (var module in modules)
            {
                var node = new
                {
                    id = module.Id,
                    text = module.M_CNAME,
                    orderCode = module.Show_Order,
                    isSelect = checkedModuleIds.Contains(module.Id),
                    hasChildren = (module.ChildIds.Count > 0),
                    remark = module.Memo_Text,
                    fModuleId = module.F_MODULEID,
                    appPlatform=module.APP_PLATFORM,
                    children = module.ChildIds.Count > 0 ? GetModulesWithChecked(module.ChildIds.ToArray(), checkedModuleIds, sysModules) : new List<object>()
                };
                treeNodes.Add(node);
            }
            return treeNodes;
        }

        /// <summary>
        /// 业务接口：设置角色的可访问模块
        /// </summary>
        [HttpPost]
        [ModuleInfo]
        [UnitOfWork]
        [Description("设置角色的可访问模块")]
        public virtual async Task<AjaxResult> SetRoleModules(SetSysModuleRoleDto dto)
        {
            // Replaces a role's set of module links with dto.ModuleIds and pushes the matching
            // Module ids to the authorization manager.
            int roleId = dto.RoleId;
            List<string> moduleIds = dto.ModuleIds.ToList();
            var FModuleIds = new List<string>();
            var role = await RoleRepository.GetAsync(roleId);
            if (role == null)
            {
                return new AjaxResult($"编号为“{roleId}”的角色信息不存在", AjaxResultType.Error);
            }

            // Differences against the stored links decide which link rows to insert and which to
            // delete; ids present on both sides are left untouched.
            string[] originalModuleIds = SysModuleRoleRepository.QueryAsNoTracking(m => m.ROLE_ID.Equals(roleId)).Select(m => m.MODULEID).ToArray();
            string[] addModuleIds = moduleIds.Except(originalModuleIds).ToArray();
            string[] removeModuleIds = originalModuleIds.Except(moduleIds).ToArray();

            Expression<Func<SYS_MODULE, bool>> predicate = null;
            // The requested ids are loaded in OR-ed slices of 1000; keys is declared inside the
            // loop, so each expression captures its own slice.
            for (int i = 0; i < moduleIds.Count / 1000 + 1; i++)
            {
                var keys = moduleIds.Skip(i * 1000).Take(1000);
                Expression<Func<SYS_MODULE, bool>> where = m => keys.Contains(m.Id);
                predicate = predicate == null ? where : predicate.Or(where);
            }

            var sysModules = Repository.QueryAsNoTracking(predicate).ToList();

            // Rows without F_MODULEID add no Module permission but still get a link row below.
            FModuleIds = sysModules.Select(p => p.F_MODULEID).Where(p => !string.IsNullOrEmpty(p)).ToList();

            int addCount = 0;
            int removeCount = 0;

            {

                Expression<Func<Module, bool>> fModulePredicate = null;
                for (int i = 0; i < FModuleIds.Count / 1000 + 1; i++)
                {
                    var keys = FModuleIds.Skip(i * 1000).Take(1000);
                    Expression<Func<Module, bool>> where = m => keys.Contains(m.TreePath);
                    fModulePredicate = fModulePredicate == null ? where : fModulePredicate.Or(where);
                }
                // The F_MODULEID values are matched against Module.TreePath, and the resulting
                // Module ids are sent as the role's permission set before any link rows change; an
                // error here returns before the links are written.
                var fModuleKeys = ModuleRepository.QueryAsNoTracking(fModulePredicate).Select(m => m.Id);
                var ajaxResult = await _functionAuthorizationManager.SetRoleModules(dto.RoleId, fModuleKeys.ToArray());
                if (ajaxResult.Error)
                {
                    return ajaxResult.ToAjaxResult();
                }
                Logger.LogInformation(ajaxResult.Message);
            }


            if (addModuleIds.Length != 0)
            {
                // MODULE_TYPE is "1" for a row that points into the Module layer and "0"
                // otherwise.
                var roleModules = addModuleIds.Select(id => new SYS_MODULEROLE
                {
                    MODULEID = id,
                    ROLE_ID = roleId,
                    MODULE_TYPE = string.IsNullOrEmpty(sysModules.FirstOrDefault(p => p.Id == id).F_MODULEID) ? "0" : "1"
                }).ToArray();
                addCount = await SysModuleRoleRepository.InsertAsync(roleModules);
            }

            if (removeModuleIds.Length != 0)
            {
                removeCount = await SysModuleRoleRepository.DeleteBatchAsync(m => m.ROLE_ID.Equals(roleId) && removeModuleIds.Contains(m.MODULEID));
            }

            // The message reports additions and removals separately, or that nothing changed when
            // both counts are 0.
            if (addCount > 0 || removeCount > 0)
            {
                if (addCount > 0 && removeCount == 0)
                {
                    return new AjaxResult($"角色“{role.Name}”添加{addCount}个模块操作成功", AjaxResultType.Success);
                }

                if (addCount == 0 && removeCount > 0)
                {
                    return new AjaxResult($"角色“{role.Name}”移除{removeCount}个模块操作成功", AjaxResultType.Success);
                }

                return new AjaxResult($"角色“{role.Name}”添加{addCount}个模块，移除{removeCount}个模块操作成功", AjaxResultType.Success);
            }

            return new AjaxResult($"角色“{role.Name}”模块权限无变化", AjaxResultType.Success);

        }

        /// <summary>
        /// Mutates the dtos in place and stops at the first dto whose F_MODULEID matches no Module,
        /// so dtos before it may already have been changed.
        /// </summary>
        private OperationResult CheckAndGenTreePath(ref SYS_MODULEInputDto[] dtos)
        {
            OperationResult result = new OperationResult() { ResultType = OperationResultType.Error };
            try
            {
                foreach (var dto in dtos)
                {
                    //引入外部模块时，设定菜单所用的iframe不适合用模块中定义的iframe目录，这里选择随意生成。
                    if (dto.M_STYLE == "Frame-Tab")
                    {
                        // A "Frame-Tab" row whose directory is empty or lies outside
                        // "/system/iframe/" gets a new path under that prefix ending in a new
                        // GUID.
                        if (string.IsNullOrEmpty(dto.M_DIRECTORY) || !dto.M_DIRECTORY.StartsWith("/system/iframe/"))
                        {
                            dto.M_DIRECTORY = "/system/iframe/" + Guid.NewGuid().ToString();
                        }
                    }

                    if (!string.IsNullOrEmpty(dto.F_MODULEID))
                    {
                        var fModule = ModuleRepository.QueryAsNoTracking(a => a.TreePath == dto.F_MODULEID).FirstOrDefault();
                        if (fModule == null)
                        {
                            result.Message = $"引入的HSharp模块不存在。";
                            return result;
                        }

                        // An explicit M_CODE is kept; only a blank one is copied from the matched
                        // Module.
                        if (string.IsNullOrWhiteSpace(dto.M_CODE))
                        {
                            dto.M_CODE = fModule.Code;
                        }

                        // A button with no tree path takes F_MODULEID, the same fallback
                        // CreateModuleButton applies.
                        if (dto.M_BUTTON_FLAG == 1 && string.IsNullOrEmpty(dto.M_TREEPATH))
                        {
                            dto.M_TREEPATH = dto.F_MODULEID;
                        }

                    }

                }
                result.ResultType = OperationResultType.Success;
                return result;
            }
            catch (Exception ex)
            {
                // Any exception becomes an error result carrying its message instead of
                // propagating to the endpoint.
                result.ResultType = OperationResultType.Error;
                result.Message = ex.Message;
                return result;
            }
        }

        /// <summary>
        /// 更新模块的关联模块对应用其的角色的权限，依次处理受影响角色的关联模块列表。
        /// </summary>
        /// <param name="roleIds"></param>
        /// <returns></returns>
        private async Task<AjaxResult> UpdateRoleFModules(int[] roleIds)
        {
            // Both tables are read once in full and reused for every role in the loop.
            var sysModules = Repository.QueryAsNoTracking().ToList();
            var modules = ModuleRepository.QueryAsNoTracking().ToList();
            foreach (var roleId in roleIds)
            {
                var moduleIds = SysModuleRoleRepository.QueryAsNoTracking(m => m.ROLE_ID == roleId).Select(m => m.MODULEID).Distinct().ToList();

                // A role's Module ids come from all of its current link rows, so each call sends
                // that role's complete set, not just the changed part.
                var fModuleTreePaths = sysModules.Where(a => moduleIds.Contains(a.Id)).Select(c => c.F_MODULEID).ToList();
                int[] fModuleIds = modules.Where(m => fModuleTreePaths.Contains(m.TreePath)).Select(m => m.Id).ToArray();

                // Roles are processed in order and the first error stops the loop, leaving later
                // roles unprocessed; an empty roleIds array goes straight to the success result.
                var ajaxResult = await _functionAuthorizationManager.SetRoleModules(roleId, fModuleIds);
                if (ajaxResult.Error)
                {
                    return ajaxResult.ToAjaxResult();
                }
            }
            return new AjaxResult("刷新角色的权限列表更新成功", AjaxResultType.Success);
        }


    }
}
