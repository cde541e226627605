/*
 * Declares the material services of the Materiels module. ErpMaterielApiService takes the
 * inherited CRUD endpoints as they are, while MaterielApiService overrides Read, Create, Update
 * and Delete only to widen their permission dependencies. Each override delegates to
 * BaseModelApiService, so behaviour is unchanged and only the attribute metadata differs. Create,
 * Update and Delete also carry UnitOfWork, so each runs inside OSharp's unit-of-work filter.
 */
using JalleLor.Doc.File.Dtos;
using JalleLor.Doc.File.Entities;
using OSharp.AspNetCore.Mvc.Filters;
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using JalleLor.Core.Utils;
using JalleLor.Core;
using OSharp.Filter;
using OSharp.Entity;
using OSharp.Data;
using OSharp.AspNetCore.UI;
using OSharp.AspNetCore;
using Microsoft.AspNetCore.Mvc;
using OSharp.Authorization.Modules;
using JalleLor.Materirels.Entities;
using JalleLor.Materirels.Dtos;

namespace JalleLor.Application.Base
{
    /// <summary>
    /// No members beyond the constructor; all endpoints, including the attributes on Read and Get,
    /// come from BaseModelApiService.
    /// </summary>
    [ModuleInfo(Position = "Materiels", PositionName = "物料管理模块")]
    [Description("工厂模型-ERP物料")]
    public class ErpMaterielApiService : BaseModelApiService<HT_BASE_ERPMATERIEL, HT_BASE_ERPMATERIELInputDto, HT_BASE_ERPMATERIELOutputDto, string>
    {
        public ErpMaterielApiService(IServiceProvider provider)
            : base(provider)
        {
        }
    }


    /// <summary>
    /// 物料信息服务接口
    /// </summary>
    [ModuleInfo(Position = "Materiels", PositionName = "物料管理模块")]
    [Description("工厂模型-物料信息")]
    public class MaterielApiService : BaseModelApiService<HT_BASE_MATERIEL, HT_BASE_MATERIELInputDto, HT_BASE_MATERIELOutputDto, string>
    {
        public MaterielApiService(IServiceProvider provider)
            : base(provider)
        {
        }


        /// <summary>
        /// 读取MaterielInfo
        /// </summary>
        [HttpPost]
        [ModuleInfo]
        [DependOnFunction("Read", Controller = "MaterielBrand")]
        [DependOnFunction("Read", Controller = "MaterielCharacter")]
        [DependOnFunction("Read", Controller = "MaterielCharaClass")]
        [DependOnFunction("Read", Controller = "MaterielSpec")]
        [DependOnFunction("Read", Controller = "MaterielType")]
        [DependOnFunction("Read", Controller = "ErpMateriel")]
        [DependOnFunction("Read", Controller = "Measure")]
        [DependOnFunction("Read", Controller = "MaterielMeasure")]
        [DependOnFunction("Get")]
        [DependOnFunction("CheckExists")]
        [Description("读取列表")]
        public override PageData<HT_BASE_MATERIELOutputDto> Read(PageRequest request)
        {
            // Read also depends on the Read function of eight other controllers, from
            // MaterielBrand through MaterielMeasure; the query itself is plain base.Read with no
            // extra filtering.
            return base.Read(request);
        }

        /// <summary>
        /// 物料信息新增
        /// </summary>
        [HttpPost]
        [ModuleInfo]
        [DependOnFunction("Read")]
        [DependOnFunction("Create", Controller = "MaterielMeasure")]
        [UnitOfWork]
        [Description("新增")]
        public override async Task<AjaxResult> Create(HT_BASE_MATERIELInputDto[] dtos)
        {
            // Create depends on this service's Read and on MaterielMeasure's Create; the whole dto
            // array goes to base.Create in one call, and its AjaxResult is returned unchanged.
            return await base.Create(dtos);
        }


        /// <summary>
        /// 物料信息修改
        /// </summary>
        [HttpPost]
        [ModuleInfo]
        [DependOnFunction("Read")]
        [DependOnFunction("Update", Controller = "MaterielMeasure")]
        [Description("更新")]
        [UnitOfWork]
        public override async Task<AjaxResult> Update(HT_BASE_MATERIELInputDto[] dtos)
        {
            // Update mirrors Create, pairing with MaterielMeasure's Update and running under
            // UnitOfWork.
            return await base.Update(dtos);
        }


        /// <summary>
        /// 物料信息删除
        /// </summary>
        [HttpPost]
        [ModuleInfo]
        [DependOnFunction("Read")]
        [DependOnFunction("Delete", Controller = "MaterielMeasure")]
        [Description("删除")]
        [UnitOfWork]
        public override async Task<AjaxResult> Delete(string[] ids)
        {
            // Delete takes string ids because the key type is string, and pairs with
            // MaterielMeasure's Delete.
            return await base.Delete(ids);
        }

    }
}
