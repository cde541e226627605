using JalleLor.DataFiled.Entities;
using JalleLor.Sys.SysFileds.Dtos;
using OSharp.Authorization.Modules;
using OSharp.Entity;
using System.ComponentModel;

namespace JalleLor.Application.Sys.SysFileds
{
    /// <summary>
    /// 数据字段明细相关接口
    /// </summary>
    [ModuleInfo(Position = "SysFileds", PositionName = "系统字典模块", IgnoreSysModule = true)]
    [Description("系统管理-数据字典明细管理")]
    public class DataFieldValueApiService : SystemApiService<SYS_DATAFIELD_VALUE, SYS_DATAFIELD_VALUEInputDto, SYS_DATAFIELD_VALUEOutputDto, string>
    {
        /// <summary>
        /// 初始化一个<see cref="DataFieldValueApiService"/>类型的新实例
        /// </summary>
        public DataFieldValueApiService(IServiceProvider provider) : base(provider)
        {
        }
    }
}
