/*
 * Drives the system area endpoints over HTTP against the shared AppFactory host and checks the
 * effects both through the API and directly in storage. Post prefixes api/System/, Rules builds a
 * filter group from field and value pairs, GrantedModules reads the function-module TreePaths
 * granted to role 1, and Cache reads a string from the distributed cache. The tests cover modules
 * and menus whose role grants follow each entry's F_MODULEID, proposed buttons, grant diffs, plain
 * CRUD services, dictionaries, formula evaluation, business permission configs with their cache
 * keys, and publishing upgrade packages into a temporary web root. Ids are kept distinct because
 * all tests share one database.
 */
using JalleLor.Authorization.Entities;
using JalleLor.System.SysPermission;
using Microsoft.AspNetCore.Hosting;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Distributed;
using Microsoft.Extensions.DependencyInjection;

namespace JalleLor.Application.Tests
{
    /// <summary>
    /// The system area (api/System/...): modules and menus with their role grants, dictionaries,
    /// formulas (through the Math stand-in on 127.0.0.1:5100), business permissions and upgrade packages.
    /// </summary>
    public class SysTests : IClassFixture<AppFactory>
    {
        private const string Api = "api/System/";
        /// <summary>
        /// A function-module path used as F_MODULEID; granting an entry that points here grants
        /// this path to the role.
        /// </summary>
        private const string ModuleService = "Root.System.SysModules.SysModule";
        private readonly AppFactory _app;
        private readonly HttpClient _client;

        public SysTests(AppFactory app)
        {
            _app = app;
            _client = app.Client();
        }

        private Task<JToken> Post(string url, object body = null) => _client.PostJson(Api + url, body);

        private static object Rules(params (string Field, object Value)[] rules)
            => new { FilterGroup = new { Rules = rules.Select(r => new { r.Field, r.Value }) } };

        /// <summary>The function modules (TreePaths) granted to the seeded role 1.</summary>
        private string[] GrantedModules()
        {
            using IServiceScope scope = _app.Services.CreateScope();
            DbContext db = scope.ServiceProvider.GetRequiredService<DbContext>();
            // Joins role 1's ModuleRole rows to Module and returns sorted TreePaths, so assertions
            // see the function modules actually granted rather than the menu entries.
            return db.Set<ModuleRole>().Where(r => r.RoleId == 1).Join(db.Set<Module>(), r => r.ModuleId, m => m.Id, (r, m) => m.TreePath).OrderBy(p => p).ToArray();
        }

        /// <summary>
        /// Returns null when the key is absent, which the tests use to show that a cached grant was
        /// removed.
        /// </summary>
        private string Cache(string key) => _app.Services.GetRequiredService<IDistributedCache>().GetString(key);

        [Fact]
        public async Task Modules_make_a_menu_whose_role_grants_follow_their_function_modules()
        {
            // A short random prefix keeps these ids apart from any other rows in the shared
            // database.
            string id = Guid.NewGuid().ToString("N")[..6];
            JToken created = await Post("SysModule/Create", new object[]
            {
                new { Id = id + "a", M_CNAME = "设置", M_TREEPATH = "Set", Show_Order = 1 },
                new { Id = id + "b", M_CNAME = "模块", M_PARENT = id + "a", M_STYLE = "Frame-Tab", F_MODULEID = ModuleService, Show_Order = 2 },
            });
            Assert.Equal(200, (int)created["Type"]);
            JToken child = (await Post("SysModule/ReadAll", Rules(("Id", id + "b"))))["Data"][0];
            // M_CODE is read back as SysModule, the last segment of the entry's F_MODULEID.
            Assert.Equal("SysModule", (string)child["M_CODE"]);
            // A Frame-Tab entry gets a directory under /system/iframe/.
            Assert.StartsWith("/system/iframe/", (string)child["M_DIRECTORY"]);
            // An F_MODULEID that names no function module is rejected with this message and
            // nothing is created.
            Assert.Equal("引入的HSharp模块不存在。", (string)(await Post("SysModule/Create", new[] { new { M_CNAME = "x", F_MODULEID = "Root.Nope" } }))["Content"]);

            // Client(null) is the client these tests use for anonymous reads.
            JArray menu = (JArray)await _app.Client(null).PostJson(Api + "SysModule/ReadSysMenu", null);
            // A top-level entry is reported with parent_id "0".
            Assert.Equal("0", (string)menu.Single(m => (string)m["Id"] == id + "a")["parent_id"]);
            Assert.Empty((JArray)await _app.Client(null).PostJson(Api + "SysModule/ReadSysMenu?appPlatform=SMART", null));

            // Both entries are granted and the message counts two, but only the child has an
            // F_MODULEID, so role 1 ends up with a single function module.
            JToken set = await Post("SysModule/SetRoleModules", new { RoleId = 1, ModuleIds = new[] { id + "a", id + "b" } });
            Assert.Equal("角色“系统管理员”添加2个模块操作成功", (string)set["Content"]);
            Assert.Equal(new[] { ModuleService }, GrantedModules());
            JArray tree = JArray.Parse(await _client.GetStringAsync(Api + "SysModule/ReadRoleModules?roleId=1"));
            JToken root = tree.Single(n => (string)n["id"] == id + "a");
            // ReadRoleModules returns the menu tree with isSelect flags; the parent and its first
            // child are both marked.
            Assert.True((bool)root["isSelect"] && (bool)root["children"][0]["isSelect"]);

            // Pointing the entry at another function module moves the role's grant with it.
            Assert.Equal(200, (int)(await Post("SysModule/Update", new[] { new { Id = id + "b", M_CNAME = "模块", M_PARENT = id + "a", F_MODULEID = "Root.System.SysModules.SysModuleRole" } }))["Type"]);
            Assert.Equal(new[] { "Root.System.SysModules.SysModuleRole" }, GrantedModules());

            // A parent with children can't be deleted, so the child has to go first.
            Assert.Equal("模块设置存在子模块，不能删除", (string)(await Post("SysModule/Delete", new[] { id + "a" }))["Content"]);
            Assert.Equal(200, (int)(await Post("SysModule/Delete", new[] { id + "b" }))["Type"]);
            // Deleting the child also withdraws the function-module grant it carried.
            Assert.Empty(GrantedModules());
            // GeneModuleSeedData reports success for the parent while it still exists.
            Assert.Equal("生成成功", (string)(await Post("SysModule/GeneModuleSeedData?moduleId=" + id + "a"))["Data"]);
            Assert.Equal(200, (int)(await Post("SysModule/Delete", new[] { id + "a" }))["Type"]);
            // ReadAll_PageData returns a page with Total; 0 shows the parent is gone.
            Assert.Equal(0, (int)(await Post("SysModule/ReadAll_PageData", Rules(("Id", id + "a"))))["Total"]);
        }

        [Fact]
        public async Task Buttons_are_proposed_from_leaf_functions_then_saved_and_cleared_per_parent()
        {
            // bp1's tree path ends in a $Tab$ segment, which its buttons inherit.
            await Post("SysModule/Create", new[] { new { Id = "bp1", M_CNAME = "p1", M_TREEPATH = "P1.$Tab$" }, new { Id = "bp2", M_CNAME = "p2", M_TREEPATH = "P2" } });
            JToken proposal = await Post("SysModule/InitModuleButton", Rules(("M_PARENT", "bp1"), ("F_MODULEID", "Root.System.SysModules.SysModuleButton.$Tab$")));
            // Six codes in this order are proposed, each F_MODULEID built from the parent's
            // F_MODULEID with the $-segment replaced by the code.
            Assert.Equal(new[] { "ReadAll_PageData", "ReadAll", "Import", "Export", "Report", "Print" }, proposal["Rows"].Select(r => (string)r["M_CODE"]));
            Assert.Equal("Root.System.SysModules.SysModuleButton.ReadAll", (string)proposal["Rows"][1]["F_MODULEID"]);
            // Without M_PARENT and F_MODULEID the proposal is an empty page, and an unknown
            // function module gives 500.
            Assert.Equal(0, (int)(await Post("SysModule/InitModuleButton", Rules()))["Total"]);
            Assert.Equal(500, (int)(await Post("SysModule/InitModuleButton", Rules(("M_PARENT", "bp1"), ("F_MODULEID", "Root.Nope"))))["Type"]);

            // bp1's button names a function module and leaves code and path to the service; bp2's
            // sends M_CODE and M_TREEPATH itself.
            JToken saved = await Post("SysModule/CreateModuleButton", new object[]
            {
                new { M_PARENT = "bp1", M_BUTTON_FLAG = 1, M_CNAME = "读取", F_MODULEID = "Root.System.SysModules.SysModuleButton.ReadAll" },
                new { M_PARENT = "bp2", M_BUTTON_FLAG = 1, M_CNAME = "导入", M_CODE = "Import", M_TREEPATH = "P2.Import" },
            });
            Assert.Equal(200, (int)saved["Type"]);
            // Each parent saves only its own buttons, so new ones are added, not saved again as updates.
            Assert.EndsWith("添加成功", (string)saved["Content"]);
            JToken buttons = (await Post("SysModule/ReadAll", Rules(("M_BUTTON_FLAG", 1))))["Data"];
            Assert.Equal(2, buttons.Count());
            // A parent whose path ends in a $-segment passes it on to its buttons.
            Assert.Equal("Root.System.SysModules.SysModuleButton.ReadAll.$Tab$", (string)buttons.Single(b => (string)b["M_PARENT"] == "bp1")["M_TREEPATH"]);

            // Granting the button itself grants its function module to role 1.
            string button = (string)buttons.Single(b => (string)b["M_PARENT"] == "bp1")["Id"];
            await Post("SysModule/SetRoleModules", new { RoleId = 1, ModuleIds = new[] { button } });
            Assert.Equal(new[] { "Root.System.SysModules.SysModuleButton.ReadAll" }, GrantedModules());
            // Clearing both parents deletes their buttons and, with them, the grants on role 1.
            Assert.Equal("清空按钮成功", (string)(await Post("SysModule/ClearModuleButton", new[] { "bp1", "bp2" }))["Content"]);
            Assert.Empty((await Post("SysModule/ReadAll", Rules(("M_BUTTON_FLAG", 1))))["Data"]);
            Assert.Empty(GrantedModules());
            // Removes the parents so later reads of the shared data do not see them.
            await Post("SysModule/Delete", new[] { "bp1", "bp2" });
        }

        [Fact]
        public async Task Role_grants_are_diffed_and_an_empty_selection_withdraws_all()
        {
            // rg2 has no function module, so a grant on it is stored without any function-module
            // grant for the role.
            await Post("SysModule/Create", new[] { new { Id = "rg1", M_CNAME = "r1", F_MODULEID = "Root.System.SysFileds.DataField" }, new { Id = "rg2", M_CNAME = "r2", F_MODULEID = (string)null } });
            // Role 99 does not exist, and role id 0 makes ReadRoleModules fail with HTTP 500.
            Assert.Equal(500, (int)(await Post("SysModule/SetRoleModules", new { RoleId = 99, ModuleIds = new[] { "rg1" } }))["Type"]);
            Assert.Equal(500, (int)(await _client.GetAsync(Api + "SysModule/ReadRoleModules?roleId=0")).StatusCode);
            await Post("SysModule/SetRoleModules", new { RoleId = 1, ModuleIds = new[] { "rg1" } });
            // The new selection is diffed against the current one: rg2 is added and rg1 removed.
            JToken changed = await Post("SysModule/SetRoleModules", new { RoleId = 1, ModuleIds = new[] { "rg2" } });
            Assert.Equal("角色“系统管理员”添加1个模块，移除1个模块操作成功", (string)changed["Content"]);
            Assert.Equal("0", (string)(await Post("SysModuleRole/Read", Rules(("MODULEID", "rg2"))))["Rows"][0]["MODULE_TYPE"]);
            // Because rg2 names no function module, role 1 is left with none.
            Assert.Empty(GrantedModules());
            await Post("SysModule/SetRoleModules", new { RoleId = 1, ModuleIds = new[] { "rg1" } });
            Assert.Single(GrantedModules());
            // An empty selection removes every grant; sending it again reports that nothing
            // changed.
            Assert.Equal("角色“系统管理员”移除1个模块操作成功", (string)(await Post("SysModule/SetRoleModules", new { RoleId = 1, ModuleIds = Array.Empty<string>() }))["Content"]);
            Assert.Empty(GrantedModules());
            Assert.Equal("角色“系统管理员”模块权限无变化", (string)(await Post("SysModule/SetRoleModules", new { RoleId = 1, ModuleIds = Array.Empty<string>() }))["Content"]);
            await Post("SysModule/Delete", new[] { "rg1", "rg2" });
        }

        [Theory]
        [InlineData("SysApplications", true)]
        [InlineData("SysModuleButton", true)]
        [InlineData("SysModuleRole", false)]
        [InlineData("DataFieldValue", false)]
        [InlineData("SysFormulaType", false)]
        [InlineData("SysFormulaLibraryCon", false)]
        [InlineData("SysFormulaVariable", false)]
        [InlineData("SysFormulaCon", false)]
        [InlineData("SysPermissionConLine", true)]
        public async Task Plain_services_create_and_read_their_rows(string service, bool hasReadAll)
        {
            // Each service takes a batch of two rows, and Read counts rows whose Memo_Text
            // contains plain-, so exactly 2 means each service's table held none before.
            Assert.Equal(200, (int)(await Post(service + "/Create", new[] { new { Memo_Text = "plain-1" }, new { Memo_Text = "plain-2" } }))["Type"]);
            Assert.Equal(2, (int)(await Post(service + "/Read", new { FilterGroup = new { Rules = new[] { new { Field = "Memo_Text", Value = "plain-", Operate = "Contains" } } } }))["Total"]);
            // Only some services expose ReadAll; where they do, it reports the matched count as a
            // string in Content.
            if (hasReadAll)
            {
                JToken all = await Post(service + "/ReadAll", Rules(("Memo_Text", "plain-2")));
                Assert.Equal("1", (string)all["Content"]);
            }
        }

        [Fact]
        public async Task Dictionaries_carry_a_changed_code_to_their_values_and_read_anonymously()
        {
            await Post("DataField/Create", new[] { new { Id = "df1", F_CODE = "sex" }, new { Id = "df2", F_CODE = "color" } });
            await Post("DataFieldValue/Create", new[]
            {
                new { FIELDID = "df1", F_CODE = "sex", Memo_Text = "男", Show_Order = 2, Stop_Flag = 0 },
                new { FIELDID = "df1", F_CODE = "sex", Memo_Text = "女", Show_Order = 1, Stop_Flag = 0 },
                new { FIELDID = "df1", F_CODE = "sex", Memo_Text = "停", Show_Order = 3, Stop_Flag = 1 },
            });
            // Renaming the code from sex to gender is carried to the dictionary's values, and
            // F_CURRENT_VALUE is saved with it.
            Assert.Equal(200, (int)(await Post("DataField/Update", new[] { new { Id = "df1", F_CODE = "gender", F_CURRENT_VALUE = "女" } }))["Type"]);
            // The second item does not exist, so the batch fails and df1 keeps the code gender.
            Assert.Equal(500, (int)(await Post("DataField/Update", new[] { new { Id = "df1", F_CODE = "lost" }, new { Id = "nope", F_CODE = "x" } }))["Type"]);

            HttpClient anonymous = _app.Client(null);
            JToken all = await anonymous.PostJson(Api + "DataField/ReadAll", new { });
            JToken sex = all["Data"].Single(d => (string)d["Id"] == "df1");
            Assert.Equal(("gender", "女"), ((string)sex["F_CODE"], (string)sex["F_CURRENT_VALUE"]));
            // Values come sorted by Show_Order, and the value with Stop_Flag 1 is left out.
            Assert.Equal(new[] { "女", "男" }, sex["Values"].Select(v => (string)v["Memo_Text"]));
            Assert.All(sex["Values"], v => Assert.Equal("gender", (string)v["F_CODE"]));
            // Once df2 is stopped, a read without rules returns one dictionary, and a Stop_Flag 1
            // rule returns one as well.
            await Post("DataField/Update", new[] { new { Id = "df2", F_CODE = "color", Stop_Flag = 1 } });
            Assert.Single((await anonymous.PostJson(Api + "DataField/ReadAll", new { }))["Data"]);
            Assert.Single((await anonymous.PostJson(Api + "DataField/ReadAll", Rules(("Stop_Flag", 1))))["Data"]);

            await Post("TreeField/Create", new[] { new { Memo_Text = "tree-on", Stop_Flag = 0 }, new { Memo_Text = "tree-off", Stop_Flag = 1 } });
            // TreeField follows the same rule: by default only the active row, with Stop_Flag 1
            // only the stopped one.
            Assert.Equal("tree-on", (string)(await anonymous.PostJson(Api + "TreeField/ReadAll", new { }))["Data"].Single()["Memo_Text"]);
            Assert.Equal("tree-off", (string)(await anonymous.PostJson(Api + "TreeField/ReadAll", Rules(("Stop_Flag", 1))))["Data"].Single()["Memo_Text"]);
        }

        [Fact]
        public async Task Formulas_run_on_the_math_server_and_its_cache_is_cleared()
        {
            // The expression evaluates to 2 * 7 + 4 = 18.
            JToken run = await Post("SysFormulaCon/RunFomula", new { code = "2 * (3 + 4) + Sqrt(16)" });
            Assert.Equal(200, (int)run["Type"]);
            Assert.Equal(18, (double)run["Data"]);
            // An unfinished expression fails with 500, and a body without code gets the
            // empty-formula message.
            Assert.Equal(500, (int)(await Post("SysFormulaCon/RunFomula", new { code = "2 * (3 +" }))["Type"]);
            Assert.Equal("公式不能为空", (string)(await Post("SysFormulaCon/RunFomula", new { other = 1 }))["Content"]);
            // RefreshCache counts the cached formulas it removed: the one already run was cached
            // and the other never ran, giving 1; a second call finds nothing left, giving 0.
            Assert.Equal(1, (int)(await Post("SysFormulaCon/RefreshCache", new[] { "2 * (3 + 4) + Sqrt(16)", "never run" }))["Data"]);
            Assert.Equal(0, (int)(await Post("SysFormulaCon/RefreshCache", new[] { "2 * (3 + 4) + Sqrt(16)" }))["Data"]);
        }

        private async Task<string> CreatePermissionConfig(string caption, string table, string conType, string where = null)
        {
            // Creates the config and its two field lines in one call; APPLYALL_FLAG 1 later shows
            // up in the cache as the apply-all value "1".
            JToken created = await Post("SysPermissionCon/CreateConConLine", new[]
            {
                new
                {
                    CON_CAPTION = caption, TABLE_CODE = table, TABLE_WHERE = where, CON_TYPE = conType, APPLYALL_FLAG = 1,
                    items = new[] { new { Id = 7, FIELD_CODE = "Id", FIELD_LABEL = "ID", KEY_FLAG = 1 }, new { Id = 7, FIELD_CODE = "Memo_Text", FIELD_LABEL = "NAME", KEY_FLAG = 0 } }
                }
            });
            Assert.Equal(200, (int)created["Type"]);
            // The caption is stored upper-cased, so the lookup upper-cases it too; the config's Id
            // is the code its lines and grants refer to.
            return (string)(await Post("SysPermissionCon/ReadAll", Rules(("CON_CAPTION", caption.ToUpper()))))["Data"].Single()["Id"];
        }

        [Fact]
        public async Task Business_permissions_grant_rows_to_roles_and_keep_the_cache()
        {
            await Post("SysFormulaType/Create", new[] { new { Id = "ft1", Memo_Text = "type one" }, new { Id = "ft2", Memo_Text = "type two" }, new { Id = "ft3", Memo_Text = "type three" } });
            string con = await CreatePermissionConfig("ftype", "sys_formula_type", "2", "t.Memo_Text LIKE 'type%'");
            // Both field lines are saved under the config's code, in the order sent.
            Assert.Equal(new[] { "ID", "NAME" }, (await Post("SysPermissionConLine/ReadAll_PageData", Rules(("CON_CODE", con))))["Rows"].Select(r => (string)r["FIELD_LABEL"]));
            // Creating the config writes a state of "0" and an apply-all flag of "1" under the
            // upper-cased caption FTYPE.
            Assert.Equal("0", Cache(BusinessAuthCacheRefreshEventHandler.StateKey("BusinessAuthState", "FTYPE")));
            Assert.Equal("1", Cache(BusinessAuthCacheRefreshEventHandler.StateKey("BusinessAuthApplyAll", "FTYPE")));

            // Grants two of the three formula types to role 1, with access values rw and r.
            JToken granted = await Post("SysPermissionVal/CreatePermissionVal", new
            {
                P_MASTER = "ROLE", P_MASTERKEY = "1", P_ACCESS = con,
                items = new[] { new { id = "ft1", name = "type one", P_ACCESSVAL = "rw" }, new { id = "ft3", name = "type three", P_ACCESSVAL = "r" } }
            });
            Assert.Equal("2个信息保存成功", (string)granted["Content"]);
            // The grant list is cached under a key built from master, master key and caption.
            string grantKey = BusinessAuthCacheRefreshEventHandler.GrantKey("ROLE", "1", "FTYPE");
            Assert.Contains("ft3", Cache(grantKey));

            // GetDataByType returns the FTYPE rows granted to the calling user: ft1 and ft3.
            JToken mine = await Post("SysPermissionVal/GetDataByType?permissionType=FTYPE");
            Assert.Equal(new[] { "ft1", "ft3" }, mine["Data"].Select(r => (string)r["Id"]).OrderBy(i => i));

            // pageData pages the table rows that match the config's TABLE_WHERE, so Total is 3
            // while only 2 rows fit the page; allRows holds the granted rows with their access
            // values.
            var query = new { FilterGroup = new { Rules = new[] { new { Field = "P_ACCESS", Value = con }, new { Field = "P_MASTERKEY", Value = "1" } } }, PageCondition = new { PageIndex = 1, PageSize = 2 } };
            JToken table = (await Post("SysPermissionVal/DynamicQueryPermissionTableData", query))["Data"];
            Assert.Equal(3, (int)table["pageData"]["Total"]);
            Assert.Equal(2, table["pageData"]["Rows"].Count());
            Assert.Equal(new[] { "r", "rw" }, table["allRows"].Select(r => (string)r["P_ACCESSVAL"]).OrderBy(v => v));
            // With Or across the group, rows whose NAME contains two or three are sought, yet only
            // ft3 comes back, since ft2 was never granted.
            var either = new { FilterGroup = new { Operate = "Or", Rules = new[] { new { Field = "P_ACCESS", Value = con, Operate = "Equal" }, new { Field = "P_MASTERKEY", Value = "1", Operate = "Equal" }, new { Field = "NAME", Value = "two", Operate = "Contains" }, new { Field = "NAME", Value = "three", Operate = "Contains" } } } };
            Assert.Equal(new[] { "ft3" }, (await Post("SysPermissionVal/DynamicQueryPermissionTableData", either))["Data"]["allRows"].Select(r => (string)r["ID"]));

            // Saving an empty item list clears role 1's grants for the config and removes the
            // cached grant list.
            JToken cleared = await Post("SysPermissionVal/CreatePermissionVal", new { P_MASTER = "ROLE", P_MASTERKEY = "1", P_ACCESS = con, items = Array.Empty<object>() });
            Assert.Equal("权限信息已清空", (string)cleared["Content"]);
            Assert.Null(Cache(grantKey));
            Assert.Empty((await Post("SysPermissionVal/GetDataByType?permissionType=FTYPE"))["Data"]);
        }

        [Fact]
        public async Task Permission_configs_are_updated_and_deleted_with_their_lines_and_grants()
        {
            // This config has no TABLE_WHERE, so all SYS_APPLICATIONS rows are candidates.
            string con = await CreatePermissionConfig("apps", "SYS_APPLICATIONS", "1");
            await Post("SysApplications/Create", new[] { new { Id = "ap1", Memo_Text = "app one" }, new { Id = "ap2", Memo_Text = "app two" } });
            var query = new { FilterGroup = new { Rules = new[] { new { Field = "P_ACCESS", Value = con, Operate = "Equal" }, new { Field = "NAME", Value = "app t", Operate = "Contains" } } } };
            // rows holds the table rows whose NAME contains "app t", which is only app two.
            Assert.Equal(new[] { "ap2" }, (await Post("SysPermissionVal/DynamicQueryPermissionTableData", query))["Data"]["rows"].Select(r => (string)r["ID"]));
            var braces = new { FilterGroup = new { Rules = new[] { new { Field = "P_ACCESS", Value = con, Operate = "Equal" }, new { Field = "NAME", Value = "{app}", Operate = "Contains" } } } };
            // A value in braces finds no row.
            Assert.Empty((await Post("SysPermissionVal/DynamicQueryPermissionTableData", braces))["Data"]["rows"]);

            // Renames the caption to apps2 and replaces the two field lines with one.
            JToken updated = await Post("SysPermissionCon/UpdateConConLine", new[] { new { Id = con, CON_CAPTION = "apps2", TABLE_CODE = "SYS_APPLICATIONS", CON_TYPE = "1", items = new[] { new { FIELD_CODE = "Id", FIELD_LABEL = "KEY", KEY_FLAG = 1 } } } });
            Assert.Equal(200, (int)updated["Type"]);
            Assert.Equal(new[] { "KEY" }, (await Post("SysPermissionConLine/ReadAll", Rules(("CON_CODE", con))))["Data"].Select(r => (string)r["FIELD_LABEL"]));
            // The old caption's state becomes "-1" and the new caption's "0".
            Assert.Equal("-1", Cache(BusinessAuthCacheRefreshEventHandler.StateKey("BusinessAuthState", "APPS")));
            Assert.Equal("0", Cache(BusinessAuthCacheRefreshEventHandler.StateKey("BusinessAuthState", "APPS2")));
            // A config without Id is rejected, and in a batch one such item fails the whole update
            // with 500.
            Assert.Equal("权限配置主表的主键参数不能为空", (string)(await Post("SysPermissionCon/UpdateConConLine", new[] { new { CON_CAPTION = "x" } }))["Content"]);
            Assert.Equal(500, (int)(await Post("SysPermissionCon/UpdateConConLine", new object[] { new { Id = con, CON_CAPTION = "apps3", TABLE_CODE = "SYS_APPLICATIONS", CON_TYPE = "1", items = Array.Empty<object>() }, new { CON_CAPTION = "x" } }))["Type"]);
            // An unknown P_ACCESS yields the config-not-found message.
            Assert.Equal("未查询到业务权限配置主信息", (string)(await Post("SysPermissionVal/DynamicQueryPermissionTableData", Rules(("P_ACCESS", "nope"))))["Content"]);

            await Post("SysPermissionVal/CreatePermissionVal", new { P_MASTER = "ROLE", P_MASTERKEY = "1", P_ACCESS = con, items = new[] { new { id = "ap1", name = "app one" } } });
            Assert.NotNull(Cache(BusinessAuthCacheRefreshEventHandler.GrantKey("ROLE", "1", "APPS2")));
            // Deleting the config removes its grants, its lines and its cached grant list, and
            // sets its state to "-1".
            Assert.Equal(200, (int)(await Post("SysPermissionCon/Delete", new[] { con }))["Type"]);
            Assert.Equal(0, (int)(await Post("SysPermissionVal/Read", Rules(("P_ACCESS", con))))["Total"]);
            Assert.Equal("0", (string)(await Post("SysPermissionConLine/ReadAll", Rules(("CON_CODE", con))))["Content"]);
            Assert.Null(Cache(BusinessAuthCacheRefreshEventHandler.GrantKey("ROLE", "1", "APPS2")));
            Assert.Equal("-1", Cache(BusinessAuthCacheRefreshEventHandler.StateKey("BusinessAuthState", "APPS2")));
        }

        [Fact]
        public async Task Upgrade_packages_are_checked_published_from_temp_files_and_withdrawn()
        {
            IWebHostEnvironment env = _app.Services.GetRequiredService<IWebHostEnvironment>();
            // Templates are copied from the content root into a temporary web root, so the
            // published files land in that folder.
            string templates = Path.Combine(env.ContentRootPath, "wwwroot", "UploadFiles", "AppPublish", "DownLoadTemplate");
            string root = Directory.CreateTempSubdirectory("jallelor-www").FullName;
            // WebRootPath is set on the shared environment, which moves publishing for this host
            // into the temporary folder.
            env.WebRootPath = root;
            Directory.CreateDirectory(Path.Combine(root, "UploadFiles", "AppPublish", "DownLoadTemplate"));
            Directory.CreateDirectory(Path.Combine(root, "UploadFiles", "Temp"));
            foreach (string file in Directory.GetFiles(templates))
            {
                File.Copy(file, Path.Combine(root, "UploadFiles", "AppPublish", "DownLoadTemplate", Path.GetFileName(file)));
            }
            // A small file in the temp upload folder serves as the package that up1 points to.
            File.WriteAllText(Path.Combine(root, "UploadFiles", "Temp", "a.ipa"), "ipa");

            var package = new { Id = "up1", APP_ID = "com.x", APP_NAME = "X", PACKAGE_PLATFORM = "ios", PACKAGE_VERSION = "1.0", PACKAGE_TYPE = "app", SERVER_DOMAIN = "x.com", DOWNLOAD_URL = "/UploadFiles/Temp/a.ipa" };
            // up2 has a different version and an absolute download URL, so both rows are created.
            Assert.Equal(200, (int)(await Post("HT_SMART_SYS_UPGRADEPACKAGE/Create", new[] { package, package with { Id = "up2", PACKAGE_VERSION = "0.9", DOWNLOAD_URL = "http://cdn/a.ipa" } }))["Type"]);
            // Refused in turn: the same app id, platform and version as up1, an empty server
            // domain, and an iOS WGT package whose alternate URL points to an apk.
            Assert.Equal("相同应用标识、平台下，版本号不能相同", (string)(await Post("HT_SMART_SYS_UPGRADEPACKAGE/Create", new[] { package with { Id = "up3" } }))["Content"]);
            Assert.Equal("服务器域名不能为空", (string)(await Post("HT_SMART_SYS_UPGRADEPACKAGE/Create", new[] { package with { Id = "up3", PACKAGE_VERSION = "2", SERVER_DOMAIN = "" } }))["Content"]);
            Assert.Equal("IOS平台下升级包类型为wgt，备用下载地址必须指向wgt", (string)(await Post("HT_SMART_SYS_UPGRADEPACKAGE/Create", new[] { new { APP_ID = "a", PACKAGE_PLATFORM = "ios", PACKAGE_VERSION = "1", SERVER_DOMAIN = "d", PACKAGE_TYPE = "WGT", USE_ALTERNATE_DOWNLOAD_URL = 0, ALTERNATE_DOWNLOAD_URL = "http://a/b.apk" } }))["Content"]);
            // Updating up2 to up1's version collides; updating up1 with its own values passes.
            Assert.Equal("已存在相同应用标识、平台、版本号的记录", (string)(await Post("HT_SMART_SYS_UPGRADEPACKAGE/Update", new[] { package with { Id = "up2" } }))["Content"]);
            Assert.Equal(200, (int)(await Post("HT_SMART_SYS_UPGRADEPACKAGE/Update", new[] { package }))["Type"]);

            // up2 is published first, then up1 for the same app; up1 can't be published a second
            // time.
            Assert.Equal("发布成功", (string)(await Post("HT_SMART_SYS_UPGRADEPACKAGE/Publish", new { Id = "up2", APP_ID = "com.x" }))["Content"]);
            Assert.Equal("发布成功", (string)(await Post("HT_SMART_SYS_UPGRADEPACKAGE/Publish", new { Id = "up1", APP_ID = "com.x" }))["Content"]);
            Assert.Equal("不能重复发布", (string)(await Post("HT_SMART_SYS_UPGRADEPACKAGE/Publish", new { Id = "up1", APP_ID = "com.x" }))["Content"]);
            JToken rows = (await _app.Client(null).PostJson(Api + "HT_SMART_SYS_UPGRADEPACKAGE/ReadUpgadepack", new { }))["Rows"];
            const string folder = "UploadFiles/AppPublish/Publish/com.x/ios/1.0/";
            // Publishing up1 moves its temp file into a folder by app id, platform and version,
            // and points DOWNLOAD_URL at a generated download.html.
            Assert.Equal(folder + "download.html", (string)rows.Single(r => (string)r["Id"] == "up1")["DOWNLOAD_URL"]);
            // After up1 is published for the same app, up2 reads back with PUBLISH_FLAG 2.
            Assert.Equal(2, (int)rows.Single(r => (string)r["Id"] == "up2")["PUBLISH_FLAG"]);
            Assert.Equal("ipa", File.ReadAllText(Path.Combine(root, folder, "a.ipa")));
            // The page links an https plist URL on SERVER_DOMAIN, and the plist carries the app
            // id.
            Assert.Contains("https://x.com/" + folder + "smartapp.plist", File.ReadAllText(Path.Combine(root, folder, "download.html")));
            Assert.Contains("<string>com.x</string>", File.ReadAllText(Path.Combine(root, folder, "smartapp.plist")));

            // Withdrawing works once; a second UnPublish, and a Publish without APP_ID, are
            // refused.
            Assert.Equal("下架成功", (string)(await Post("HT_SMART_SYS_UPGRADEPACKAGE/UnPublish", new { Id = "up1", APP_ID = "com.x" }))["Content"]);
            Assert.Equal("不能下架操作", (string)(await Post("HT_SMART_SYS_UPGRADEPACKAGE/UnPublish", new { Id = "up1", APP_ID = "com.x" }))["Content"]);
            Assert.Equal("应用标识不能为空", (string)(await Post("HT_SMART_SYS_UPGRADEPACKAGE/Publish", new { Id = "up1" }))["Content"]);
            // Removes the temporary web root and all files published into it.
            Directory.Delete(root, true);
        }
    }
}
