/*
 * Serves each user's settings per message type. Reads combine every active message base type with
 * one user's configuration rows. Writes replace a user's whole set of rows at once. ReadAll and
 * ReadAll_ADMIN both go through ReadAllCommon and differ only in how the target user is chosen:
 * the signed-in caller, or an Id filter or the system user. Create and Create_ADMIN delete a
 * user's existing rows before inserting the posted ones, inside a unit of work, so the posted
 * array becomes that user's complete configuration.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Security.Claims;
using System.Threading.Tasks;

using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;

using OSharp.AspNetCore.Mvc.Filters;
using OSharp.AspNetCore.UI;
using OSharp.Authorization.Modules;
using OSharp.Collections;
using OSharp.Data;
using OSharp.Dependency;
using OSharp.Entity;
using OSharp.Filter;
using OSharp.Identity;

using JalleLor.Identity.Entities;
using JalleLor.Messages.Dtos;
using JalleLor.Messages.Entities;

namespace JalleLor.Application.Messages
{
    /// <summary>
    /// The description labels this controller's module; the generic arguments bind it to the user
    /// configuration entity, its input and output DTOs and a string key.
    /// </summary>
    [ModuleInfo]
    [Description("消息管理-用户消息配置")]
    public class UserConApiService : MessageApiService<HT_MESSAGE_USER_CON, HT_MESSAGE_USER_CONInputDto, HT_MESSAGE_USER_CONOutputDto, string>
    {
        
        public UserConApiService(IServiceProvider provider) : base(provider)
        {
        }

        /// <summary>
        /// Resolved from ServiceProvider again on every access rather than cached; ReadAllCommon
        /// uses it to list the message types.
        /// </summary>
        protected IRepository<HT_MESSAGE_BASE_TYPE, string> BaseTypeRepository => ServiceProvider.GetService<IRepository<HT_MESSAGE_BASE_TYPE, string>>();
        /// <summary>
        /// Used to find the system user and to look up a nickname by id.
        /// </summary>
        protected IRepository<User, int> UserRepository => ServiceProvider.GetService<IRepository<User, int>>();

        [HttpPost]
        [ModuleInfo]
        [DependOnFunction(nameof(Read))]
        [DependOnFunction("Read", Controller = "BaseType")]
        [DependOnFunction("ReadNode", Controller = "User", Area = "Admin")]
        [Description("读取全部数据（非分页格式,管理员")]
        public virtual AjaxResult ReadAll_ADMIN(PageRequest request)
        {
            // Admin variant: the target user comes from an "Id" filter rule or, without one, from
            // the system user.
            return ReadAllCommon(request, true);
        }

        [HttpPost]
        [ModuleInfo]
        [DependOnFunction(nameof(Read))]
        [DependOnFunction("Read", Controller = "BaseType")]
        [DependOnFunction("ReadNode", Controller = "User", Area = "Admin")]
        [Description("读取全部数据（非分页格式")]
        public virtual AjaxResult ReadAll(PageRequest request)
        {
            // Non-admin variant: the target user is the signed-in caller.
            return ReadAllCommon(request, false);
        }

        [HttpPost]
        [UnitOfWork]
        [ModuleInfo]
        [DependOnFunction(nameof(Read))]
        [Description("先全部删除再新建(管理员)")]
        public async Task<AjaxResult> Create_ADMIN(HT_MESSAGE_USER_CONInputDto[] dtos)
        {
            OperationResult result = new OperationResult(OperationResultType.Error);
            // One DTO without a positive USERID rejects the whole batch before anything is
            // deleted, and the message lists the TYPE_CODE values of those rows.
            string[] errArr = dtos.Where(a => a.USERID <= 0).Select(b => b.TYPE_CODE).ToArray();
            if (errArr.Length > 0)
            {
                result.Message = $"类型为{errArr.ExpandAndToString()}的消息用户信息错误";
                result.ResultType = OperationResultType.Error;
                return result.ToAjaxResult();
            }
            
            // Each distinct user is handled once. For USERIDs 5, 5 and 7 there are two rounds: all
            // rows of user 5 are deleted and its two DTOs inserted, then the same for user 7. An
            // empty array skips the loop and still reports success with a count of 0.
            var userIds = dtos.Select(a => a.USERID).Distinct().ToList();
            foreach (var userId in userIds)
            {
                //删除原始
                this.Repository.DeleteBatch(a => a.USERID == userId);
                //新建
                var array = dtos.Where(a => a.USERID == userId).ToArray();
                // The insert overwrites result; on the first failure the method returns at once,
                // so later users are not processed.
                result = await this.Repository.InsertAsync(array);
                if (result.Error)
                {
                    return result.ToAjaxResult();
                }
            }

            // Set to Success here because result still holds its initial Error type when no insert
            // ran.
            result.ResultType = OperationResultType.Success;
            result.Message = $"{dtos.Length}个信息更新成功";
            return result.ToAjaxResult();
        }

        /// <summary>
        /// 新建
        /// </summary>
        [HttpPost]
        [UnitOfWork]
        [ModuleInfo]
        [DependOnFunction(nameof(Read))]
        [Description("先全部删除再新建")]
        public override async Task<AjaxResult> Create(HT_MESSAGE_USER_CONInputDto[] dtos)
        {
            OperationResult result = new OperationResult(OperationResultType.Error);
            
            //自己
            var user = ServiceLocator.Instance.GetCurrentUser();
            // int.Parse throws if the caller's id claim is not numeric.
            int userId = int.Parse(user.Identity.GetUserId());
            foreach (var dto in dtos)
            {
                // Any USERID sent by the client is overwritten, so this action only ever replaces
                // the caller's own rows.
                dto.USERID = userId;
            }

            //删除原始
            this.Repository.DeleteBatch(a => a.USERID == userId);
            //新建
            result = await this.Repository.InsertAsync(dtos);
            if (result.Error)
            {
                return result.ToAjaxResult();
            }

            result.ResultType = OperationResultType.Success;
            result.Message = $"{dtos.Length}个信息更新成功";
            return result.ToAjaxResult();
        }

        [NonAction]
        [Description("读取方法公共部分")]
        private AjaxResult ReadAllCommon(PageRequest request, bool isAdmin)
        {
            // CheckPageRequest takes the request by ref and may replace it. After that only its
            // filter rules are read, so paging is never applied to the result.
            this.CheckPageRequest(ref request);

            string typeDesc = "";
            int userId = 1;
            string nickName = "";

            // The value of the TYPE_DESC rule becomes a substring filter on the base types; it is
            // not applied to the user rows.
            FilterRule typeDescRule = request.FilterGroup.Rules.Where(r => r.Field == "TYPE_DESC").FirstOrDefault();
            if (typeDescRule != null)
            {
                typeDesc = typeDescRule.Value.ToString();
            }
            //empty 代表用的当前系统用户，否则为设置用户
            if (isAdmin)
            {
                //管理员情况下找id,否则找管理员用户
                var idRule = request.FilterGroup.Rules.Where(r => r.Field == "Id").FirstOrDefault();   //管理员的用户ID
                if (idRule != null)
                {
                    // An Id rule selects any user's settings; its value is converted to int. This
                    // path sets no nickname, so the lookup further down supplies it.
                    userId = Convert.ToInt32(idRule.Value);
                }
                else
                {
                    // Without an Id rule the first user flagged IsSystem is used, and its nickname
                    // is taken from the same row.
                    var sysUser = UserRepository.QueryAsNoTracking(p => p.IsSystem).FirstOrDefault();
                    userId = sysUser.Id;
                    nickName = sysUser.NickName;
                }
            }
            else
            {
                var user = ServiceLocator.Instance.GetCurrentUser();
                userId = Convert.ToInt32(user.Identity.GetUserId());
                nickName = user.Identity.GetNickName();
            }
            // Covers the Id-rule path and callers whose claims carry no nickname.
            if (string.IsNullOrEmpty(nickName))
            {
                nickName = UserRepository.QueryAsNoTracking().Where(a => a.Id == userId)?.FirstOrDefault()?.NickName;
            }

            // Only base types with Stop_Flag 0 are listed.
            var baseTypeQueryable = BaseTypeRepository.QueryAsNoTracking().Where(a => a.Stop_Flag == 0);
            if (!string.IsNullOrEmpty(typeDesc))
            {
                baseTypeQueryable = baseTypeQueryable.Where(a => a.TYPE_DESC.Contains(typeDesc));
            }
            var userConQueryable = Repository.QueryAsNoTracking().Where(a => a.USERID == userId);
            // GroupJoin followed by SelectMany over DefaultIfEmpty forms a left outer join on
            // baseType.Id = userCon.TYPE_CODE. Every active type therefore yields a row even when
            // the user has no configuration for it. Each *_ENABLE_FLAG comes from the type; the
            // matching flag without the suffix comes from the user's row.
            var list = baseTypeQueryable.GroupJoin(userConQueryable
                    , baseType => baseType.Id
                    , userCon => userCon.TYPE_CODE
                    , (baseType, userCons) => new { baseType, userCons })
                .SelectMany(p => p.userCons.DefaultIfEmpty()
                , (p, userCon) => new
                {
                    Id = p.baseType.Id,
                    TYPE_DESC = p.baseType.TYPE_DESC,
                    TYPE_CAPTION = p.baseType.TYPE_CAPTION,
                    SMS_FLAG = userCon.SMS_FLAG,
                    SMS_ENABLE_FLAG = p.baseType.SMS_FLAG,
                    APP_FLAG = userCon.APP_FLAG,
                    APP_ENABLE_FLAG = p.baseType.APP_FLAG,
                    EMAIL_FLAG = userCon.EMAIL_FLAG,
                    EMAIL_ENABLE_FLAG = p.baseType.EMAIL_FLAG,
                    WECHART_FLAG = userCon.WECHART_FLAG,
                    WECHART_ENABLE_FLAG = p.baseType.WECHART_FLAG,
                    OTHER_FLAG = userCon.OTHER_FLAG,
                    OTHER_ENABLE_FLAG = p.baseType.OTHER_FLAG,
                    RELATE_TABLE = p.baseType.RELATE_TABLE,
                    RELATE_WHERE = p.baseType.RELATE_WHERE,
                    RELATE_MENO = p.baseType.RELATE_MENO,
                    SMS_TEMPLATE = p.baseType.SMS_TEMPLATE,
                    APP_TEMPLATE = p.baseType.APP_TEMPLATE,
                    EMAIL_TEMPLATE = p.baseType.EMAIL_TEMPLATE,
                    WECHART_TEMPLATE = p.baseType.WECHART_TEMPLATE,
                    OTHER_TEMPLATE = p.baseType.OTHER_TEMPLATE,
                    TYPE_PARENT = p.baseType.TYPE_PARENT,
                    TYPE_CHILD = p.baseType.TYPE_CHILD,
                    TYPE_LEAFFLAG = p.baseType.TYPE_LEAFFLAG,
                    USERID = userId,
                    NickName = nickName,
                    MSG_PERIOD = userCon.MSG_PERIOD,
                    ORG_RANGE_TYPE = userCon.ORG_RANGE_TYPE,
                    SUBSCRIBE_FLAG = userCon.SUBSCRIBE_FLAG,
                    Memo_Text = userCon.Memo_Text,
                    Stop_Flag = userCon.Stop_Flag,
                    Show_Order = userCon.Show_Order,
                    DeletedTime = userCon.DeletedTime,
                    CreatedId = userCon.CreatedId,
                    CreatedUser = userCon.CreatedUser,
                    CreatedTime = userCon.CreatedTime,
                    LastUpdaterId = userCon.LastUpdaterId,
                    LastUpdatedUser = userCon.LastUpdatedUser,
                    LastUpdatedTime = userCon.LastUpdatedTime,
                }).ToList();
            AjaxResult result = new AjaxResult();
            result.Type = AjaxResultType.Success;
            // Content carries the row count as a string, and Data carries the full unpaged list.
            result.Content = list.Count().ToString();
            result.Data = list;
            return result;
        }
    }
}
