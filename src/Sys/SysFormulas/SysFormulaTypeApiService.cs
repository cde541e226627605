using JalleLor.System.SysFormulas.Dtos;
using JalleLor.System.SysFormulas.Entities;
using OSharp.Authorization.Modules;
using OSharp.Entity;
using System.ComponentModel;

namespace JalleLor.Application.Sys.SysFormulas
{
    /// <summary>
    /// 公式类型相关接口
    /// </summary>
    [ModuleInfo(Position = "SysFormulas", PositionName = "公式类型")]
    [Description("系统管理-公式管理-公式类型")]
    public class SysFormulaTypeApiService : SystemApiService<SYS_FORMULA_TYPE, SYS_FORMULA_TYPEInputDto, SYS_FORMULA_TYPEOutputDto, string>
    {
        /// <summary>
        /// 初始化一个<see cref="SysFormulaTypeApiService"/>类型的新实例
        /// </summary>
        public SysFormulaTypeApiService(IServiceProvider provider) : base(provider)
        {
        }
    }
}
