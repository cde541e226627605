/*
 * Lists and imports process-tag records between a real-time database (RTDB) and the tag master
 * table. The RTDB is reached over HTTP through RtdbHttpService. Every entry point first turns an
 * organization code into a name filter with getFilterWithOrgPrefix, using the tag prefixes stored
 * for that organization. GetTagList pages through RTDB tags, caches the total count and flags tags
 * that are already stored. The two bulk import methods fetch tags from the RTDB and then hand them
 * to ImportRtdb, which maps them to entities, drops names already in the table and inserts the
 * rest in one unit of work.
 */
using Dapper;
using JalleLor.Admin.BasicManage.Entities;
using JalleLor.Base.TagInfos;
using JalleLor.Base.TagInfos.Dtos;
using JalleLor.Framework.Extensions;
using JalleLor.Framework.Http.Rtdb;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Caching.Distributed;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using OSharp.AspNetCore.Mvc.Filters;
using OSharp.AspNetCore.UI;
using OSharp.Authorization.Modules;
using OSharp.Entity;
using OSharp.Exceptions;
using OSharp.Extensions;
using OSharp.Filter;
using OSharp.Mapping;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using OSharp.Data;
using JalleLor.BasicManage.Entities;
using Microsoft.Extensions.Primitives;
using OSharp.Linq;

namespace JalleLor.Application.Base.TagInfos
{
    /// <summary>
    /// 工厂模型-位号资料管理应用服务类
    /// </summary>
    [ModuleInfo]
    [Description("工厂模型-位号资料管理")]
    public class TagInfoApiService : BaseModelApiService<
        HT_BASE_TAGINFO,
        HT_BASE_TAGINFOInputDto,
        HT_BASE_TAGINFOOutputDto,
        string>
    {
        /// <summary>
        /// 初始化一个<see cref="TagInfoApiService"/>类型的新实例
        /// </summary>
        public TagInfoApiService(IServiceProvider provider)
            : base(provider)
        {
        }

        /// <summary>
        /// 获取或设置 RTDB的httpservice
        /// </summary>
        protected RtdbHttpService rtdbHttp => ServiceProvider.GetService<RtdbHttpService>();

        /// <summary>
        /// 获取 或设置 缓存服务
        /// </summary>
        protected IDistributedCache cache => ServiceProvider.GetService<IDistributedCache>();

        /// <summary>
        /// 获取或设置 基础组织机构仓储
        /// </summary>
        protected IRepository<Organization, string> orgRepository => ServiceProvider.GetService<IRepository<Organization, string>>();

        /// <summary>
        /// 获取或设置 组织机构和标签前缀关系表仓储
        /// </summary>
        protected IRepository<HT_BASE_ORGANIZATION_FLOWCHART, string> orgFlowChartRepository => ServiceProvider.GetService<IRepository<HT_BASE_ORGANIZATION_FLOWCHART, string>>();


        /// <summary>
        /// 查询位号列表
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        [HttpPost]
        [Description("查询位号列表")]
        public async Task<PageData<TagPropertyExtention>> GetTagList(PageRequest request)
        {
            // Page index and size must be positive, and the size may be at most 1000 (inclusive).
            // ImportRtdbByFilter does not apply this upper bound.
            Check.NotNull(request, nameof(request));
            Check.GreaterThan(request.PageCondition.PageIndex, "pageIndex", 0);
            Check.GreaterThan(request.PageCondition.PageSize, "pageSize", 0);
            Check.LessThan(request.PageCondition.PageSize, "pageSize", 1000, true);
            int nPageIndex = request.PageCondition.PageIndex;
            int nPageSize = request.PageCondition.PageSize;

            // When no OrgCode rule is present, orgCode is null and getFilterWithOrgPrefix rejects
            // it. A missing NAME or ServerName rule becomes an empty string.
            string orgCode = request.FilterGroup.Rules.FirstOrDefault(p => p.Field == "OrgCode")?.Value.ToString();
            string filter = request.FilterGroup.Rules.FirstOrDefault(p => p.Field == "NAME")?.Value.ToString() ?? "";
            string serverName = request.FilterGroup.Rules.FirstOrDefault(p => p.Field == "ServerName")?.Value.ToString() ?? "";

            string rtdbFilter = getFilterWithOrgPrefix(orgCode, filter);
            // The key is built from the raw NAME filter rather than the expanded RTDB filter, so
            // any page of the same query shares one cached total.
            string cacheKey = $"HT:BaseModel:TagInfo:" + $"RtdbQueryCount:{orgCode}:{serverName}:{filter}";

            JalleLor.Framework.Extensions.Data.AjaxResult<List<TagProperty>> tagr;
            // With a cached total, only the page is fetched and the cheaper call without counting
            // is used. The cached total then replaces whatever Total the call reports.
            var data = cache.GetString(cacheKey);
            if (data != null)
            {
                var count = data.FromJsonString<int>();
                tagr = await rtdbHttp.GetTagPropertyListByPage(rtdbFilter, nPageIndex, nPageSize, serverName);
                if (tagr.IsError)
                {
                    Logger.LogError(tagr.Message);
                    throw new OsharpException("请求数据错误");
                }
                tagr.Total = count;
            }
            else
            {
                tagr = await rtdbHttp.GetTagPropertyListByPageAndCount(rtdbFilter, nPageIndex, nPageSize, serverName);
                if (tagr.IsError)
                {
                    Logger.LogError(tagr.Message);
                    throw new OsharpException("请求数据错误");
                }
                // Data came back but no count did. The total is then set to ten pages' worth (for
                // example, page size 20 gives 200) and is not cached, so the next request asks for
                // the count again.
                if (tagr.Data.Count > 0 && tagr.Total == 0)
                {
                    tagr.Total = 10 * nPageSize;
                }
                else
                {
                    // Any other count, including 0 for an empty result, is cached as text. The
                    // sliding expiry of 60 seconds is renewed each time the key is read.
                    cache.SetString(cacheKey, tagr.Total.ToString(), new DistributedCacheEntryOptions
                    {
                        SlidingExpiration = TimeSpan.FromSeconds(60),
                    });
                }
            }
            // Drops everything up to the first ':' so that names match the stored form. If a name
            // has no ':', IndexOf gives -1, +1 gives 0, and the whole name is kept.
            var tagNames = tagr.Data.Select(t => t.NAME.Substring(t.NAME.IndexOf(":") + 1));

            // Tags already in the master table (stored without a server prefix before ':') are
            // marked checked and disabled, so the UI cannot import them again.
            var existNames = Repository.QueryAsNoTracking().Where(p => tagNames.Contains(p.TAGINFO_NAME)).Select(p => p.TAGINFO_NAME).ToList();

            return new PageData<TagPropertyExtention>(tagr.Data.Select(t =>
            {
                TagPropertyExtention tpe = t.MapTo<TagPropertyExtention>();
                if (existNames.Contains(tpe.NAME.Substring(tpe.NAME.IndexOf(":") + 1)))
                {
                    tpe.@checked = true;
                    tpe.disabled = true;
                }
                return tpe;
            }).ToList(), tagr.Total);
        }

        /// <summary>
        /// 导入RTDB位号
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        [HttpPost]
        [ModuleInfo]
        [Description("导入RTDB位号")]
        [UnitOfWork]
        [DependOnFunction(nameof(ImportRtdbAll))]
        [DependOnFunction(nameof(ImportRtdbByFilter))]
        [DependOnFunction(nameof(GetTagList))]
        public async Task<AjaxResult> ImportRtdb(ImportRtdbTagDto dto)
        {
            Check.NotNull(dto, nameof(dto));
            Check.NotNull(dto.Tags, nameof(dto.Tags));
            Check.NotNullOrEmpty(dto.OrgCode, nameof(dto.OrgCode));

            // Builds one entity per RTDB tag, with the name stripped of any prefix before ':' in
            // the same way GetTagList strips it.
            var tagInfos = dto.Tags.Select(tag =>
            {
                string tagName = tag.NAME;
                if (tag.NAME.Contains(":"))
                {
                    tagName = tag.NAME.Substring(tag.NAME.IndexOf(":") + 1);
                }
                HT_BASE_TAGINFO tagInfo = new HT_BASE_TAGINFO();

                tagInfo.ORG_CODE = dto.OrgCode;
                // SERVER_NAME and PARENT_TAGNAME default to "" because the VALUE_TYPE checks below
                // call ToUpper on them.
                tagInfo.SERVER_NAME = tag.SERVERNAME ?? "";
                tagInfo.TAGINFO_NAME = tagName;
                tagInfo.TAG_TYPE = "1";
                tagInfo.TAGINFO_DESC = tag.DESCRIPTION;
                tagInfo.PARENT_TAGNAME = tag.PARENT_TAGNAME ?? "";
                tagInfo.TAGINFO_UNIT = tag.ENG_UNITS;
                // The display range (GRAPH_*) goes to HIGH_LIMIT/LOW_LIMIT, while the alarm limits
                // go to the extreme fields.
                tagInfo.HIGH_LIMIT = tag.GRAPH_MAXIMUM.CastToDecimal();
                tagInfo.LOW_LIMIT = tag.GRAPH_MINIMUM.CastToDecimal();
                tagInfo.TAGINFO_HIGHEXTREME = tag.HIGH_LIMIT.CastToDecimal();
                tagInfo.TAGINFO_LOWEXTREME = tag.LOW_LIMIT.CastToDecimal();
                tagInfo.TAGINFO_LOWEREXTREME = tag.LOW_LOW_LIMIT.CastToDecimal();
                tagInfo.TAGINFO_HIGHEREXTREME = tag.HIGH_HIGH_LIMIT.CastToDecimal();
                tagInfo.SRC_COLLECTOR = tag.SRC_COLLECTOR;
                tagInfo.COLLECT_FREQUENCY = tag.SRC_SCANSECS.CastToDecimal();
                tagInfo.SRC_TAGTYPE = tag.SRC_TAGNAME;
                tagInfo.SRC_SYSTEM = tag.SRC_TAGNAME;
                // For servers whose name starts with PHD (any case), VALUE_TYPE comes from
                // DEVICE_TABLE: E, US or C give "2", anything else gives "0". For other servers it
                // comes from the parent tag name: TEXT gives "2", DISCRETE gives "1", otherwise
                // "0". TEXT is checked before DISCRETE.
                if (tagInfo.SERVER_NAME.ToUpper().StartsWith("PHD"))
                {
                    if (tag.DEVICE_TABLE == "E" || tag.DEVICE_TABLE == "US" || tag.DEVICE_TABLE == "C")
                    {
                        tagInfo.VALUE_TYPE = "2";
                    }
                    else
                    {
                        tagInfo.VALUE_TYPE = "0";
                    }
                }
                else if (tagInfo.PARENT_TAGNAME.ToUpper().Contains("TEXT"))
                {
                    tagInfo.VALUE_TYPE = "2";
                }
                else if (tagInfo.PARENT_TAGNAME.ToUpper().Contains("DISCRETE"))
                {
                    tagInfo.VALUE_TYPE = "1";
                }
                else
                {
                    tagInfo.VALUE_TYPE = "0";
                }
                return tagInfo;
            }).ToArray();

            Expression<Func<HT_BASE_TAGINFO, bool>> filter = null;
            // Splits the names into chunks of 1000 and ORs one Contains predicate per chunk. For
            // example, 2500 tags give chunks of 1000, 1000 and 500, while exactly 1000 tags give
            // one full chunk and one empty one.
            for (int i = 0; i < tagInfos.Count() / 1000 + 1; i++)
            {
                var names = tagInfos.Select(p => p.TAGINFO_NAME).Skip(i * 1000).Take(1000);
                Expression<Func<HT_BASE_TAGINFO, bool>> filter1 = m => names.Contains(m.TAGINFO_NAME);
                filter = filter == null ? filter1 : filter.Or(filter1);
            }
            // Reads which of these names already exist in the table.
            var exceptNames = Repository.QueryAsNoTracking().Where(filter).Select(p => p.TAGINFO_NAME).ToList();
            // Only names already stored are removed. Two tags with the same name in this batch are
            // both kept.
            tagInfos = tagInfos.Where(p => !exceptNames.Contains(p.TAGINFO_NAME)).ToArray();

            // InsertAsync's return value is reported to the caller as the number of rows imported.
            var num = await Repository.InsertAsync(tagInfos);
            return new AjaxResult($"导入{num}条数据成功！");
        }

        /// <summary>
        /// 通过条件导入RTDB位号
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        [HttpPost]
        [UnitOfWork]
        [Description("通过条件导入RTDB位号")]
        public async Task<AjaxResult> ImportRtdbByFilter(PageRequest request)
        {
            // Only the single requested page is fetched and imported, and its page size has no
            // upper limit here.
            Check.NotNull(request, nameof(request));
            Check.GreaterThan(request.PageCondition.PageIndex, "pageIndex", 0);
            Check.GreaterThan(request.PageCondition.PageSize, "pageSize", 0);

            string orgCode = request.FilterGroup.Rules.FirstOrDefault(p => p.Field == "OrgCode")?.Value.ToString();
            string filter = request.FilterGroup.Rules.FirstOrDefault(p => p.Field == "NAME")?.Value.ToString() ?? "";
            string serverName = request.FilterGroup.Rules.FirstOrDefault(p => p.Field == "ServerName")?.Value.ToString() ?? "";

            // The prefixed RTDB filter replaces the raw name filter, while orgCode and serverName
            // are passed on to ImportRtdb unchanged.
            filter = getFilterWithOrgPrefix(orgCode, filter);

            var tagr = await rtdbHttp.GetTagPropertyListByPage(filter, request.PageCondition.PageIndex, request.PageCondition.PageSize, serverName);
            if (tagr.IsError)
            {
                Logger.LogError(tagr.Message);
                throw new OsharpException("请求数据错误");
            }

            // Runs within this method's unit of work, so an RTDB error above throws before
            // anything is inserted.
            return await ImportRtdb(new ImportRtdbTagDto { OrgCode = orgCode, ServerName = serverName, Tags = tagr.Data });
        }

        /// <summary>
        /// 导入所有RTDB位号
        /// </summary>
        /// <param name="OrgCode">组织机构编码</param>
        /// <param name="Filter">过滤条件</param>
        /// <param name="ServerName">RTDB服务器名称</param>
        /// <returns></returns>
        [HttpPost]
        [UnitOfWork]
        [Description("导入所有RTDB位号")]
        public async Task<AjaxResult> ImportRtdbAll(string OrgCode, string Filter = "", string ServerName = "")
        {
            // The org prefix filter is built once and reused for every page request.
            Filter = getFilterWithOrgPrefix(OrgCode, Filter);

            // Fetches pages of 200 starting at page 1 until the RTDB returns an empty page, so at
            // least one request is always made. All tags are held in memory before a single
            // import.
            var nPageIndex = 1;
            var nPageSize = 200;
            List<TagProperty> result = new List<TagProperty>();
            List<TagProperty> page;
            do
            {
                // The post-increment sends the current index and advances it for the next loop.
                var tagr = await rtdbHttp.GetTagPropertyListByPage(Filter, nPageIndex++, nPageSize, ServerName);
                if (tagr.IsError)
                {
                    Logger.LogError(tagr.Message);
                    throw new OsharpException("请求数据错误");
                }
                page = tagr.Data;
                result.AddRange(page);
            } while (page.Count > 0);

            return await ImportRtdb(new ImportRtdbTagDto
            {
                OrgCode = OrgCode,
                ServerName = ServerName,
                Tags = result
            });
        }

        /// <summary>
        /// Returns an RTDB "name like" expression that ORs one clause per tag prefix of an active
        /// organization (Stop_Flag 0), doubling single quotes in the filter.
        /// </summary>
        private string getFilterWithOrgPrefix(string orgCode, string filter)
        {
            Check.NotNullOrEmpty(orgCode, nameof(orgCode));

            // A left join of the organization onto its prefix rows, so an organization with no
            // prefix rows still yields one row with a null prefix.
            var orgAndPrefix = orgRepository.QueryAsNoTracking().Where(o => o.OrgCode == orgCode && o.Stop_Flag == 0)
                  .GroupJoin(orgFlowChartRepository.QueryAsNoTracking(),
                   o => o.Id, of => of.ORG_ID, (o, of) => new { o, of })
                  .SelectMany(p => p.of.DefaultIfEmpty(), (r, orgf) => new { r.o.OrgCode, orgf.ORG_TAGPREFIX })
                  .ToList();
            // An unknown or stopped organization code produces an error instead of an unrestricted
            // filter.
            if (orgAndPrefix == null || orgAndPrefix.Count == 0)
            {
                Logger.LogError($"获取不到组织机构编码为{orgCode}的数据");
                throw new OsharpException("请求数据错误");
            }
            // Only the first joined row is used. Its value may be a comma-separated list of
            // prefixes, and null becomes "".
            var prefix = orgAndPrefix.FirstOrDefault()?.ORG_TAGPREFIX ?? "";

            // Example: prefixes "A1,B2" with filter "A1FIC" give "name like 'A1%FIC%' or name like
            // 'B2%A1FIC%'". An empty prefix gives the single clause "name like '%A1FIC%'".
            return string.Join(" or ", prefix.Split(",").Select(p =>
            {
                // When the filter already begins with this prefix, the prefix is cut from the
                // filter so it is not matched twice.
                if (!string.IsNullOrEmpty(filter) && filter.StartsWith(p))
                {
                    return $"name like '{p}%{filter.Substring(p.Length).Replace("'", "''")}%'";
                }
                return $"name like '{p}%{filter?.Replace("'", "''")}%'";
            }));
        }
    }

}
