using JalleLor.Core;

namespace JalleLor.Application.Doc;
/// <summary>
/// 增删改查基础服务类-程序获取dto为InputDto
/// </summary>
/// <typeparam name="TEntity">实体类型</typeparam>
/// <typeparam name="TKey">主键类型</typeparam>
[AreaInfo("Doc", Display = "文档管理", Order = 7.0)]
public abstract class DocApiService<TEntity, TInputDto,TOutputDto,TKey> : ServiceCRUDBase<TEntity, TInputDto,TOutputDto,TKey>
    where TKey : IEquatable<TKey> where TInputDto : HT_BASE_InputDto<TKey> where TEntity : class, IHT_BASE_ENTITY<TKey>, new() where TOutputDto : HT_BASE_OutputDto<TKey>
{
    /// <param name="provider"></param>
    public DocApiService(IServiceProvider provider) : base(provider)
    {
        
    }
}
