/*
 * Registers the SQLite-backed DefaultDbContext, exposes it also as DbContext, and adds a Dapper
 * executor. At start-up, UsePack prepares the database and marks the pack as enabled.
 */
using JalleLor.Framework.Dapper;
using JalleLor.Identity.Entities;
using Microsoft.EntityFrameworkCore;
using OSharp.Entity;

namespace JalleLor.Core
{
    /// <summary>
    /// The database: the default context on SQLite (connection string "Default"), its schema made at
    /// start, and the first user, admin.
    /// </summary>
    public class DefaultDbContextPack : EntityFrameworkCorePackBase
    {
        public override IServiceCollection AddServices(IServiceCollection services)
        {
            services.AddDbContext<DefaultDbContext>((provider, options) =>
                options.UseSqlite(provider.GetRequiredService<IConfiguration>().GetConnectionString("Default")));
            // Code that asks for DbContext, as ImportHandler does, gets the same DefaultDbContext
            // instance within a scope.
            services.AddScoped<DbContext>(provider => provider.GetRequiredService<DefaultDbContext>());
            services.AddScoped<IDapperExecutor, DapperExecutor>();
            return services;
        }

        public override void UsePack(IServiceProvider provider)
        {
            using IServiceScope scope = provider.CreateScope();
            // The context is scoped, so it is resolved from a new scope and not from the provider
            // passed in.
            DefaultDbContext context = scope.ServiceProvider.GetRequiredService<DefaultDbContext>();
            // EnsureCreated builds the tables from the model only when the database is missing. It
            // applies no migrations and does not change an existing schema.
            context.Database.EnsureCreated();
            // The name check makes seeding happen only once; later starts find admin and skip it.
            if (!context.Set<User>().Any(u => u.UserName == "admin"))
            {
                context.Set<User>().Add(new User { UserName = "admin", NickName = "管理员", IsSystem = true });
                context.SaveChanges();
            }
            // The pack reports itself enabled only after the schema and seed steps have finished.
            IsEnabled = true;
        }
    }
}
