/*
 * Runs a loop that, every configured number of seconds (60 by default), finds schedule records
 * that have reminders on, are not finished, and start within a reminder window, then publishes one
 * message event per record. ExecuteAsync reads the interval on each pass, waits that long, and
 * then calls DoWork synchronously with the same interval. That interval also sets the width of the
 * query window, so consecutive passes look at roughly adjacent time slices. DoWork opens a service
 * scope per pass, returns early when no enabled EF Core pack is registered, and waits for all
 * publish tasks before it ends. Errors are logged at each level, so the loop keeps going until the
 * stopping token is cancelled.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;

using JalleLor.Framework.Message.Events;
using JalleLor.Workplace.Entities;

using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

using OSharp.AspNetCore.UI;
using OSharp.Core.Options;
using OSharp.Core.Packs;
using OSharp.Data;
using OSharp.Entity;
using OSharp.EventBuses;
using OSharp.Extensions;
using OSharp.Reflection;

namespace JalleLor.Application.Workplace;

/// <summary>
/// 用户日程后台服务
/// </summary>
public class UserScheduleWorker : BackgroundService
{
    private readonly IServiceProvider _serviceProvider;
    private readonly ILogger<UserScheduleWorker> _logger;

    private DefaultDbContext _db;

    private Timer _timer;

    /// <summary>
    /// 初始化一个<see cref="UserScheduleWorker"/>类型的新实例
    /// </summary>
    public UserScheduleWorker(IServiceProvider serviceProvider, ILogger<UserScheduleWorker> logger)
    {
        _serviceProvider = serviceProvider;
        _logger = logger;
    }

    #region Overrides of BackgroundService

    /// <summary>
    /// Triggered when the application host is ready to start the service.
    /// </summary>
    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        stoppingToken.Register(() => _logger.LogDebug("ExecuteAsync.Register"));

        while (!stoppingToken.IsCancellationRequested)
        {
            try
            {
                IConfiguration config = Singleton<IConfiguration>.Instance;
                // The interval is read again on every pass, so a configuration change takes effect
                // on the next cycle.
                double? intervalTime = config["JalleLor:UserSchedule:ExecuteSecond"].CastTo<double?>();
                if (intervalTime == null)
                {
                    _logger.LogWarning("请增加配置节点[JalleLor:UserSchedule:ExecuteSecond]。默认为60");
                }

                // The delay comes before the work, so the first reminders go out one interval
                // after startup. Cancelling during the delay throws; the catch below logs it and
                // the while condition then ends the loop.
                await Task.Delay(TimeSpan.FromSeconds(intervalTime ?? 60), stoppingToken);
                // The same interval is passed in so each pass's query window is as wide as the
                // wait. DoWork blocks, so the next wait starts only after all its publishes end.
                DoWork(intervalTime ?? 60);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, ex.Message);
            }
        }
    }

    #endregion

    private void DoWork(double intervalTime)
    {
        try
        {
            using IServiceScope scope = _serviceProvider.CreateScope();
            IServiceProvider scopedProvider = scope.ServiceProvider;

           

            // Querying the repository needs an enabled pack derived from
            // EntityFrameworkCorePackBase. Without one, the pass does nothing.
            var packs = scopedProvider.GetServices<OsharpPack>().Where(p => p.GetType().IsBaseOn<EntityFrameworkCorePackBase>()).ToList();
            if (packs.Count == 0 || packs.All(p => !p.IsEnabled))
            {
                return;
            }

            //获取未完成、提醒方式模式相应提醒时间下 在时间范围内的日程信息
            var list = scopedProvider.GetService<IRepository<HT_SMART_USER_SCHEDULE_CON, string>>().QueryAsNoTracking()
            .Where(x => x.REMIND_FLAG && !x.FINISH_FLAG &&
            (x.REMIND_MODE == "15min" ? (x.START_DATE.Value <= DateTime.Now.AddMinutes(15) && x.START_DATE > DateTime.Now.AddMinutes(15).AddSeconds(-intervalTime)) 
            : x.REMIND_MODE == "30min" ? (x.START_DATE.Value <= DateTime.Now.AddMinutes(30) && x.START_DATE > DateTime.Now.AddMinutes(30).AddSeconds(-intervalTime))
            : x.REMIND_MODE == "1h" ? (x.START_DATE.Value <= DateTime.Now.AddHours(1) && x.START_DATE > DateTime.Now.AddHours(1).AddSeconds(-intervalTime))
            : x.REMIND_MODE == "2h" ? (x.START_DATE.Value <= DateTime.Now.AddHours(2) && x.START_DATE > DateTime.Now.AddHours(2).AddSeconds(-intervalTime))
            : x.REMIND_MODE == "1d" ? (x.START_DATE.Value <= DateTime.Now.AddDays(1) && x.START_DATE > DateTime.Now.AddDays(1).AddSeconds(-intervalTime))
            : x.REMIND_MODE == "2d" ? (x.START_DATE.Value <= DateTime.Now.AddDays(2) && x.START_DATE > DateTime.Now.AddDays(2).AddSeconds(-intervalTime))
            : x.REMIND_MODE == "7d" ? (x.START_DATE.Value <= DateTime.Now.AddDays(7) && x.START_DATE > DateTime.Now.AddDays(7).AddSeconds(-intervalTime))
            : (x.START_DATE.Value <= DateTime.Now && x.START_DATE > DateTime.Now.AddSeconds(-intervalTime)))
            ).ToList();
            // The query keeps schedules whose start lies in (now + lead − interval, now + lead],
            // where lead comes from REMIND_MODE. For example, with "15min" and a 60 s interval at
            // 10:00:00, it keeps starts after 10:14:00 up to 10:15:00. Any other mode uses a lead
            // of zero, giving starts within the last interval.
            var unsendBlock = new BlockingCollection<HT_SMART_USER_SCHEDULE_CON>();
            list.ForEach(unsend => unsendBlock.TryAdd(unsend));

            List<Task> taskList = new List<Task>();
            foreach (var p in unsendBlock)
            {

                // Each record is published on its own task. The foreach variable is fresh per
                // iteration, so each closure sees its own record.
                taskList.Add(Task.Factory.StartNew(() =>
                {
                    using IServiceScope s = scopedProvider.CreateScope();
                    var _hostLogger = s.ServiceProvider.GetService<ILogger<UserScheduleWorker>>();
                    var _eventBus = scopedProvider.GetService<IEventBus>();
                    try
                    {
                        _hostLogger.LogInformation($"{DateTime.Now:yyyyMMdd HH:mm:ss:fff}:日程提醒->{p.TITLE}|{p.START_DATE}");
                        AjaxResult ajaxResult = new AjaxResult();
                        // A failed publish only affects this record; the other tasks carry on.
                        try
                        {
                            //发布消息事件
                            _eventBus.Publish(new MessageQueueEventData
                            {
                                ForeignId = p.Id.ToString(),
                                RelateEntity = typeof(HT_SMART_USER_SCHEDULE_CON),
                                TypeName = "用户日程",
                                MessageTitle = $"{p.U_CNAME}, 您的日程安排： {p.TITLE}, {p.START_DATE.Value}",
                                Message = $"{p.U_CNAME}, 您的日程安排： {p.TITLE}, {p.START_DATE.Value}",
                                MessageDatas = new string[] { p.U_CNAME, p.START_DATE.Value.ToString(), p.TITLE },
                                MessageDate = DateTime.Now,
                                MessageUserId = p.CreatedId
                            });
                        }
                        catch (Exception ex)
                        {
                            // A failed publish is recorded in ajaxResult and logged, so one
                            // failure does not stop the other reminders.
                            ajaxResult = new AjaxResult(ex.Message, AjaxResultType.Error);
                            _hostLogger.LogError(ex, ex.Message);
                        }
                        
                        ajaxResult.Data = p;
                        
                    }
                    catch (Exception ex)
                    {
                        // Catches failures outside the publish itself, such as logging, so one
                        // task's error stays inside that task.
                        _hostLogger.LogError(ex, ex.Message);
                        return;
                    }
                }));

                
            }

            // Blocks until every publish task has finished, so the scope created at the top of
            // DoWork is not disposed while tasks still use it.
            Task.WaitAll(taskList.ToArray());
        }
        catch (Exception ex)
        {
            // Anything thrown during this pass is logged here, and the caller's loop continues.
            _logger.LogError(ex, ex.Message);
            return;
        }
    }

    #region Overrides of BackgroundService

    /// <summary>
    /// 释放资源
    /// </summary>
    public override void Dispose()
    {
        // The null-conditional call lets disposal run whether or not a timer was ever assigned.
        _timer?.Dispose();
        base.Dispose();
    }

    #endregion
}
