/*
 * Exposes the data coding rules, which use int keys, through the inherited CRUD endpoints without
 * overriding any of them. The module attribute places it beside the table dictionary service. The
 * constructor also keeps a logger for the concrete service type.
 */
using JalleLor.TableDict.Dtos;
using JalleLor.TableDict.Entities;

using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

using OSharp.AspNetCore.Mvc;
using OSharp.Authorization.Modules;

using System;
using System.ComponentModel;

namespace JalleLor.Application.Base.TableDict
{
    #region 业务表编码规则

    [ModuleInfo( Position = "TableDicts", PositionName = "数据表模块")]
    [Description("基础管理-数据编码规则")]
    public class TableRuleApiService : BaseApiService<HT_BASE_TABLERULE, HT_BASE_TABLERULEInputDto, HT_BASE_TABLERULEOutputDto, int>
    {
        private readonly ILogger Logger;
        /// <summary>
        /// 初始化一个<see cref="TableRuleApiService"/>类型的新实例
        /// </summary>
        public TableRuleApiService(IServiceProvider provider)
            : base(provider)
        {
            // GetType() gives the runtime type, so a derived class would log under its own
            // category.
            Logger = provider.GetLogger(GetType());
        }

    }

    #endregion

}
