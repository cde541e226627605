/*
 * At start-up, UsePack builds the function-module tree from this assembly's API controllers inside
 * one transaction. It creates only the tree paths not yet stored, so a rerun keeps existing nodes
 * as they are. It seeds the first role only when no role exists, and it sets IsEnabled after the
 * commit.
 */
using System.ComponentModel;
using System.Reflection;
using JalleLor.Authorization;
using JalleLor.Authorization.Entities;
using Module = JalleLor.Authorization.Entities.Module;
using JalleLor.Framework.Http;
using JalleLor.Identity.Entities;
using JalleLor.System.SysPermission;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using OSharp.AspNetCore.Mvc;
using OSharp.Authorization.Modules;
using OSharp.Core.Packs;
using OSharp.EventBuses;

namespace JalleLor.Sys
{
    /// <summary>
    /// The system area's services: function permissions and the business permission cache. At start it writes the function modules of the
    /// services (root, area, position, service, function, from their [ModuleInfo]) and, in a new
    /// database, the role 系统管理员 held by admin.
    /// </summary>
    public class SysPack : OsharpPack
    {
        public override IServiceCollection AddServices(IServiceCollection services)
        {
            services.AddScoped<FunctionAuthManager>();
            services.AddScoped<IEventHandler<BusinessAuthCacheRefreshEventData>, BusinessAuthCacheRefreshEventHandler>();
            return services;
        }

        public override void UsePack(IServiceProvider provider)
        {
            using IServiceScope scope = provider.CreateScope();
            DbContext context = scope.ServiceProvider.GetRequiredService<DbContext>();
            using var transaction = context.Database.BeginTransaction();
            // ToDictionary throws on a repeated TreePath; Add also puts new nodes into this
            // dictionary, so later lookups find them.
            Dictionary<string, Module> modules = context.Set<Module>().ToDictionary(m => m.TreePath);
            Module Add(Module parent, string code, string name)
            {
                // Codes join with dots from the root down; for example, UserApiService in area Sys
                // gives Root, then Root.Sys, then Root.Sys.User. A missing name falls back to the
                // code.
                string path = parent == null ? code : parent.TreePath + "." + code;
                if (!modules.TryGetValue(path, out Module module))
                {
                    module = modules[path] = new Module { Code = code, Name = name ?? code, TreePath = path, ParentId = parent?.Id };
                    context.Add(module);
                    // Saving each node at once stores it before any child is built, so a
                    // store-generated parent Id is filled in before a child reads it.
                    context.SaveChanges();
                }
                return module;
            }
            Module root = Add(null, "Root", "根节点");
            foreach (Type type in GetType().Assembly.GetTypes().Where(t => t.IsPublic && !t.IsAbstract && t.Name.EndsWith("ApiService") && typeof(ControllerBase).IsAssignableFrom(t)))
            {
                ModuleInfoAttribute info = type.GetCustomAttribute<ModuleInfoAttribute>();
                if (info == null)
                {
                    continue;
                }
                AreaInfoAttribute area = type.GetCustomAttribute<AreaInfoAttribute>();
                Module node = area == null ? root : Add(root, area.RouteValue, area.Display);
                node = string.IsNullOrEmpty(info.Position) ? node : Add(node, info.Position, info.PositionName);
                node = Add(node, type.Name[..^"ApiService".Length], type.GetCustomAttribute<DescriptionAttribute>()?.Description);
                // Overloads share one name and so one path, so only the first of them creates a
                // node.
                foreach (MethodInfo method in type.GetMethods().Where(m => m.GetCustomAttribute<ModuleInfoAttribute>() != null && m.GetCustomAttribute<NonActionAttribute>() == null))
                {
                    Add(node, method.Name, method.GetCustomAttribute<DescriptionAttribute>()?.Description);
                }
            }
            if (!context.Set<Role>().Any())
            {
                Role role = new Role { Name = "系统管理员" };
                context.Add(role);
                // The role is saved first so its Id exists for the UserRole rows; every user named
                // admin gets one such row.
                context.SaveChanges();
                foreach (User admin in context.Set<User>().Where(u => u.UserName == "admin").ToList())
                {
                    context.Add(new UserRole { Id = Guid.NewGuid(), UserId = admin.Id, RoleId = role.Id });
                }
                context.SaveChanges();
            }
            // If anything throws earlier, disposing the uncommitted transaction rolls back every
            // node and seed row, and IsEnabled is not set.
            transaction.Commit();
            IsEnabled = true;
        }
    }
}
