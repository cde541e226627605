using JalleLor.Core;
using JalleLor.Core.Service;

namespace JalleLor.Application.Doc
{

    /// <summary>
    /// 单表增删改查服务基类 自定义开发服务时请继承于该类
    /// 自定义服务使用动态参数也可继承于此类
    /// </summary>
    [AreaInfo("Doc", Display = "文档管理", Order = 7.0)]
    public abstract class DocDynamicApiService : DynamicServiceBase
    {
        /// <summary>
        /// 动态参数服务基类
        /// </summary>
        /// <param name="provider"></param>
        public DocDynamicApiService(IServiceProvider provider) : base(provider)
        {
        }

    }

}
