using JalleLor.System.SysFormulas.Dtos;
using JalleLor.System.SysFormulas.Entities;
using OSharp.Authorization.Modules;
using OSharp.Entity;
using System.ComponentModel;

namespace JalleLor.Application.Sys.SysFormulas
{
    /// <summary>
    /// 函数库相关接口
    /// </summary>
    [ModuleInfo(Position = "SysFormulas", PositionName = "函数库")]
    [Description("系统管理-公式管理-函数库")]
    public class SysFormulaLibraryConApiService : SystemApiService<SYS_FORMULA_LIBRARY_CON, SYS_FORMULA_LIBRARY_CONInputDto, SYS_FORMULA_LIBRARY_CONOutputDto, string>
    {
        /// <summary>
        /// 初始化一个<see cref="SysFormulaLibraryConApiService"/>类型的新实例
        /// </summary>
        public SysFormulaLibraryConApiService(IServiceProvider provider) : base(provider)
        {
        }
    }
}
