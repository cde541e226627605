using JalleLor.Sys.SysModule.Dtos;
using JalleLor.Sys.SysModule.Entities;
using OSharp.Authorization.Modules;
using OSharp.Entity;
using System.ComponentModel;
namespace JalleLor.Application.Sys.SysModule
{
    /// <summary>
    /// 模块管理相关接口
    /// </summary>
    [ModuleInfo(Position = "SysModules", PositionName = "模块管理",IgnoreSysModule = true)]
    [Description("系统管理-模块管理-模块角色信息")]
    public class SysModuleRoleApiService : SystemApiService<SYS_MODULEROLE,SYS_MODULEROLEInputDto,SYS_MODULEROLEOutputDto,int>
    {
      /// <summary>
      /// 初始化一个<see cref="SysModuleRoleApiService"/>类型的新实例
      /// </summary>
      public SysModuleRoleApiService(IServiceProvider provider) : base(provider)
        {
        }
    }
}
