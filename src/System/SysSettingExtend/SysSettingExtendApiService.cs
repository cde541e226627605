/*
 * Pushes configuration to external systems registered as SYS_SETTINGS_EXT_CON rows, and tests
 * database and Redis connections. The Sync*Con endpoints first save the posted JObject locally
 * through SettingsHelper.SaveApiConfig under fixed or given section paths. When sync is true, they
 * pick target rows by a flag or a group and go through SyncCon, which also merges those sections
 * into each group's default row via OverSectionByPath. SyncSettings instead sends each selected
 * row the stored S_VAL of its group default. Both routes end in SyncProcess, which posts to every
 * row with SyncTo, builds one log entry per row, saves row updates and logs in one commit, and
 * folds the per-row outcomes into a single AjaxResult.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using JalleLor.Core.Service;
using JalleLor.Framework.Appsettings.Core;
using JalleLor.Framework.Appsettings.Init;
using JalleLor.Framework.Http;
using JalleLor.System.SysSettingExtend.Entities;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using OSharp.AspNetCore.Mvc;
using OSharp.AspNetCore.UI;
using OSharp.Authorization.Modules;
using OSharp.Data;
using OSharp.Entity;
using OSharp.Extensions;
using StackExchange.Redis;

namespace JalleLor.Application.System.SysSettingExtend
{
    [ModuleInfo(Position = "SysSetting", PositionName = "系统参数配置")]
    [Description("系统管理-扩展系统参数配置")]
    [AreaInfo("System", Display = "系统管理", Order = 3)]
    public class SysSettingExtendApiService : DynamicServiceBase
    {
        public SysSettingExtendApiService(IServiceProvider provider)
        : base(provider)
        { }
        /// <summary>
        /// Each of these properties resolves its service from the provider on every access rather
        /// than holding it in a field.
        /// </summary>
        protected IRepository<SYS_SETTINGS_EXT_CON, string> Repository => ServiceProvider.GetService<IRepository<SYS_SETTINGS_EXT_CON, string>>();
        protected IRepository<SYS_SETTINGS_EXT_LOG, string> LogRepository => ServiceProvider.GetService<IRepository<SYS_SETTINGS_EXT_LOG, string>>();
        public IDefaultHttpService defaultHttpService => ServiceProvider.GetService<IDefaultHttpService>();

        public IWebHostEnvironment webHostEnvironment => ServiceProvider.GetService<IWebHostEnvironment>();
        public SettingsHelper settingsHelper => ServiceProvider.GetService<SettingsHelper>();
        public IInitDBHelper initDBHelper => ServiceProvider.GetService<IInitDBHelper>();
        public ProcessHelper processHelper => ServiceProvider.GetService<ProcessHelper>();

        [HttpPost]
        [ModuleInfo]
        [Description("同步外部系统配置")]
        public async Task<AjaxResult> SyncSettings(string[] ids)
        {
            // Ids with no matching row are dropped without error; an empty or unmatched list ends
            // in the Info result saying there is nothing to sync.
            SYS_SETTINGS_EXT_CON[] conArr = Repository.Query().Where(x => ids.Contains(x.Id)).ToArray();
            // Defaults are read with the no-tracking query here, since this route only reads their
            // S_VAL and never changes them.
            var groupDF = GetGroupDF(false, conArr.Select(x => x.S_GROUP_CODE).Distinct().ToArray());
            // No config and no query paths are passed, because procData supplies each row's body:
            // the JSON of its group default, or of the row itself when it is the default or its
            // group has none. With upStatus true, the sync fields are stamped on every row.
            // Example: rows A (default) and B in group G both receive A's S_VAL.
            return await SyncProcess(conArr, null, null, (x) => JObject.Parse(Encoding.UTF8.GetString(GetDefaultConfig(groupDF)(x).S_VAL)), null, true);
        }

        [HttpPost]
        [ModuleInfo]
        [Description("测试数据库连接")]
        public AjaxResult TestDataBaseCon(string databaseType, string ip, string port, string dbname, string uname, string pwd)
        {
            AjaxResult ajaxR = new AjaxResult("测试数据库连接通过", AjaxResultType.Success);
            // SettingsHelper builds the connection string from the raw fields for the given
            // database type; only a pass or fail is reported back, with no failure detail.
            var conString = settingsHelper.getConnStringByType(databaseType, ip, port, dbname, uname, pwd);
            if (!initDBHelper.TestDBAccessible(databaseType, conString))
            {
                ajaxR = new AjaxResult("数据库无法连接", AjaxResultType.Error);
            }
            return ajaxR;
        }

        [HttpPost]
        [ModuleInfo]
        [Description("测试Redis连接")]
        public AjaxResult TestRedisCon(dynamic data)
        {
            AjaxResult ajaxR = new AjaxResult("测试Redis连接通过", AjaxResultType.Success);
            try
            {
                var conn = new ConfigurationOptions();
                // Ip and Port are read from the dynamic body at run time and joined as host:port;
                // a null or empty Password leaves the option unset.
                conn.EndPoints.Add($"{data.Ip}:{data.Port}");
                if (!string.IsNullOrEmpty(data.Password?.ToString()))
                {
                    conn.Password = data.Password.ToString();
                }
                // The connection is opened only to prove it can be reached, then closed. Any
                // failure, including a bad endpoint string, is reported as "cannot connect".
                ConnectionMultiplexer.Connect(conn).Dispose();
            }
            catch (Exception)
            {
                ajaxR = new AjaxResult("Redis无法连接", AjaxResultType.Error);
            }
            return ajaxR;
        }

        [HttpPost]
        [ModuleInfo]
        [Description("写入扩展配置")]
        public async Task<AjaxResult> SyncExtensionsCon(
            JObject config,
            [FromQuery] string[] paths,
            bool sync = true
            )
        {
            // Targets are every row in the WEB group, whatever their flags. The local save on the
            // next line happens even when sync is false or every later push fails.
            SYS_SETTINGS_EXT_CON[] settingsArr = Repository.Query().Where(x => x.S_GROUP_CODE == "WEB").ToArray();
            settingsHelper.SaveApiConfig(paths, config);
            if (sync)
            {
                return await SyncCon(settingsArr, paths, "扩展配置", config);
            }
            return new AjaxResult("扩展配置写入成功", AjaxResultType.Success);
        }

        [HttpPost]
        [ModuleInfo]
        [Description("同步数据库配置")]
        public async Task<AjaxResult> SyncDataBaseCon(
            JObject config,
            bool sync = true
            )
        {
            // Targets are the rows with DATABASE_FLAG = 1; only the Default DbContext section is
            // saved and pushed.
            SYS_SETTINGS_EXT_CON[] settingsArr = Repository.Query().Where(x => x.DATABASE_FLAG == 1).ToArray();
            var paths = new string[] { "OSharp.DbContexts.Default" };
            settingsHelper.SaveApiConfig(paths, config);
            if (sync)
            {
                return await SyncCon(settingsArr, paths, "默认数据库", config);
            }
            return new AjaxResult("数据库配置写入成功", AjaxResultType.Success);
        }

        [HttpPost]
        [ModuleInfo]
        [Description("重启程序")]
        public void ReStart()
        {
            // Returns no AjaxResult, so the caller receives no message from this action.
            processHelper.Stop();
        }
        [HttpPost]
        [ModuleInfo]
        [Description("同步Redis配置")]
        public async Task<AjaxResult> SyncRedisCon(
            JObject config,
            bool sync = true
            )
        {
            // Targets are the rows with REDIS_FLAG = 1, and only the OSharp.Redis section is saved
            // and pushed.
            SYS_SETTINGS_EXT_CON[] settingsArr = Repository.Query().Where(x => x.REDIS_FLAG == 1).ToArray();
            string[] paths = new string[] { "OSharp.Redis" };
            ConfigurationOptions redisConfiguration = new ConfigurationOptions();
            // SelectToken returns null when "OSharp.Redis.Configuration" is missing, so a body
            // without it throws on ToString before anything is saved. Only the "host:port" before
            // the first comma is the endpoint: a saved Configuration carries its options after it.
            redisConfiguration.EndPoints.Add(config.SelectToken("OSharp.Redis.Configuration").ToString().Split(',')[0]);
            // Password, user and database are copied only when present and non-empty, so an empty
            // PassWord leaves the rebuilt options without a password.
            if (!(string.IsNullOrEmpty(config.SelectToken("OSharp.Redis.PassWord")?.ToString())))
            {
                redisConfiguration.Password = config.SelectToken("OSharp.Redis.PassWord")?.ToString();
            }
            if (!(string.IsNullOrEmpty(config.SelectToken("OSharp.Redis.UserID")?.ToString())))
            {
                redisConfiguration.User = config.SelectToken("OSharp.Redis.UserID")?.ToString();
            }
            if (!(string.IsNullOrEmpty(config.SelectToken("OSharp.Redis.DefaultDatabase")?.ToString())))
            {
                redisConfiguration.DefaultDatabase = config.SelectToken("OSharp.Redis.DefaultDatabase")?.CastTo<int>() ?? 0;
            }

            // Configuration is overwritten with the string form of the rebuilt options, so the
            // saved and pushed section holds the endpoint followed by any copied options,
            // comma-separated. OverSectionByPath later reads only the part before the first comma.
            config.SelectToken("OSharp.Redis.Configuration").Replace(redisConfiguration.ToString());
            settingsHelper.SaveApiConfig(paths, config);
            if (sync)
            {
                return await SyncCon(settingsArr, paths, "Redis", config);
            }
            return new AjaxResult("Redis配置写入成功", AjaxResultType.Success);
        }

        [HttpPost]
        [ModuleInfo]
        [Description("同步邮件配置")]
        public async Task<AjaxResult> SyncMailCon(
            JObject config,
            bool sync = true
            )
        {
            // Targets are the rows with EMAIL_FLAG = 1, and only the OSharp.MailSender section is
            // saved and pushed.
            SYS_SETTINGS_EXT_CON[] settingsArr = Repository.Query().Where(x => x.EMAIL_FLAG == 1).ToArray();
            string[] paths = new string[] { "OSharp.MailSender" };
            settingsHelper.SaveApiConfig(paths, config);
            if (sync)
            {
                return await SyncCon(settingsArr, paths, "邮件", config);
            }
            return new AjaxResult("邮件配置写入成功", AjaxResultType.Success);
        }

        /// <summary>
        /// Posts the same config and section paths to every row. Then, for each row that succeeded,
        /// it merges those sections into the stored S_VAL of its group default. groupDF comes from
        /// the tracking query, and getSectionSetting writes the merged bytes onto those default
        /// entities in place before SyncProcess calls Update and Commit. upStatus is false, so the
        /// sync date, flag and state stay unchanged on this route.
        /// </summary>
        private Task<AjaxResult> SyncCon(
            SYS_SETTINGS_EXT_CON[] settingsArr,
            string[] paths,
            string syncTitle,
            JObject config,
            Func<SYS_SETTINGS_EXT_CON, JObject> procData = null
            )
        {
            var groupDF = GetGroupDF(true, settingsArr.Select(x => x.S_GROUP_CODE).Distinct().ToArray());
            return SyncProcess(settingsArr, config, paths, procData, (a, suList) =>
            {
                var getSectionSetting = GetSectionSettingFunc(groupDF);
                // Several succeeded rows in one group resolve to the same default entity, so its
                // S_VAL is merged again for each such row with the same config and paths.
                foreach (var item in suList)
                {
                    var nItem = getSectionSetting(item, config, paths);
                    var sItem = a.FirstOrDefault(x => x.Id == nItem.Id);
                    if (sItem is not null)
                    {
                        sItem = nItem;
                    }
                    else
                    {
                        a.Append(sItem);
                    }
                }
                return a.ToArray();
            }, false, syncTitle);
        }

        /// <summary>
        /// Works row by row, awaiting each post before starting the next, so one slow or failing
        /// system delays the rest but does not stop them. Nothing is written to the database until
        /// every row has been tried.
        /// </summary>
        private async Task<AjaxResult> SyncProcess(
            SYS_SETTINGS_EXT_CON[] settingsArr,
            JObject config,
            string[] queryParams = null,
            Func<SYS_SETTINGS_EXT_CON, JObject> procData = null,
            Func<SYS_SETTINGS_EXT_CON[], List<SYS_SETTINGS_EXT_CON>, SYS_SETTINGS_EXT_CON[]> procResult = null,
            bool upStatus = true,
            string syncTitle = null
            )
        {
            var ajaxRList = new List<AjaxResult>();
            var syncLogList = new List<SYS_SETTINGS_EXT_LOG>();
            var succeedList = new List<SYS_SETTINGS_EXT_CON>();
            foreach (var item in settingsArr)
            {
                // A row whose post succeeds keeps this default result; only results typed Error
                // are counted as failures below.
                var ajaxResult = new AjaxResult();
                var syncLog = AddSyncLog(item);
                try
                {
                    await SyncTo(item, config, queryParams, procData);
                    syncLog.LOG_TEXT = syncTitle + "同步成功";
                    succeedList.Add(item);
                }
                catch (Exception ex)
                {
                    // The message is prefixed with the row's S_CODE; an exception with an empty
                    // Message falls back to its inner exception's message, which may be null.
                    ajaxResult = new AjaxResult(item.S_CODE + ":" + (string.IsNullOrEmpty(ex.Message) ? ex.InnerException?.Message : ex.Message), AjaxResultType.Error);
                    syncLog.LOG_TEXT = ajaxResult.Content;
                }
                string resultType = ajaxResult.Type.ToString();
                // With upStatus, SYNC_FLAG becomes 1 on failed rows too, and SYNC_STATE_CODE
                // records whether the attempt succeeded.
                if (upStatus)
                {
                    item.SYNC_DATE = DateTime.Now;
                    item.SYNC_FLAG = 1;
                    item.SYNC_STATE_CODE = resultType;
                }
                syncLog.LOG_STATE_CODE = resultType;
                ajaxRList.Add(ajaxResult);
                syncLogList.Add(syncLog);
            }
            if (procResult != null)
            {
                // procResult sees only the rows whose post succeeded, and the array it returns
                // replaces settingsArr for the update that follows.
                settingsArr = procResult(settingsArr, succeedList);
            }
            // Row updates and all log entries of the batch are saved together by the one commit
            // below.
            Repository.Update(settingsArr);
            LogRepository.Insert(syncLogList.ToArray());
            Repository.UnitOfWork.Commit();
            var ajaxR = new AjaxResult();
            var failedResults = ajaxRList.Where(x => x.Type == AjaxResultType.Error).ToList();
            var successCount = ajaxRList.Count - failedResults.Count;
            // Example: 3 rows with 1 failure gives Info with counts 2 and 1 plus the failure
            // message. 3 failures give Error listing all three messages, and no rows at all gives
            // Info saying there is nothing to sync.
            if (ajaxRList.Count > 0)
            {
                if (successCount > 0)
                {
                    if (successCount < ajaxRList.Count)
                    {
                        ajaxR.Type = AjaxResultType.Info;
                        ajaxR.Content = $"{successCount}个配置同步成功,"
                        + $"{failedResults.Count}个配置同步失败;" +
                        $"失败原因:{string.Join(",", failedResults.Select(x => x.Content))}";
                    }
                    else
                    {
                        ajaxR.Type = AjaxResultType.Success;
                        ajaxR.Content = "同步成功";
                    }
                }
                else
                {
                    ajaxR.Type = AjaxResultType.Error;
                    ajaxR.Content = $"同步失败;" +
                        $"失败原因:{string.Join(",", failedResults.Select(x => x.Content))}";
                }
            }
            else
            {
                ajaxR.Type = AjaxResultType.Info;
                ajaxR.Content = "没有需要同步的外部系统";
            }
            return ajaxR;
        }

        [HttpPost]
        [ModuleInfo]
        [Description("读取分组默认标识")]
        public List<(string, string)> GetGroupDfItemCode()
        {
            // Reads every group without tracking; the second item is null for a group that has no
            // row with DEFAULT_FLAG = 1.
            return GetGroupDF().Select(x => (x.Item1, x.Item2?.S_CODE)).ToList();
        }

        private Task<string> SyncTo(SYS_SETTINGS_EXT_CON item, JObject config, string[] queryParams = null, Func<SYS_SETTINGS_EXT_CON, JObject> procData = null)
        {
            // Slashes are trimmed from both ends of S_ROUTE, but S_URL is used as stored and must
            // end with its own separator. Example: S_URL 'base/' and S_ROUTE '/api/set/' give
            // 'base/api/set'.
            var autoUrl = item.S_URL + item.S_ROUTE.Trim('/');
            if (queryParams != null)
            {
                // Paths are appended as repeated paths parameters without URL encoding; ['A','B']
                // gives '?paths=A&paths=B'.
                autoUrl = autoUrl + "?paths=" + string.Join("&paths=", queryParams);
            }

            if (procData != null)
            {
                // procData replaces config for this row only, so the posted body then comes from
                // the row rather than from the caller.
                config = procData(item);
            }
            // Any exception from the post reaches SyncProcess, which records it as this row's
            // failure; the returned text is not used there.
            return defaultHttpService.Post<string>(autoUrl, config);
        }

        private SYS_SETTINGS_EXT_LOG AddSyncLog(SYS_SETTINGS_EXT_CON item)
        {
            // The log keeps S_URL plus the untrimmed S_ROUTE, so it can differ from the URL that
            // SyncTo posted to. LOG_TEXT and LOG_STATE_CODE are filled in later by SyncProcess.
            return new SYS_SETTINGS_EXT_LOG()
            {
                S_ID = item.Id,
                S_CODE = item.S_CODE,
                S_DESC = item.S_DESC,
                S_URL = item.S_URL + item.S_ROUTE,
            };
        }

        private (string, SYS_SETTINGS_EXT_CON)[] GetGroupDF(bool isTrack = false, string[] groupCodes = null)
        {
            // isTrack picks the tracking query for SyncCon, which changes the default rows, and
            // the no-tracking query for the read-only callers.
            var query = isTrack ? Repository.Query() : Repository.QueryAsNoTracking();
            if (groupCodes is not null)
            {
                query = query.Where(x => groupCodes.Contains(x.S_GROUP_CODE));
            }
            // Grouping runs in memory after AsEnumerable, and only group codes that have rows
            // appear. Each code is paired with its first row having DEFAULT_FLAG = 1, or with null
            // when there is none. Example: group G with A (flag 0) and B (flag 1) gives (G, B).
            return query.AsEnumerable()
                .GroupBy(x => x.S_GROUP_CODE)
                .Select(x => (x.Key, x.FirstOrDefault(a => a.DEFAULT_FLAG == 1)))
                .ToArray();
        }

        private Func<SYS_SETTINGS_EXT_CON, SYS_SETTINGS_EXT_CON> GetDefaultConfig((string, SYS_SETTINGS_EXT_CON)[] groups)
        {
            return item =>
            {
                // A row flagged as default maps to itself. So does a row whose group has no
                // default or is not in groups.
                if (item.DEFAULT_FLAG != 1)
                {
                    var dSettings = groups.FirstOrDefault(x => x.Item1 == item.S_GROUP_CODE).Item2;
                    if (dSettings is not null)
                    {
                        return dSettings;
                    }
                }
                return item;
            };
        }

        private Func<SYS_SETTINGS_EXT_CON, JObject, string[], SYS_SETTINGS_EXT_CON> GetSectionSettingFunc((string, SYS_SETTINGS_EXT_CON)[] groups)
        {
            return (item, config, paths) =>
            {
                // The returned entity is the group default itself, not a copy, so setting S_VAL
                // here changes that default row.
                var sItem = GetDefaultConfig(groups)(item);
                sItem.S_VAL = OverSectionByPath(sItem.S_VAL, config, paths);
                return sItem;
            };
        }

        private byte[] OverSectionByPath(byte[] sVal, JObject obj, string[] paths)
        {
            // ConvertConnStringToIPs is given the caller's config object before anything is read
            // from it. Any change it makes is therefore seen by every path below and by later
            // calls that share the same config.
            settingsHelper.ConvertConnStringToIPs(obj);
            var targetSettings = JObject.Parse(Encoding.UTF8.GetString(sVal));
            foreach (var path in paths)
            {
                // A section found at the same path in the target is replaced whole by the posted
                // one. The fallbacks below run only when the target lacks that path.
                if (targetSettings.SelectToken(path) != null)
                {
                    targetSettings.SelectToken(path).Replace(obj.SelectToken(path));
                    continue;
                }
                
                // A target without this section may still hold opcNetDemoConfig.DataSourceValue.
                // If so, that value is rebuilt as JSON from the posted ConnectionString through
                // ReplaceDbConfigLabel with the host, port, database, user and password label
                // names, then given the database type and the fixed service name Default. If it is
                // absent too, the path is skipped.
                if (path == "OSharp.DbContexts.Default") {
                    var jsonpath = "opcNetDemoConfig.DataSourceValue";
                    if (targetSettings.SelectToken(jsonpath) != null)
                    {
                        var labelSource = obj.SelectToken(path);
                        var nowLblObj = labelSource.SelectToken("ConnectionString");
                        var nowLbl = JToken.Parse(settingsHelper.ReplaceDbConfigLabel(nowLblObj.ToString(),
                                                                                "DataSourceHost",
                                                                                "DataSourcePort",
                                                                                "Database",
                                                                                "UserID",
                                                                                "PassWord"
                                                                                )
                                                                                );

                        nowLbl["DataSourceType"] = labelSource["DatabaseType"];
                        nowLbl["DataSourceServiceName"] = "Default";
                        targetSettings.SelectToken(jsonpath).Replace(nowLbl);
                    }
                }

                // This fallback writes RedisHost and RedisPort into the posted Redis section
                // itself, so the caller's config changes even when the target has neither Redis
                // path. Example: Configuration 'redis-host:6379,password=x' gives RedisHost
                // 'redis-host' and RedisPort '6379'.
                if (path == "OSharp.Redis")
                {
                    var labelSource = obj.SelectToken(path);
                    // Splits "host:port" on ':' and reads both halves, so a Configuration value
                    // with no colon throws here. The options after the first comma are left out.
                    var hostPort = ((string)labelSource.SelectToken("Configuration")).Split(',')[0].Split(":");
                    labelSource["RedisHost"] = hostPort[0];
                    labelSource["RedisPort"] = hostPort[1];

                    var redisJsonPath = "opcNetServiceConfig.RedisConfigValue";
                    var rootRedisJsonPath = "RedisConfigValue";
                    // The nested opcNetServiceConfig path takes precedence over the root
                    // RedisConfigValue, and only one of them is replaced.
                    if (targetSettings.SelectToken(redisJsonPath) != null)
                    {
                        targetSettings.SelectToken(redisJsonPath).Replace(labelSource);
                    }
                    else if (targetSettings.SelectToken(rootRedisJsonPath) != null)
                    {
                        targetSettings.SelectToken(rootRedisJsonPath).Replace(labelSource);
                    }
                }
            }
            // The merged settings are serialized with JToken.ToString, which indents them, so the
            // stored bytes come back indented whatever their original layout.
            return Encoding.UTF8.GetBytes(targetSettings.ToString());
        }
    }
}
