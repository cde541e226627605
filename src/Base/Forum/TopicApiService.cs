/*
 * Serves forum topics arranged as a tree through ParentId. Update copies each topic's IsDisabled
 * onto its direct children before the base update runs. ReadTree filters topics, then climbs from
 * each match up its parent chain so every match is returned together with its ancestors, loads
 * attach rows keyed by topic id, and builds nested DTOs from the root topics downward. MakeTreeDto
 * and GetAncestors share the same in-memory list of collected topics, which the recursion reads
 * and fills.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

using OSharp.AspNetCore.Mvc.Filters;
using OSharp.AspNetCore.UI;
using OSharp.Authorization;
using OSharp.Authorization.Modules;
using OSharp.Data;
using OSharp.Entity;
using OSharp.EventBuses;
using OSharp.Filter;

using JalleLor.Core;
using JalleLor.Forum.Dtos;
using JalleLor.Forum.Entities;


using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace JalleLor.Application.Base.Forum
{
    /// <summary>
    /// 业务功能服务：主题信息
    /// <para>说明：领域服务，实现特定的领域逻辑，包括业务验证、实体间关系处理，调用仓储实现持久化等</para>
    /// </summary>
    [ModuleInfo(Position = "Forum", PositionName = "论坛模块")]
    [Description("基础管理-主题信息")]
    public class TopicApiService : BaseApiService<Topic, TopicInputDto, TopicOutputDto, int>
    {
        /// <summary>
        /// 初始化一个<see cref="TopicApiService"/>类型的新实例
        /// </summary>
        public TopicApiService(IServiceProvider provider)
            : base(provider)
        { }

        /// <summary>
        /// 获取或设置 主题附件仓储接口
        /// </summary>
        protected IRepository<TopicAttach, int> TopicAttachRepository => ServiceProvider.GetService<IRepository<TopicAttach, int>>();

        #region 业务操作

        /// <summary>
        /// 更新数据
        /// </summary>
        /// <param name="dtos">要更新的主题DTO数据，子主题的禁用状态随之更新</param>
        [HttpPost]
        [ModuleInfo]
        [DependOnFunction("Read")]
        [UnitOfWork]
        [Description("更新")]
        public override Task<AjaxResult> Update(TopicInputDto[] dtos)
        {
            Check.NotNull(dtos, nameof(dtos));
            foreach (TopicInputDto dto in dtos)
            {
                // Only direct children (ParentId equal to the DTO's id) are changed; grandchildren
                // keep their own IsDisabled.
                Repository.UpdateBatch(p => p.ParentId == dto.Id, p => new Topic { IsDisabled = dto.IsDisabled });
            }
            return base.Update(dtos);
        }

        /// <summary>
        /// 由Id读取数据
        /// </summary>
        [HttpGet]
        [ModuleInfo]
        [LoggedIn]
        [Description("由Id读取数据")]
        public virtual TopicOutputDto ReadById(int id)
        {
            Check.NotNull(id, nameof(id));
            // Reads without tracking; the DTO is built from whatever row matches the id.
            Topic entity = Repository.QueryAsNoTracking().FirstOrDefault(t => t.Id == id);
            return new TopicOutputDto(entity);
        }

        /// <summary>
        /// 读取按树形数据
        /// </summary>
        [HttpPost]
        [ModuleInfo]
        [LoggedIn]
        [Description("读取按树形数据")]
        public virtual List<TreeTopicOutputDto> ReadTree(PageRequest request)
        {
            Check.NotNull(request, nameof(request));
            FilterGroup group = request.FilterGroup;
            var query = Repository.QueryAsNoTracking();

            // SearchText is removed from the group and matched as a substring of Name, Description
            // or Code.
            FilterRule rule = group.Rules.FirstOrDefault(r => r.Field == "SearchText");
            if (rule != null)
            {
                request.FilterGroup.Rules.Remove(rule);
                if (rule.Value != null)
                {
                    string schText = rule.Value.ToString();
                    query = query.Where(i => i.Name.Contains(schText) || i.Description.Contains(schText) || i.Code.Contains(schText));
                }
            }
            // Built from the rules left after SearchText is removed.
            Expression<Func<Topic, bool>> exp = FilterService.GetExpression<Topic>(request.FilterGroup);
            var topics = query.Where(exp).ToList();

            List<Topic> retTopics = new List<Topic>();

            foreach (Topic topic in topics)
            {
                // Adds the match and its ancestors, so a deep match stays reachable from a root:
                // match C under B under root A yields C, B and A.
                GetAncestors(retTopics, topic);
            }

            // An attach row belongs to the topic whose Id equals its own Id, so each topic has at
            // most one attach.
            var attaches = TopicAttachRepository.QueryAsNoTracking().Where(a => retTopics.Select(t => t.Id).Contains(a.Id)).ToList();
            // Roots are topics with no parent; the tree is built downward from each of them.
            var roots = retTopics.Where(t => t.ParentId == null);

            return roots.Select(t => MakeTreeDto(retTopics, attaches, t.Id)).ToList();
        }

        private TreeTopicOutputDto MakeTreeDto(List<Topic> topics, List<TopicAttach> attaches, int id)
        {
            var topic = topics.FirstOrDefault(t => t.Id == id);
            // The attach may be null when a topic has no attach row.
            var attach = attaches.FirstOrDefault(a => a.Id == id);
            var dto = new TreeTopicOutputDto(topic, attach);
            // Children come from the collected list only, so siblings that neither matched nor
            // lead to a match are left out.
            var childrens = topics.Where(t => t.ParentId == id);
            if (childrens.Count() > 0)
            {
                List<TreeTopicOutputDto> childrensList = new List<TreeTopicOutputDto>();
                foreach (Topic item in childrens)
                {
                    var childrenDto = MakeTreeDto(topics, attaches, item.Id);
                    childrensList.Add(childrenDto);
                }
                // Children is assigned only when the topic has children in the collected list;
                // leaf DTOs keep the constructor's value.
                dto.Children = childrensList;
            }
            return dto;
        }

        private void GetAncestors(List<Topic> topics, Topic topic)
        {
            if (topic != null)
            {
                // Contains compares topics by id, so a row that is already collected is not added
                // again.
                if (!topics.Contains(topic))
                    topics.Add(topic);
                if (topic.ParentId != null)
                {
                    // Each level up the chain costs one database query.
                    var parent = Repository.QueryAsNoTracking().FirstOrDefault(t => t.Id == topic.ParentId);
                    // Climbing stops at an already collected parent, because its own ancestors
                    // were added when it was collected.
                    if (!topics.Contains(parent))
                    {
                        GetAncestors(topics, parent);
                    }
                }
            }
        }
        #endregion
    }
}
