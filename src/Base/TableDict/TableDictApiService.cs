/*
 * Manages table dictionary records. Create rejects a batch if a table name appears twice in the
 * batch or already exists in the database, and inserts nothing in either case. TestGenId returns
 * the next number produced by the inherited generate service for a given table name. Every other
 * endpoint is inherited unchanged.
 */
using JalleLor.TableDict.Dtos;
using JalleLor.TableDict.Entities;

using Microsoft.AspNetCore.Mvc;
using OSharp.AspNetCore;
using OSharp.AspNetCore.UI;
using OSharp.Authorization.Modules;
using OSharp.Data;
using OSharp.Filter;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;

namespace JalleLor.Application.Base.TableDict
{
    #region 数据表字典处理
    [ModuleInfo( Position = "TableDicts", PositionName = "数据表模块")]
    [Description("基础管理-数据表字典表")]
    public class TableDictApiService : BaseApiService<HT_BASE_TABLEDICT, HT_BASE_TABLEDICTInputDto, HT_BASE_TABLEDICTOutputDto,string>
    {
        /// <summary>
        /// 初始化一个<see cref="TableDictApiService"/>类型的新实例
        /// </summary>
        public TableDictApiService(IServiceProvider provider)
            : base(provider)
        {
        }

        /// <summary>
        /// 创建数据表字典
        /// </summary>
        [HttpPost]
        [ModuleInfo]
        [Description("新增数据表字典")]
        public override async Task<AjaxResult> Create(HT_BASE_TABLEDICTInputDto[] dtos)
        {
            //创建前对业务表名重复性进行判断
            FilterGroup fg = new FilterGroup();
            // One filter group is reused for every DTO, and its rules are reset on each pass.
            fg.Rules = new List<FilterRule>();

            foreach (HT_BASE_TABLEDICTInputDto dto in dtos)
            {
                // Duplicates inside the batch are caught before any database check. For example,
                // two DTOs both named "T1" return an error and insert nothing.
                if (dtos.Count(d => d.TABLEDICT_TABLENAME == dto.TABLEDICT_TABLENAME) > 1)
                {
                    return new OperationResult(OperationResultType.Error, "指定参数的数据已存在").ToAjaxResult();
                }
                // Clearing the rules makes each check filter on the current DTO's table name only.
                fg.Rules.Clear();
                fg.Rules.Add(new FilterRule()
                {
                    Field = "TABLEDICT_TABLENAME",
                    Value = dto.TABLEDICT_TABLENAME,
                    Operate = FilterOperate.Equal
                });
                var dataCheck = await CheckDataExistsInDBAsync(fg);
                // Any result other than Success stops the whole batch, with nothing inserted, and
                // that result is returned.
                if (dataCheck.ResultType != OperationResultType.Success)
                {
                    return dataCheck.ToAjaxResult();
                }
            }

            // The callback returns each mapped entity unchanged, so nothing is altered between
            // mapping and insert.
            return (await Repository.InsertAsync(dtos, (dto, entity) => Task.FromResult(entity))).ToAjaxResult();
        }

        [HttpPost]
        [ModuleInfo]
        [Description("测试生成主键序列")]
        public AjaxResult TestGenId(string strTableName="HT_BASE_TAGINFO")
        {

            // The number comes from the inherited GenerateService, called with the table name and
            // an empty second argument. It defaults to "HT_BASE_TAGINFO" when no name is sent.
            var number = base.GenerateService.GetTableNumber(strTableName,"");
            // The generated number is returned both as Data and as Message, with the result always
            // marked Success.
            OperationResult result = new OperationResult();
            result.Data = number;
            result.Message = number;
            result.ResultType = OperationResultType.Success;
            return result.ToAjaxResult();
        } 
    }
    #endregion
}
