/*
 * Manages generated shift schedule rows. Read rewrites day-based filtering and sorting into
 * conditions on WORK_START. Create first deletes every existing row that shares a submitted
 * SHIFTRULEID, then calls generateShiftArray. That method reads the rule's shift times and class
 * order through the two extra repositories and rotates the classes across consecutive shifts. All
 * generated rows are inserted in one call, inside the unit of work applied by the ServiceFilter.
 */
using JalleLor.Base.ClassGroup.Entities;
using JalleLor.Base.ClassGroup.Dtos;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

using OSharp.AspNetCore;
using OSharp.AspNetCore.UI;
using OSharp.AspNetCore.Mvc;
using OSharp.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Mvc;

using OSharp.Data;
using OSharp.Core.Options;
using OSharp.Entity;
using OSharp.Authorization;
using OSharp.Authorization.Modules;
using OSharp.Filter;
using OSharp.Mapping;
using JalleLor.Core;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Caching.Distributed;
using JalleLor.Core.Extensions;
using Microsoft.Extensions.Configuration;

using Microsoft.AspNetCore.Http;using System.Threading;
using Microsoft.Extensions.Logging.Abstractions;

namespace JalleLor.Application.Base.ClassGroup
{
    /// <summary>
    /// 工厂模型-班组排班管理业务服务
    /// </summary>
    [ModuleInfo(Position = "ClassGroups", PositionName = "班组排班模块")]
    [Description("工厂模型-班组排班管理")]
    public class ShiftArrayApiService : ClassGroupApiServiceBase<HT_BASE_SHIFTARRAY, HT_BASE_SHIFTARRAYInputDto, HT_BASE_SHIFTARRAYOutputDto, int>
    {
        /// <summary>
        /// 初始化一个<see cref="ShiftArrayApiService"/>类型的新实例
        /// </summary>
        public ShiftArrayApiService(IServiceProvider provider)
            : base(provider)
        {
        }

        /// <summary>
        /// 获取 班次信息管理仓储对象
        /// </summary>
        protected IRepository<HT_BASE_SHIFTTIME, int> HT_BASE_SHIFTTIMERepository =>
            ServiceProvider.GetService<IRepository<HT_BASE_SHIFTTIME, int>>();
        /// <summary>
        /// 获取 排班顺序管理仓储对象
        /// </summary>
        protected IRepository<HT_BASE_CLASSORDER, int> HT_BASE_CLASSORDERRepository => 
            ServiceProvider.GetService<IRepository<HT_BASE_CLASSORDER, int>>();

        /// <summary>
        /// 读取
        /// </summary>
        [HttpPost]
        [ModuleInfo]
        [Description("读取")]
        public override PageData<HT_BASE_SHIFTARRAYOutputDto> Read(PageRequest request)
        {
            // Throws on a null request; FilterGroup and PageCondition are then used without
            // further checks.
            Check.NotNull(request, nameof(request));

            //取出请求中的过滤对象
            var filter = request.FilterGroup.Rules.FirstOrDefault(x => x.Field == "WORK_DATE");

            // A WORK_DATE rule names a calendar day while rows store start times, so it is swapped
            // for a half-open day range on WORK_START.
            if(filter!=null)
            {
                //从过滤条件中删除筛选规则，添加两条新的筛选规则
                request.FilterGroup.Rules.Remove(filter);
                // The lower bound keeps the original value, so a value of day D matches rows
                // starting at D 00:00 or later.
                request.FilterGroup.Rules.Add(new FilterRule("WORK_START", filter.Value, FilterOperate.GreaterOrEqual));
                // The upper bound parses the value's text and adds one day, matching rows that
                // start before D+1 00:00; text that DateTime.Parse cannot read throws here.
                request.FilterGroup.Rules.Add(new FilterRule("WORK_START", DateTime.Parse(filter.Value.ToString()).AddDays(1), FilterOperate.Less));
            }

            var sorts= request.PageCondition.SortConditions.ToList();
            var sortVal = sorts.FirstOrDefault(x => x.SortField == "WORK_DATE");
            // A WORK_DATE sort is replaced by WORK_START in the same direction, and the
            // replacement moves to the end of the list.
            if (sortVal != null)
            {
                sorts.Remove(sortVal);
                sorts.Add(new SortCondition("WORK_START", sortVal.ListSortDirection));
            }
            // SHIFTRULEID and WORK_START are appended only when absent, so results fall back to
            // rule and then start time without duplicating a field.
            if (sorts.All(x => x.SortField != "SHIFTRULEID"))
            {
                sorts.Add(new SortCondition("SHIFTRULEID"));
            }
            if (sorts.All(x => x.SortField != "WORK_START"))
            {
                sorts.Add(new SortCondition("WORK_START"));
            }
            request.PageCondition.SortConditions= sorts.ToArray();

            return base.Read(request);
        }

        /// <summary>
        /// 批量添加数据对象
        /// </summary>
        /// <param name="dtos">要添加的数据</param>
        /// <returns>业务操作result</returns>
        [HttpPost]
        [ModuleInfo]
        [DependOnFunction("Read")]
        [ServiceFilter(typeof(UnitOfWorkAttribute))]
        [Description("新增")]
        public override async Task<AjaxResult> Create(HT_BASE_SHIFTARRAYInputDto[] dtos)
        {

            //拿到前端的排班顺序对象，判断之前的数据中是否有同规则的排班顺序，如果有则删除
            Check.NotNull(dtos, nameof(dtos));
            // Clears old rows for each submitted rule before generating, so resubmitting a rule
            // replaces its schedule instead of adding to it.
            foreach (var item in dtos)
            {
                //更新之前的排班顺序
                if(await Repository.CheckExistsAsync(x=>x.SHIFTRULEID== item.SHIFTRULEID))
                {
                    //校验是否修改过同一个规则，先删除同一规则之前的所有数据
                    int[] ids = Repository.QueryAsNoTracking().Where(x=>x.SHIFTRULEID==item.SHIFTRULEID).Select(x=>x.Id).ToArray();
                    // Ids come from a no-tracking query and are deleted by key in one call.
                    var result = await Repository.DeleteAsync(ids);
                    // If a delete fails, Create returns an error at once and nothing is generated
                    // or inserted.
                    if (result.Error)
                    {
                        return new OperationResult { ResultType=OperationResultType.Error,Message= "发生错误，请稍后再试" }.ToAjaxResult();
                    }
                }
            }
            //生成新的列表
            var arrays= generateShiftArray(dtos);


            return (await Repository.InsertAsync(arrays)).ToAjaxResult();
        }

        /// <summary>
        /// Expands each request into one row per shift per day from WORK_START, starting at the
        /// chosen shift on day 0. Example: shifts Day 08:00–20:00 and Night 20:00–08:00, classes X,
        /// Y, Z, chosen Y and Night, two days gives Y Night, then Z Day, then X Night.
        /// </summary>
        private List<HT_BASE_SHIFTARRAYInputDto> generateShiftArray(HT_BASE_SHIFTARRAYInputDto[] dtos)
        {
            List<HT_BASE_SHIFTARRAYInputDto> outPut = new List<HT_BASE_SHIFTARRAYInputDto>();
            foreach (var item in dtos)
            {
                var transition= new List<HT_BASE_SHIFTARRAYInputDto>();
                //取出前端传回的班次数据，按照开始时间属性排序
                HT_BASE_SHIFTTIME[] shiftTimeList= HT_BASE_SHIFTTIMERepository.QueryAsNoTracking()
                                                                              .Where(x=>x.SHIFTRULEID == item.SHIFTRULEID)                            
                                                                              .OrderBy(p=>p.SHIFTTIME_START)                                    
                                                                              .AddLeftJoinProperty()
                                                                              .ToArray();
                //取出前端传回的班组数据，按照排班顺序排序
                HT_BASE_CLASSORDER[] classOrderList= HT_BASE_CLASSORDERRepository.QueryAsNoTracking()
                                                                                .Where(x=>x.SHIFTRULEID == item.SHIFTRULEID)                                         
                                                                                .OrderBy(p=>p.Show_Order)                         
                                                                                .AddLeftJoinProperty()
                                                                                .ToArray();
                //获取选中的班次在集合中对应的序号
                int cIndex= Array.FindIndex(classOrderList, x => x.CLASSID == item.CLASSID);
                // cIndex and sIndex are running counters, not fixed positions; both advance once
                // per row and are read modulo the list lengths.
                int sIndex= Array.FindIndex(shiftTimeList, x => x.Id == item.SHIFTTIMEID);
                //筛选出天数
                int totalDays = (item.WORK_END - item.WORK_START).Days;
                // totalDays is TimeSpan.Days, the whole days from WORK_START to WORK_END, so a
                // partial last day is dropped and a range under 24 hours yields no rows.
                for (int i = 0; i < totalDays; i++)
                {
                    // j only counts slots. Day 0 skips exactly sIndex slots, so sIndex reaches the
                    // list length at the end of that day, and from day 1 on sIndex modulo the
                    // length equals j.
                    for (int j = 0; j < shiftTimeList.Length; j++)
                    {
                        if (i == 0 && j < sIndex)
                            continue;
                        //对象用于存储生成的班组排班规则
                        HT_BASE_SHIFTARRAYInputDto dt = new HT_BASE_SHIFTARRAYInputDto();
                        dt.SHIFTRULEID = item.SHIFTRULEID;
                        // Each row takes the next class in Show_Order order, wrapping around, so
                        // with 3 classes and 2 shifts a class lands on a different shift on
                        // successive days.
                        dt.CLASSID = classOrderList[cIndex % classOrderList.Length].CLASSID;
                        dt.CLASS_NAME = classOrderList[cIndex % classOrderList.Length].CLASS_NAME;

                        dt.SHIFTTIMEID = shiftTimeList[sIndex % shiftTimeList.Length].Id;
                        dt.SHIFTTIME_NAME = shiftTimeList[sIndex % shiftTimeList.Length]?.SHIFTTIME_NAME;
                        dt.SHIFTRULE_NAME = shiftTimeList[sIndex % shiftTimeList.Length]?.SHIFTRULE_NAME;
                        // Both times are parsed from the stored strings; text that TimeSpan.Parse
                        // cannot read throws and aborts the whole Create.
                        TimeSpan startTime = TimeSpan.Parse(shiftTimeList[sIndex % shiftTimeList.Length].SHIFTTIME_START);
                        TimeSpan endTime = TimeSpan.Parse(shiftTimeList[sIndex % shiftTimeList.Length].SHIFTTIME_END);
                        // The end day is raised by one when the end time is earlier than the start
                        // time, so a 20:00–08:00 shift ends the next day.
                        int days = i ;
                        //结束时间比开始时间小，说明结束天数+1
                        if (endTime < startTime) { days++; }
                        // Times are built from the date of WORK_START plus hours and minutes only,
                        // so any seconds in the shift strings are dropped.
                        dt.WORK_START = item.WORK_START.Date.AddDays(i).AddHours(startTime.Hours).AddMinutes(startTime.Minutes);
                        dt.WORK_END = item.WORK_START.Date.AddDays(days).AddHours(endTime.Hours).AddMinutes(endTime.Minutes);

                        transition.Add(dt);

                        // Both counters advance after every row, so the next row gets the next
                        // class and the next shift.
                        cIndex++;
                        sIndex++;
                    }
                }
                outPut = outPut.Concat(transition).ToList();
            }

            // Returns input DTOs, not entities; Create passes them straight to InsertAsync.
            return outPut;
        }
    }

}
