/*
 * Manages formula records through the SystemApiService base and forwards two operations to an
 * external math service whose base URL comes from the JalleLor:Http:Math:BaseUrl setting.
 * RunFomula takes the code member of the posted body and sends it as a query parameter.
 * RefreshCache posts the given keys to the service's cache-clearing endpoint. Both methods return
 * the remote AjaxResult unchanged.
 */
using JalleLor.Framework.Http;
using JalleLor.System.SysFormulas.Dtos;
using JalleLor.System.SysFormulas.Entities;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using OSharp.AspNetCore.UI;
using OSharp.Authorization.Modules;
using OSharp.Entity;
using System.ComponentModel;

namespace JalleLor.Application.Sys.SysFormulas
{
    /// <summary>
    /// 公式类型相关接口
    /// </summary>
    [ModuleInfo(Position = "SysFormulas", PositionName = "公式台账")]
    [Description("系统管理-公式管理-公式台账")]
    public class SysFormulaConApiService : SystemApiService<SYS_FORMULA_CON, SYS_FORMULA_CONInputDto, SYS_FORMULA_CONOutputDto, string>
    {
        private readonly IConfiguration _configuration;

        public SysFormulaConApiService(IServiceProvider provider, IConfiguration configuration) : base(provider)
        {
            _configuration = configuration;
        }

        /// <summary>
        /// Resolved from the service provider on every access rather than injected through the
        /// constructor.
        /// </summary>
        public IDefaultHttpService defaultHttpService => ServiceProvider.GetService<IDefaultHttpService>();

        [HttpPost, ModuleInfo]
        [Description("公式编译")]
        public async Task<AjaxResult> RunFomula(object data)
        {
            // The base URL is joined to the path with no separator, so the configured value must
            // end in a slash.
            var baseUrl = _configuration["JalleLor:Http:Math:BaseUrl"];

            object code = ((dynamic)data).code;

            // A null code becomes an empty string, and escaping turns a code such as a+b into
            // a%2Bb so that it arrives as one query value.
            return await defaultHttpService.Post<AjaxResult>($"{baseUrl}Api/External/Math/RunCodeAjax?code={Uri.EscapeDataString(code?.ToString() ?? string.Empty)}");
        }

        [HttpPost, ModuleInfo]
        [Description("刷新缓存")]
        public async Task<AjaxResult> RefreshCache(string[] keys)
        {
            var baseUrl = _configuration["JalleLor:Http:Math:BaseUrl"];

            return await defaultHttpService.Post<AjaxResult>($"{baseUrl}Api/External/Math/ClearCache", keys);
        }
    }
}
