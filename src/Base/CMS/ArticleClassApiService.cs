/*
 * Serves CMS article classes to the admin UI in three shapes: a flat list, the direct children of
 * one parent, and a full tree. The first two build a PageRequest, pass it through the base class's
 * CheckPageRequest, and read DTOs from GetOutputs. The tree is built in memory:
 * ReadArticleClassTree loads every row once and turns each into a node. It then makes new root
 * nodes for rows whose parent id is 0, and LoopToAppendChildren attaches descendants by matching
 * each node's parentKey to a parent's key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

using JalleLor.Admin.Common.Dtos;
using JalleLor.CMS.Dtos;
using JalleLor.CMS.Entities;
using JalleLor.Identity.Entities;

using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;

using OSharp.AspNetCore.UI;
using OSharp.Authorization;
using OSharp.Authorization.Modules;
using OSharp.Data;
using OSharp.Entity;
using OSharp.Filter;
using System.ComponentModel;

namespace JalleLor.Application.Base.CMS
{
    /// <summary>
    /// 基础管理数据管理接口服务
    /// </summary>
    [ModuleInfo(Position = "CMS", PositionName = "CMS管理模块")]
    [Description("基础管理-栏目管理")]
    public class ArticleClassApiService : BaseApiService<HT_CMS_ARTICLE_CLASS, HT_CMS_ARTICLE_CLASSInputDto, HT_CMS_ARTICLE_CLASSOutputDto, int>
    {
        /// <summary>
        /// 初始化一个<see cref="ArticleClassApiService"/>类型的新实例
        /// </summary>
        public ArticleClassApiService(IServiceProvider provider)
        : base(provider)
        { }

        /// <summary>
        /// Resolved again from the service provider each time the property is read.
        /// </summary>
        protected IRepository<User, int> UserRepository => ServiceProvider.GetService<IRepository<User, int>>();

        /// <summary>
        /// 读取非分页列表
        /// </summary>
        [HttpPost]
        [ModuleInfo]
        [LoggedIn]
        [Description("读取非分页列表")]
        public virtual AjaxResult ReadAll(PageRequest request)
        {
            // Passed by ref so the base class can adjust or replace the request before GetOutputs
            // uses it.
            CheckPageRequest(ref request);
            IQueryable<HT_CMS_ARTICLE_CLASSOutputDto> outputs = GetOutputs(request);
            // Count() runs the query to put the row count in the message text, while Data keeps
            // the queryable itself rather than a loaded list.
            AjaxResult result = new AjaxResult(outputs.Count().ToString(), AjaxResultType.Success)
            {
                Data = outputs
            };
            return result;
        }

        [HttpPost]
        [ModuleInfo]
        [LoggedIn]
        [Description("读取2")]
        public virtual List<childrens> ReadArticleClass(int? Id)
        {
            List<childrens> childrens = new List<childrens>();
            // A null or 0 id both mean the top level. Here a synthetic "全部" entry with key 0 is
            // added first, so Id = null returns [全部, each class whose parent id is 0].
            if (Id == null || Id == 0)
            {
                Id = 0;
                childrens c0 = new childrens() { key = 0, title = "全部", value = false };
                childrens.Add(c0);
            }

            PageRequest request = new PageRequest();
            // Matches only direct children of Id, not deeper descendants; for Id = 5 the result is
            // just the classes whose CLASS_PID is 5, with no "全部" entry.
            request.FilterGroup.Rules.Add(new FilterRule() { Field = nameof(HT_CMS_ARTICLE_CLASS.CLASS_PID), Value = Id, Operate = FilterOperate.Equal });

            CheckPageRequest(ref request);

            List<HT_CMS_ARTICLE_CLASSOutputDto> classes = GetOutputs(request).ToList();

            List<childrens> childrens2 = new List<childrens>();
            foreach (var item in classes)
            {
                childrens c = new childrens();
                c.title = item.CLASS_DESC;
                c.key = item.Id;
                c.value = false;
                childrens2.Add(c);
            }

            if (Id == null || Id == 0)
            {
                // On the top level the "全部" entry stays in front of the child entries.
                return childrens.Union(childrens2).ToList();
            }

            return childrens2;
        }


        /// <summary>
        /// 读取栏目管理列表（树形）
        /// </summary>
        [HttpPost]
        [ModuleInfo]
        [LoggedIn]
        [Description("读取栏目管理列表（树形）")]
        public virtual List<TreeOutputDto> ReadArticleClassTree()
        {
            // One untracked query loads every class, so the whole tree is assembled in memory with
            // no further database calls.
            List<HT_CMS_ARTICLE_CLASS> AllList = Repository.QueryAsNoTracking().ToList();

            // This pool holds one node per row, roots included, and is searched by parentKey when
            // children are attached.
            List<TreeOutputDto> AllTreeOutputDto = new List<TreeOutputDto>();
            foreach (var item in AllList)
            {
                TreeOutputDto TreeOutputDto = new TreeOutputDto();
                TreeOutputDto.key = item.Id;
                TreeOutputDto.parentKey = item.CLASS_PID;
                TreeOutputDto.title = item.CLASS_DESC;
                AllTreeOutputDto.Add(TreeOutputDto);
            }
            List<TreeOutputDto> TreeOutputDtoList = new List<TreeOutputDto>();

            #region  添加顶级节点。父Id为零的都是顶级节点。

            // Roots are new node objects, separate from the pool, with parentKey forced to 0,
            // expanded set and isLeaf false.
            List<HT_CMS_ARTICLE_CLASS> BaseItems = AllList.Where(a => a.CLASS_PID == 0)?.ToList();
            foreach (var item in BaseItems)
            {
                TreeOutputDto TreeOutputDtoTop = new TreeOutputDto();
                TreeOutputDtoTop.key = item.Id;
                TreeOutputDtoTop.parentKey = 0;
                TreeOutputDtoTop.expanded = true;
                TreeOutputDtoTop.title = item.CLASS_DESC;
                TreeOutputDtoTop.isLeaf = false;
                TreeOutputDtoList.Add(TreeOutputDtoTop);
            }
            # endregion

            foreach (var curItem in TreeOutputDtoList)
            {
                // The node type "0" is passed unchanged to every descendant.
                LoopToAppendChildren(AllTreeOutputDto, curItem, "0");
            }

            return TreeOutputDtoList;
        }

        #region 递归方法=======================================================================
        /// <summary>
        /// Keeps this public helper from being exposed as an endpoint.
        /// </summary>
        [NonAction]
        public void LoopToAppendChildren(List<TreeOutputDto> all, TreeOutputDto curItem, string nodeType)
        {
            // Scans the whole pool on every call. Each child is marked non-leaf even if it has
            // none of its own, and its own children list is set when the recursion reaches it; a
            // node with no children ends up with an empty list.
            var childrens = all.Where(ee => ee.parentKey == curItem.key).ToList();
            foreach (var item in childrens)
            {
                item.isLeaf = false;
                item.nodeType = nodeType;
            }
            curItem.children = new List<TreeOutputDto>();
            curItem.children.AddRange(childrens);
            foreach (var item in childrens)
            {
                LoopToAppendChildren(all, item, nodeType);
            }
        }
        #endregion
    }
}
