/*
 * Stores user calendar events. Create and UpdateWhole expand a repeating event into one record per
 * occurrence within a year of its first start, and all of them share a newly generated
 * REPEAT_CONID. UpdateWhole deletes the current user's whole group and rebuilds it from the edited
 * event, moving the first start back into the period of the old first occurrence. DeleteWhole
 * removes whole groups owned by the current user. Each occurrence is computed from the first date
 * times a count, so month-end dates do not drift.
 */
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using JalleLor.Framework.Appsettings.Core;
using JalleLor.Workplace.Dtos;
using JalleLor.Workplace.Entities;
using OSharp.AspNetCore.Mvc.Filters;
using OSharp.AspNetCore.UI;
using OSharp.Authorization;
using OSharp.Authorization.Modules;
using OSharp.Data;
using OSharp.Entity;
using OSharp.Filter;
using OSharp.Identity;
using Microsoft.AspNetCore.Mvc;
using JalleLor.Workplace.Helper;
using JalleLor.Framework.Dapper;
using Microsoft.Extensions.DependencyInjection;
using System;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace JalleLor.Application.Workplace
{
    [ModuleInfo(Position = "Workplace" , PositionName = "工作台")]
    [Description("工作台-我的日程-用户日程配置")]
    public class HT_SMART_USER_SCHEDULE_CONApiService : WorkplaceApiService<HT_SMART_USER_SCHEDULE_CON, HT_SMART_USER_SCHEDULE_CONInputDto, HT_SMART_USER_SCHEDULE_CONOutputDto, string>
    {

        public HT_SMART_USER_SCHEDULE_CONApiService(IServiceProvider provider)
            : base(provider)
        {

        }
        private ISqlService sqlService => ServiceProvider.GetService<ISqlService>();
        /// <summary>
        /// Resolved from the service provider on every access.
        /// </summary>
        protected IRepository<HT_SMART_USER_SCHEDULE_CON, string> HT_SMART_USER_SCHEDULE_CONRepository =>
            ServiceProvider.GetService<IRepository<HT_SMART_USER_SCHEDULE_CON, string>>();

        #region 重写父类方法
        /// <summary>
        /// 读取列表
        /// </summary>
        /// <param name="request">列表请求数据模型</param>
        /// <returns>JSON</returns>
        [HttpPost]
        [ModuleInfo]
        [DependOnFunction("Get")]
        [DependOnFunction("CheckExists")]
        [Description("读取列表")]
        [LoggedIn]
        public override PageData<HT_SMART_USER_SCHEDULE_CONOutputDto> Read(PageRequest request)
        {
            // Passed by ref so the extension can change the request before the base query runs.
            this.CheckRequestForMine(ref request);

            return base.Read(request);
        }
        /// <summary>
        /// 新增
        /// </summary>
        /// <param name="dtos">待新增的信息列表</param>
        /// <returns>新增结果</returns>
        [HttpPost]
        [ModuleInfo]
        [DependOnFunction("Read")]
        [UnitOfWork]
        [LoggedIn]
        [Description("新增")]
        public override async Task<AjaxResult> Create(HT_SMART_USER_SCHEDULE_CONInputDto[] dtos)
        {
            // Non-repeating entries are inserted as given, and repeating ones are replaced by
            // their occurrences. Everything goes into a single InsertAsync call.
            List<HT_SMART_USER_SCHEDULE_CONInputDto> dtoList = new List<HT_SMART_USER_SCHEDULE_CONInputDto>();
            foreach (var dto in dtos)
            {
                if (dto.REPEAT_FLAG)
                {
                    InsertRepeatItems(dto, dtoList);
                }
                else
                {
                    dtoList.Add(dto);
                }
            }

            OperationResult result = await HT_SMART_USER_SCHEDULE_CONRepository.InsertAsync(dtoList.ToArray());
            return result.ToAjaxResult();
        }
        /// <summary>
        /// 更新
        /// </summary>
        /// <param name="dtos">待更新的信息列表</param>
        /// <returns>更新结果</returns>
        [HttpPost]
        [ModuleInfo]
        [DependOnFunction("Read")]
        [UnitOfWork]
        [LoggedIn]
        [Description("更新整个重复事件")]
        public async Task<AjaxResult> UpdateWhole(HT_SMART_USER_SCHEDULE_CONInputDto[] dtos)
        {
            List<HT_SMART_USER_SCHEDULE_CONInputDto> dtoList = new List<HT_SMART_USER_SCHEDULE_CONInputDto>();
            int userId = User.Identity.GetUserId<int>();
            foreach (var dto in dtos)
            {
                // Entries without REPEAT_FLAG are skipped entirely. For repeating ones, the
                // group's earliest start is read before the group is deleted, because those rows
                // are gone afterwards.
                if (dto.REPEAT_FLAG)
                {
                    //当前用户的事件重复组，尚无重复组的单个事件按其编号
                    Expression<Func<HT_SMART_USER_SCHEDULE_CON, bool>> group = x => x.CreatedId == userId && (string.IsNullOrEmpty(dto.REPEAT_CONID) ? x.Id == dto.Id : x.REPEAT_CONID == dto.REPEAT_CONID);
                    //当前事件重复组中最小开始时间
                    var oldMinStartDate = HT_SMART_USER_SCHEDULE_CONRepository.QueryAsNoTracking().Where(group).Min(x => x.START_DATE);
                    //删除重复组全部数据
                    HT_SMART_USER_SCHEDULE_CONRepository.DeleteBatch(group);
                    // With no start date, the entry is re-expanded unchanged, and the expansion
                    // itself adds nothing for a null start.
                    if (dto.START_DATE != null)
                    {
                        TimeSpan? eventDurationTime = null;

                        //旧事件持续时长
                        if (dto.END_DATE != null && dto.START_DATE != null)
                        {
                            // Start 09:00 and end 10:30 give a duration of 1:30.
                            eventDurationTime = dto.END_DATE - dto.START_DATE;
                        }
                        if (oldMinStartDate != null)
                        {
                            // The old first date is kept with the new time of day, then shifted by
                            // mode. In weekly mode, an old Monday with a new Wednesday start moves
                            // forward by 3 minus 1, which is 2 days. With a new Sunday and an old
                            // Friday, it moves back by 0 minus 5, which is 5 days.
                            dto.START_DATE = getNewFstStartDateTime(dto.REPEAT_MODE, oldMinStartDate.Value.Date + dto.START_DATE.Value.TimeOfDay, dto.START_DATE.Value);
                            if (eventDurationTime != null)
                            {
                                // Keeps the original duration from the new start.
                                dto.END_DATE = dto.START_DATE.Value.Add(eventDurationTime.Value);
                            }
                        }
                    }
                    // Expansion generates a new REPEAT_CONID, so the rebuilt group no longer
                    // carries the old id.
                    InsertRepeatItems(dto, dtoList);
                }
            }

            OperationResult result = await HT_SMART_USER_SCHEDULE_CONRepository.InsertAsync(dtoList.ToArray());
            return result.ToAjaxResult();
        }
        /// <summary>
        /// 整个重复事件删除
        /// </summary>
        /// <param name="repeatConIds">待删除的重复组编号</param>
        /// <returns>JSON</returns>
        [HttpPost]
        [ModuleInfo]
        [DependOnFunction("Read")]
        [UnitOfWork]
        [LoggedIn]
        [Description("整个重复事件删除")]
        public AjaxResult DeleteWhole(string[] repeatConIds)
        {
            // Deletes only rows created by the current user whose REPEAT_CONID is in the given
            // list.
            int userId = User.Identity.GetUserId<int>();
            //删除当前用户重复组全部数据
            int delete = HT_SMART_USER_SCHEDULE_CONRepository.DeleteBatch(x => x.CreatedId == userId && repeatConIds.Any(y => y == x.REPEAT_CONID));

            // A nonzero count gives success with that count in the message. Otherwise the result
            // is NoChanged, for example when no id matches.
            return (delete > 0 ? new OperationResult(OperationResultType.Success, $"{delete}个信息删除成功") : new OperationResult(OperationResultType.NoChanged)).ToAjaxResult();
        }

        #endregion

        #region Private

        /// <summary>
        /// 插入重复事件记录
        /// </summary>
        /// <param name="dto">插入的事件信息</param>
        private void InsertRepeatItems(HT_SMART_USER_SCHEDULE_CONInputDto dto, List<HT_SMART_USER_SCHEDULE_CONInputDto> list)
        {
            //当前事件重复组CONID
            string conId = Guid.NewGuid().ToString("N");
            // A null start adds nothing at all, even for a repeating entry.
            var startDateTime = dto.START_DATE;
            var endDateTime = dto.END_DATE;
            int count = 0;
            if (startDateTime != null)
            {
                // The window ends just before one year after the first start. Daily gives 365 or
                // 366 occurrences, weekly 53 (counts 0 to 52), monthly 12 and yearly 1. An unknown
                // mode yields a null next start, which ends the loop after the first record.
                var oneYear = startDateTime.Value.AddYears(1);
                while (startDateTime < oneYear)
                {
                    //星期几重复排除星期六，星期天
                    bool isWeekend = dto.REPEAT_MODE == "wd"
                        && (startDateTime.Value.DayOfWeek == DayOfWeek.Saturday || startDateTime.Value.DayOfWeek == DayOfWeek.Sunday);

                    // In "wd" mode, Saturdays and Sundays are skipped but still counted, so the
                    // next date still advances.
                    if (!isWeekend)
                    {
                        // A JSON round-trip gives each occurrence its own object. Adding dto
                        // itself would make every list entry the same instance.
                        HT_SMART_USER_SCHEDULE_CONInputDto copy = JsonConvert.DeserializeObject<HT_SMART_USER_SCHEDULE_CONInputDto>(JsonConvert.SerializeObject(dto));
                        copy.START_DATE = startDateTime;
                        if (endDateTime != null)
                        {
                            copy.END_DATE = endDateTime;
                        }
                        // Cleared so that no copy carries the source record's Id.
                        copy.Id = null;
                        copy.REPEAT_CONID = conId;
                        list.Add(copy);
                    }

                    // Each date is computed from the first date and the count, not from the
                    // previous date. A first start on the 31st gives the 30th or 28th in short
                    // months and the 31st again after them.
                    count++;
                    if (endDateTime != null)
                    {
                        // The end moves by the same mode. A null end stays null.
                        endDateTime = getRepeatDateTime(dto.REPEAT_MODE, dto.END_DATE.Value, count);
                    }
                    startDateTime = getRepeatDateTime(dto.REPEAT_MODE, dto.START_DATE.Value, count);
                }
            }
        }

        /// <summary>
        /// 重复事件第count次重复的时间（按首个事件时间推算，月末、闰日不随短月顺延）
        /// </summary>
        /// <param name="repeatMode">重复模式</param>
        /// <param name="dateTime">首个事件时间</param>
        /// <param name="count">重复次数</param>
        /// <returns></returns>
        private DateTime? getRepeatDateTime(string repeatMode, DateTime dateTime, int count)
        {
            // "d" and "wd" both step by days, "w" steps by 7 days, and "m" and "y" use AddMonths
            // and AddYears, which clamp to the last day of a shorter month. Any other mode returns
            // null.
            switch (repeatMode)
            {
                case "d":
                case "wd":
                    return dateTime.AddDays(count);
                case "w":
                    return dateTime.AddDays(7 * count);
                case "m":
                    return dateTime.AddMonths(count);
                case "y":
                    return dateTime.AddYears(count);
                default:
                    return null;
            }
        }

        /// <summary>
        /// 重复事件下个开始时间
        /// </summary>
        /// <param name="repeatMode">重复模式</param>
        /// <param name="dateTime">重复组最小时间</param>
        /// <param name="slctDateTime">选择的时间</param>
        /// <returns></returns>
        private DateTime? getNewFstStartDateTime(string repeatMode, DateTime dateTime, DateTime slctDateTime)
        {
            switch (repeatMode)
            {
                case "w":
                    // DayOfWeek numbers run from Sunday as 0 to Saturday as 6, so the result stays
                    // in the Sunday-to-Saturday week of the old first date.
                    return dateTime.AddDays(slctDateTime.DayOfWeek - dateTime.DayOfWeek);
                case "m":
                    // An old first date on day 10 with a selected day 25 moves forward by 15 days.
                    return dateTime.AddDays(slctDateTime.Day - dateTime.Day);
                case "y":
                    // The shift is the difference in day of year, so the old year keeps the
                    // selected day of year.
                    return dateTime.AddDays(slctDateTime.DayOfYear - dateTime.DayOfYear);
                default:
                    // "d", "wd" and unknown modes keep the old first date with the new time of
                    // day.
                    return dateTime;
            }
        }
        #endregion
    }
}
