using JalleLor.Core;
using JalleLor.Framework.WorkFlow;
using OSharp.AspNetCore.Mvc;

namespace JalleLor.Flow
{
    /// <summary>
    /// The base of the services whose rows run through a workflow: the CRUD actions of the entity,
    /// and the workflow engine that its flow actions call.
    /// </summary>
    [AreaInfo("Flow", Display = "工作流-功能应用", Order = 3)]
    public abstract class FlowApiService<TEntity, TInputDto, TOutputDto, TKey> : ServiceCRUDBase<TEntity, TInputDto, TOutputDto, TKey>
        where TEntity : FlowBaseEntity<TKey>, new()
        where TInputDto : FlowBaseInputDto<TKey>
        where TOutputDto : FlowBaseOutputDto<TKey>
        where TKey : IEquatable<TKey>
    {
        protected FlowApiService(IServiceProvider provider) : base(provider)
        {
        }

        /// <summary>The workflow engine.</summary>
        protected IWorkFlowService workFlowService => ServiceProvider.GetService<IWorkFlowService>();
    }
}
