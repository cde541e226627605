/*
 * Exposes the data dictionary endpoints for SYS_DATAFIELD records, passing reading, creating and
 * deleting to the generic base service while declaring which DataFieldValue functions each one
 * depends on for permissions. Update keeps child SYS_DATAFIELD_VALUE rows in step when a
 * dictionary's F_CODE changes, and only then saves the dictionaries. ReadAll is open to anonymous
 * callers and returns enabled dictionaries, each paired with its enabled values.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;

using OSharp.AspNetCore.Mvc.Filters;
using OSharp.AspNetCore.UI;
using OSharp.Authorization.Modules;
using OSharp.Data;
using OSharp.Filter;

using JalleLor.Core;
using JalleLor.Sys.SysFileds.Dtos;
using JalleLor.DataFiled.Dtos;
using JalleLor.DataFiled.Entities;
using OSharp.Entity;

namespace JalleLor.Application.Sys
{
    /// <summary>
    /// 服务:数据字典接口实现
    /// </summary>
    [ModuleInfo(Position = "SysFileds", PositionName = "系统字典模块")]
    [Description("系统管理-数据字典管理")]
    public class DataFieldApiService : SystemApiService<SYS_DATAFIELD, SYS_DATAFIELDInputDto, SYS_DATAFIELDOutputDto, string>
    {
        public DataFieldApiService(IServiceProvider provider) : base(provider){ }

        /// <summary>
        /// Resolves the value repository from the service provider again on every access rather
        /// than caching it.
        /// </summary>
        protected IRepository<SYS_DATAFIELD_VALUE,string> SYS_DATAFIELD_VALUERepository => ServiceProvider.GetService<IRepository<SYS_DATAFIELD_VALUE, string>>();



        /// <summary>
        /// 获取数据字典实体<see cref="SYS_DATAFIELD"/>列表的数据传输对象<see cref="SYS_DATAFIELDOutputDto"/>分页结果
        /// </summary>
        [HttpPost]
        [ModuleInfo]
        [DependOnFunction(nameof(Read), Controller = "DataFieldValue")]
        [Description("读取列表")]
        public override PageData<SYS_DATAFIELDOutputDto> Read(PageRequest request)
        {
            // Only adds the permission dependency on the DataFieldValue Read function; paging and
            // filtering come from the base service.
            return base.Read(request);
        }

        /// <summary>
        /// 新增数据字典实体<see cref="SYS_DATAFIELD" />
        /// </summary>
        /// <param name="dtos">数据传输对象</param>
        [HttpPost]
        [ModuleInfo]
        [DependOnFunction(nameof(Read))]
        [DependOnFunction(nameof(Read), Controller = "DataFieldValue")]
        [DependOnFunction("Create", Controller = "DataFieldValue")]
        [UnitOfWork]
        [Description("新增")]
        public override Task<AjaxResult> Create(SYS_DATAFIELDInputDto[] dtos)
        {
            return base.Create(dtos);
        }

      
        /// <summary>
        /// 删除数据字典实体<see cref="SYS_DATAFIELD" />
        /// </summary>
        /// <param name="ids">要删除的实体编号</param>
        [HttpPost]
        [ModuleInfo]
        [DependOnFunction(nameof(Read))]
        [DependOnFunction(nameof(Read), Controller = "DataFieldValue")]
        [DependOnFunction("Delete", Controller = "DataFieldValue")]
        [UnitOfWork]
        [Description("删除")]
        public override Task<AjaxResult> Delete(string[] ids)
        {
            return base.Delete(ids);
        }


        [HttpPost]
        [ModuleInfo]
        [UnitOfWork]
        [DependOnFunction(nameof(Read))]
        [DependOnFunction(nameof(Read), Controller = "DataFieldValue")]
        [DependOnFunction("Update", Controller = "DataFieldValue")]
        [Description("更新数据字典")]
        public override async Task<AjaxResult> Update(SYS_DATAFIELDInputDto[] dtos)
        {
            // Each DTO is handled before any save, so the stored F_CODE can still be compared with
            // the incoming one.
            Check.NotNull(dtos, nameof(dtos));
            foreach (SYS_DATAFIELDInputDto dataFieldInputDto in dtos)
            {
                // Reads the stored dictionary by Id; when none matches, no values are touched and
                // the DTO still goes to UpdateAsync below.
                SYS_DATAFIELD sYS_DATAFIELD = Repository.Query(a => a.Id == dataFieldInputDto.Id).FirstOrDefault();
                if (sYS_DATAFIELD != null)
                {
                    //如果数据字典发生变化,字典对应的值同步变化
                    if (sYS_DATAFIELD.F_CODE != dataFieldInputDto.F_CODE)
                    {
                        // Rewrites F_CODE on every value row whose FIELDID is this dictionary's
                        // Id; for example, changing a code from "A" to "B" gives all of its values
                        // "B".
                        SYS_DATAFIELD_VALUERepository.UpdateBatch(
                            p => p.FIELDID == dataFieldInputDto.Id,
                                p => new SYS_DATAFIELD_VALUE()
                                {
                                    F_CODE = dataFieldInputDto.F_CODE
                                });
                    }
                }
            }
            // The operation result of the dictionary update is turned into the AjaxResult returned
            // to the client.
            return (await Repository.UpdateAsync(dtos)).ToAjaxResult();
        }

        /// <summary>
        /// 获取全部的数据字典以及下面的值
        /// </summary>
        [HttpPost]
        [ModuleInfo]
        [Description("读取全部数据字典")]
        [AllowAnonymous]
        public virtual AjaxResult ReadAll(PageRequest request)
        {
            Check.NotNull(request, nameof(request));
            CheckPageRequest(ref request);
            // Stop_Flag = 0 is added only when the caller set no Stop_Flag rule, so a caller can
            // ask for stopped dictionaries explicitly.
            if (!request.FilterGroup.Rules.Any(p => p.Field == "Stop_Flag"))
            {
                request.FilterGroup.Rules.Add(new FilterRule("Stop_Flag", 0));
            }
            //读取启用的数据字典
            var f_Expression = FilterService.GetExpression<SYS_DATAFIELD>(request.FilterGroup);
            // The values below are always limited to Stop_Flag == 0, whatever filter the caller
            // sent.
            List<SYS_DATAFIELD> ls_data = Repository.QueryAsNoTracking(f_Expression).ToList();
            //读取启用的数据字典的值
            List< SYS_DATAFIELD_VALUE> ls_value = SYS_DATAFIELD_VALUERepository.QueryAsNoTracking(p=>p.Stop_Flag==0).ToList();
            //读出的结果组合一下,字典值的显示顺序排好序
            var newResult = ls_data.GroupJoin(ls_value,p=>p.Id,v=>v.FIELDID,(p,cs)=>new SYS_DATAFIELD_KEY_VALUEOutputDto(p, cs == null ? null : cs.OrderBy(d => d.Show_Order).ToList()));
            AjaxResult ajaxResult = new AjaxResult();
            ajaxResult.Type= AjaxResultType.Success;
            ajaxResult.Content = "读取数据字典成功";
            // GroupJoin is deferred, so the pairing actually runs when Data is enumerated,
            // typically during serialization.
            ajaxResult.Data = newResult;
            return ajaxResult;
        }
    }
}
