/*
 * Reads and writes business-permission values, which are SYS_PERMISSION_VAL rows linking a master
 * (default "ROLE") and master key to keys of a table named by a SYS_PERMISSION_CON configuration.
 * GetDataByType finds a configuration by caption, works out its key column and selects the table
 * rows whose keys are granted to the current user's roles. DynamicQueryPermissionTableData fills
 * SysPermissionVal_SqlHelper templates with the configured columns plus "checked" and P_ACCESSVAL
 * subqueries, and returns paged rows for CON_TYPE "2" and unpaged rows otherwise.
 * CreatePermissionVal and DeleteByCon change value rows and then publish a
 * BusinessAuthCacheRefreshEventData so the business-auth cache matches them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Dapper;
using JalleLor.Core;
using JalleLor.Framework.Dapper;
using JalleLor.Framework.Dapper.View;
using JalleLor.Framework.Extensions;
using JalleLor.Sys.SysPermission.Dtos;
using JalleLor.Sys.SysPermission.Entities;
using JalleLor.Sys.SysPermission.Utils;
using JalleLor.System.SysPermission;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using OSharp.AspNetCore.Mvc.Filters;
using OSharp.AspNetCore.UI;
using OSharp.Authorization;
using OSharp.Authorization.Modules;
using OSharp.Data;
using OSharp.Entity;
using OSharp.EventBuses;
using OSharp.Filter;
using OSharp.Identity;
using System.ComponentModel;

namespace JalleLor.Application.Sys.SysPermission
{
    [Description("系统管理-业务权限管理")]
    [ModuleInfo(Position = "SysPermission", PositionName = "权限管理模块")]
    public class SysPermissionValApiService : SystemApiService<SYS_PERMISSION_VAL, SYS_PERMISSION_VALInputDto, SYS_PERMISSION_VALOutputDto, string>
    {
        /// <summary>
        /// Publishes cache refresh events after value rows are written or deleted; the cache items
        /// carry the configuration caption, not its Id, as P_ACCESS.
        /// </summary>
        private readonly IEventBus _eventBus;

        /// <summary>
        /// SysPermissionValApiService构造方法
        /// </summary>
        /// <param name="provider">服务提供者</param>
        public SysPermissionValApiService(IServiceProvider provider, IEventBus eventBus)
            : base(provider)
        {
            _eventBus = eventBus;
        }

        /// <summary>
        /// 依赖仓储服务
        /// </summary>
        protected IRepository<SYS_PERMISSION_CON, string> SYS_PERMISSION_CONRepository => ServiceProvider.GetService<IRepository<SYS_PERMISSION_CON, string>>();

        /// <summary>
        /// 依赖仓储服务
        /// </summary>
        protected IRepository<SYS_PERMISSION_CONLINE, int> SYS_PERMISSION_CONLINERepository => ServiceProvider.GetService<IRepository<SYS_PERMISSION_CONLINE, int>>();

        /// <summary>
        /// 依赖仓储服务
        /// </summary>
        protected IDapperExecutor DapperExecutor => ServiceProvider.GetService<IDapperExecutor>();

        /// <summary>
        /// Like the repository properties above, this resolves the service from ServiceProvider on
        /// every access. It maps a table code to an EF entity type and a property name to its
        /// column name, which drives the soft-delete filter and the key-column fallback.
        /// </summary>
        private IEFConvertService efConvert => ServiceProvider.GetService<IEFConvertService>();

        /// <summary>
        /// 读取实体数据列表。
        /// </summary>
        /// <param name="request">列表请求</param>
        /// <returns>分页</returns>
        [HttpPost, ModuleInfo]
        [DependOnFunction("ReadUserRoles", Controller = "Role", Area = "Admin")]
        [DependOnFunction(nameof(SysPermissionConApiService.ReadAll), Controller = "SysPermissionCon")]
        [Description("读取列表")]
        public override PageData<SYS_PERMISSION_VALOutputDto> Read(PageRequest request)
        {
            // The body only calls the base, so paging and filtering are the base service's; the
            // override exists to carry the module and dependency attributes.
            return base.Read(request);
        }

        /// <summary>
        /// 根据业务权限类型获取对应数据
        /// </summary>
        /// <param name="permissionType">业务权限类型</param>
        /// <returns></returns>
        [HttpPost, LoggedIn]
        [Description("根据业务权限类型获取对应数据")]
        public AjaxResult<List<dynamic>?> GetDataByType(string permissionType)
        {
            // 根据权限类型查询业务权限配置主表 
            var permiCon = SYS_PERMISSION_CONRepository.QueryAsNoTracking(p => p.CON_CAPTION == permissionType && p.Stop_Flag==0).FirstOrDefault();
            // Only configurations with Stop_Flag 0 match the caption, and if several match, the
            // first one returned is used.
            if (permiCon == null) { return new AjaxResult<List<dynamic>?>($"找不到权限类型{permissionType}的业务权限配置", AjaxResultType.Error); }

            // 获取当前用户ID
            int userId= User.Identity!.GetUserId<int>();

            // Is always applied, so any configured table must have a STOP_FLAG column (the
            // property name in upper case).
            string where = $"WHERE t.{nameof(SYS_PERMISSION_CON.Stop_Flag).ToUpper()}=0";
            Type entityType = efConvert.GetEntityType(permiCon.TABLE_CODE!);
            // Tables with no mapped EF entity (null type) skip the soft-delete filter; mapped
            // ISoftDeletable entities also need their deleted-time column to be NULL.
            if (entityType != null && typeof(ISoftDeletable).IsAssignableFrom(entityType))//加上逻辑删除的查询过滤
            {
                string isDelName = efConvert.GetColumnName(entityType, nameof(ISoftDeletable.DeletedTime));
                where += $" AND t.{isDelName} IS NULL";
            }

            //首先根据表代码查询出对应的字段（在配置明细表上有个标识指定主键列）
            string? keyCol = SYS_PERMISSION_CONLINERepository.QueryAsNoTracking(p => p.CON_CODE == permiCon.Id && p.KEY_FLAG == 1 && p.Stop_Flag == 0).Select(p => p.FIELD_CODE).FirstOrDefault();

            // The key column comes from the first active configuration line with KEY_FLAG 1; the
            // fallback below runs only when no such line exists.
            if (keyCol == null)//兼容处理
            {
                if (entityType != null && entityType.IsEntityType())//兼容处理
                {
                    // Falls back to the entity's Id column, so this needs the table to map to an
                    // EF entity.
                    keyCol = efConvert.GetColumnName(entityType, nameof(IEntity<string>.Id));
                }
                else
                {
                    return new AjaxResult<List<dynamic>?>("找不到权限类型" + permissionType + "的主键配置", AjaxResultType.Error);
                }
            }

            // 查询子查询的数据，生成可能带范围控制的动态 SQL
            string subSql = $@"SELECT t1.P_ACCESSKEY FROM SYS_PERMISSION_VAL t1 WHERE t1.P_ACCESS='{permiCon.Id}' AND t1.P_MASTERKEY IN (SELECT ROLEID FROM IDENTITY_USERROLE WHERE USERID={userId} AND DELETEDTIME IS NULL)";
            
            //拼接SQL
            string sql = "SELECT * FROM " + permiCon.TABLE_CODE + " t";
            // 组织机构表特殊处理
            if (permiCon.TABLE_CODE.ToUpper() == "HT_BASE_ORGANIZATION")
            {
                // The join adds the flowchart columns to SELECT *, so organization rows come back
                // with both tables' fields.
                sql += " LEFT JOIN HT_BASE_ORGANIZATION_FLOWCHART flow ON t.ORG_ID = flow.ORG_ID";
            }
            // Gives SQL shaped like "SELECT * FROM T t WHERE t.STOP_FLAG=0 [AND t.DEL IS NULL] AND
            // t.KEY IN (granted P_ACCESSKEY of the user's active roles)".
            sql += $" {where} AND t.{keyCol.ToUpper()} IN ({subSql})";

            var data = DapperExecutor.FromSql<dynamic>(sql).ToList();
            // If no keys are granted, the list is empty and the result still reports success.
            return new AjaxResult<List<dynamic>?>("查询成功", data, AjaxResultType.Success);
        }

        /// <summary>
        /// 动态获取业务权限配置的数据表数据
        /// </summary>
        [HttpPost, ModuleInfo, Description("动态获取业务权限配置的数据表数据")]
        public AjaxResult DynamicQueryPermissionTableData(PageRequest request)
        {
            // Passed by ref, so the helper may replace the request object; every rule read below
            // comes from the result.
            CheckPageRequest(ref request);

            var pMaster = request.FilterGroup.Rules.FirstOrDefault(r => r.Field == nameof(SYS_PERMISSION_VAL.P_MASTER))?.Value.ToString();
            // When P_MASTER is missing or empty it defaults to "ROLE"; that value is then used in
            // both subqueries.
            if (string.IsNullOrEmpty(pMaster)) { pMaster = "ROLE"; }
            var pMasterKey = request.FilterGroup.Rules.FirstOrDefault(r => r.Field == nameof(SYS_PERMISSION_VAL.P_MASTERKEY))?.Value;
            var pMasterKeyValue = "";
            // A missing P_MASTERKEY becomes "", so the subqueries then match value rows whose
            // master key is the empty string.
            if (pMasterKey!=null) { pMasterKeyValue = pMasterKey.ToString(); }
            var pAccess = request.FilterGroup.Rules.FirstOrDefault(r => r.Field == nameof(SYS_PERMISSION_VAL.P_ACCESS))?.Value;
            var pAccessValue = "";
            if (pAccess != null) { pAccessValue = pAccess.ToString(); }
            // P_ACCESS is the configuration Id, and every later step depends on it.
            if (string.IsNullOrEmpty(pAccessValue)) { return new AjaxResult { Content = $"参数访问类型[{nameof(SYS_PERMISSION_VAL.P_ACCESS)}]不能为空", Type = AjaxResultType.Error }; }

            //根据访问类型查询出配置信息
            var sysPermissionCon = SYS_PERMISSION_CONRepository.Query(a => a.Id == pAccessValue).FirstOrDefault();
            if (sysPermissionCon == null) { return new AjaxResult { Content = "未查询到业务权限配置主信息", Type = AjaxResultType.Error }; }

            //查询出扩展字段即配置的数据结构
            var conLines = SYS_PERMISSION_CONLINERepository.Query(a => a.CON_CODE == sysPermissionCon.Id).ToList();
            if (conLines.Count == 0) { return new AjaxResult { Content = "未查询到业务权限配置信息", Type = AjaxResultType.Error }; }

            //找出key字段，用于查询
            var keyCol = conLines.FirstOrDefault(a => a.KEY_FLAG == 1)?.FIELD_CODE;
            // The first line flagged KEY_FLAG 1 is checked here; an empty FIELD_CODE counts as
            // unset.
            if (string.IsNullOrEmpty(keyCol)) { return new AjaxResult { Content = "未设置主键列", Type = AjaxResultType.Error }; }

            #region 拼装查询SQL

            // Must run before the template properties are read, because the helper holds the
            // database type statically and the templates below are read after it is set.
            SysPermissionVal_SqlHelper.SetDatabaseType(DapperExecutor.CurrentDatabaseType);

            // The templates hold placeholders such as {SelectColumns_Inner}, {TableName},
            // {WhereClause_Inner} and {WhereClause_Outter}, and the paged one also {Offset},
            // {RowsPerPage} and {PageNumber}; they are filled by string Replace further down.
            var sql = SysPermissionVal_SqlHelper.NoPagedQuerySql; //查询用的sql
            var countSql = SysPermissionVal_SqlHelper.CountQuerySql;
            var pagedSql = SysPermissionVal_SqlHelper.PagedQuerySql; //分页查询用的sql

            var tableName = sysPermissionCon.TABLE_CODE;//表名
            // When TABLE_WHERE is set it replaces the default STOP_FLAG and soft-delete filter
            // entirely.
            var whereClause = sysPermissionCon.TABLE_WHERE;//用户可能自定义的条件，配置表上的字段

            //处理字段
            var fields = "";
            var accessFieldBuilder = new StringBuilder();
            var accessKey = ""; //访问主键字段
            foreach (var conLine in conLines)
            {
                var field = conLine.FIELD_CODE;
                var label = conLine.FIELD_LABEL;
                // Each configuration line adds " t.FIELD label, " with the label passed through
                // Encapsulate. For example, FIELD_CODE ORG_ID becomes " t.ORG_ID <encapsulated
                // label>, ". The trailing comma is why the two computed columns must follow.
                accessFieldBuilder.AppendFormat($" t{"." }{field!} {label.Encapsulate()}, ");
                if (conLine.KEY_FLAG == 1)
                {
                    // If several lines are flagged, the last one becomes accessKey, which
                    // correlates both subqueries to the outer row.
                    accessKey = field;
                }
            }
            accessFieldBuilder.Append("\r\n");
            // The "checked" column is 1 when an active value row exists for this row's key, this
            // configuration, master and master key, and NULL otherwise.
            accessFieldBuilder.AppendFormat($" (select 1 from sys_permission_val val " +
                $"where val.P_ACCESSKEY = t{"." }{accessKey}  " +
                $"and val.P_ACCESS = '{sysPermissionCon.Id}' " +
                $"and val.P_MASTER = '{EscapeSqlValue(pMaster)}' " +
                $"and val.P_MASTERKEY = '{EscapeSqlValue(pMasterKeyValue)}' " +
                $"and val.STOP_FLAG = 0) {"checked".Encapsulate()}, ");
            accessFieldBuilder.Append("\r\n");
            // Returns the stored P_ACCESSVAL for the same value row. It has no trailing comma
            // because it ends the column list.
            accessFieldBuilder.AppendFormat($" (select val.P_ACCESSVAL from sys_permission_val val " +
                $"where val.P_ACCESSKEY = t{"." }{accessKey}  " +
                $"and val.P_ACCESS = '{sysPermissionCon.Id}' " +
                $"and val.P_MASTER = '{EscapeSqlValue(pMaster)}' " +
                $"and val.P_MASTERKEY = '{EscapeSqlValue(pMasterKeyValue)}' " +
                $"and val.STOP_FLAG = 0) P_ACCESSVAL  ");
            fields = accessFieldBuilder.ToString();

            //处理条件
            var conditionBuilder = new StringBuilder();
            var whereCondition = "";
            if (!string.IsNullOrEmpty(whereClause))
            {
                conditionBuilder.Append("\r\n");
                // The custom condition is appended as-is inside the inner query, so it must use
                // the inner alias t.
                conditionBuilder.AppendFormat($" where " + whereClause);
            }
            else
            {
                conditionBuilder.Append("\r\n");
                // The null-forgiving operator hides a possible null; the null check that follows
                // still sends unmapped tables to the plain STOP_FLAG filter.
                Type entityType = efConvert.GetEntityType(tableName)!;
                if (entityType != null && typeof(ISoftDeletable).IsAssignableFrom(entityType))
                {
                    string isDelName = efConvert.GetColumnName(entityType, nameof(ISoftDeletable.DeletedTime));
                    conditionBuilder.AppendFormat($" where t.{isDelName} is null");
                    conditionBuilder.AppendFormat($"  and t.{nameof(SYS_PERMISSION_CON.Stop_Flag).ToUpper()}=0");
                }
                else
                {
                    conditionBuilder.AppendFormat($" where t.{nameof(SYS_PERMISSION_CON.Stop_Flag).ToUpper()}=0");
                }
            }
            whereCondition = conditionBuilder.ToString();
            
            //删除掉原始过滤方案中可能含有的pMaster和pMasterKey的过滤条件，第二方案中不用他们过滤了已经
            request.FilterGroup.Rules.Remove(request.FilterGroup.Rules.FirstOrDefault(r => r.Field == nameof(SYS_PERMISSION_VAL.P_MASTER)));
            request.FilterGroup.Rules.Remove(request.FilterGroup.Rules.FirstOrDefault(r => r.Field == nameof(SYS_PERMISSION_VAL.P_MASTERKEY)));
            request.FilterGroup.Rules.Remove(request.FilterGroup.Rules.FirstOrDefault(r => r.Field == nameof(SYS_PERMISSION_VAL.P_ACCESS)));


            //构造可能用户传入的查询条件条件

            var outerWhere = "";
            // Any remaining rules become an outer filter on tt, the wrapped inner query, so they
            // can also filter the computed checked and P_ACCESSVAL columns. Rules are joined by
            // the group operator, giving "where ( tt.A <op> 'x' <group op> tt.B <op> 'y' )".
            if (request != null && request.FilterGroup.Rules.Count > 0)//这个条件分页查询肯定会走
            {
                var outerWhereBuilder = new StringBuilder();
                outerWhereBuilder.Append("\r\n");
                outerWhereBuilder.Append("where (");
                int index = 0;
                foreach (var rule in request.FilterGroup.Rules)
                {
                    outerWhereBuilder.Append("\r\n");
                    var op = rule.Operate.ToOperateSql();
                    if (index != 0) { outerWhereBuilder.Append( $" {request.FilterGroup.Operate.ToOperateCode()}"); } //第一次不用管
                    if (rule.Operate == FilterOperate.Contains)
                    {
                        // Field names keep only letters, digits and underscores, and values have
                        // their quotes doubled. Contains puts % wildcards around the value.
                        outerWhereBuilder.Append($" tt.{CleanFieldName(rule.Field)} {op} '%{EscapeSqlValue(rule.Value)}%' ");
                    }
                    else
                    {
                        outerWhereBuilder.Append($" tt.{CleanFieldName(rule.Field)} {op} '{EscapeSqlValue(rule.Value)}' ");
                    }
                    index++;
                }
                outerWhere = outerWhereBuilder.Append(")").ToString();
            }

            #endregion

            OperationResult opResult = new OperationResult();
            // CON_TYPE "2" means a table and gets count plus paging; any other value is treated as
            // a view and returns every matching row without paging.
            if (sysPermissionCon.CON_TYPE == "2")//表
            {
                //构造分页语句
                countSql = countSql.Replace("{SelectColumns_Inner}", fields);//include check column etc .below is table fields
                countSql = countSql.Replace("{TableName}", tableName);
                countSql = countSql.Replace("{WhereClause_Inner}", whereCondition);
                countSql = countSql.Replace("{WhereClause_Outter}", outerWhere);

                //构建分页请求参数
                var pageSize = request.PageCondition.PageSize;
                var pageIndex = request.PageCondition.PageIndex;
                pagedSql = pagedSql.Replace("{SelectColumns_Outter}", "tt.*");
                pagedSql = pagedSql.Replace("{SelectColumns_Inner}", fields);
                pagedSql = pagedSql.Replace("{TableName}", tableName);
                pagedSql = pagedSql.Replace("{WhereClause_Inner}", whereCondition);
                pagedSql = pagedSql.Replace("{WhereClause_Outter}", outerWhere);
                // For example, pageIndex 3 and pageSize 20 give Offset 40. Both offset and
                // page-number placeholders are filled so that whichever one the database's
                // template uses is set.
                pagedSql = pagedSql.Replace("{Offset}", ((pageIndex - 1) * pageSize).ToString());
                pagedSql = pagedSql.Replace("{RowsPerPage}", pageSize.ToString());
                pagedSql = pagedSql.Replace("{PageNumber}", pageIndex.ToString());

                var pageData = new PageData<object>();
                using (var cn = DapperExecutor.GetDbConnection())
                {
                    // The count query must return at least one row; indexing [0] throws on an
                    // empty result.
                    var total = cn.Query<int>(countSql).ToList()[0];
                    // Each row is a dynamic dictionary holding the configured table columns plus
                    // checked and P_ACCESSVAL.
                    var rows = cn.Query(pagedSql); //这里有坑，返回的是扩展字典对象，包含了加载数据表里的字段和配置表里的字段（前台表格构建列名）
                    pageData.Total = Convert.ToInt32(total);
                    pageData.Rows = rows;
                }

                //查询分页索引为1时查询全部数据
                IEnumerable<dynamic>? rowsAll = null;
                // On the first page, when a master key is given, all granted rows are also fetched
                // without paging, so the client knows every selection across pages.
                if (!string.IsNullOrEmpty(pMasterKeyValue) && pageIndex == 1)//没有设置pMasterKey的话就不用查询全部数据了  //只加载第一页时加载所有数据，后面用前端表格的全选按钮进行选择
                {
                    // outerWhere changes only after pagedSql and countSql were built, so the extra
                    // checked=1 filter affects only this unpaged query.
                    if (string.IsNullOrEmpty(outerWhere)) { outerWhere = " where "; }
                    else { outerWhere += " and "; }
                    outerWhere += " tt.checked=1 ";

                    sql = sql.Replace("{SelectColumns_Outter}", "tt.*");
                    sql = sql.Replace("{SelectColumns_Inner}", fields);
                    sql = sql.Replace("{TableName}", tableName);
                    sql = sql.Replace("{WhereClause_Inner}", whereCondition);
                    sql = sql.Replace("{WhereClause_Outter}", outerWhere);
                    using (var cn = DapperExecutor.GetDbConnection())
                    {
                        rowsAll = cn.Query(sql);
                    }
                }

                // allRows stays null when the extra query was skipped; conType lets the caller
                // tell this shape from the view shape.
                opResult.Data = new
                {
                    pageData = pageData,
                    allRows = rowsAll,
                    conType = sysPermissionCon.CON_TYPE,
                };

                opResult.Message = "查询成功";
                opResult.ResultType = OperationResultType.Success;
            }
            else//视图
            {
                // The view branch uses the unpaged template with the user filters only, without
                // the checked=1 restriction.
                sql = sql.Replace("{SelectColumns_Outter}", "tt.*");
                sql = sql.Replace("{SelectColumns_Inner}", fields);
                sql = sql.Replace("{TableName}", tableName);
                sql = sql.Replace("{WhereClause_Inner}", whereCondition);
                sql = sql.Replace("{WhereClause_Outter}", outerWhere);
                IEnumerable<dynamic>? rows;
                using (var cn = DapperExecutor.GetDbConnection())
                {
                   rows = cn.Query<dynamic>(sql);
                }

                opResult.Data = new
                {
                    rows = rows,
                    conType = sysPermissionCon.CON_TYPE,
                };
                opResult.Message = "查询成功";
                opResult.ResultType = OperationResultType.Success;
            }

            AjaxResult ajaxResult = opResult.ToAjaxResult(false);
            // Data is set explicitly after conversion, so the response carries the anonymous
            // payload whatever the conversion copied.
            ajaxResult.Data = opResult.Data;
            return ajaxResult;
        }

        /// <summary>
        /// 转义SQL字符串值中的单引号
        /// </summary>
        private static string EscapeSqlValue(object? value)
        {
            // A null value gives "". For example, O'Neil becomes O''Neil so it stays inside
            // single-quoted SQL literals.
            return value?.ToString()?.Replace("'", "''") ?? "";
        }

        /// <summary>
        /// 清理字段名中的非法字符
        /// </summary>
        private static string CleanFieldName(string? field)
        {
            // For example, "User.Name" becomes "UserName", and null becomes "".
            return field == null ? "" : Regex.Replace(field, "[^A-Za-z0-9_]", "");
        }

        /// <summary>
        /// 生成业务权限管理数据
        /// </summary>
        /// <param name="paraDto">业务权限生成数据请求DTO</param>
        /// <returns>业务权限生成数据请求DTO的ajax结果信息</returns>
        [HttpPost, ModuleInfo, UnitOfWork]
        [Description("生成业务权限管理数据")]
        public async Task<AjaxResult> CreatePermissionVal(SysPermissionValInputDto paraDto)
        {
            Check.NotNull(paraDto, nameof(paraDto));
            BusinessAuthCacheRefreshEventData eventData = new BusinessAuthCacheRefreshEventData();

            var dtos = new List<SYS_PERMISSION_VALInputDto>();
            // A null items list is treated as empty. Each item's id becomes P_ACCESSKEY and its
            // name is stored as Memo_Text, all under the request's master, master key and access.
            foreach (var item in paraDto.items ?? Enumerable.Empty<SysPermissionValLineInputDto>())
            {
                var vaInputDto = new SYS_PERMISSION_VALInputDto()
                {
                    P_MASTER = paraDto.P_MASTER,
                    P_MASTERKEY = paraDto.P_MASTERKEY,
                    P_ACCESS = paraDto.P_ACCESS,
                    P_ACCESSKEY = item.id,
                    P_ACCESSVAL = item.P_ACCESSVAL,
                    Memo_Text = item.name,
                }; //注意id的类型，是整形和字符不用的
                dtos.Add(vaInputDto);
            }

            var pMaster = paraDto.P_MASTER;
            var pMasterKey = paraDto.P_MASTERKEY;
            // The save replaces values: every existing row for this master, master key and access
            // triple is deleted first, inside the unit of work, before the new rows are inserted.
            var pAccess = paraDto.P_ACCESS;
            //首先要执行删除
            Repository.DeleteBatch(a => a.P_MASTER == pMaster && a.P_MASTERKEY == pMasterKey && a.P_ACCESS == pAccess); //批量删除

            // With no items the triple is left empty, and one removal cache item is published. Its
            // P_ACCESS is the configuration caption looked up by Id, so that configuration must
            // exist.
            if (paraDto.items == null || paraDto.items.Count == 0)//如果是勾选，但是没有要保存的内容那么清空缓存       如果是多选反选没有选我也是只是清空所有啊
            {
                var cacheData = new BusinessAuthCacheItem
                {
                    P_MASTER = pMaster,
                    P_MASTERKEY = pMasterKey,
                    P_ACCESS = SYS_PERMISSION_CONRepository.GetFirst(q => q.Id == pAccess).CON_CAPTION,
                };
                eventData.RemoveItems.Add(cacheData);
                _eventBus.Publish(eventData);
                return new OperationResult { ResultType = OperationResultType.Success, Message = "权限信息已清空" }.ToAjaxResult(false);
            }

            Check.NotNull(dtos, nameof(dtos));
            // The callback runs per inserted dto and collects one set cache item for each, looking
            // up the caption once per row.
            OperationResult result = await Repository.InsertAsync(dtos, async dto =>
            {
                var cacheData = new BusinessAuthCacheItem
                {
                    P_MASTER = dto.P_MASTER,
                    P_MASTERKEY = dto.P_MASTERKEY,
                    P_ACCESS = SYS_PERMISSION_CONRepository.GetFirst(q => q.Id == dto.P_ACCESS).CON_CAPTION,
                    P_ACCESSKEY = dto.P_ACCESSKEY,
                    P_ACCESSVAL = dto.P_ACCESSVAL,
                };
                eventData.SetItems.Add(cacheData);
                await Task.CompletedTask;
            }); //业务权限类型是级联删除
            // The base message wording is changed so the user sees a save rather than an add.
            result.Message = result.Message.Replace("添加", "保存");

            // The cache is updated only when the insert succeeded and items were collected.
            if (result.Succeeded && eventData.HasData()) 
                _eventBus.Publish(eventData);
            return result.ToAjaxResult(includeStackTrace: false);
        }

        /// <summary>
        /// 根据配置信息删除数据
        /// </summary>
        [NonAction, UnitOfWork]
        [Description("根据配置信息删除数据")]
        public async Task<int> DeleteByCon(SYS_PERMISSION_CON[] cons)
        {
            BusinessAuthCacheRefreshEventData eventData = new BusinessAuthCacheRefreshEventData();
            var ids = cons.Select(c => c.Id);
            // Loads every value row that belongs to any of the given configurations, whatever its
            // master.
            var valItems = Repository.Query().Where(a => ids.Contains(a.P_ACCESS)).ToArray();
            // Builds one removal cache item per distinct master, master key and access triple. The
            // caption lookup with SingleOrDefault requires cons to hold each Id at most once.
            var cacheItems = valItems.GroupBy(p => new { p.P_MASTER, p.P_MASTERKEY, p.P_ACCESS })
                .Select(p => new BusinessAuthCacheItem
                {
                    P_MASTER = p.Key.P_MASTER,
                    P_MASTERKEY = p.Key.P_MASTERKEY,
                    P_ACCESS = cons.SingleOrDefault(q => q.Id == p.Key.P_ACCESS).CON_CAPTION,
                });
            // AddRange runs the lazy projection here, before the rows are deleted, while the cons
            // captions are still at hand.
            eventData.RemoveItems.AddRange(cacheItems);

            int count = await Repository.DeleteAsync(valItems);

            // The event is published only when rows were actually deleted; the returned count is
            // the number of deleted value rows.
            if (count > 0 && eventData.HasData())
                _eventBus.Publish(eventData);

            return count;
        }
    }
}
