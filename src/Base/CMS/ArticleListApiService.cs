/*
 * Serves the CMS article endpoints: paged and unpaged article listings, batch status changes,
 * creation with optional automatic approval, and click counting. Listings join each article to its
 * creator user and its column class, so returned records carry the column's CLASS_DESC as
 * ART_CLOUMN_NAME and the creator's HeadImg as ART_TITLE_PIC. ReadUserArticle narrows a request to
 * visible, approved articles with topped ones first and then reuses Read. selectArtByCol builds a
 * similar filter itself, expands the chosen columns to their direct children and returns an
 * unpaged list. Repositories other than the base one are fetched from the service provider on each
 * access.
 */
using JalleLor.CMS.Dtos;
using JalleLor.CMS.Entities;
using JalleLor.Core;
using JalleLor.Core.Extensions;
using JalleLor.DataFiled.Entities;
using JalleLor.Identity.Entities;

using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using OSharp.AspNetCore.Mvc;
using OSharp.AspNetCore.Mvc.Filters;
using OSharp.AspNetCore.UI;
using OSharp.Authorization;
using OSharp.Authorization.Modules;
using OSharp.Data;
using OSharp.Entity;
using OSharp.Filter;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace JalleLor.Application.Base.CMS
{
    /// <summary>
    /// Article management API. Members not declared here, such as Repository, FilterService,
    /// CheckPageRequest and Update, come from the generic base class.
    /// </summary>
    [ModuleInfo(Position = "CMS", PositionName = "CMS管理模块")]
    [Description("基础管理-文章管理")]
    public class ArticleListApiService : BaseApiService<HT_CMS_ARTICLE_LIST, HT_CMS_ARTICLE_LISTInputDto, HT_CMS_ARTICLE_LISTOutputDto, int>
    {
        public ArticleListApiService(IServiceProvider provider) : base(provider)
        {
        }
        /// <summary>
        /// Each of these three properties asks the service provider again on every read rather than
        /// holding the instance in a field.
        /// </summary>
        protected IRepository<User, int> UserRepository => ServiceProvider.GetService<IRepository<User, int>>();
        protected IRepository<HT_CMS_ARTICLE_CLASS, int> HT_CMS_ARTICLE_CLASSRepository => ServiceProvider.GetService<IRepository<HT_CMS_ARTICLE_CLASS, int>>();
        protected IRepository<SYS_DATAFIELD, string> SYS_DATAFIELDRepository => ServiceProvider.GetService<IRepository<SYS_DATAFIELD, string>>();
        /// <summary>
        /// 读取用户文章列表
        /// </summary>
        [HttpPost]
        [ModuleInfo]
        [LoggedIn]
        [PollingMethod]
        [DependOnFunction("Read", Controller = "ArticleComment")]
        [Description("读取用户文章列表")]
        public virtual PageData<HT_CMS_ARTICLE_LISTOutputDto> ReadUserArticle(PageRequest request)
        {
            CheckPageRequest(ref request);
            // Default filters are added only when the caller has no rule on the same field, so a
            // request that already filters Stop_Flag or APPROVE_FLAG keeps its own value; an
            // explicit APPROVE_FLAG false rule still lists unapproved articles.
            if (!request.FilterGroup.Rules.Any(p => p.Field == "Stop_Flag"))
            {
                request.FilterGroup.Rules.Add(new FilterRule("Stop_Flag", false));
            }
            if (!request.FilterGroup.Rules.Any(p => p.Field == "APPROVE_FLAG"))
            {
                request.FilterGroup.Rules.Add(new FilterRule("APPROVE_FLAG", true));
            }
            // Topping becomes the first sort key and the caller's sorts follow as tie-breakers:
            // sorts [CREATE_DATE desc] become [ART_TOPPING_FLAG desc, CREATE_DATE desc]. If the
            // caller already sorts by ART_TOPPING_FLAG anywhere, the order is left untouched.
            if (!request.PageCondition.SortConditions.Any(p => p.SortField == "ART_TOPPING_FLAG"))
            {
                List<SortCondition> list = new List<SortCondition>();
                list.Add(new SortCondition("ART_TOPPING_FLAG", global::System.ComponentModel.ListSortDirection.Descending));
                list.AddRange(request.PageCondition.SortConditions);
                request.PageCondition.SortConditions = list.ToArray();
            }

            // Read is virtual and overridden below, so this call goes through the user and column
            // joins and the request checks done there.
            return Read(request);
        }
        /// <summary>
        /// 更改文章状态
        /// </summary>
        [HttpPost]
        [ModuleInfo]
        [DependOnFunction("Read")]
        [ServiceFilter(typeof(UnitOfWorkAttribute))]
        [Description("更新文章审核或禁用状态")]
        public virtual async Task<AjaxResult> UpdateStatus(ChangeArticleStatusInputDto dto)
        {
            // Only the array is checked; dto.action is switched on exactly as given, so matching
            // is case-sensitive.
            Check.NotNull(dto.dtos, nameof(dto.dtos));

            string action = dto.action;
            switch (action)
            {
                // The approver is the user whose UserName equals the current identity name; their
                // NickName and the current local time are stamped on every item.
                case "approve":
                    User user = UserRepository.GetFirst(a => a.UserName == ServiceProvider.GetCurrentUser().Identity.Name);
                    for (int i = 0; i < dto.dtos.Length; i++)
                    {
                        dto.dtos[i].APPROVE_FLAG = 1;
                        dto.dtos[i].APPROVE_USER = user.NickName;
                        dto.dtos[i].APPROVE_TIME = DateTime.Now;
                    }
                    break;
                case "forbid":
                    for (int i = 0; i < dto.dtos.Length; i++)
                    {
                        dto.dtos[i].Stop_Flag = 1;
                    }
                    break;
                case "unforbid":
                    for (int i = 0; i < dto.dtos.Length; i++)
                    {
                        dto.dtos[i].Stop_Flag = 0;
                    }
                    break;
                case "top":
                    for (int i = 0; i < dto.dtos.Length; i++)
                    {
                        dto.dtos[i].ART_TOPPING_FLAG = 1;
                    }
                    break;
                case "untop":
                    for (int i = 0; i < dto.dtos.Length; i++)
                    {
                        dto.dtos[i].ART_TOPPING_FLAG = 0;
                    }
                    break;
                // An unrecognised action changes no flag, but the items are still passed to Update
                // below with their fields as the client sent them.
                default:
                    break;
            }

            return await Update(dto.dtos);
        }

        [HttpPost]
        [ModuleInfo]
        [LoggedIn]
        [DependOnFunction("Read")]
        [ServiceFilter(typeof(UnitOfWorkAttribute))]
        [Description("根据栏目id查询栏目下的文章（多栏目id）")]
        public AjaxResult selectArtByCol(ArticleInputDTO[] input)
        {
            Check.NotNull(input, nameof(input));

            // A fresh request is used, so no filter, sort or paging comes from the client; only
            // the column selection in input shapes the result.
            PageRequest request = new PageRequest();
            CheckPageRequest(ref request);
            // The visibility rules go into a nested group combined with And, which is attached to
            // the request's root group further down.
            FilterGroup filterGroup = new FilterGroup();
            filterGroup.AddRule(new FilterRule("Stop_Flag", false));
            filterGroup.AddRule(new FilterRule("APPROVE_FLAG", true));
            filterGroup.Operate = FilterOperate.And;

            if (!request.PageCondition.SortConditions.Any(p => p.SortField == "ART_TOPPING_FLAG"))
            {
                List<SortCondition> list = new List<SortCondition>();
                list.Add(new SortCondition("ART_TOPPING_FLAG", global::System.ComponentModel.ListSortDirection.Descending));
                list.AddRange(request.PageCondition.SortConditions);
                request.PageCondition.SortConditions = list.ToArray();
            }

            request.FilterGroup.Groups.Add(filterGroup);
            var filter = FilterService.GetExpression<HT_CMS_ARTICLE_LIST>(request.FilterGroup);
            List<int> ids = new List<int>();
            // Each entry with value true adds its own key and the ids of its direct child classes
            // that are not deleted; grandchildren are not reached. Example: entries {key 5, value
            // true} and {key 7, value false}, where class 5 has children 8 and 9, give ids [8, 9,
            // 5], and 7 is ignored.
            for (int i = 0; i < input.Length; i++)
            {
                if (input[i].value)
                {
                    HT_CMS_ARTICLE_CLASS[] colList = HT_CMS_ARTICLE_CLASSRepository.QueryAsNoTracking(a => a.CLASS_PID == input[i].key && a.DeletedTime == null).ToArray();
                    for (int j = 0; j < colList.Length; j++)
                    {
                        ids.Add(colList[j].Id);
                    }
                    ids.Add(input[i].key);
                }
            }
            
            
            // Distinct drops a column that was picked both directly and as the child of another
            // picked column.
            int[] classIds = ids.Distinct().ToArray();
            Expression<Func<HT_CMS_ARTICLE_LIST, bool>> filter2 = null;
            // When no entry is selected, filter2 stays null and is passed to QueryAsNoTracking as
            // is.
            if (classIds.Length>0)
            {
                filter2 = (a => classIds.Contains(a.ART_CLOUMN_ID));
            }
            // The column filter is applied first, then the visibility filter and the topping-first
            // sort taken from the request.
            var query = Repository.QueryAsNoTracking(filter2).Where(filter, request.PageCondition.SortConditions);

            // Both Join calls are inner joins, so an article whose CreatedId matches no user or
            // whose ART_CLOUMN_ID matches no class is left out. Unlike Read, this projection does
            // not copy Show_Order or Memo_Text.
            var query2 = UserRepository.QueryAsNoTracking().Join(query, u => u.Id, a => a.CreatedId, (u, a) => new { u, a })
                .Join(HT_CMS_ARTICLE_CLASSRepository.QueryAsNoTracking(), p => p.a.ART_CLOUMN_ID, c => c.Id, (p, c) => new HT_CMS_ARTICLE_LIST
                {
                    Id = p.a.Id, ART_CODE = p.a.ART_CODE, ART_TITLE = p.a.ART_TITLE,
                    ART_SUBTITLE = p.a.ART_SUBTITLE, ART_TOPPING_FLAG = p.a.ART_TOPPING_FLAG, 
                    ART_TITLE_COLOR = p.a.ART_TITLE_COLOR, ART_TITLE_ITALIC_FLAG = p.a.ART_TITLE_ITALIC_FLAG, 
                    ART_TITLE_BOLD_FLAG = p.a.ART_TITLE_BOLD_FLAG, ART_DESC = p.a.ART_DESC, 
                    ART_CLOUMN_ID = p.a.ART_CLOUMN_ID, ART_CLOUMN_NAME = c.CLASS_DESC
                    , ART_PIC_FLAG = p.a.ART_PIC_FLAG, ART_TITLE_PIC = p.u.HeadImg, ART_TAGS = p.a.ART_TAGS, ART_SRC = p.a.ART_SRC, 
                    ART_ATTACHMENT= p.a.ART_ATTACHMENT, ART_CONTENT = p.a.ART_CONTENT, ART_CLICK_NUM = p.a.ART_CLICK_NUM,
                    ART_STAR_NUM = p.a.ART_STAR_NUM, ART_STATUS = p.a.ART_STATUS, Stop_Flag = p.a.Stop_Flag, APPROVE_FLAG = p.a.APPROVE_FLAG,
                    APPROVE_TIME = p.a.APPROVE_TIME, APPROVE_USER = p.a.APPROVE_USER, APPROVE_NOTE = p.a.APPROVE_NOTE, 
                    REMARK = p.a.REMARK, EDIT_DATE = p.a.EDIT_DATE, LastUpdatedUser = p.a.LastUpdatedUser, CreatedUser = p.a.CreatedUser,
                    CREATE_DATE = p.a.CREATE_DATE, CreatedId = p.a.CreatedId, CreatedTime = p.a.CreatedTime, 
                    LastUpdaterId = p.a.LastUpdaterId, LastUpdatedTime = p.a.LastUpdatedTime,
                });

            // The whole matching list is returned without paging, wrapped in a success result.
            return new OperationResult(OperationResultType.Success, "查询完成！", query2.ToOutput<HT_CMS_ARTICLE_LIST, HT_CMS_ARTICLE_LISTOutputDto>().ToList()).ToAjaxResult(true);
        }

        /// <summary>
        /// 读取文章管理列表
        /// </summary>
        /// <param name="request">包含查询、排序、分页信息的请求数据</param>
        /// <returns>分页过滤后的列表</returns>
        [HttpPost]
        [ModuleInfo]
        [LoggedIn]
        [DependOnFunction("Read", Controller = "ArticleComment")]
        [Description("读取文章管理列表信息")]
        public override PageData<HT_CMS_ARTICLE_LISTOutputDto> Read(PageRequest request)
        {
            this.CheckPageRequest(ref request, true);
            this.CheckRequestForMine(ref request);

            // The expression is applied to the joined projection rather than the raw table, so
            // rules on ART_CLOUMN_NAME or ART_TITLE_PIC match the column description and creator
            // head image filled in by the join.
            var filterExp = this.FilterService.GetExpression<HT_CMS_ARTICLE_LIST>(request.FilterGroup);
            var query = this.Repository.QueryAsNoTracking();
            // Same inner joins as selectArtByCol: articles without a matching creator or column
            // class are not listed.
            var query2 = UserRepository.QueryAsNoTracking().Join(query, u => u.Id, a => a.CreatedId, (u, au) => new { au, u })
                .Join(HT_CMS_ARTICLE_CLASSRepository.QueryAsNoTracking(), p => p.au.ART_CLOUMN_ID, c => c.Id, (p, c) => new HT_CMS_ARTICLE_LIST { Id = p.au.Id, ART_CODE = p.au.ART_CODE, ART_TITLE = p.au.ART_TITLE,
                    ART_SUBTITLE = p.au.ART_SUBTITLE, ART_TOPPING_FLAG = p.au.ART_TOPPING_FLAG, ART_TITLE_COLOR = p.au.ART_TITLE_COLOR, ART_TITLE_ITALIC_FLAG = p.au.ART_TITLE_ITALIC_FLAG, 
                    ART_TITLE_BOLD_FLAG = p.au.ART_TITLE_BOLD_FLAG, ART_DESC = p.au.ART_DESC, ART_CLOUMN_ID = p.au.ART_CLOUMN_ID, ART_CLOUMN_NAME = c.CLASS_DESC
                    , ART_PIC_FLAG = p.au.ART_PIC_FLAG, ART_TITLE_PIC = p.u.HeadImg, ART_TAGS = p.au.ART_TAGS, ART_SRC = p.au.ART_SRC, 
                    ART_ATTACHMENT= p.au.ART_ATTACHMENT, ART_CONTENT = p.au.ART_CONTENT, ART_CLICK_NUM = p.au.ART_CLICK_NUM, ART_STAR_NUM = p.au.ART_STAR_NUM, 
                    ART_STATUS = p.au.ART_STATUS, Stop_Flag = p.au.Stop_Flag, APPROVE_FLAG = p.au.APPROVE_FLAG, APPROVE_TIME = p.au.APPROVE_TIME, APPROVE_USER = p.au.APPROVE_USER, APPROVE_NOTE = p.au.APPROVE_NOTE,
                    REMARK = p.au.REMARK, EDIT_DATE = p.au.EDIT_DATE, LastUpdatedUser = p.au.LastUpdatedUser, CreatedUser = p.au.CreatedUser, CREATE_DATE = p.au.CREATE_DATE, CreatedId = p.au.CreatedId, CreatedTime = p.au.CreatedTime, 
                    LastUpdaterId = p.au.LastUpdaterId, LastUpdatedTime = p.au.LastUpdatedTime,Show_Order = p.au.Show_Order, Memo_Text = p.au.Memo_Text});

            // Filtering, sorting and paging are all applied by ToPage on the joined query, which
            // also maps the entities to output DTOs.
            return query2.ToPage<HT_CMS_ARTICLE_LIST, HT_CMS_ARTICLE_LISTOutputDto>(filterExp, request.PageCondition).ToPageData();
        }

        /// <summary>
        /// 新增文章管理
        /// </summary>
        /// <param name="dtos">编辑的数据</param>
        /// <returns>业务操作结果</returns>
        [HttpPost]
        [ModuleInfo]
        [LoggedIn]
        [DependOnFunction("Read")]
        [ServiceFilter(typeof(UnitOfWorkAttribute))]
        [Description("新增文章管理信息")]
        public override async Task<AjaxResult> Create(HT_CMS_ARTICLE_LISTInputDto[] dtos)
        {
            // The system data field whose code matches approve_title in any letter case acts as a
            // switch for whether new articles need review.
            IQueryable<SYS_DATAFIELD> query = SYS_DATAFIELDRepository.QueryAsNoTracking(a => a.F_CODE.ToLower() == "approve_title");
            // Only when such a field exists and its current value is false, in any letter case,
            // are new articles marked approved at once; if the field is missing or holds another
            // value, APPROVE_FLAG stays as submitted. Count and First each run their own query.
            if (query.Count() >= 1 && query.First().F_CURRENT_VALUE.ToLower() == "false")
            {
                foreach (HT_CMS_ARTICLE_LISTInputDto dto in dtos)
                {
                    dto.APPROVE_FLAG = 1;
                }
            }
            // Inserts through the repository directly instead of calling the base Create.
            return (await Repository.InsertAsync(dtos)).ToAjaxResult();
        }
        /// <summary>
        /// 查看文章详实，更新文章点击量
        /// </summary>
        /// <param name="dto">编辑的数据</param>
        /// <returns>业务操作结果</returns>
        [HttpPost]
        [LoggedIn]
        [UnitOfWork]
        [Description("更新点击量")]
        public AjaxResult IncreaseClickNum(HT_CMS_ARTICLE_LISTInputDto dto)
        {
            Check.NotNull(dto, nameof(dto));
            // The article is looked up by Id only; the other fields in dto are not used.
            HT_CMS_ARTICLE_LIST entity = Repository.Get(dto.Id);
            if (entity == null)
            {
                return new OperationResult(OperationResultType.QueryNull, $"编号为“{dto.Id}”的文章信息不存在").ToAjaxResult();
            }
            // Read, add one and write back: a stored count of 41 becomes 42.
            entity.ART_CLICK_NUM = entity.ART_CLICK_NUM + 1;
            Repository.Update(entity);
            return new OperationResult(OperationResultType.Success, "点击量更新成功").ToAjaxResult();
        }

    }
}
