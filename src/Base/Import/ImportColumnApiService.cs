/*
 * Serves the import column definitions through two read endpoints that differ only in the shape of
 * the reply. Each endpoint normalises the page request, builds the output query from the inherited
 * GetOutputs helper, and counts that query. One wraps the query in PageData and the other in an
 * AjaxResult.
 */
using Dapper;

using JalleLor.Base.Import.Dtos;
using JalleLor.Base.Import.Entities;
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
using JalleLor.Framework.Core;

//导入列管理
namespace JalleLor.Application.Base.Import
{
    /// <summary>
    /// 基础设置-数据列配置
    /// </summary>
    [ModuleInfo(Position = "Import", PositionName = "导入模块", IgnoreSysModule = true)]
    [Description("基础管理-数据列配置")]
    public class ImportColumnApiService : BaseApiService<HT_BASE_IMPORT_COLUMN, HT_BASE_IMPORT_COLUMNInputDto, HT_BASE_IMPORT_COLUMNOutputDto, string>
    {
        /// <summary>
        /// 初始化一个<see cref="ImportColumnApiService"/>类型的新实例
        /// </summary>
        public ImportColumnApiService(IServiceProvider provider)
            : base(provider)
        {

        }
        /// <summary>
        /// 读取全部数据（分页格式）
        /// </summary>
        /// <returns></returns>
        [ModuleInfo, HttpPost]
        [Description("读取全部数据（分页格式）")]
        public virtual PageData<HT_BASE_IMPORT_COLUMNOutputDto> ReadAll_PageData(PageRequest request)
        {
            // The request is passed by reference, so any defaults filled in by the check are what
            // GetOutputs receives.
            CheckPageRequest(ref request);
            // Kept as an IQueryable, so the count below runs as its own query against the data
            // source.
            IQueryable<HT_BASE_IMPORT_COLUMNOutputDto> outputs = GetOutputs(request);
            // The total handed to PageData is the count of the whole query that GetOutputs
            // returned.
            return new PageData<HT_BASE_IMPORT_COLUMNOutputDto>(outputs, outputs.Count());
        }
        /// <summary>
        /// 读取全部数据
        /// </summary>
        /// <returns></returns>
        [ModuleInfo, HttpPost]
        [Description("读取全部数据（非分页格式）")]
        public virtual AjaxResult ReadAll(PageRequest request)
        {
            // Same preparation as the paged endpoint, so both endpoints filter a request the same
            // way.
            CheckPageRequest(ref request);
            IQueryable<HT_BASE_IMPORT_COLUMNOutputDto> outputs = GetOutputs(request);
            // The row count goes into Content as a string and the query itself goes into Data. A
            // client reading Content gets, for example, "12" rather than the number 12.
            return new AjaxResult { Type = AjaxResultType.Success, Content = outputs.Count().ToString(), Data = outputs };
        }
    }
}
