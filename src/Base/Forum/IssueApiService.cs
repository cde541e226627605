/*
 * An HTTP API for forum issues covers bulk status changes, paged listing, single reads that count
 * views, creation with optional approval, open/closed counts and deletion. After each write it
 * refreshes cached aggregates: UpdateIssueAttach recomputes an issue's reply count and last reply,
 * then calls UpdateTopicAttach. UpdateTopicAttach rebuilds the TopicAttach row that shares its
 * topic's id, holding issue counts, the reply total and the newest issue. Status changes and new
 * issues are announced through the event bus as MessageQueueEventData. Status 0 counts as open or
 * approved, 1 as closed and -1 as rejected.
 */
using JalleLor.Forum.Dtos;
using JalleLor.Forum.Entities;
using JalleLor.Forum.Params;
using JalleLor.DataFiled.Entities;
using JalleLor.Identity.Entities;
using System;
using Microsoft.AspNetCore.Mvc;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using JalleLor.Core;
using JalleLor.Framework.Message.Events;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.DependencyInjection;
using OSharp;
using OSharp.AspNetCore;
using OSharp.AspNetCore.Mvc.Filters;
using OSharp.AspNetCore.UI;
using OSharp.Authorization;
using OSharp.Data;
using OSharp.Entity;
using OSharp.EventBuses;
using OSharp.Extensions;
using OSharp.Filter;
using OSharp.Identity;
using OSharp.Authorization.Modules;

namespace JalleLor.Application.Base.Forum
{
    [ModuleInfo(Position = "Forum", PositionName = "论坛模块")]
    [Description("基础管理-问题信息")]
    public class IssueApiService : BaseApiService<Issue, IssueInputDto, IssueOutputDto, int>
    {
        public IssueApiService(IServiceProvider provider) : base(provider) { }

        /// <summary>
        /// Each of these properties resolves its service from the provider on every access rather
        /// than caching it in a field.
        /// </summary>
        protected IRepository<Topic, int> TopicRepository => ServiceProvider.GetService<IRepository<Topic, int>>();
        protected IRepository<Reply, int> ReplyRepository => ServiceProvider.GetService<IRepository<Reply, int>>();
        protected IRepository<TopicAttach, int> TopicAttachRepository => ServiceProvider.GetService<IRepository<TopicAttach, int>>();
        protected UserManager<User> UserManager => ServiceProvider.GetService<UserManager<User>>();
        protected IRepository<SYS_DATAFIELD, string> SYS_DATAFIELDRepository => ServiceProvider.GetService<IRepository<SYS_DATAFIELD, string>>();
        protected IEventBus eventBus => ServiceProvider.GetService<IEventBus>();

        /// <summary>
        /// Sets one status on every listed issue, refreshes their aggregates, and notifies creators
        /// when the new status is 0 or -1.
        /// </summary>
        [OSharp.Authorization.Modules.ModuleInfo]
        [HttpPost]
        [ServiceFilter(typeof(UnitOfWorkAttribute))]
        [Description("改变问题状态")]
        public virtual AjaxResult ChangeStatus(ChangeIssueStatusRequest request)
        {
            Check.NotNull(request, nameof(request));
            Check.NotNull(request.Ids, nameof(request.Ids));

            // One batch update writes request.Status to every issue whose id is in request.Ids;
            // amount is the number of rows changed.
            int amount = Repository.UpdateBatch(i => request.Ids.Any(id => id == i.Id), i => new Issue { Status = request.Status });
            // 更新问题标记信息
            foreach (var issueId in request.Ids)
            {
                // The aggregate refresh runs for every requested id before amount is checked, so
                // it also happens when the batch changed nothing.
                UpdateIssueAttach(issueId);
            }
            if (amount <= 0)
            {
                // A zero count returns an error result, and no notification is sent.
                return new OperationResult(OperationResultType.Error).ToAjaxResult();
            }

            // 批准或拒绝事件通知
            if (request.Status == 0 || request.Status == -1)
            {
                // The nickname of the user making the change is used in the message text sent to
                // each issue's creator.
                var userName = User.Identity.GetNickName();  //管理员姓名
                //管理员对问题进行批准或者拒绝，需要通知问题创建者
                var statusString = request.Status == 0 ? "通过了" : "拒绝了";
                // Each issue is reloaded by id so that its title and creator can go into its own
                // message.
                foreach (int id in request.Ids)
                {
                    var issue = Repository.Get(id);

                    // MessageUserId is set to the issue's creator, so the message is addressed to
                    // that user; the Create notifications below set no recipient.
                    eventBus.PublishAsync(new MessageQueueEventData()
                    {
                        ForeignId = issue.Id.ToString(),
                        RelateEntity = EntityType,
                        TypeName = "问题审批",
                        MessageTitle = $"[{DateTime.Now:yyyy/MM/dd HH:mm:ss}] 管理员{userName} {statusString} 你创建的问题 {issue.Title}",
                        Message = $"[{DateTime.Now:yyyy/MM/dd HH:mm:ss}] 管理员{userName} {statusString} 你创建的问题 {issue.Title}",
                        MessageDatas = new[] { userName, statusString, issue.Title },
                        MessageDate = DateTime.Now,
                        MessageUserId = issue.CreatedId,
                    });
                }
            }

            return new OperationResult(OperationResultType.Success).ToAjaxResult();
        }

        /// <summary>
        /// Pages the issue list with the filter group and page condition from the request.
        /// </summary>
        [OSharp.Authorization.Modules.ModuleInfo]
        [HttpPost]
        [Description("读取问题列表信息")]
        [LoggedIn]
        [DependOnFunction(nameof(ReadStatusAmount))]
        [DependOnFunction(nameof(ReadById), Controller = "Topic")]
        public override PageData<IssueOutputDto> Read(PageRequest request)
        {
            // Both checks take the request by reference, so they can replace it before the filter
            // expression is built from it.
            CheckPageRequest(ref request);
            CheckRequestForMine(ref request);

            Expression<Func<Issue, bool>> predicate = FilterService.GetExpression<Issue>(request.FilterGroup);
            // ToList loads every issue into memory first, so the filter, sorting and paging run in
            // LINQ to Objects rather than in the database.
            return Repository.Query().ToList().AsQueryable().ToPage<Issue, IssueOutputDto>(predicate, request.PageCondition).ToPageData();
        }

        /// <summary>
        /// Returns one issue, or null when the id is unknown, and counts a view only when the issue
        /// exists.
        /// </summary>
        [OSharp.Authorization.Modules.ModuleInfo]
        [HttpGet]
        [Description("由Id读取数据")]
        [LoggedIn]
        [DependOnFunction(nameof(ReadById), Controller = "Topic")]
        [DependOnFunction(nameof(Read), Controller = "Reply")]
        public virtual IssueOutputDto ReadById(int id)
        {
            Check.NotNull(id, nameof(id));

            Issue issue = Repository.Query().FirstOrDefault(t => t.Id == id);
            if (issue != null)
            {
                // Views are incremented only for an issue that was found, so an unknown id changes
                // nothing.
                IncreaseIssueViews(id);
                return new IssueOutputDto(issue);
            }

            return null;
        }

        /// <summary>
        /// Inserts issues and reports back whether they still wait for approval.
        /// </summary>
        [OSharp.Authorization.Modules.ModuleInfo]
        [HttpPost]
        [Description("新增问题信息")]
        [LoggedIn]
        [DependOnFunction(nameof(Read))]
        [ServiceFilter(typeof(UnitOfWorkAttribute))]
        public override async Task<AjaxResult> Create(IssueInputDto[] dtos)
        {
            // Approval stays required unless the data-field row with code ht_forum_issue_approve
            // exists and its current value is "false", compared case-insensitively.
            bool needApproving = true;
            var setting = SYS_DATAFIELDRepository.QueryAsNoTracking().FirstOrDefault(a => a.F_CODE.ToLower() == "ht_forum_issue_approve");
            if (setting != null)
            {
                for (int i = 0; i < dtos.Length; i++)
                {
                    // For example, a value of "False" gives every dto Status 0 and returns
                    // NeedApprove false; with the row missing, the statuses stay as supplied and
                    // NeedApprove is true.
                    if (setting.F_CURRENT_VALUE.ToLower() == "false")
                    {
                        dtos[i].Status = 0;
                        needApproving = false;
                    }
                }
            }
            OperationResult result = await Repository.InsertAsync(dtos);

            if (result.Succeeded)
            {
                // The current user is looked up once and their nickname is used in the message for
                // every created issue.
                int userId = ServiceProvider.GetCurrentUser().Identity.GetUserId<int>();
                User user = UserManager.Users.FirstOrDefault(u => u.Id == userId);
                foreach (IssueInputDto dto in dtos)
                {
                    // Each topic's aggregate is recalculated once per created issue, so a topic
                    // named by several dtos is rebuilt several times.
                    UpdateTopicAttach(dto.TopicId);

                    Topic topic = TopicRepository.Get(dto.TopicId);
                    eventBus.Publish(new MessageQueueEventData()
                    {
                        ForeignId = dto.Id.ToString(),
                        RelateEntity = EntityType,
                        TypeName = "问题反馈",
                        MessageTitle = $"[{DateTime.Now:yyyy/MM/dd HH:mm:ss}] 用户 {user.NickName} 在主题 {topic.Name} 下创建了问题 {dto.Title} ",
                        Message = $"[{DateTime.Now:yyyy/MM/dd HH:mm:ss}] 用户 {user.NickName} 在主题 {topic.Name} 下创建了问题 {dto.Title} ",
                        MessageDatas = new[] { user.NickName, topic.Name, dto.Title },
                        MessageDate = DateTime.Now,
                    });
                }
            }

            // The response data carries NeedApprove, which tells the client whether the new issues
            // still need approval.
            return result.ToAjaxResult(data => new
            {
                NeedApprove = needApproving   //true需要审批，false不需要审批
            });
        }

        /// <summary>
        /// Counts the issues of one topic, optionally narrowed by a search text.
        /// </summary>
        [OSharp.Authorization.Modules.ModuleInfo]
        [HttpGet]
        [Description("读取问题开放和关闭数目")]
        [LoggedIn]
        public virtual Tuple<int, int> ReadStatusAmount(int topicId, string searchText)
        {
            Check.NotNull(topicId, nameof(topicId));

            IQueryable<Issue> query = Repository.QueryAsNoTracking(i => i.TopicId == topicId);
            // A non-empty search text matches issues whose title or description contains it.
            if (!string.IsNullOrEmpty(searchText))
            {
                query = query.Where(i => i.Title.Contains(searchText) || i.Description.Contains(searchText));
            }

            // Item1 counts Status 0 and Item2 counts Status 1; rejected issues (-1) and any other
            // status are in neither count.
            int open = query.Count(i => i.Status == 0);
            int close = query.Count(i => i.Status == 1);

            return new Tuple<int, int>(open, close);
        }


        /// <summary>
        /// Deletes issues in one batch, then refreshes the aggregates of the topics they belonged
        /// to.
        /// </summary>
        [OSharp.Authorization.Modules.ModuleInfo]
        [HttpPost]
        [ServiceFilter(typeof(UnitOfWorkAttribute))]
        [Description("删除问题信息")]
        public override async Task<AjaxResult> Delete(int[] ids)
        {
            Check.NotNull(ids, nameof(ids));

            // Topic ids are collected before the delete because the issues cannot be read once
            // they are gone; ids with no issue are skipped, and repeated topics are kept.
            List<int> topicIdList = new List<int>();
            for (int i = 0; i < ids.Length; i++)
            {
                Issue issue = Repository.Get(ids[i]);
                if (issue != null) topicIdList.Add(issue.TopicId);
            }
            int amount = await Repository.DeleteBatchAsync(i => ids.Any(id => id == i.Id));

            // When nothing was deleted, an error is returned and no topic aggregate is refreshed.
            if (amount > 0)
            {
                foreach (int topicId in topicIdList)
                {
                    UpdateTopicAttach(topicId);
                }
                return new OperationResult(OperationResultType.Success).ToAjaxResult();
            }
            else
            {
                return new OperationResult(OperationResultType.Error, "发生错误").ToAjaxResult();
            }
        }

        /// <summary>
        /// Recomputes an issue's stored reply count and last-reply details from its replies, then
        /// cascades to its topic; returns 0 when the issue is not found.
        /// </summary>
        [NonAction]
        public int UpdateIssueAttach(int issueId)
        {
            Issue issue = Repository.GetFirst(i => i.Id == issueId);
            IQueryable<Reply> replyQuery = ReplyRepository.QueryAsNoTracking(r => r.IssueId == issueId);
            int replyCount = replyQuery.Count();
            // The latest reply is the one with the greatest CreatedTime.
            Reply lastReply = replyQuery.OrderByDescending(r => r.CreatedTime).FirstOrDefault();
            int count = 0;
            if (issue != null)
            {
                issue.Replies = replyCount;
                if (lastReply != null)
                {
                    issue.LastReplyCreateTime = lastReply.CreatedTime;
                    User user = UserManager.Users.FirstOrDefault(u => u.Id == lastReply.CreatedId);
                    // When the last reply's author can't be found, LastReplyUserName keeps
                    // whatever value it had before.
                    if (user != null)
                    {
                        issue.LastReplyUserName = user.NickName;
                    }
                }
                else
                {
                    issue.LastReplyCreateTime = null;
                    issue.LastReplyUserName = null;
                }
                count = Repository.Update(issue);
                // The topic is refreshed too, because its Replies total is summed from the Replies
                // values of its issues.
                UpdateTopicAttach(issue.TopicId);
            }

            return count;
        }

        /// <summary>
        /// Rebuilds the TopicAttach row whose Id equals topicId, inserting it if none exists, and
        /// returns the repository's count.
        /// </summary>
        [NonAction]
        public int UpdateTopicAttach(int topicId)
        {
            TopicAttach attach = new TopicAttach();
            TopicAttach oldattach = TopicAttachRepository.GetFirst(i => i.Id == topicId);
            // Rejected issues (Status -1) are left out, so for statuses 0, 0, 1 and -1 the result
            // is Issues 3, OpenIssues 2.
            IQueryable<Issue> issues = Repository.QueryAsNoTracking(i => i.TopicId == topicId && i.Status > -1);
            IQueryable<Issue> openIssues = issues.Where(i => i.Status == 0);
            int issueCount = issues.Count();
            int openIssueCount = openIssues.Count();
            int? reply = issues.Sum(i => i.Replies);
            Issue lastIssue = issues.OrderByDescending(i => i.CreatedTime).FirstOrDefault();
            // An existing row is reused and modified, so the Update call below works on the entity
            // that was loaded.
            if (oldattach != null) { attach = oldattach; }
            attach.Id = topicId;
            attach.Issues = issueCount;
            attach.OpenIssues = openIssueCount;
            attach.Replies = reply;
            if (lastIssue != null)
            {
                attach.LastIssueId = lastIssue.Id;
                attach.LastIssueTitle = lastIssue.Title;
                User user = UserManager.Users.FirstOrDefault(u => u.Id == lastIssue.CreatedId);
                attach.LastIssueUserName = user?.NickName;
                attach.LastIssueCreateTime = lastIssue.CreatedTime;
            }
            else
            {
                // With no counted issues left, every last-issue field is cleared.
                attach.LastIssueId = null;
                attach.LastIssueTitle = null;
                attach.LastIssueUserName = null;
                attach.LastIssueCreateTime = null;
            }
            int count = 0;
            if (oldattach != null)
            {
                count = TopicAttachRepository.Update(attach);
            }
            else
            {
                count = TopicAttachRepository.Insert(attach);
            }

            return count;
        }

        /// <summary>
        /// Adds one to an issue's view count; the caller must pass an existing id, and ReadById
        /// only calls it after finding the issue.
        /// </summary>
        [NonAction]
        public int IncreaseIssueViews(int issueId)
        {
            Issue issue = Repository.GetFirst(i => i.Id == issueId);
            // A null view count becomes 1 instead of staying null.
            if (issue.Views == null)
            {
                issue.Views = 1;
            }
            else
            {
                issue.Views = issue.Views + 1;
            }

            int result = Repository.Update(issue);
            // The unit of work is committed here directly, because ReadById, which calls this
            // method, carries no UnitOfWorkAttribute filter.
            ServiceProvider.GetUnitOfWork<Issue, int>().Commit();
            return result;
        }
    }
}
