// Stand-in for the OSharp library (not served here): packs, the modules of the program that add
// their services at start and are switched on once the host is built.
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using OSharp.AspNetCore.Mvc.Filters;
using OSharp.AspNetCore.UI;
using OSharp.Core.Packs;
using OSharp.Data;
using OSharp.Entity;
using OSharp.EventBuses;
using OSharp.Filter;

namespace OSharp.Core.Packs
{
    public enum PackLevel
    {
        Core = 1,
        Framework = 10,
        Application = 20,
        Business = 30
    }

    public abstract class OsharpPack
    {
        public virtual PackLevel Level => PackLevel.Business;

        public virtual int Order => 0;

        public bool IsEnabled { get; protected set; }

        public virtual IServiceCollection AddServices(IServiceCollection services) => services;

        public virtual void UsePack(IServiceProvider provider)
        {
            IsEnabled = true;
        }
    }

    /// <summary>The library's own services: filters, repositories, the unit of work and the event bus.</summary>
    public class OsharpCorePack : OsharpPack
    {
        public override PackLevel Level => PackLevel.Core;

        public override IServiceCollection AddServices(IServiceCollection services)
        {
            services.AddHttpContextAccessor();
            services.AddSingleton<IFilterService, FilterService>();
            services.AddScoped<IUnitOfWork, UnitOfWork>();
            services.AddScoped(typeof(IRepository<,>), typeof(Repository<,>));
            services.AddScoped<UnitOfWorkAttribute>();
            services.AddScoped<IEventBus, EventBus>();
            services.Configure<MvcOptions>(options => options.Filters.Add<AjaxExceptionFilter>());
            return services;
        }

        public override void UsePack(IServiceProvider provider)
        {
            Singleton<IConfiguration>.Instance = provider.GetRequiredService<IConfiguration>();
            IsEnabled = true;
        }
    }

    /// <summary>Answers an exception of an action with an error result that carries its message.</summary>
    public class AjaxExceptionFilter : IExceptionFilter
    {
        public void OnException(ExceptionContext context)
        {
            Exception ex = context.Exception is AggregateException { InnerException: not null } agg ? agg.InnerException : context.Exception;
            context.HttpContext.RequestServices.GetService<ILogger<AjaxExceptionFilter>>()?.LogError(ex, ex.Message);
            context.Result = new ObjectResult(new AjaxResult(ex.Message, AjaxResultType.Error)) { StatusCode = 500 };
            context.ExceptionHandled = true;
        }
    }
}

namespace OSharp.AspNetCore
{
    public static class OsharpHostExtensions
    {
        /// <summary>Finds every pack of the program and lets each add its services, in level and order.</summary>
        public static IServiceCollection AddOSharp(this IServiceCollection services)
        {
            IEnumerable<OsharpPack> packs = typeof(OsharpPack).Assembly.GetTypes()
                .Where(t => t.IsSubclassOf(typeof(OsharpPack)) && !t.IsAbstract)
                .Select(t => (OsharpPack)Activator.CreateInstance(t))
                .OrderBy(p => p.Level).ThenBy(p => p.Order);
            foreach (OsharpPack pack in packs)
            {
                pack.AddServices(services);
                services.AddSingleton(pack);
            }
            return services;
        }

        /// <summary>Switches on every pack, in the order they were added.</summary>
        public static IApplicationBuilder UseOSharp(this IApplicationBuilder app)
        {
            foreach (OsharpPack pack in app.ApplicationServices.GetServices<OsharpPack>())
            {
                pack.UsePack(app.ApplicationServices);
            }
            return app;
        }
    }
}
