using Microsoft.AspNetCore.Mvc;

namespace JalleLor.Core.Service
{
    /// <summary>A service whose actions are its own, with no entity of its own.</summary>
    public abstract class DynamicServiceBase : ControllerBase
    {
        protected DynamicServiceBase(IServiceProvider provider)
        {
            ServiceProvider = provider;
            Logger = provider.GetLogger(GetType());
        }

        protected IServiceProvider ServiceProvider { get; }

        protected ILogger Logger { get; }
    }
}
