/*
 * Exposes the mobile workplace's POST endpoints, each of which forwards its call to a backend web
 * API through GetDataHelper and reshapes the JSON reply. Query methods take "Rows" and "Total"
 * from the reply and build a PageData through EntityHelper.FromJsonList. Add, update and delete
 * methods test the reply's "Type" against "200" and return an AjaxResult carrying either a fixed
 * success text or the reply's "Content". GetMESVal chains the two sides: it reads the user's MES
 * rows through GetUserMESCon, then queries a second service, whose base address comes from the
 * "mesUrls" setting, once per row. No state is kept between calls, and every method builds its own
 * helper from the current HttpContext.
 */
using JalleLor.Core;
using JalleLor.Core.Service;
using JalleLor.Workplace.Dtos;
using JalleLor.Workplace.Helper;

using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Nancy.Json;

using OSharp.AspNetCore.Mvc;
using OSharp.AspNetCore.Mvc.Filters;
using OSharp.AspNetCore.UI;
using OSharp.Authorization.Modules;
using OSharp.Data;
using OSharp.Entity;
using OSharp.Extensions;
using OSharp.Filter;
using OSharp.Identity;

using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace JalleLor.Application.Workplace
{
    /// <summary>
    /// 移动应用工作台接口服务
    /// </summary>
    [ModuleInfo(Position = "Workplace", PositionName = "工作台")]
    [AreaInfo("Workplace", Display = "工作台", Order = 4)]
    [Description("移动应用-工作台接口管理")]
    public class WorkplaceSmartApiService : DynamicServiceBase
    {
        /// <summary>
        /// The provider is handed to DynamicServiceBase unchanged; the class declares no fields, so
        /// nothing is resolved or cached at construction.
        /// </summary>
        public WorkplaceSmartApiService(IServiceProvider provider)
            : base(provider)
        { }


        #region 用户OVERVIEW维护

        /// <summary>
        /// 查询我的OVERVIEW列表
        /// </summary>
        [HttpPost]
        [ModuleInfo]
        [Description("查询我的OVERVIEW列表")]
        public PageData<HT_SMART_USER_OVERVIEW_KPI_CONOutputDto> GetUserOVERVIEWCon(PageRequest request)
        {
            // A new helper is built on every call from the current HttpContext; no helper instance
            // is shared between methods or between requests.
            var getData = new JalleLor.Workplace.Helper.GetDataHelper(HttpContext);
            String url = @"api/HT_SMART_USER_OVERVIEW_KPI_CON/GetUserOVERVIEWCon";
            // The paging request is handed over as the payload with an empty third argument; the
            // lines below treat a null reply as an empty result rather than an error.
            var data = getData.getDataByQueryParam(url, request, "");
            // Rows is serialized back to JSON text because FromJsonList takes a string; with a
            // null reply, rows stays null and no indexing of the reply is attempted.
            String rows = data == null ? null : JsonConvert.SerializeObject(data["Rows"]);

            // Reading Total as int? lets a missing or JSON-null Total come back as null instead of
            // a number, and the next line maps that to 0. For a reply {"Total":7} the page total
            // is 7; for a reply {} it is 0.
            int? total = data == null ? 0 : data.Value<int?>("Total");
            // The list and the total are taken separately from the reply, so the page total is
            // whatever the backend reports and is not recomputed from the number of rows.
            return new PageData<HT_SMART_USER_OVERVIEW_KPI_CONOutputDto>(EntityHelper.FromJsonList<HT_SMART_USER_OVERVIEW_KPI_CONOutputDto>(rows), total == null ? 0 : (int)total);
        }

        #endregion


        #region 配置OVERVIEW维护

        /// <summary>
        /// 查询OVERVIEW配置
        /// </summary>
        [HttpPost]
        [ModuleInfo]
        [Description("查询OVERVIEW配置")]
        public PageData<HT_SMART_USER_OVERVIEW_KPI_CONOutputDto> GetOVERVIEWCon(PageRequest request)
        {
            var getData = new JalleLor.Workplace.Helper.GetDataHelper(HttpContext);
            String url = @"api/HT_SMART_KPI_CON/GetOVERVIEWCon";
            // Same call pattern as GetUserOVERVIEWCon; only the backend path differs.
            var data = getData.getDataByQueryParam(url, request, "");
            String rows = data == null ? null : JsonConvert.SerializeObject(data["Rows"]);
            // Here Total is read as a plain int, so there is no null-to-zero step as in the
            // nullable variant; only a null reply is mapped to 0, through the ternary.
            int total = data == null ? 0 : data.Value<int>("Total");
            return new PageData<HT_SMART_USER_OVERVIEW_KPI_CONOutputDto>(EntityHelper.FromJsonList<HT_SMART_USER_OVERVIEW_KPI_CONOutputDto>(rows), total);
        }


        /// <summary>
        /// 新增OVERVIEW配置
        /// </summary>
        [HttpPost]
        [ModuleInfo]
        [Description("新增OVERVIEW配置")]
        public AjaxResult AddOVERVIEWCon(HT_SMART_USER_OVERVIEW_KPI_CONInputDto[] dto)
        {
            var getData = new JalleLor.Workplace.Helper.GetDataHelper(HttpContext);
            // The backend path is fixed in this string and does not follow the method's name, so
            // renaming the method leaves the called action unchanged. The whole DTO array goes out
            // as one payload.
            String url = @"api/HT_SMART_USER_OVERVIEW_KPI_CON/AddSAMPLEPOINT";
            var data = getData.getDataByQueryParam(url, dto, "");
            // Type is compared through ToString, so a reply Type that is the number 200 and one
            // that is the string "200" both count as success. Any other value, such as 500 or
            // "OK", takes the error branch.
            if (data["Type"].ToString() == "200")
            {
                // The success text is fixed; apart from Type, nothing in the reply reaches the
                // caller on success.
                return new AjaxResult("操作成功", AjaxResultType.Success);
            }
            else
            {
                // On failure, the backend's Content text becomes the error message, so the caller
                // sees the backend's own wording.
                return new AjaxResult(data["Content"].ToString(), AjaxResultType.Error);
            }
        }

        #endregion

        #region 用户OVERVIEW修改与删除

        /// <summary>
        /// 修改我的OVERVIEW列表
        /// </summary>
        [HttpPost]
        [ModuleInfo]
        [Description("修改我的OVERVIEW列表")]
        public AjaxResult UpdateUserOVERVIEWCon(HT_SMART_USER_OVERVIEW_KPI_CONInputDto[] dto)
        {
            var getData = new JalleLor.Workplace.Helper.GetDataHelper(HttpContext);
            String url = @"api/HT_SMART_USER_OVERVIEW_KPI_CON/UpdateUserOVERVIEWCon";

            // The loop changes the caller's DTO objects in place before they are sent; the items
            // are not copied first.
            foreach (HT_SMART_USER_OVERVIEW_KPI_CONInputDto inputDto in dto)
            {
                // Memo_Text is overwritten with KPI_PARAMS on every item, so any Memo_Text the
                // client sent is discarded, and a null KPI_PARAMS leaves Memo_Text null.
                inputDto.Memo_Text = inputDto.KPI_PARAMS;
            }


            // The array is handed over only after the loop, so the backend receives every item
            // with Memo_Text already set.
            var data = getData.getDataByQueryParam(url, dto, "");
            if (data["Type"].ToString() == "200")
            {
                return new AjaxResult("操作成功", AjaxResultType.Success);
            }
            else
            {
                return new AjaxResult(data["Content"].ToString(), AjaxResultType.Error);
            }
        }


        /// <summary>
        /// 删除我的OVERVIEW列表
        /// </summary>
        [HttpPost]
        [ModuleInfo]
        [Description("删除我的OVERVIEW列表")]
        public AjaxResult DeleteUserOVERVIEWCon(String[] ids)
        {
            var getData = new JalleLor.Workplace.Helper.GetDataHelper(HttpContext);
            String url = @"api/HT_SMART_USER_OVERVIEW_KPI_CON/DeleteUserMESCon";
            // The id strings are passed as the payload exactly as received; an empty array is
            // still handed to the helper.
            var data = getData.getDataByQueryParam(url, ids, "");
            if (data["Type"].ToString() == "200")
            {
                return new AjaxResult("操作成功", AjaxResultType.Success);
            }
            else
            {
                return new AjaxResult(data["Content"].ToString(), AjaxResultType.Error);
            }
        }

        #endregion

        #region 用户首页对应关系

        #region USER-MODULE
        /// <summary>
        /// 查询我的MODULE列表
        /// </summary>
        [HttpPost]
        [ModuleInfo]
        [Description("查询我的MODULE列表")]
        public PageData<HT_SMART_USER_MODULE_CONOutputDto> GetUserMODULECon(PageRequest request)
        {
            var getData = new JalleLor.Workplace.Helper.GetDataHelper(HttpContext);
            String url = @"api/HT_SMART_USER_MODULE_CON/GetUserModuleCon";
            // Follows the same pattern as GetUserOVERVIEWCon: a null reply gives an empty page
            // instead of an exception.
            var data = getData.getDataByQueryParam(url, request, "");
            String rows = data == null ? null : JsonConvert.SerializeObject(data["Rows"]);

            // A missing Total comes back as null here and is turned into 0 on the next line.
            int? total = data == null ? 0 : data.Value<int?>("Total");
            return new PageData<HT_SMART_USER_MODULE_CONOutputDto>(EntityHelper.FromJsonList<HT_SMART_USER_MODULE_CONOutputDto>(rows), total == null ? 0 : (int)total);
        }

        /// <summary>
        /// 查询MODULE配置
        /// </summary>
        [HttpPost]
        [ModuleInfo]
        [Description("查询MODULE配置")]
        public PageData<HT_SMART_USER_MODULE_CONOutputDto> GetMODULECon(PageRequest request)
        {
            var getData = new JalleLor.Workplace.Helper.GetDataHelper(HttpContext);
            String url = @"api/HT_SMART_USER_MODULE_CON/GetModuleCon";
            var data = getData.getDataByQueryParam(url, request, "");
            String rows = data == null ? null : JsonConvert.SerializeObject(data["Rows"]);
            // Total is read as a plain int, matching GetOVERVIEWCon rather than GetUserMODULECon.
            int total = data == null ? 0 : data.Value<int>("Total");
            return new PageData<HT_SMART_USER_MODULE_CONOutputDto>(EntityHelper.FromJsonList<HT_SMART_USER_MODULE_CONOutputDto>(rows), total);
        }


        /// <summary>
        /// 新增MODULE配置
        /// </summary>
        [HttpPost]
        [ModuleInfo]
        [Description("新增MODULE配置")]
        public AjaxResult AddMODULECon(HT_SMART_USER_MODULE_CONInputDto[] dto)
        {
            var getData = new JalleLor.Workplace.Helper.GetDataHelper(HttpContext);
            String url = @"api/HT_SMART_USER_MODULE_CON/AddUserModuleCon";
            var data = getData.getDataByQueryParam(url, dto, "");
            // The same text test as AddOVERVIEWCon applies: the Type text must equal "200"
            // exactly, so "200 " with a trailing space is reported as an error.
            if (data["Type"].ToString() == "200")
            {
                return new AjaxResult("操作成功", AjaxResultType.Success);
            }
            else
            {
                return new AjaxResult(data["Content"].ToString(), AjaxResultType.Error);
            }
        }

        /// <summary>
        /// 修改我的MODULE列表
        /// </summary>
        [HttpPost]
        [ModuleInfo]
        [Description("修改我的MODULE列表")]
        public AjaxResult UpdateUserMODULECon(HT_SMART_USER_MODULE_CONInputDto[] dto)
        {
            var getData = new JalleLor.Workplace.Helper.GetDataHelper(HttpContext);
            String url = @"api/HT_SMART_USER_MODULE_CON/UpdateUserModuleCon";
            // The DTOs are sent unchanged, unlike UpdateUserOVERVIEWCon, which copies KPI_PARAMS
            // into Memo_Text first.
            var data = getData.getDataByQueryParam(url, dto, "");
            if (data["Type"].ToString() == "200")
            {
                return new AjaxResult("操作成功", AjaxResultType.Success);
            }
            else
            {
                return new AjaxResult(data["Content"].ToString(), AjaxResultType.Error);
            }
        }


        /// <summary>
        /// 删除我的MODULE列表
        /// </summary>
        [HttpPost]
        [ModuleInfo]
        [Description("删除我的MODULE列表")]
        public AjaxResult DeleteUserMODULECon(String[] ids)
        {
            var getData = new JalleLor.Workplace.Helper.GetDataHelper(HttpContext);
            String url = @"api/HT_SMART_USER_MODULE_CON/DeleteUserModuleCon";
            // The ids go out as one array, so a single backend call handles the whole batch.
            var data = getData.getDataByQueryParam(url, ids, "");
            if (data["Type"].ToString() == "200")
            {
                return new AjaxResult("操作成功", AjaxResultType.Success);
            }
            else
            {
                return new AjaxResult(data["Content"].ToString(), AjaxResultType.Error);
            }
        }

        #endregion

        #region USER-KPI
        /// <summary>
        /// 查询我的KPI列表
        /// </summary>
        [HttpPost]
        [ModuleInfo]
        [Description("查询我的KPI列表")]
        public PageData<HT_SMART_USER_KPI_CONOutputDto> GetUserKPICon(PageRequest request)
        {
            var getData = new JalleLor.Workplace.Helper.GetDataHelper(HttpContext);
            // GetUserKPICon and GetKPICon call different actions of the same controller, and both
            // read Total as a plain int.
            String url = @"api/HT_SMART_USER_KPI_CON/GetUserTag";
            var data = getData.getDataByQueryParam(url, request, "");
            String rows = data == null ? null : JsonConvert.SerializeObject(data["Rows"]);
            int total = data == null ? 0 : data.Value<int>("Total");
            return new PageData<HT_SMART_USER_KPI_CONOutputDto>(EntityHelper.FromJsonList<HT_SMART_USER_KPI_CONOutputDto>(rows), total);
        }

        /// <summary>
        /// 查询KPI配置
        /// </summary>
        [HttpPost]
        [ModuleInfo]
        [Description("查询KPI配置")]
        public PageData<HT_SMART_USER_KPI_CONOutputDto> GetKPICon(PageRequest request)
        {
            var getData = new JalleLor.Workplace.Helper.GetDataHelper(HttpContext);
            String url = @"api/HT_SMART_USER_KPI_CON/GetTAGINFO";
            var data = getData.getDataByQueryParam(url, request, "");
            String rows = data == null ? null : JsonConvert.SerializeObject(data["Rows"]);
            int total = data == null ? 0 : data.Value<int>("Total");
            return new PageData<HT_SMART_USER_KPI_CONOutputDto>(EntityHelper.FromJsonList<HT_SMART_USER_KPI_CONOutputDto>(rows), total);
        }


        /// <summary>
        /// 新增KPI配置
        /// </summary>
        [HttpPost]
        [ModuleInfo]
        [Description("新增KPI配置")]
        public AjaxResult AddKPICon(HT_SMART_USER_KPI_CONInputDto[] dto)
        {
            var getData = new JalleLor.Workplace.Helper.GetDataHelper(HttpContext);
            String url = @"api/HT_SMART_USER_KPI_CON/AddUserTag";
            // The whole KPI array is sent in one call; success or failure is judged once for the
            // batch, not per item.
            var data = getData.getDataByQueryParam(url, dto, "");
            if (data["Type"].ToString() == "200")
            {
                return new AjaxResult("操作成功", AjaxResultType.Success);
            }
            else
            {
                return new AjaxResult(data["Content"].ToString(), AjaxResultType.Error);
            }
        }

        /// <summary>
        /// 修改我的KPI列表
        /// </summary>
        [HttpPost]
        [ModuleInfo]
        [Description("修改我的KPI列表")]
        public AjaxResult UpdateUserKPICon(HT_SMART_USER_KPI_CONInputDto[] dto)
        {
            var getData = new JalleLor.Workplace.Helper.GetDataHelper(HttpContext);
            // The DTOs go out as received, with no Memo_Text copying step.
            String url = @"api/HT_SMART_USER_KPI_CON/UpdateUserTAGCon";
            var data = getData.getDataByQueryParam(url, dto, "");
            if (data["Type"].ToString() == "200")
            {
                return new AjaxResult("操作成功", AjaxResultType.Success);
            }
            else
            {
                return new AjaxResult(data["Content"].ToString(), AjaxResultType.Error);
            }
        }


        /// <summary>
        /// 删除我的KPI列表
        /// </summary>
        [HttpPost]
        [ModuleInfo]
        [Description("删除我的KPI列表")]
        public AjaxResult DeleteUserKPICon(String[] ids)
        {
            var getData = new JalleLor.Workplace.Helper.GetDataHelper(HttpContext);
            String url = @"api/HT_SMART_USER_KPI_CON/DeleteUserTAGCon";
            var data = getData.getDataByQueryParam(url, ids, "");
            if (data["Type"].ToString() == "200")
            {
                return new AjaxResult("操作成功", AjaxResultType.Success);
            }
            else
            {
                return new AjaxResult(data["Content"].ToString(), AjaxResultType.Error);
            }
        }

        /// <summary>
        /// 查询当前位号实时数据
        /// </summary>
        [HttpPost]
        [ModuleInfo]
        [Description("查询当前位号实时数据")]
        public PageData<HT_SMART_USER_KPI_VALOutputDto> GetTagVal(PageRequest request)
        {
            var getData = new JalleLor.Workplace.Helper.GetDataHelper(HttpContext);
            // The query string names strKPI_NAME with an empty value, so the parameter is present
            // but blank.
            String param = "strKPI_NAME=";

            String url = @"api/HT_SMART_USER_KPI_VAL/GetTagData?" + param;
            // Null is passed as the payload; the only input the backend receives is the query
            // string built above.
            var data = getData.getDataByQueryParam(url, null, "");
            String rows = data == null ? null : JsonConvert.SerializeObject(data["Rows"]);
            // The nullable read guards against a missing Total, and the ternary on the next line
            // turns null into 0.
            int? total = data == null ? 0 : data.Value<int?>("Total");
            return new PageData<HT_SMART_USER_KPI_VALOutputDto>(EntityHelper.FromJsonList<HT_SMART_USER_KPI_VALOutputDto>(rows), total == null ? 0 : (int)total);

        }
        #endregion

        #region USER-LIMS
        /// <summary>
        /// 查询我的LIMS列表
        /// </summary>
        [HttpPost]
        [ModuleInfo]
        [Description("查询我的LIMS列表")]
        public PageData<HT_SMART_USER_LIMS_CONOutputDto> GetUserLIMSCon(PageRequest request)
        {
            var getData = new JalleLor.Workplace.Helper.GetDataHelper(HttpContext);
            String url = @"api/HT_SMART_USER_LIMS_CON/GetUserSAMPLEPOINT";
            var data = getData.getDataByQueryParam(url, request, "");
            String rows = data == null ? null : JsonConvert.SerializeObject(data["Rows"]);
            // The total is read as a plain int, as in the other configuration queries of this
            // group.
            int total = data == null ? 0 : data.Value<int>("Total");
            return new PageData<HT_SMART_USER_LIMS_CONOutputDto>(EntityHelper.FromJsonList<HT_SMART_USER_LIMS_CONOutputDto>(rows), total);
        }

        /// <summary>
        /// 查询LIMS配置
        /// </summary>
        [HttpPost]
        [ModuleInfo]
        [Description("查询LIMS配置")]
        public PageData<HT_SMART_USER_LIMS_CONOutputDto> GetLIMSCon(PageRequest request)
        {
            var getData = new JalleLor.Workplace.Helper.GetDataHelper(HttpContext);
            String url = @"api/HT_SMART_USER_LIMS_CON/GetSAMPLEPOINT";
            var data = getData.getDataByQueryParam(url, request, "");
            String rows = data == null ? null : JsonConvert.SerializeObject(data["Rows"]);
            int total = data == null ? 0 : data.Value<int>("Total");
            return new PageData<HT_SMART_USER_LIMS_CONOutputDto>(EntityHelper.FromJsonList<HT_SMART_USER_LIMS_CONOutputDto>(rows), total);
        }


        /// <summary>
        /// 新增LIMS配置
        /// </summary>
        [HttpPost]
        [ModuleInfo]
        [Description("新增LIMS配置")]
        public AjaxResult AddLIMSCon(HT_SMART_USER_LIMS_CONInputDto[] dto)
        {
            var getData = new JalleLor.Workplace.Helper.GetDataHelper(HttpContext);
            String url = @"api/HT_SMART_USER_LIMS_CON/AddSAMPLEPOINT";
            var data = getData.getDataByQueryParam(url, dto, "");
            // The Type test is the same as in the other add methods, so a number 200 and a string
            // "200" both succeed.
            if (data["Type"].ToString() == "200")
            {
                return new AjaxResult("操作成功", AjaxResultType.Success);
            }
            else
            {
                return new AjaxResult(data["Content"].ToString(), AjaxResultType.Error);
            }

        }

        /// <summary>
        /// 修改我的LIMS列表
        /// </summary>
        [HttpPost]
        [ModuleInfo]
        [Description("修改我的LIMS列表")]
        public AjaxResult UpdateUserLIMSCon(HT_SMART_USER_LIMS_CONInputDto[] dto)
        {
            var getData = new JalleLor.Workplace.Helper.GetDataHelper(HttpContext);
            String url = @"api/HT_SMART_USER_LIMS_CON/UpdateUserMESCon";
            var data = getData.getDataByQueryParam(url, dto, "");
            if (data["Type"].ToString() == "200")
            {
                return new AjaxResult("操作成功", AjaxResultType.Success);
            }
            else
            {
                return new AjaxResult(data["Content"].ToString(), AjaxResultType.Error);
            }
        }


        /// <summary>
        /// 删除我的LIMS列表
        /// </summary>
        [HttpPost]
        [ModuleInfo]
        [Description("删除我的LIMS列表")]
        public AjaxResult DeleteUserLIMSCon(String[] ids)
        {
            var getData = new JalleLor.Workplace.Helper.GetDataHelper(HttpContext);
            String url = @"api/HT_SMART_USER_LIMS_CON/DeleteUserMESCon";
            var data = getData.getDataByQueryParam(url, ids, "");
            if (data["Type"].ToString() == "200")
            {
                return new AjaxResult("操作成功", AjaxResultType.Success);
            }
            else
            {
                return new AjaxResult(data["Content"].ToString(), AjaxResultType.Error);
            }

        }

        /// <summary>
        /// 查询我的Lims实时数据
        /// </summary>
        [HttpPost]
        [ModuleInfo]
        [Description("查询我的Lims实时数据")]
        public PageData<HT_SMART_USER_LIMS_VALOutputDto> GetLimsVal(PageRequest request)
        {
            var getData = new JalleLor.Workplace.Helper.GetDataHelper(HttpContext);
            // Both strSAMPLEPOINT_CODE and strCOMPONENT_NAME are sent with empty values, joined by
            // & into two name=value pairs.
            String param = "strSAMPLEPOINT_CODE=&strCOMPONENT_NAME=";

            String url = @"api/HT_SMART_USER_LIMS_VAL/GetLimsData?" + param;
            // As in GetTagVal, no payload is sent, and the query string carries all the input.
            var data = getData.getDataByQueryParam(url, null, "");
            String rows = data == null ? null : JsonConvert.SerializeObject(data["Rows"]);
            int? total = data == null ? 0 : data.Value<int?>("Total");
            return new PageData<HT_SMART_USER_LIMS_VALOutputDto>(EntityHelper.FromJsonList<HT_SMART_USER_LIMS_VALOutputDto>(rows), total == null ? 0 : (int)total);
        }
        #endregion

        #region USER-MES
        /// <summary>
        /// 查询我的MES列表
        /// </summary>
        [HttpPost]
        [ModuleInfo]
        [Description("查询我的MES列表")]
        public PageData<HT_SMART_USER_MES_CONOutputDto> GetUserMESCon(PageRequest request)
        {
            var getData = new JalleLor.Workplace.Helper.GetDataHelper(HttpContext);
            String url = @"api/HT_SMART_USER_MES_CON/GetUserMESCon";
            var data = getData.getDataByQueryParam(url, request, "");
            // These rows are also the input list that GetMESVal enriches, so a change to this
            // method's output shape affects that method too.
            String rows = data == null ? null : JsonConvert.SerializeObject(data["Rows"]);

            int? total = data == null ? 0 : data.Value<int?>("Total");
            return new PageData<HT_SMART_USER_MES_CONOutputDto>(EntityHelper.FromJsonList<HT_SMART_USER_MES_CONOutputDto>(rows), total == null ? 0 : (int)total);
        }


        /// <summary>
        /// 查询MES实时数据
        /// </summary>
        [HttpPost]
        [ModuleInfo]
        [Description("查询MES实时数据")]
        public AjaxResult GetMESVal(PageRequest request)
        {
            #region 查询MES数据
            // GetUserMESCon runs with the same paging request, so the rows enriched below are that
            // method's page, and one list query is made before any per-row calls.
            PageData<HT_SMART_USER_MES_CONOutputDto> dataInfo = GetUserMESCon(request);

            var json = new JavaScriptSerializer();
            string dataString = json.Serialize(dataInfo.Rows);
            // Serializing Rows and deserializing into a List yields a List of new DTO objects,
            // separate from the page's own collection. If the round trip yields null, the loop
            // below is skipped and null is returned as the data.
            var dataBuInfo = json.Deserialize<List<HT_SMART_USER_MES_CONOutputDto>>(dataString);

            #endregion

            var mesData = new JalleLor.Workplace.Helper.GetDataHelper(HttpContext);
            String param = "";

            // The MES base address is read from configuration on each call under the key "mesUrls"
            // and is passed with each relative path to GetbyUrl; a missing key gives null from the
            // IConfiguration indexer.
            var mesUrl = Singleton<IConfiguration>.Instance["mesUrls"];

            if (dataBuInfo != null)
            {
                // One request is made per row, in list order, so a page of n rows costs n calls
                // after the list query. A row whose reply fails the test below is left as it was,
                // and the loop goes on.
                foreach (var item in dataBuInfo)
                {

                    // The KPI name and unit code are escaped, so a '#', '&', '+', '=' or space in them
                    // stays part of its value and does not end or split the query string.
                    param = "?conName=" + Uri.EscapeDataString(item.KPI_NAME ?? "") + "&orgCode=" + Uri.EscapeDataString(item.EQ_UNIT_CODE ?? "");
                    // For a KPI_NAME of "A B" and an EQ_UNIT_CODE of "U1", the path is
                    // api/KPI/getConData?conName=A%20B&orgCode=U1, and it is passed to GetbyUrl
                    // together with mesUrl.
                    String url = @"api/KPI/getConData" + param;
                    var resultData = mesData.GetbyUrl(url, mesUrl);

                    // Unlike the Type tests elsewhere in this class, this one serializes the
                    // token: the number 200 serializes to 200 and matches, while the string "200"
                    // serializes with its quotes and does not. A null reply serializes to "null"
                    // and fails, and the && stops before Data is read. HasValues requires Data to
                    // hold at least one element.
                    if (JsonConvert.SerializeObject(resultData == null ? null : resultData["Type"]) == "200" && resultData["Data"]?.HasValues == true)
                    {
                        // Only the first element of Data is read. Any further readings returned
                        // for the same KPI name and unit are ignored; an item with no reading is skipped.
                        item.RPT_VAL = resultData["Data"][0]["RPT_VAL"].ToString();
                        // Like RPT_VAL, RPT_DATE is stored as the token's ToString text, so the
                        // client receives a string whatever JSON type the service used.
                        item.RPT_DATE = resultData["Data"][0]["RPT_DATE"].ToString();
                    }

                }
            }



            // Success is returned whatever the per-row calls gave. Rows with no reading keep the
            // RPT_VAL and RPT_DATE they had from GetUserMESCon, and the result carries no paging
            // total.
            return new AjaxResult("操作成功", AjaxResultType.Success, dataBuInfo);

        }


        /// <summary>
        /// 查询MES配置
        /// </summary>
        [HttpPost]
        [ModuleInfo]
        [Description("查询MES配置")]
        public PageData<HT_SMART_USER_MES_CONOutputDto> GetMESCon(PageRequest request)
        {
            var getData = new JalleLor.Workplace.Helper.GetDataHelper(HttpContext);
            String url = @"api/HT_SMART_USER_MES_CON/GetMESCon";
            var data = getData.getDataByQueryParam(url, request, "");
            String rows = data == null ? null : JsonConvert.SerializeObject(data["Rows"]);
            // The total is read as a plain int, while GetUserMESCon in the same group uses the
            // nullable read.
            int total = data == null ? 0 : data.Value<int>("Total");


            return new PageData<HT_SMART_USER_MES_CONOutputDto>(EntityHelper.FromJsonList<HT_SMART_USER_MES_CONOutputDto>(rows), total);

        }


        /// <summary>
        /// 新增MES配置
        /// </summary>
        [HttpPost]
        [ModuleInfo]
        [Description("新增MES配置")]
        public AjaxResult AddMESCon(HT_SMART_USER_MES_CONInputDto[] dto)
        {
            var getData = new JalleLor.Workplace.Helper.GetDataHelper(HttpContext);
            String url = @"api/HT_SMART_USER_MES_CON/AddMESCon";
            var data = getData.getDataByQueryParam(url, dto, "");
            // The whole MES array is judged by a single Type value from one call.
            if (data["Type"].ToString() == "200")
            {
                return new AjaxResult("操作成功", AjaxResultType.Success);
            }
            else
            {
                return new AjaxResult(data["Content"].ToString(), AjaxResultType.Error);
            }
        }

        /// <summary>
        /// 修改我的MES列表
        /// </summary>
        [HttpPost]
        [ModuleInfo]
        [Description("修改我的MES列表")]
        public AjaxResult UpdateUserMESCon(HT_SMART_USER_MES_CONInputDto[] dto)
        {
            var getData = new JalleLor.Workplace.Helper.GetDataHelper(HttpContext);
            String url = @"api/HT_SMART_USER_MES_CON/UpdateUserMESCon";
            var data = getData.getDataByQueryParam(url, dto, "");
            // The DTOs are sent unmodified, and the same Type text test decides the result.
            if (data["Type"].ToString() == "200")
            {
                return new AjaxResult("操作成功", AjaxResultType.Success);
            }
            else
            {
                return new AjaxResult(data["Content"].ToString(), AjaxResultType.Error);
            }
        }


        /// <summary>
        /// 删除我的MES列表
        /// </summary>
        [HttpPost]
        [ModuleInfo]
        [Description("删除我的MES列表")]
        public AjaxResult DeleteUserMESCon(String[] ids)
        {
            var getData = new JalleLor.Workplace.Helper.GetDataHelper(HttpContext);
            String url = @"api/HT_SMART_USER_MES_CON/DeleteUserMESCon";
            var data = getData.getDataByQueryParam(url, ids, "");
            // The ids array is passed exactly as received, so duplicate ids reach the backend as
            // sent.
            if (data["Type"].ToString() == "200")
            {
                return new AjaxResult("操作成功", AjaxResultType.Success);
            }
            else
            {
                return new AjaxResult(data["Content"].ToString(), AjaxResultType.Error);
            }
        }
       #endregion
        #endregion
        #region 获取消息数量
        /// <summary>
        /// 查询我的消息数目
        /// </summary>
        [HttpPost]
        [ModuleInfo]
        [Description("查询我的消息数目")]
        public PageData<HT_SMART_USER_LIMS_VALOutputDto> GetUserMessageCount(PageRequest request)
        {
            var getData = new JalleLor.Workplace.Helper.GetDataHelper(HttpContext);
            String url = @"api/HT_USER_MESSAGE_HISTORY/GetUserMessageCount";
            // Null is passed as the payload, and only Total is read from this reply; Rows is never
            // serialized here.
            var data = getData.getDataByQueryParam(url, null, "");
            int? total = data == null ? 0 : data.Value<int?>("Total");
            // The page has null rows and carries only the count in its total, so
            // HT_SMART_USER_LIMS_VALOutputDto serves just as the row type and is never filled. A
            // missing Total again becomes 0.
            return new PageData<HT_SMART_USER_LIMS_VALOutputDto>(null, total == null ? 0 : (int)total);
        }
        #endregion

    }
}
