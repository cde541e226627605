using JalleLor.System.SysFormulas.Dtos;
using JalleLor.System.SysFormulas.Entities;
using OSharp.Authorization.Modules;
using OSharp.Entity;
using System.ComponentModel;

namespace JalleLor.Application.Sys.SysFormulas
{
    /// <summary>
    /// 公式变量相关接口
    /// </summary>
    [ModuleInfo(Position = "SysFormulas", PositionName = "公式变量")]
    [Description("系统管理-公式管理-公式变量")]
    public class SysFormulaVariableApiService : SystemApiService<SYS_FORMULA_VARIABLE_CON, SYS_FORMULA_VARIABLE_CONInputDto, SYS_FORMULA_VARIABLE_CONOutputDto, string>
    {
        /// <summary>
        /// 初始化一个<see cref="SysFormulaVariableApiService"/>类型的新实例
        /// </summary>
        public SysFormulaVariableApiService(IServiceProvider provider) : base(provider)
        {
        }
    }
}
