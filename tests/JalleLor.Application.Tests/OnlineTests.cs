/*
 * Exercises the online designer and runtime endpoints under api/Online: form, chart, chart group
 * and report configurations, and the FormView actions that read and write the table a form is
 * built on, including its workflow steps. Most tests first create a configuration through a
 * designer action, then find its Id by its unique Memo_Text with IdOf. After that they drive the
 * runtime actions with that Id and read the stored lines back through ReadAll to see what was
 * kept. The workflow tests run flow 001 through its nodes, and check both the form row's WF_
 * columns and the MessageDelivery stub from the service provider.
 */
using JalleLor.Framework.Message.Events;
using JalleLor.Stubs.Messages;
using JalleLor.TableDict.Entities;
using Microsoft.Extensions.DependencyInjection;
using OSharp.Entity;

namespace JalleLor.Application.Tests
{
    /// <summary>Online forms, charts and reports (api/Online/...): the designers, the form view on a table of the database with its workflow, chart and report data.</summary>
    public class OnlineTests : IClassFixture<AppFactory>
    {
        private readonly AppFactory _app;
        private readonly HttpClient _client;

        public OnlineTests(AppFactory app)
        {
            _app = app;
            _client = app.Client();
        }

        /// <summary>
        /// Adds the route prefix and sends an empty object when no body is given.
        /// </summary>
        private Task<JToken> Post(string url, object body = null) => _client.PostJson("api/Online/" + url, body ?? new { });

        /// <summary>
        /// Returns a bare rule group; callers put it under FilterGroup themselves.
        /// </summary>
        private static object Rules(params object[] rules) => new { Rules = rules };

        /// <summary>
        /// Reads Data from a controller's ReadAll with one rule that has no Operate.
        /// </summary>
        private async Task<JToken> ReadAll(string controller, string field, string value)
            => (await Post(controller + "/ReadAll", new { FilterGroup = Rules(new { Field = field, Value = value }) }))["Data"];

        /// <summary>
        /// Single fails on zero or several matches, so each memo must name one configuration.
        /// </summary>
        private async Task<string> IdOf(string controller, string memo) => (string)(await ReadAll(controller, "Memo_Text", memo)).Single()["Id"];

        /// <summary>
        /// By default a line is a String column shown on both form and grid, not a key, not
        /// searchable, with length 0 and order 0. Each named argument changes one of these.
        /// </summary>
        private static object Line(string code, int key = 0, int form = 1, string def = null, int grid = 1, int search = 0, int length = 0, int order = 0)
            => new { COLUMN_CODE = code, Show_Order = order, KEY_FLAG = key, FORM_DISPLAY_FLAG = form, DEFAULT_VAL = def, GRID_DISPLAY_FLAG = grid, SEARCH_QUERY_FLAG = search, COLUMN_LENGTH = length, COLUMN_TYPE = "String" };

        /// <summary>A form on a table of the program, whose NOT NULL columns take defaults.</summary>
        private async Task<string> Form(string memo, string table = "HT_BASE_BRAND", string formClass = null, int keyLength = 0)
        {
            // Id is the key and is kept off the form, Memo_Text is searchable, and Stop_Flag and
            // CreatedTime get defaults and are hidden from the grid. keyLength becomes the Id
            // COLUMN_LENGTH. Every form gets flow 001, but LeaveForm alone passes the WorkFlow
            // class.
            JToken created = await Post("FormCon/CreateOnlineForm", new[] { new
            {
                Memo_Text = memo, FORM_DATATABLE = table, FORM_CLASS = formClass, FORM_FLOW_ID = "001", FORM_FLOW_NAME = "请假流程",
                lineItems = new[] { Line("Id", key: 1, form: 0, length: keyLength, order: 1), Line("Memo_Text", search: 1, order: 2), Line("Stop_Flag", def: "0", grid: 0, order: 3), Line("CreatedTime", def: "2024-01-01 00:00:00", grid: 0, order: 4) },
                paramItems = new object[0]
            } });
            Assert.Equal(200, (int)created["Type"]);
            // Resolves the new form's Id through its memo.
            return await IdOf("FormCon", memo);
        }

        /// <summary>The one workflow form of flow 001, on the leave table (a flow has one form).</summary>
        private async Task<string> LeaveForm()
            => (await ReadAll("FormCon", "Memo_Text", "leave")).Any() ? await IdOf("FormCon", "leave") : await Form("leave", "HT_OA_FLOW_LEAVE", "WorkFlow", 32);

        /// <summary>
        /// Sends only a FilterGroup, with no PageCondition, and returns the Rows of GetFormData.
        /// </summary>
        private async Task<JArray> Rows(string form, params object[] rules)
            => (JArray)(await Post("FormView/GetFormData", new { Id = form, FilterGroup = Rules(rules) }))["Rows"];

        /// <summary>
        /// Operate is given as a number here; Single requires exactly one row with that memo.
        /// </summary>
        private async Task<JToken> Row(string form, string memo) => (await Rows(form, new { Field = "Memo_Text", Value = memo, Operate = 3 })).Single();

        [Fact]
        public async Task Form_designer_saves_forms_with_their_lines_and_parameters()
        {
            var form = new { Memo_Text = "designer", FORM_DATATABLE = "HT_BASE_BRAND", FORM_TYPE = "grid", FROM_JSON = "{\"v\":1}", lineItems = new[] { Line("Id", key: 1), Line("Memo_Text") }, paramItems = new[] { new { PARAMETER_CODE = "p1" } } };
            Assert.Equal(200, (int)(await Post("FormCon/CreateOnlineForm", new[] { form }))["Type"]);
            string id = await IdOf("FormCon", "designer");
            // Lines are stored in FormConLine under FORM_CODE, the form's Id, and are sorted
            // before comparing.
            Assert.Equal(new[] { "Id", "Memo_Text" }, (await ReadAll("FormConLine", "FORM_CODE", id)).Select(l => (string)l["COLUMN_CODE"]).OrderBy(c => c));
            Assert.Equal("p1", (string)(await ReadAll("FormConParamLine", "FORM_CODE", id)).Single()["PARAMETER_CODE"]);

            // An update replaces the lines and parameters; the designer JSON is saved on its own.
            await Post("FormCon/UpdateOnlineForm", new[] { new { Id = id, Memo_Text = "designer", FORM_DATATABLE = "HT_BASE_BRAND", lineItems = new[] { Line("Memo_Text") }, paramItems = new object[0] } });
            // Only the Memo_Text line sent with the update is left.
            Assert.Equal("Memo_Text", (string)(await ReadAll("FormConLine", "FORM_CODE", id)).Single()["COLUMN_CODE"]);
            Assert.Empty(await ReadAll("FormConParamLine", "FORM_CODE", id));
            // This action writes FROM_JSON alone; FORM_DATATABLE below keeps its value.
            JToken saved = await Post("FormCon/UpdateOnlineAdvancedFormJson", new[] { new { Id = id, FROM_JSON = "{\"v\":2}" } });
            Assert.Equal("表单设计保存成功", (string)saved["Content"]);
            JToken header = (await ReadAll("FormCon", "Id", id)).Single();
            Assert.Equal("{\"v\":2}", (string)header["FROM_JSON"]);
            Assert.Equal("HT_BASE_BRAND", (string)header["FORM_DATATABLE"]);
            // The full update above sent no FORM_TYPE, so it is now null, and the JSON save does
            // not restore it.
            Assert.Null((string)header["FORM_TYPE"]);

            // Deleting the form also removes its lines, as the next check shows.
            Assert.Equal(200, (int)(await Post("FormCon/Delete", new[] { id }))["Type"]);
            Assert.Empty(await ReadAll("FormConLine", "FORM_CODE", id));
            Assert.Empty(await ReadAll("FormCon", "Id", id));
        }

        [Fact]
        public async Task ParseTable_and_ParseSql_draft_lines_and_parameters_from_the_database()
        {
            // Drafts one line per column of the table. The first four come in the table's column
            // order, with Id marked as the key.
            JToken list = (await Post("FormCon/ParseTable?tableName=HT_BASE_BRAND"))["Data"]["list"];
            Assert.Equal(new[] { "Id", "Stop_Flag", "Show_Order", "Memo_Text" }, list.Take(4).Select(c => (string)c["COLUMN_CODE"]));
            Assert.Equal(1, (int)list[0]["KEY_FLAG"]);
            Assert.Equal(new[] { "String", "Integer" }, list.Take(2).Select(c => (string)c["COLUMN_TYPE"]));
            // Expected NULL_FLAG values for Id, Stop_Flag and Show_Order, in that order.
            Assert.Equal(new[] { 0, 0, 1 }, list.Take(3).Select(c => (int)c["NULL_FLAG"]));
            JToken unknown = await Post("FormCon/ParseTable?tableName=NO_TABLE");
            Assert.Equal("数据表“NO_TABLE”不存在", (string)unknown["Content"]);

            // The statement holds the parameters :id and @flag, and also ':b' and '@c' inside a
            // quoted literal. The expected parameter list is only id and flag, so the quoted text
            // is not read as parameters, and the alias M becomes a column code.
            string sql = Uri.EscapeDataString("select Id, Memo_Text as M from HT_BASE_BRAND where Id = :id and Memo_Text <> 'a:b @c' and Stop_Flag = @flag");
            JToken form = (await Post("FormCon/ParseSql?sql=" + sql))["Data"];
            Assert.Equal(new[] { "Id", "M" }, form["lineList"].Select(c => (string)c["COLUMN_CODE"]));
            Assert.Equal(new[] { "id", "flag" }, form["paramList"].Select(c => (string)c["PARAMETER_CODE"]));
            // The report parser drafts the same statement, but under lineItems and paramItems.
            JToken report = (await Post("ReportCon/ParseSql?sql=" + sql))["Data"];
            Assert.Equal(2, report["lineItems"].Count());
            Assert.Equal(2, report["paramItems"].Count());
            // A statement on an unknown table is refused with 500.
            Assert.Equal(500, (int)(await Post("ReportCon/ParseSql?sql=select%20x%20from%20NO_TABLE"))["Type"]);
            // A statement is only parsed, never run.
            await Post("FormView/CreateFormData", new { Id = await Form("parse"), Data = new { Memo_Text = "parse-1" } });
            // A delete statement yields no lines, and the parse-1 row still found below shows the
            // statement was not run.
            Assert.Empty((await Post("FormCon/ParseSql?sql=delete%20from%20HT_BASE_BRAND"))["Data"]["lineList"]);
            Assert.Single(await Rows(await IdOf("FormCon", "parse"), new { Field = "Memo_Text", Value = "parse-1" }));
        }

        [Fact]
        public async Task Form_view_adds_lists_changes_and_deletes_rows_of_the_forms_table()
        {
            string form = await Form("view");
            // gridInfo holds lines with GRID_DISPLAY_FLAG 1, formInfo holds lines with
            // FORM_DISPLAY_FLAG 1 (Id has 0), and searchInfo holds the searchable Memo_Text. Each
            // list follows Show_Order.
            JToken info = (await Post("FormView/GetFormInfo?id=" + form))["Data"];
            Assert.Equal(new[] { "Id", "Memo_Text" }, info["gridInfo"].Select(c => (string)c["COLUMN_CODE"]));
            Assert.Equal(new[] { "Memo_Text", "Stop_Flag", "CreatedTime" }, info["formInfo"].Select(c => (string)c["COLUMN_CODE"]));
            Assert.Equal("Memo_Text", (string)info["searchInfo"].Single()["COLUMN_CODE"]);

            foreach (string memo in new[] { "view-a", "view-b" })
            {
                Assert.Equal("新增数据成功！", (string)(await Post("FormView/CreateFormData", new { Id = form, Data = new { Memo_Text = memo } }))["Content"]);
            }
            // Both rows match. Direction 1 on Memo_Text orders view-b before view-a, so page 2 of
            // size 1 is view-a. The second sort field is not a column, and the request is still
            // expected to answer this page.
            JToken page = await Post("FormView/GetFormData", new
            {
                Id = form, FilterGroup = Rules(new { Field = "Memo_Text", Value = "view-", Operate = 11 }),
                PageCondition = new { PageIndex = 2, PageSize = 1, SortConditions = new object[] { new { SortField = "Memo_Text", ListSortDirection = 1 }, new { SortField = "1;drop" } } }
            });
            Assert.Equal(2, (int)page["Total"]);
            JToken a = page["Rows"].Single();
            Assert.Equal("view-a", (string)a["Memo_Text"]);
            // Create sent only Memo_Text, so Stop_Flag took its DEFAULT_VAL of 0.
            Assert.Equal(0, (int)a["Stop_Flag"]);

            // Update finds the row by Data.Id; Delete takes a list of row Ids in DeletedIds.
            await Post("FormView/UpdateFormData", new { Id = form, Data = new { Id = (string)a["Id"], Memo_Text = "view-a2" } });
            await Post("FormView/DeleteFormData", new { Id = form, DeletedIds = new[] { (string)(await Row(form, "view-b"))["Id"] } });
            Assert.Equal(new[] { "view-a2" }, (await Rows(form, new { Field = "Memo_Text", Value = "view-", Operate = 11 })).Select(r => (string)r["Memo_Text"]));
        }

        [Fact]
        public async Task Form_view_refuses_missing_values_keys_ids_and_unsafe_fields()
        {
            string form = await Form("errors");
            // Checks for Type 500 and a Content that contains the expected text.
            async Task Refused(string action, object body, string message)
            {
                JToken result = await Post("FormView/" + action, body);
                Assert.Equal(500, (int)result["Type"]);
                Assert.Contains(message, (string)result["Content"]);
            }
            // Memo_Text has no default value, so leaving it out refuses the create even though
            // another field is given.
            await Refused("CreateFormData", new { Id = form, Data = new { Stop_Flag = 1 } }, "新增表单数据时缺少字段Memo_Text的值！");
            await Refused("UpdateFormData", new { Id = form, Data = new { Memo_Text = "x" } }, "更新表单数据时数据主键不存在！");
            // The form Id is required, even for a delete.
            await Refused("DeleteFormData", new { DeletedIds = new[] { "x" } }, "删除表单数据时在线表单配置Id参数不能为空");
            await Refused("GetFormData", new { Id = "no-form" }, "formcon");
            // A field name holding more than a column name is refused before any query.
            await Refused("GetFormData", new { Id = form, FilterGroup = Rules(new { Field = "Memo_Text or 1=1", Value = "x" }) }, "不是合法的列名");
            Assert.Equal(500, (int)(await Post("FormView/GetFormInfo?id="))["Type"]);
        }

        [Fact]
        public async Task A_new_rows_key_comes_from_the_tables_numbering_rule()
        {
            // Seeds a numbering rule for HT_BASE_CUSTOMER in its own scope: a value rule with KH
            // at order 1 and a type "2" rule of length 3 at order 2. Two creates are expected to
            // give the keys KH001 and KH002.
            using (IServiceScope scope = _app.Services.CreateScope())
            {
                var context = scope.ServiceProvider.GetRequiredService<DefaultDbContext>();
                context.Add(new HT_BASE_TABLEDICT { Id = "customer", TABLEDICT_TABLENAME = "HT_BASE_CUSTOMER" });
                context.Add(new HT_BASE_TABLERULE { TABLEDICT_ID = "customer", TABLERULE_TYPE = "0", TABLERULE_VALUE = "KH", Show_Order = 1 });
                context.Add(new HT_BASE_TABLERULE { TABLEDICT_ID = "customer", TABLERULE_TYPE = "2", TABLERULE_LENGTH = 3, Show_Order = 2 });
                context.SaveChanges();
            }
            string form = await Form("customers", "HT_BASE_CUSTOMER");
            // The data has no Id, so the key comes from the rule.
            await Post("FormView/CreateFormData", new { Id = form, Data = new { Memo_Text = "c1" } });
            await Post("FormView/CreateFormData", new { Id = form, Data = new { Memo_Text = "c2" } });
            Assert.Equal(new[] { "KH001", "KH002" }, (await Rows(form)).Select(r => (string)r["Id"]).OrderBy(k => k));
        }

        [Fact]
        public async Task A_workflow_form_launches_a_work_per_row_and_keeps_the_row_in_step_with_it()
        {
            string form = await LeaveForm();
            // On a workflow form, Create also launches a work and answers with its own message.
            Assert.Equal("发起成功", (string)(await Post("FormView/CreateFormData", new { Id = form, Data = new { Memo_Text = "wf-1" } }))["Content"]);
            JToken row = await Row(form, "wf-1");
            // The row stores the launched work's id in WF_WORK_ID, which later steps use as
            // Work_ID.
            string work = (string)row["WF_WORK_ID"];
            Assert.Equal("部门经理审批", (string)row["WF_NODENAME"]);
            // 32 is the key length the Id line was given in LeaveForm.
            Assert.Equal(32, ((string)row["Id"]).Length);
            // The stub records the message events sent; one of them must name this work as its
            // ForeignId.
            Assert.Contains(_app.Services.GetRequiredService<MessageDelivery>().Delivered.OfType<MessageSendEventData>(), m => m.ForeignId == work);

            var step = new { Flow_NO = "001", Work_ID = work, Opinion = "同意" };
            // The first approval moves the work to the second node, which is not the end node. The
            // row is updated to that node with approval state 1.
            Assert.False((bool)(await Post("FormView/Approval", step))["Data"]["IsEndNode"]);
            row = await Row(form, "wf-1");
            Assert.Equal(("人事审批", 1), ((string)row["WF_NODENAME"], (int)row["WF_APPROVAL_STATE"]));
            // The second approval reaches the end node.
            Assert.True((bool)(await Post("FormView/Approval", step))["Data"]["IsEndNode"]);
            // GetFormByFlow returns both the row of the work and the form configuration it belongs
            // to.
            JToken flowForm = (await Post("FormView/GetFormByFlow", step))["Data"];
            Assert.Equal(("流程结束", 1, "同意"), ((string)flowForm["FormData"]["WF_NODENAME"], (int)flowForm["FormData"]["WF_FINISH_STATE"], (string)flowForm["FormData"]["WF_FINISH_OPINION"]));
            Assert.Equal(form, (string)flowForm["FormCon"]["Id"]);

            // A step the engine refuses answers its message and leaves the row as it is.
            foreach (string refused in new[] { "Cancel", "Revoke", "Return" })
            {
                // Once the work has ended, each of these steps is refused with a message naming
                // the work, and the row keeps its end node.
                Assert.Equal($"工作“{work}”已结束", (string)(await Post("FormView/" + refused, step))["Content"]);
                Assert.Equal("流程结束", (string)(await Row(form, "wf-1"))["WF_NODENAME"]);
            }
            // A work id that does not exist is answered with a message naming it.
            Assert.Equal("工作“999”不存在", (string)(await Post("FormView/Approval", new { Flow_NO = "001", Work_ID = "999" }))["Content"]);
        }

        [Fact]
        public async Task Workflow_rows_are_returned_revoked_cancelled_and_deleted_with_their_works()
        {
            string form = await LeaveForm();
            await Post("FormView/CreateFormData", new { Id = form, Data = new { Memo_Text = "wf-2" } });
            JToken row = await Row(form, "wf-2");
            var step = new { Flow_NO = "001", Work_ID = (string)row["WF_WORK_ID"], Opinion = "退" };
            // One approval and then a return bring the work back to the first node. The row shows
            // approval state -1 and the return opinion.
            await Post("FormView/Approval", step);
            await Post("FormView/Return", step);
            row = await Row(form, "wf-2");
            Assert.Equal(("部门经理审批", -1, "退"), ((string)row["WF_NODENAME"], (int)row["WF_APPROVAL_STATE"], (string)row["WF_APPROVAL_OPINION"]));
            // A revoke succeeds on this work and sets the node name shown on the next line.
            Assert.Equal(200, (int)(await Post("FormView/Revoke", step))["Type"]);
            Assert.Equal("流程撤回", (string)(await Row(form, "wf-2"))["WF_NODENAME"]);
            // A cancel sets WF_FINISH_STATE to -1.
            await Post("FormView/Cancel", step);
            row = await Row(form, "wf-2");
            Assert.Equal(("流程取消", -1), ((string)row["WF_NODENAME"], (int)row["WF_FINISH_STATE"]));

            // Deleting the row also removes its work, so GetWorkTrack then reports that the work
            // does not exist.
            await Post("FormView/DeleteFormData", new { Id = form, DeletedIds = new[] { (string)row["Id"] } });
            Assert.Empty(await Rows(form, new { Field = "Memo_Text", Value = "wf-2" }));
            Assert.Equal($"工作“{step.Work_ID}”不存在", (string)(await _client.PostJson("api/Flow/WorkFlow/GetWorkTrack", step))["Content"]);
        }

        [Fact]
        public async Task Charts_read_their_data_from_stored_sql_or_json_and_groups_gather_them()
        {
            const string sql = "select 'a' as name, 1 as v union all select 'b', 2";
            // The SQL chart has one query line (QUERY_FLAG 1) out of two. The JSON chart stores
            // its data as a JSON text in CHART_DATASQL.
            await Post("ChartCon/CreateOnlineChart", new object[]
            {
                new { Memo_Text = "sql chart", CHART_SOURCETYPE = "SQL", CHART_DATASQL = sql, items = new[] { new { QUERY_FLAG = 1 }, new { QUERY_FLAG = 0 } } },
                new { Memo_Text = "json chart", CHART_SOURCETYPE = "JSON", CHART_DATASQL = "[{\"name\":\"x\"}]", items = new object[0] }
            });
            string sqlChart = await IdOf("ChartCon", "sql chart"), jsonChart = await IdOf("ChartCon", "json chart");
            // The request body filters the SQL result on name = b. Two lines give columnsInfo, the
            // one query line gives searchInfo, and only row b (v = 2) is left.
            JToken info = (await Post("ChartCon/GetChartInfo?id=" + sqlChart, Rules(new { Field = "name", Value = "b" })))["Data"];
            Assert.Equal((2, 1), (info["columnsInfo"].Count(), info["searchInfo"].Count()));
            Assert.Equal(2, (int)info["datas"].Single()["v"]);
            // Without a filter, both rows of the statement come back.
            Assert.Equal(2, (await Post("ChartCon/GetChartInfo?id=" + sqlChart))["Data"]["datas"].Count());
            // A JSON chart returns its parsed data under items rather than datas.
            Assert.Equal("x", (string)(await Post("ChartCon/GetChartInfo?id=" + jsonChart))["Data"]["items"][0]["name"]);
            // The update replaces the chart's lines, leaving the single one sent.
            await Post("ChartCon/UpdateOnlineChart", new[] { new { Id = jsonChart, Memo_Text = "json chart", CHART_SOURCETYPE = "JSON", CHART_DATASQL = "[]", items = new[] { new { QUERY_FLAG = 1 } } } });
            Assert.Single(await ReadAll("ChartConLine", "CHART_CODE", jsonChart));

            // A group names its charts by Chart_Code.
            await Post("ChartGroupCon/CreateOnlineGroup", new[] { new { Memo_Text = "dashboard", items = new[] { new { Chart_Code = sqlChart }, new { Chart_Code = jsonChart } } } });
            string group = await IdOf("ChartGroupCon", "dashboard");
            // Each member of columnsInfo embeds its chart configuration, along with that chart's
            // data.
            JToken members = (await Post("ChartGroupCon/GetChartGroupInfo?id=" + group))["Data"]["columnsInfo"];
            Assert.Equal(new[] { "json chart", "sql chart" }, members.Select(m => (string)m["Chart"]["Memo_Text"]).OrderBy(m => m));
            Assert.Equal(2, members.Single(m => (string)m["Chart_Code"] == sqlChart)["Chart"]["datas"].Count());
            // The update replaces the group's lines, so only the JSON chart remains.
            await Post("ChartGroupCon/UpdateOnlineGroup", new[] { new { Id = group, Memo_Text = "dashboard", items = new[] { new { Chart_Code = jsonChart } } } });
            Assert.Equal(jsonChart, (string)(await ReadAll("ChartGroupConLine", "GROUP_CODE", group)).Single()["Chart_Code"]);
            // An unknown group id is answered with a message that contains this text.
            Assert.Contains("cons", (string)(await Post("ChartGroupCon/GetChartGroupInfo?id=none"))["Content"]);

            await Post("ChartGroupCon/Delete", new[] { group });
            await Post("ChartCon/Delete", new[] { sqlChart });
            // Deleting a group or a chart also removes its lines.
            Assert.Empty(await ReadAll("ChartGroupConLine", "GROUP_CODE", group));
            Assert.Empty(await ReadAll("ChartConLine", "CHART_CODE", sqlChart));
        }

        [Fact]
        public async Task Reports_page_their_sql_with_whitelisted_parameters_and_filters()
        {
            // The statement filters on @from, and the report declares from with the default value
            // b.
            const string sql = "select * from (select 'a' as name, 1 as v union all select 'b', 2 union all select 'c', 3) where name >= @from";
            await Post("ReportCon/CreateOnlineReport", new[] { new
            {
                Memo_Text = "report", REPORT_DATASQL = sql,
                lineItems = new object[] { new { COLUMN_CODE = "name", QUERY_FLAG = 1, Show_Order = 2 }, new { COLUMN_CODE = "v", Show_Order = 1 } },
                paramItems = new[] { new { PARAMETER_CODE = "from", PARAMETER_VAL = "b" } }
            } });
            string report = await IdOf("ReportCon", "report");
            JToken info = (await Post("ReportCon/GetReportInfo?id=" + report))["Data"];
            // Columns follow Show_Order, so v (1) comes before name (2).
            Assert.Equal(new[] { "v", "name" }, info["columnsInfo"].Select(c => (string)c["COLUMN_CODE"]));
            Assert.Equal(("name", "from"), ((string)info["searchInfo"].Single()["COLUMN_CODE"], (string)info["paramsInfo"].Single()["PARAMETER_CODE"]));

            // Returns the page's Total and its names joined by commas.
            async Task<(int, string)> Data(object body)
            {
                JToken page = await Post("ReportCon/GetReportData", body);
                return ((int)page["Total"], string.Join(",", page["Rows"].Select(r => (string)r["name"])));
            }
            // With the default from = b, rows b and c match.
            Assert.Equal((2, "b,c"), await Data(new { Id = report }));
            var sort = new { PageIndex = 1, PageSize = 2, SortConditions = new[] { new { SortField = "v", ListSortDirection = 1 } } };
            // A parameter the report does not declare is dropped.
            Assert.Equal((3, "c,b"), await Data(new { Id = report, Params = new { from = "a", other = 1 }, PageCondition = sort }));
            // The default from = b still applies, and the filter on v = 3 then leaves only c.
            Assert.Equal((1, "c"), await Data(new { Id = report, FilterGroup = Rules(new { Field = "v", Value = 3, Operate = 8 }) }));
            Assert.Contains("reportcon", (string)(await Post("ReportCon/GetReportData", new { Id = "none" }))["Content"]);

            // The update replaces the statement, the lines and the parameters; the empty
            // paramItems removes the from parameter.
            await Post("ReportCon/UpdateOnlineReport", new[] { new { Id = report, Memo_Text = "report", REPORT_DATASQL = "select 1 as v", lineItems = new[] { new { COLUMN_CODE = "v" } }, paramItems = new object[0] } });
            Assert.Single(await ReadAll("ReportConLine", "REPORT_CODE", report));
            Assert.Empty(await ReadAll("ReportConParamLine", "REPORT_CODE", report));
            // Deleting the report also removes its lines.
            await Post("ReportCon/Delete", new[] { report });
            Assert.Empty(await ReadAll("ReportConLine", "REPORT_CODE", report));
        }

        [Fact]
        public async Task An_update_without_a_key_answers_its_message_and_keeps_nothing()
        {
            await Post("ReportCon/CreateOnlineReport", new[] { new { Memo_Text = "kept", lineItems = new object[0], paramItems = new object[0] } });
            string kept = await IdOf("ReportCon", "kept");
            // Carries items, lineItems and paramItems, so the same keyless entry fits every update
            // action below.
            var noKey = new { Memo_Text = "changed", items = new object[0], lineItems = new object[0], paramItems = new object[0] };
            // The first entry is a valid change to the kept report. The keyless second entry makes
            // the whole batch fail, and the check below finds the memo still unchanged.
            JToken report = await Post("ReportCon/UpdateOnlineReport", new object[] { new { Id = kept, Memo_Text = "changed", lineItems = new object[0], paramItems = new object[0] }, noKey });
            Assert.Equal((500, "在线报表数据配置表的主键不能为空"), ((int)report["Type"], (string)report["Content"]));
            Assert.Single(await ReadAll("ReportCon", "Memo_Text", "kept"));
            foreach (var (url, message) in new[] { ("ChartCon/UpdateOnlineChart", "在线图表数据配置表主键不能为空"), ("ChartGroupCon/UpdateOnlineGroup", "在线组合报表数据配置表主键不能为空"),
                ("FormCon/UpdateOnlineForm", "在线表单数据配置表的主键不能为空"), ("FormCon/UpdateOnlineAdvancedFormJson", "在线表单数据配置表的主键不能为空") })
            {
                // Each update action refuses a keyless entry with its own message.
                Assert.Equal(message, (string)(await Post(url, new[] { noKey }))["Content"]);
            }
        }
    }
}
