/*
 * Serves HTTP POST endpoints that read, save and delete rows of a settings table, where each row
 * belongs to a category given by its S_CODE string, plus one endpoint that returns a section of
 * application configuration through SettingsHelper. Each category read passes a default code to
 * the private Read helper, each category update goes through Update, which inserts or updates by
 * Id, and each category delete goes through Delete with a fixed code. Delete refuses any row whose
 * S_CODE differs from that code. The repository and helper are fetched from the service provider
 * on every property access rather than stored in fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using JalleLor.Framework.Appsettings.Core;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using OSharp.AspNetCore.Mvc;
using OSharp.AspNetCore.Mvc.Filters;
using OSharp.AspNetCore.UI;
using OSharp.Authorization;
using OSharp.Authorization.Modules;
using OSharp.Entity;
using StackExchange.Redis;
using System.ComponentModel;

namespace JalleLor.Application.System.SysSetting
{
    /// <summary>
    /// 系统参数配置服务
    /// </summary>
    [ModuleInfo(Position = "SysSetting", PositionName = "系统参数配置")]
    [AreaInfo("System", Display = "系统管理", Order = 3)]
    [Description("系统管理-系统参数配置")]
    public class SysSettingApiService : JalleLor.Core.Service.DynamicServiceBase
    {
        public SysSettingApiService(IServiceProvider provider) : base(provider) { }

        /// <summary>
        /// Resolved anew from the request's service provider on each access, so repeated uses in
        /// one method may each perform a lookup; GetService yields null when nothing is registered
        /// for the type.
        /// </summary>
        protected IRepository<JalleLor.System.SysSetting.Entities.SYS_SETTINGS, string> Repository => ServiceProvider.GetService<IRepository<JalleLor.System.SysSetting.Entities.SYS_SETTINGS,string>>();
        /// <summary>
        /// Fetched the same way as Repository; it is only used by ReadAppSettings.
        /// </summary>
        public SettingsHelper settingsHelper => ServiceProvider.GetService<SettingsHelper>();

        #region  邮件

        [HttpPost]
        [ModuleInfo]
        [LoggedIn]
        [Description("读取邮件配置")]
        public List<JalleLor.System.SysSetting.Dtos.SYS_SETTINGSOutputDto<JObject >> ReadMailSettings(string S_CODE = "MailSetting")
        {
            // The default code applies only when the caller omits S_CODE, so a caller can read
            // rows of any category through this action; an unknown code gives an empty list.
            return this.Read<JObject>(S_CODE).ToList();
        }

        #endregion

        #region  外观

        [HttpPost]
        [ModuleInfo]
        [Description("读取外观配置")]
        [LoggedIn]
        [AllowAnonymous]
        public List<JalleLor.System.SysSetting.Dtos.SYS_SETTINGSOutputDto<JObject>> ReadStyleSettings(string S_CODE = "StyleSetting")
        {
            // Anonymous callers, admitted by AllowAnonymous, always get the "StyleSetting" rows
            // whatever S_CODE they send; only an authenticated caller can pick another code.
            return this.Read<JObject>(User.Identity?.IsAuthenticated == true ? S_CODE : "StyleSetting").ToList();
        }

        #endregion

        #region  数据库

        [HttpPost]
        [ModuleInfo]
        [LoggedIn]
        [Description("读取数据库配置")]
        public List<JalleLor.System.SysSetting.Dtos.SYS_SETTINGSOutputDto<JObject>> ReadDatabaseSettings(string S_CODE = "DatabaseSetting")
        {
            return this.Read<JObject>(S_CODE).ToList();
        }

        #endregion

        #region  Redis

        [HttpPost]
        [ModuleInfo]
        [Description("读取Redis配置")]
        public List<JalleLor.System.SysSetting.Dtos.SYS_SETTINGSOutputDto<JObject>> ReadRedisSettings(string S_CODE = "RedisSetting")
        {
            return this.Read<JObject>(S_CODE).ToList();
        }
        #endregion


        #region  App配置
        [HttpPost]
        [ModuleInfo]
        [Description("读取消息发送配置")]
        public List<JalleLor.System.SysSetting.Dtos.SYS_SETTINGSOutputDto<JObject>> ReadMessageSendSettings(string S_CODE = "MessageSendSetting")
        {
            // Returns every row with the given code, not a single record, so callers must handle
            // zero or several entries.
            return this.Read<JObject>(S_CODE).ToList();
        }

        [HttpPost]
        [ModuleInfo]
        [Description("读取消息推送配置")]
        public List<JalleLor.System.SysSetting.Dtos.SYS_SETTINGSOutputDto<JObject>> ReadMessagePushSettings(string S_CODE = "MessagePushSetting")
        {
            return this.Read<JObject>(S_CODE).ToList();
        }

        [HttpPost]
        [ModuleInfo]
        [Description("读取扩展配置")]
        public List<JalleLor.System.SysSetting.Dtos.SYS_SETTINGSOutputDto<JObject>> ReadExtensionsSettings(string S_CODE = "ExtensionsSetting")
        {
            return this.Read<JObject>(S_CODE).ToList();
        }
        #endregion

        #region  AppSettings
        [HttpPost]
        [ModuleInfo]
        [Description("读取AppSettings配置")]
        [LoggedIn]
        public JToken ReadAppSettings(string path)
        {
            // JToken is a reference type, so any change ConvertConnStringToIPs makes to the token
            // is visible in the value returned below.
            JToken json =  settingsHelper.ReadConfig(path);
            settingsHelper.ConvertConnStringToIPs(json);

            //从连接字符串中读取Redis用户、密码和数据库
            if (path == "OSharp.Redis")
            {
                // Requires the section to contain a "Configuration" token; if it is absent,
                // SelectToken returns null and the ToString call throws. For a string such as
                // "host:6379,user=u,password=p,defaultDatabase=2", Parse yields User "u", Password
                // "p" and DefaultDatabase 2. These values are then copied into the sibling tokens.
                ConfigurationOptions options = ConfigurationOptions.Parse(json.SelectToken("Configuration").ToString());
                if (!string.IsNullOrEmpty(options.User))
                    json.SelectToken("UserID")?.Replace(options.User);
                if (!string.IsNullOrEmpty(options.Password))
                    json.SelectToken("PassWord")?.Replace(options.Password);
                // DefaultDatabase is a nullable int that is set only when the connection string
                // names a database, so database 0 given explicitly is still copied, while an
                // unspecified one leaves the token untouched.
                if (options.DefaultDatabase.HasValue)
                    json.SelectToken("DefaultDatabase")?.Replace(options.DefaultDatabase);
            }
            return json;
        }
        #endregion

        #region  扩展  服务配置管理默认数据
        [HttpPost]
        [ModuleInfo]
        [Description("读取服务配置管理默认数据")]
        public List<JalleLor.System.SysSetting.Dtos.SYS_SETTINGSOutputDto<JObject>> ReadExtendDefaultSettings(string S_CODE)
        {
            // S_CODE has no default here, so the caller chooses the category.
            return this.Read<JObject>(S_CODE).ToList();
        }
        #endregion

        #region 编辑

        /// <summary>
        /// 编辑邮件配置
        /// </summary>
        /// <remarks>
        /// 1、使用Post的WebApi提交方式；
        /// 2、使用UnitOfWork特性启用Api的事务。
        /// </remarks>
        /// <param name="dtos">邮件配置信息</param>
        /// <returns>通用Ajax请求结果</returns>
        [HttpPost]
        [ModuleInfo]
        [DependOnFunction(nameof(ReadMailSettings))]
        [UnitOfWork]
        [Description("更新邮件配置")]
        public async Task<OSharp.AspNetCore.UI.AjaxResult> UpdateMailSettings(JalleLor.System.SysSetting.Dtos.SYS_SETTINGSInputDto<JObject> dtos)
        {
            // Update picks insert or update from the dto's Id, not from its S_CODE, so two rows
            // with the same category can coexist.
            return await Update(dtos);
        }

        /// <summary>
        /// 编辑外观配置
        /// </summary>
        /// <remarks>
        /// 1、使用Post的WebApi提交方式；
        /// 2、使用UnitOfWork特性启用Api的事务。
        /// </remarks>
        /// <param name="dto">外观配置信息</param>
        /// <returns>通用Ajax请求结果</returns>
        [HttpPost]
        [ModuleInfo]
        [DependOnFunction(nameof(ReadStyleSettings))]
        [UnitOfWork]
        [Description("更新外观配置")]
        public async Task<OSharp.AspNetCore.UI.AjaxResult> UpdateStyleSettings(JalleLor.System.SysSetting.Dtos.SYS_SETTINGSInputDto<JObject> dto)
        {
            return await Update(dto);
        }

        /// <summary>
        /// 编辑数据库配置
        /// </summary>
        /// <remarks>
        /// 1、使用Post的WebApi提交方式；
        /// 2、使用UnitOfWork特性启用Api的事务。
        /// </remarks>
        /// <param name="dto">数据库配置信息</param>
        /// <returns>通用Ajax请求结果</returns>
        [HttpPost]
        [ModuleInfo]
        [DependOnFunction(nameof(ReadDatabaseSettings))]
        [UnitOfWork]
        [Description("更新数据库配置")]
        public async Task<OSharp.AspNetCore.UI.AjaxResult> UpdateDatabaseSettings(JalleLor.System.SysSetting.Dtos.SYS_SETTINGSInputDto<JObject> dto)
        {
            return await Update(dto);
        }

        /// <summary>
        /// 编辑Redis配置
        /// </summary>
        /// <remarks>
        /// 1、使用Post的WebApi提交方式；
        /// 2、使用UnitOfWork特性启用Api的事务。
        /// </remarks>
        /// <param name="dto">Redis配置信息</param>
        /// <returns>通用Ajax请求结果</returns>
        [HttpPost]
        [ModuleInfo]
        [DependOnFunction(nameof(ReadRedisSettings))]
        [UnitOfWork]
        [Description("更新Redis配置")]
        public async Task<OSharp.AspNetCore.UI.AjaxResult> UpdateRedisSettings(JalleLor.System.SysSetting.Dtos.SYS_SETTINGSInputDto<JObject> dto)
        {
            return await Update(dto);
        }

        /// <summary>
        /// 编辑消息发送配置
        /// </summary>
        /// <remarks>
        /// 1、使用Post的WebApi提交方式；
        /// 2、使用UnitOfWork特性启用Api的事务。
        /// </remarks>
        /// <param name="dto">消息发送配置信息</param>
        /// <returns>通用Ajax请求结果</returns>
        [HttpPost]
        [ModuleInfo]
        [DependOnFunction(nameof(ReadMessageSendSettings))]
        [UnitOfWork]
        [Description("更新消息发送配置")]
        public async Task<OSharp.AspNetCore.UI.AjaxResult> UpdateMessageSendSettings(JalleLor.System.SysSetting.Dtos.SYS_SETTINGSInputDto<JObject> dto)
        {
            return await Update(dto);
        }

        [HttpPost]
        [ModuleInfo]
        [DependOnFunction(nameof(ReadMessagePushSettings))]
        [UnitOfWork]
        [Description("更新消息推送配置")]
        public async Task<OSharp.AspNetCore.UI.AjaxResult> UpdateMessagePushSettings(JalleLor.System.SysSetting.Dtos.SYS_SETTINGSInputDto<JObject> dto)
        {
            return await Update(dto);
        }

        [HttpPost]
        [ModuleInfo]
        [DependOnFunction(nameof(ReadExtensionsSettings))]
        [UnitOfWork]
        [Description("更新扩展配置")]
        public async Task<OSharp.AspNetCore.UI.AjaxResult> UpdateExtensionsSettings(JalleLor.System.SysSetting.Dtos.SYS_SETTINGSInputDto<JObject> dto)
        {
            return await Update(dto);
        }

        /// <summary>
        /// 编辑默认服务配置
        /// </summary>
        /// <returns>操作结果信息</returns>
        [HttpPost]
        [ModuleInfo]
        [UnitOfWork]
        [Description("更新服务配置管理默认数据")]
        public async Task<OSharp.AspNetCore.UI.AjaxResult> UpdateExtendDefaultSettings(JalleLor.System.SysSetting.Dtos.SYS_SETTINGSInputDto<JObject> dtos)
        {
            // Unlike Update, the target row is matched by S_CODE. If a row with that code exists,
            // the dto takes its Id and overwrites it; otherwise the dto is inserted as a new row.
            OSharp.Data.Check.NotNull(dtos, nameof(dtos));

            OSharp.Data.OperationResult result = new OSharp.Data.OperationResult();
            var entities = new[] { dtos };
            // The query loads rows without change tracking, and only the Id of the first match is
            // used; when several rows share the code, the others are left as they are.
            var dbEntities = Repository.QueryAsNoTracking().Where(p => p.S_CODE == dtos.S_CODE).ToList();
            if (dbEntities.Count() == 0)
            {
                result = await Repository.InsertAsync(entities);
            }
            else
            {
                // Because entities[0] is the same object as dtos, this replaces whatever Id the
                // caller sent with the stored row's Id before the update.
                entities[0].Id = dbEntities.FirstOrDefault().Id;
                result = await Repository.UpdateAsync(entities);
            }
            return result.ToAjaxResult();
        }

        #endregion

        #region 删除

        /// <summary>
        /// 删除邮件配置配置
        /// </summary>
        /// <remarks>
        /// 1、使用Post的WebApi提交方式；
        /// 2、使用UnitOfWork特性启用Api的事务。
        /// </remarks>
        /// <param name="ids">邮件配置信息编号</param>
        /// <returns>通用Ajax请求结果</returns>
        [HttpPost]
        [ModuleInfo]
        [DependOnFunction(nameof(ReadMailSettings))]
        [UnitOfWork]
        [Description("删除邮件配置")]
        public async Task<OSharp.AspNetCore.UI.AjaxResult> DeleteMailSettings(string[] ids)
        {
            // The fixed code means ids belonging to another category make the call fail rather
            // than delete those rows; see Delete.
            return await Delete(ids, "MailSetting");
        }

        /// <summary>
        /// 删除外观配置
        /// </summary>
        /// <remarks>
        /// 1、使用Post的WebApi提交方式；
        /// 2、使用UnitOfWork特性启用Api的事务。
        /// </remarks>
        /// <param name="ids">外观配置信息编号</param>
        /// <returns>通用Ajax请求结果</returns>
        [HttpPost]
        [ModuleInfo]
        [DependOnFunction(nameof(ReadStyleSettings))]
        [UnitOfWork]
        [Description("删除外观配置")]
        public async Task<OSharp.AspNetCore.UI.AjaxResult> DeleteStyleSettings(string[] ids)
        {
            return await Delete(ids, "StyleSetting");
        }

        /// <summary>
        /// 删除数据库配置
        /// </summary>
        /// <remarks>
        /// 1、使用Post的WebApi提交方式；
        /// 2、使用UnitOfWork特性启用Api的事务。
        /// </remarks>
        /// <param name="ids">数据库配置信息编号</param>
        /// <returns>通用Ajax请求结果</returns>
        [HttpPost]
        [ModuleInfo]
        [DependOnFunction(nameof(ReadDatabaseSettings))]
        [UnitOfWork]
        [Description("删除数据库配置")]
        public async Task<OSharp.AspNetCore.UI.AjaxResult> DeleteDatabaseSettings(string[] ids)
        {
            return await Delete(ids, "DatabaseSetting");
        }

        /// <summary>
        /// 删除Redis配置
        /// </summary>
        /// <remarks>
        /// 1、使用Post的WebApi提交方式；
        /// 2、使用UnitOfWork特性启用Api的事务。
        /// </remarks>
        /// <param name="ids">Redis配置信息编号</param>
        /// <returns>通用Ajax请求结果</returns>
        [HttpPost]
        [ModuleInfo]
        [DependOnFunction(nameof(ReadRedisSettings))]
        [UnitOfWork]
        [Description("删除Redis配置")]
        public async Task<OSharp.AspNetCore.UI.AjaxResult> DeleteRedisSettings(string[] ids)
        {
            return await Delete(ids, "RedisSetting");
        }

        /// <summary>
        /// 删除消息发送配置
        /// </summary>
        /// <remarks>
        /// 1、使用Post的WebApi提交方式；
        /// 2、使用UnitOfWork特性启用Api的事务。
        /// </remarks>
        /// <param name="ids">消息发送配置信息编号</param>
        /// <returns>通用Ajax请求结果</returns>
        [HttpPost]
        [ModuleInfo]
        [DependOnFunction(nameof(ReadMessageSendSettings))]
        [UnitOfWork]
        [Description("删除WebApi配置")]
        public async Task<OSharp.AspNetCore.UI.AjaxResult> DeleteMessageSendSettings(string[] ids)
        {
            return await Delete(ids, "MessageSendSetting");
        }

        [HttpPost]
        [ModuleInfo]
        [DependOnFunction(nameof(ReadExtensionsSettings))]
        [UnitOfWork]
        [Description("删除扩展配置")]
        public async Task<OSharp.AspNetCore.UI.AjaxResult> DeleteExtensionsSettings(string[] ids)
        {
            return await Delete(ids, "ExtensionsSetting");
        }

        #endregion

        private List<JalleLor.System.SysSetting.Dtos.SYS_SETTINGSOutputDto<TEntity>> Read<TEntity>(string S_CODE)
        {
            // Filters rows by exact S_CODE equality and projects each one into an output dto whose
            // payload type is TEntity; with no matches, an empty list is returned.
            return Repository.Query().Where(one => one.S_CODE == S_CODE).ToOutput<JalleLor.System.SysSetting.Entities.SYS_SETTINGS, JalleLor.System.SysSetting.Dtos.SYS_SETTINGSOutputDto<TEntity>>(false).ToList();
        }

        private async Task<OSharp.AspNetCore.UI.AjaxResult> Update<TEntity>(JalleLor.System.SysSetting.Dtos.SYS_SETTINGSInputDto<TEntity> dto)
        {
            OSharp.Data.Check.NotNull(dto, nameof(dto));
            var entities = new[] { dto };

            OSharp.Data.OperationResult result = new OSharp.Data.OperationResult();
            // Three cases: a null or empty Id inserts a new row; an Id that is not stored inserts
            // a row under that Id; an existing Id updates it. For example, Id "abc" with no stored
            // row leads to an insert. The UpdateAsync branch therefore only sees an Id that
            // existed when CheckExists ran.
            if (string.IsNullOrEmpty(dto.Id))
            {
                result = await Repository.InsertAsync(entities);
            }
            else
            {
                // CheckExists runs a separate query before the write, and only after the empty-Id
                // case is excluded, so its NotNull check cannot fail here.
                if (!CheckExists(dto.Id))
                {
                    result = await Repository.InsertAsync(entities);
                }
                else
                {
                    result = await Repository.UpdateAsync(entities);
                }
            }
            return result.ToAjaxResult();
        }

        private async Task<OSharp.AspNetCore.UI.AjaxResult> Delete(string[] ids, string S_CODE)
        {
            OSharp.Data.Check.NotNull(ids, nameof(ids));
            // For each id, DeleteAsync calls the check before deleting. A row of another category
            // throws an OsharpException naming its Id and the expected code, so the call ends in
            // an exception rather than a returned AjaxResult.
            return (await Repository.DeleteAsync(ids, entity => entity.S_CODE == S_CODE ? Task.CompletedTask : throw new OSharp.Exceptions.OsharpException($"编号为“{entity.Id}”的配置不是{S_CODE}"))).ToAjaxResult();
        }
        private bool CheckExists(string id)
        {
            // Throws for a null id; an empty string passes this check and simply matches no row.
            OSharp.Data.Check.NotNull(id, nameof(id));
            // Returns true when any row has this Id.
            return Repository.CheckExists(p => p.Id == id);
        }
    }
}
