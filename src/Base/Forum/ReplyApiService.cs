/*
 * Serves forum replies: creating, deleting, paged reading and status changes. Create inserts the
 * replies, then for each one refreshes its parent issue through IssueApiService and publishes a
 * system message addressed to the issue creator's email, naming the current user. Delete collects
 * the distinct issue ids of the target replies before removing them, then refreshes each of those
 * issues. Read turns the SearchText, IssueTitle and Status rules into explicit query conditions
 * and removes them from the filter group so the generic filter expression never sees them. The
 * event bus, user manager and issue repository are resolved from the service provider on each
 * access.
 */
using OSharp.AspNetCore.Mvc.Filters;
using OSharp.AspNetCore.UI;
using OSharp.Authorization;
using OSharp.Authorization.Modules;
using OSharp.Data;
using OSharp.Entity;
using OSharp.EventBuses;
using OSharp.Filter;
using OSharp.Identity;

using JalleLor.Core;
using JalleLor.Forum.Dtos;
using JalleLor.Forum.Entities;
using JalleLor.Framework.Message.Data;
using JalleLor.Framework.Message.Events;
using JalleLor.Identity.Entities;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using JalleLor.Forum.Params;
using System;

namespace JalleLor.Application.Base.Forum
{
    /// <summary>
    /// 业务功能服务：回复信息
    /// <para>说明：领域服务，实现特定的领域逻辑，包括业务验证、实体间关系处理，调用仓储实现持久化等</para>
    /// </summary>
    [ModuleInfo(Position = "Forum", PositionName = "论坛模块")]
    [Description("基础管理-回复信息")]
    public class ReplyApiService : BaseApiService<Reply, ReplyInputDto, ReplyOutputDto, int>
    {
        /// <summary>
        /// 初始化一个<see cref="ReplyApiService"/>类型的新实例
        /// </summary>
        public ReplyApiService(IServiceProvider provider, IssueApiService issueApiService)
            : base(provider)
        {
            // Injected so that Create and Delete can refresh an issue's data after its replies
            // change and read issue details for notifications.
            IssueApiService = issueApiService;
        }

        private IssueApiService IssueApiService { get; }

        #region 仓储和服务

        /// <summary>
        /// 获取或设置 事件总线
        /// </summary>
        protected IEventBus eventBus => ServiceProvider.GetService<IEventBus>();

        /// <summary>
        /// 获取或设置 用户管理器
        /// </summary>
        protected UserManager<User> UserManager => ServiceProvider.GetService<UserManager<User>>();

        /// <summary>
        /// 获取或设置 主题仓储接口
        /// </summary>
        protected IRepository<Issue, int> IssueRepository => ServiceProvider.GetService<IRepository<Issue, int>>();

        #endregion

        #region 业务操作

        /// <summary>
        /// 新增回复信息
        /// </summary>
        /// <param name="dtos">新增数据传输对象</param>
        [HttpPost]
        [ModuleInfo]
        [LoggedIn]
        [DependOnFunction("Read")]
        [ServiceFilter(typeof(UnitOfWorkAttribute))]
        [Description("新增回复信息")]
        public override async Task<AjaxResult> Create(ReplyInputDto[] dtos)
        {
            // All DTOs are inserted in one call; the issue refresh and notifications below run
            // only when this insert succeeds.
            OperationResult result = await Repository.InsertAsync(dtos);

            if (result.Succeeded)
            {
                // The current user is looked up once, because every reply in this call comes from
                // the same user; their NickName goes into each message title and body.
                int userId = ServiceProvider.GetCurrentUser().Identity.GetUserId<int>();
                var user = UserManager.Users.FirstOrDefault(u => u.Id == userId);

                foreach (ReplyInputDto item in dtos)
                {
                    // Runs once per reply, so three replies to the same issue refresh that issue
                    // three times.
                    IssueApiService.UpdateIssueAttach(item.IssueId);

                    // The issue supplies the topic title and the creator whose email receives the
                    // message.
                    var issue = await IssueApiService.Get(item.IssueId);
                    // The creator is found by the issue's CreatedId, and their Email becomes the
                    // message address.
                    var issueCreator = UserManager.Users.FirstOrDefault(u => u.Id == issue.CreatedId);
                    //发送回复通知的即时消息
                    eventBus.PublishAsync(new MessageSendEventData()
                    {
                        ForeignId = item.IssueId.ToString(), // 业务数据的外键
                        MessageType = MessageType.System, // 消息类型：系统消息
                        Title = $"[{DateTime.Now:yyyy/MM/dd HH:mm:ss}] {user.NickName} 回复了你的主题 {issue.Title}", // 消息标题
                        Message = $"[即时消息案例][{DateTime.Now:yyyy/MM/dd HH:mm:ss}] {user.NickName} 回复了你的主题 {issue.Title}: {item.Content}", // 消息内容
                        MessageAddress = issueCreator.Email //收信地址：主题创建者的邮箱
                    });
                }
            }
            return result.ToAjaxResult();
        }

        /// <summary>
        /// 删除回复信息
        /// </summary>
        /// <param name="ids">要删除的数据编号</param>
        [HttpPost]
        [ModuleInfo]
        [ServiceFilter(typeof(UnitOfWorkAttribute))]
        [Description("删除回复信息")]
        public override async Task<AjaxResult> Delete(int[] ids)
        {
            // The issues of the replies are refreshed after the delete, so their counts leave the
            // deleted replies out.
            Check.NotNull(ids, nameof(ids));
            // Issue ids are read before the delete, because the replies no longer exist
            // afterwards. Distinct keeps one refresh per issue: replies 5 and 6 under issue 2 and
            // reply 7 under issue 3 give {2, 3}.
            int[] issueIds = Repository.QueryAsNoTracking(r => ids.Contains(r.Id)).Select(r => r.IssueId).Distinct().ToArray();
            OperationResult result = await Repository.DeleteAsync(ids);
            for (int i = 0; i < issueIds.Length; i++)
            {
                // Runs after the delete, so the refreshed issue data reflects the remaining
                // replies.
                IssueApiService.UpdateIssueAttach(issueIds[i]);
            }
            return result.ToAjaxResult();
        }

        /// <summary>
        /// 读取回复列表信息
        /// </summary>
        [HttpPost]
        [ModuleInfo]
        [LoggedIn]
        [Description("读取回复列表信息")]
        public override PageData<ReplyOutputDto> Read(PageRequest request)
        {
            CheckPageRequest(ref request);

            FilterGroup group = request.FilterGroup;
            var query = Repository.QueryAsNoTracking();

            // SearchText is removed from the group even when its value is null; only a non-null
            // value adds a substring match on Content.
            FilterRule rule = group.Rules.FirstOrDefault(r => r.Field == "SearchText");
            if (rule != null)
            {
                group.Rules.Remove(rule);
                if (rule.Value != null)
                {
                    string schText = rule.Value.ToString();
                    query = query.Where(i => i.Content.Contains(schText));
                }
            }

            // IssueTitle is resolved in two steps: matching topic ids are loaded first, then
            // replies are limited to those ids. The match checks whether the title contains the
            // search text.
            FilterRule issueTitle = group.Rules.FirstOrDefault(r => r.Field == "IssueTitle");
            if (issueTitle != null)
            {
                group.Rules.Remove(issueTitle);
                if (issueTitle.Value != null)
                {
                    string schText = issueTitle.Value.ToString();
                    // The matching issue ids are loaded into a list, which the reply query then
                    // tests with Contains.
                    var issueIds = IssueRepository.QueryAsNoTracking(i => i.Title.Contains(schText)).Select(i => i.Id).ToList();
                    query = query.Where(i => issueIds.Contains(i.IssueId));
                }
            }

            FilterRule statusRule = group.Rules.FirstOrDefault(r => r.Field == "Status");
            if (statusRule != null)
            {
                group.Rules.Remove(statusRule);
                // A null or empty Status value selects replies whose Status is null.
                if (statusRule.Value == null || string.IsNullOrEmpty(statusRule.Value.ToString()))
                {
                    query = query.Where(i => i.Status == null);
                }
                else
                {
                    // int.Parse throws if the value is not integer text.
                    int statusCode = int.Parse(statusRule.Value.ToString());
                    if (statusCode == 10)//10代表查询所有
                    {
                        // Code 10 selects every reply with a status above -1: statuses 0, 1 and 2
                        // match, while null and -1 do not.
                        query = query.Where(i => i.Status > -1);
                    }
                    else
                    {
                        query = query.Where(i => i.Status == statusCode);
                    }
                }
            }

            // Replies carry no issue title, so a sort on IssueTitle is replaced by a sort on
            // IssueId; results follow issue id order, not title order.
            SortCondition sortItem = request.PageCondition.SortConditions.FirstOrDefault(r => r.SortField == "IssueTitle");
            if (sortItem != null)
            {
                sortItem.SortField = "IssueId";
            }

            // Built only from the rules still in the group after the removals above.
            Expression<Func<Reply, bool>> exp = FilterService.GetExpression<Reply>(group);

            return query.ToPage<Reply, ReplyOutputDto>(exp, request.PageCondition).ToPageData();
        }

        /// <summary>
        /// 改变论坛回复状态
        /// </summary>
        [HttpPost]
        [ModuleInfo]
        [ServiceFilter(typeof(UnitOfWorkAttribute))]
        [Description("改变论坛回复状态")]
        public virtual AjaxResult ChangeStatus(ChangeIssueStatusRequest request)
        {
            Check.NotNull(request, nameof(request));
            Check.NotNull(request.Ids, nameof(request.Ids));
            // Sets only Status on every reply whose id is in Ids. The result is Success when at
            // least one row changed and Error when none did, for example when no id matches.
            return Repository.UpdateBatch(i => request.Ids.Any(id => id == i.Id), i => new Reply { Status = request.Status }) > 0
                ? new OperationResult(OperationResultType.Success).ToAjaxResult()
                : new OperationResult(OperationResultType.Error).ToAjaxResult();
        }
        #endregion
    }
}
