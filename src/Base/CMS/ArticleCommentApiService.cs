/*
 * Exposes comment management actions on top of the generic base service: bulk approval, a joined
 * paged list, and creation with an approval default. UpdateStatus and Create write through the
 * base Repository. Read_InnerJoin combines comments with users and articles. Create reads one
 * data-field setting before inserting. The extra repositories are resolved from the service
 * provider on each access rather than stored.
 */
using JalleLor.CMS.Entities;
using JalleLor.CMS.Dtos;

using OSharp.Data;
using OSharp.Entity;
using OSharp.Filter;
using OSharp.AspNetCore;
using OSharp.AspNetCore.UI;
using OSharp.AspNetCore.Mvc.Filters;
using OSharp.Authorization;
using OSharp.Authorization.Modules;
using Microsoft.AspNetCore.Mvc;


using System;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.ComponentModel;
using Microsoft.Extensions.DependencyInjection;


using JalleLor.Identity.Entities;
using JalleLor.Core;
using JalleLor.DataFiled.Entities;

namespace JalleLor.Application.Base.CMS
{
    /// <summary>
    /// 基础管理-评论管理业务服务
    /// </summary>
    [ModuleInfo(Position = "CMS", PositionName = "CMS管理模块")]
    [Description("基础管理-评论管理")]
    public class ArticleCommentApiService : BaseApiService<HT_CMS_ARTICLE_COMMENT, HT_CMS_ARTICLE_COMMENTInputDto, HT_CMS_ARTICLE_COMMENTOutputDto, int>
    {
    /// <summary>
    /// 初始化一个<see cref="ArticleCommentApiService"/>类型的新实例
    /// </summary>
    /// <param name="provider"></param>
    public ArticleCommentApiService(IServiceProvider provider)
    : base(provider)
    {
    }
#region Service
        /// <summary>
        /// Each access calls GetService again, so every use of these properties resolves from the
        /// current provider.
        /// </summary>
        protected IRepository<User,int> UserRepository => ServiceProvider.GetService<IRepository<User,int>>();
        protected IRepository<HT_CMS_ARTICLE_LIST,int> HT_CMS_ARTICLE_LISTRepository => ServiceProvider.GetService<IRepository<HT_CMS_ARTICLE_LIST,int>>();
        protected IRepository<SYS_DATAFIELD,string> SYS_DATAFIELDRepository => ServiceProvider.GetService<IRepository<SYS_DATAFIELD,string>>();
#endregion

#region 批量更新审核状态
        /// <summary>
        /// 批量更新审核状态
        /// </summary>
        /// <param name="dtos">输入DTO对象</param>
        /// <returns>业务操作result</returns>
        [HttpPost]
        [ModuleInfo]
        [DependOnFunction("Read")]
        [ServiceFilter(typeof(UnitOfWorkAttribute))]
        [Description("批量更新审核状态")]
        public virtual async Task<AjaxResult> UpdateStatus(HT_CMS_ARTICLE_COMMENTInputDto[] dtos)
        {
            Check.NotNull(dtos, nameof(dtos));
            // For each incoming DTO paired with its stored entity, the delegate sets approval and
            // ignores the DTO's own APPROVE_FLAG. Approving three comments therefore sets all
            // three flags to 1.
            return (await Repository.UpdateAsync(dtos, null, (dto, entity) =>
            {
                    entity.APPROVE_FLAG = 1;
            return Task.FromResult(entity);
            })).ToAjaxResult();
        }
#endregion

#region 读取评论管理列表信息(InnerJoin)
        /// <summary>
        /// 读取评论管理列表信息
        /// </summary>
        /// <param name="request">评论管理查询请求</param>
        /// <returns>评论管理分页列表信息</returns>
        [HttpPost]
        [ModuleInfo]
        [LoggedIn]
        [Description("读取评论管理列表信息(InnerJoin)")]
        public PageData<HT_CMS_ARTICLE_COMMENTOutputDto> Read_InnerJoin(PageRequest request)
        {
            // CheckPageRequest normalizes the request before its filter group and page condition
            // are used.
            CheckPageRequest(ref request);
            // The expression is built here but only applied in the ToPage call, to the joined rows
            // rather than to the raw table.
            Expression<Func<HT_CMS_ARTICLE_COMMENT, bool>> exp = FilterService.GetExpression<HT_CMS_ARTICLE_COMMENT>(request.FilterGroup);
            var query = Repository.QueryAsNoTracking();
            var queryUser = UserRepository.QueryAsNoTracking();
            var queryHT_CMS_ARTICLE_LIST = HT_CMS_ARTICLE_LISTRepository.QueryAsNoTracking();
            // This is an inner join on creator id, so comments whose CreatedId has no matching
            // user detail are dropped. In the output, COM_IP carries the user's HeadImg and
            // CreatedUser carries the user's NickName.
            var query2 = query.Join(queryUser, a => a.CreatedId, u => u.UserDetail.UserId, (a, u) => new HT_CMS_ARTICLE_COMMENT
            {
                  Id = a.Id
                ,COM_CAPTION = a.COM_CAPTION
                ,COM_CODE = a.COM_CODE
                ,COM_DESC = a.COM_DESC
                ,COM_ART_ID = a.COM_ART_ID
                ,COM_IP = u.HeadImg
                ,COM_STATUS = a.COM_STATUS
                ,APPROVE_FLAG = a.APPROVE_FLAG
                ,APPROVE_USER = a.APPROVE_USER
                ,APPROVE_NOTE = a.APPROVE_NOTE
                ,Stop_Flag = a.Stop_Flag
                ,REMARK = a.REMARK
                ,LastUpdatedUser = a.LastUpdatedUser
                ,EDIT_DATE = a.EDIT_DATE
                ,CREATE_DATE = a.CREATE_DATE
                ,CreatedUser = u.NickName
                ,CreatedId = a.CreatedId
                ,CreatedTime = a.CreatedTime
                ,LastUpdaterId = a.LastUpdaterId
                ,LastUpdatedTime = a.LastUpdatedTime
                });
            // This second inner join drops comments whose COM_ART_ID matches no article.
            // APPROVE_NOTE is filled with the article's ART_TITLE, and all other fields pass
            // through from the first join.
            var query4 = query2.Join(queryHT_CMS_ARTICLE_LIST, a => a.COM_ART_ID, u => u.Id, (a, u) => new HT_CMS_ARTICLE_COMMENT
            {
                  Id = a.Id
                ,COM_CAPTION = a.COM_CAPTION
                ,COM_CODE = a.COM_CODE
                ,COM_DESC = a.COM_DESC
                ,COM_ART_ID = a.COM_ART_ID
                ,COM_IP = a.COM_IP
                ,COM_STATUS = a.COM_STATUS
                ,APPROVE_FLAG = a.APPROVE_FLAG
                ,APPROVE_USER = a.APPROVE_USER
                ,APPROVE_NOTE = u.ART_TITLE
                ,Stop_Flag = a.Stop_Flag
                ,REMARK = a.REMARK
                ,LastUpdatedUser = a.LastUpdatedUser
                ,EDIT_DATE = a.EDIT_DATE
                ,CREATE_DATE = a.CREATE_DATE
                ,CreatedUser = a.CreatedUser
                ,CreatedId = a.CreatedId
                ,CreatedTime = a.CreatedTime
                ,LastUpdaterId = a.LastUpdaterId
                ,LastUpdatedTime = a.LastUpdatedTime
                });
            // ToList loads every joined row before filtering and paging run in memory. Filters
            // therefore see the substituted values, so a filter on COM_IP tests HeadImg.
            return query4.ToList().AsQueryable().ToPage<HT_CMS_ARTICLE_COMMENT, HT_CMS_ARTICLE_COMMENTOutputDto>(exp, request.PageCondition).ToPageData();
        }
#endregion

#region 新增评论管理信息
        /// <summary>
        /// 新增评论管理信息
        /// </summary>
        /// <param name="dtos">评论管理输入DTO</param>
        /// <returns>业务操作结果</returns>
        [HttpPost]
        [ModuleInfo]
        [LoggedIn]
        [DependOnFunction("Read")]
        [ServiceFilter(typeof(UnitOfWorkAttribute))]
        [Description("新增评论管理信息")]
        public override async Task<AjaxResult> Create(HT_CMS_ARTICLE_COMMENTInputDto[] dtos)
        {
            // The code match ignores case, so a field stored as "APPROVE_COMMENT" is also found.
            var paramResult = SYS_DATAFIELDRepository.QueryAsNoTracking(a => a.F_CODE.ToLower() == "approve_comment");
            // Auto-approval needs at least one matching field whose first value reads "false" in
            // any case. With no such field, or with a value such as "true", comments stay
            // unapproved.
            bool autoApprove = paramResult.Count() >= 1 && paramResult.First().F_CURRENT_VALUE.ToLower() == "false";
            foreach (var dto in dtos)
            {
                // When approval is off every new comment gets flag 1; otherwise the default value
                // for APPROVE_FLAG's type is set, whatever the caller sent.
                if (autoApprove)
                    dto.APPROVE_FLAG = 1;
                else
                    dto.APPROVE_FLAG = default;
            }
            // Creation goes straight to InsertAsync with the adjusted DTOs, and the operation
            // result is wrapped as an AjaxResult.
            return (await Repository.InsertAsync(dtos)).ToAjaxResult();
        }
#endregion
    }
}
