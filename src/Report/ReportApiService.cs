/*
 * Abstract CRUD base for the "Reports" area (报表管理, order 6); template management derives from it,
 * and its constructor only forwards the service provider.
 */
using System;
using OSharp.AspNetCore.Mvc;

namespace JalleLor.Application.Report
{
    [AreaInfo("Reports", Display = "报表管理", Order = 6)]
    public abstract class ReportApiService<TEntity, TInputDto, TOutputDto, TKey> :
        JalleLor.Core.ServiceCRUDBase<TEntity, TInputDto, TOutputDto, TKey> where TEntity : class, JalleLor.Core.IHT_BASE_ENTITY<TKey>, new() where TInputDto : JalleLor.Core.HT_BASE_InputDto<TKey> where TOutputDto : JalleLor.Core.HT_BASE_OutputDto<TKey> where TKey : IEquatable<TKey>
    {
        public ReportApiService(IServiceProvider provider)
            : base(provider)
        {
        }
    }
}
