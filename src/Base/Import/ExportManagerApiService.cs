/*
 * Returns the configuration an export template is built from: given an import code, it loads the
 * matching import-table record and that record's active column definitions and returns both as one
 * pair. Only the first table row found for the code is used, and columns are matched to that row's
 * Id. The constructor keeps the import handler, export handler and hosting environment supplied by
 * dependency injection.
 */
using Dapper;

using JalleLor.Base.Import.Dtos;
using JalleLor.Base.Import.Entities;
using JalleLor.Core.Export;
using JalleLor.Core.Import;
using JalleLor.Core.Service;
using JalleLor.Framework.Dapper;
using JalleLor.Framework.Extensions;
using JalleLor.Framework.Message;

using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

using OSharp.AspNetCore;
using OSharp.AspNetCore.UI;
using OSharp.Authorization;
using OSharp.Authorization.Modules;
using OSharp.Caching;
using OSharp.Data;
using OSharp.Entity;
using OSharp.Exceptions;
using OSharp.Extensions;
using OSharp.Filter;
using OSharp.Identity;
using OSharp.Mapping;

using System.Collections.Concurrent;
using System.ComponentModel;
using System.Data.Common;
using System.Linq.Expressions;

using ICSharpCode.SharpZipLib.Zip;

using HttpClient = System.Net.Http.HttpClient;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using JalleLor.Framework.Core;
using System.Text.Json;
using System;
using NPOI.HSSF.Util;
using System.IO.Compression;
using System.Text.Json.Serialization;
using OSharp.Core.Options;
using Org.BouncyCastle.Asn1.X509;
using JalleLor.Sys.Order.Entities;

using LogOP = Microsoft.Extensions.Logging.LogLevel;
using System.Net.Mail;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
//导出管理
namespace JalleLor.Application.Base.Import
{
    /// <summary>
    /// 基础设置-数据导出
    /// </summary>
    [ModuleInfo(Position = "Import", PositionName = "导入模块")]
    [Description("基础管理-数据导出")]
    public class ExportManagerApiService : BaseApiService<HT_BASE_IMPORT_TABLE, HT_BASE_IMPORT_TABLEInputDto, HT_BASE_IMPORT_TABLEOutputDto, string>
    {
        /// <summary>
        /// 初始化一个<see cref="ExportManagerApiService"/>类型的新实例
        /// </summary>
        public ExportManagerApiService(IServiceProvider provider, IImportHandler _importHandler, IExportHandler _exportHandler, IWebHostEnvironment environment)
            : base(provider)
        {
            // The injected services are held in get-only members set once here, so they stay fixed
            // for the life of the service instance.
            importHandler = _importHandler;
            exportHandler = _exportHandler;
            hostingEnvironment = environment;
        }

        #region 属性
        /// <summary>
        /// Expression-bodied, so the Dapper executor is fetched from the service provider on every
        /// access rather than held in a field.
        /// </summary>
        private IDapperExecutor dapper => ServiceProvider.GetService<IDapperExecutor>();
        private readonly IWebHostEnvironment hostingEnvironment;
        private IImportHandler importHandler { get; }
        private IExportHandler exportHandler { get; }

        /// <summary>
        /// 导入列信息实体接口操作
        /// </summary>
        protected IRepository<HT_BASE_IMPORT_COLUMN, string> HT_BASE_IMPORT_COLUMNRepository => ServiceProvider.GetService<IRepository<HT_BASE_IMPORT_COLUMN, string>>();

        #endregion

        #region 数据管理

        /// <summary>
        /// 按模板导出数据
        /// </summary>
        /// <returns></returns>
        [ModuleInfo, HttpGet, LoggedIn]
        [Description("数据管理按模板导出数据")]
        public virtual Tuple<HT_BASE_IMPORT_TABLE, List<HT_BASE_IMPORT_COLUMN>> ExportImportData(string importCode)
        {
            //获取导出表信息
            var tableData = Repository.QueryAsNoTracking().Where(x => x.IMPORT_CODE == importCode).ToList();
            // An unknown import code gives an empty list, and this guard stops the call there
            // before FirstOrDefault below could return null and be dereferenced.
            Check.NotNullOrEmpty(tableData, nameof(tableData));
            // When several table rows share the same import code, the first one returned by the
            // query is the one used.
            var name = tableData.FirstOrDefault().TABLE_NAME;
            //获取导出列信息
            var tableColumns = HT_BASE_IMPORT_COLUMNRepository.QueryAsNoTracking().Where(y => y.TABLE_CODE == tableData.FirstOrDefault().Id && y.Stop_Flag == 0).ToList();
            // Columns are kept only if their TABLE_CODE equals the chosen table row's Id and
            // Stop_Flag is 0. For example, a column with Stop_Flag 1 is left out of the template.
            Check.NotNull(tableColumns, nameof(tableColumns));
            // The same first row used for the column lookup is returned, so the table and its
            // columns always belong together.
            return new Tuple<HT_BASE_IMPORT_TABLE, List<HT_BASE_IMPORT_COLUMN>>(tableData.FirstOrDefault(), tableColumns);
        }
        #endregion
    }
}
