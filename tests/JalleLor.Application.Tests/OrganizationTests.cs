/*
 * Drives the organisation endpoints over HTTP: child organisations created under one parent and
 * read back with their numbering and extra fields, codes generated from table rules, ReadAll
 * ignoring the subjectSql query parameter, a failed batch update that leaves data unchanged, and
 * update and delete keeping OrganizationFlowChart rows matching. ReadOrg finds one organisation by
 * code in the unpaged ReadAll array, and FlowChartRows reads the flow-chart rows stored for one
 * organisation id. The tests share one AppFactory database, so each uses its own codes.
 */
namespace JalleLor.Application.Tests
{
    /// <summary>Organisations (api/Base/Organization...): the tree with its flow-chart fields, numbering, and keeping the flow-chart rows in step.</summary>
    public class OrganizationTests : IClassFixture<AppFactory>
    {
        private const string Org = "api/Base/Organization/";
        private readonly HttpClient _client;

        public OrganizationTests(AppFactory app)
        {
            _client = app.Client();
        }

        private async Task<JToken> ReadOrg(string code)
            => JArray.Parse(await _client.GetStringAsync(Org + "ReadAll")).SingleOrDefault(o => (string)o["OrgCode"] == code);

        private async Task<JArray> FlowChartRows(string orgId)
            => (JArray)(await _client.PostJson("api/Base/OrganizationFlowChart/Read", new { FilterGroup = new { Rules = new[] { new { Field = "ORG_ID", Value = orgId } } } }))["Rows"];

        [Fact]
        public async Task Orgs_created_under_one_parent_are_numbered_in_turn_and_read_with_flow_chart_fields()
        {
            await _client.PostJson(Org + "Create", new[] { new { OrgCode = "ROOT", OrgDesc = "Root" } });
            JToken root = await ReadOrg("ROOT");
            // Both children go in one batch; C2 sends Show_Order 0 yet is read back as 2, so the
            // order is assigned in turn rather than taken from the request.
            JToken created = await _client.PostJson(Org + "Create", new object[]
            {
                new { OrgCode = "C1", OrgDesc = "Child 1", OrgParent = (string)root["Id"], OrgIcon = "icon-1", OrgTagPrefix = "P1" },
                new { OrgCode = "C2", OrgDesc = "Child 2", OrgParent = (string)root["Id"], OrgSummary = "second", Show_Order = 0 }
            });
            Assert.Equal(200, (int)created["Type"]);

            JToken c1 = await ReadOrg("C1"), c2 = await ReadOrg("C2");
            // OrgChild is the parent's value plus a sequence: the first child gets the suffix 100
            // and the second 101.
            Assert.Equal((string)root["OrgChild"] + "100", (string)c1["OrgChild"]);
            Assert.Equal((string)root["OrgChild"] + "101", (string)c2["OrgChild"]);
            Assert.Equal(new[] { 1m, 2m }, new[] { (decimal)c1["Show_Order"], (decimal)c2["Show_Order"] });
            // OrgParentDesc is filled from the parent's OrgDesc when the child is read.
            Assert.Equal("Root", (string)c2["OrgParentDesc"]);
            Assert.Equal(("icon-1", "P1", "second"), ((string)c1["OrgIcon"], (string)c1["OrgTagPrefix"], (string)c2["OrgSummary"]));
        }

        [Fact]
        public async Task Blank_and_placeholder_codes_are_numbered_by_the_tables_rule()
        {
            // The rules are tied to the organisation table by its name in the table dictionary.
            await _client.PostJson("api/Base/TableDict/Create", new[] { new { TABLEDICT_TABLENAME = "HT_BASE_ORGANIZATION" } });
            string dict = (string)(await _client.PostJson("api/Base/TableDict/Read", null))["Rows"][0]["Id"];
            // Two rules in Show_Order, one with the value ORG and one with length 3; the assertion
            // below expects them to combine into ORG001, ORG002.
            await _client.PostJson("api/Base/TableRule/Create", new object[] { new { TABLEDICT_ID = dict, TABLERULE_TYPE = "0", TABLERULE_VALUE = "ORG", Show_Order = 1 }, new { TABLEDICT_ID = dict, TABLERULE_TYPE = "2", TABLERULE_LENGTH = 3, Show_Order = 2 } });

            // An empty code and the placeholder 1-undefined are both replaced by generated codes
            // in turn, while a given code such as X-1 is kept.
            await _client.PostJson(Org + "Create", new[] { new { OrgCode = "", OrgDesc = "G1" }, new { OrgCode = "1-undefined", OrgDesc = "G2" }, new { OrgCode = "X-1", OrgDesc = "G3" } });
            JArray all = JArray.Parse(await _client.GetStringAsync(Org + "ReadAll"));
            Assert.Equal(new[] { "ORG001", "ORG002", "X-1" }, new[] { "G1", "G2", "G3" }.Select(d => (string)all.Single(o => (string)o["OrgDesc"] == d)["OrgCode"]));
        }

        [Fact]
        public async Task ReadAll_runs_no_sql_of_the_caller()
        {
            await _client.PostJson(Org + "Create", new[] { new { OrgCode = "SQL1", OrgDesc = "By sql" }, new { OrgCode = "SQL2", OrgDesc = "Other" } });

            // The passed WHERE clause would return only SQL1; finding SQL2 shows the parameter
            // does not narrow the result.
            JArray rows = JArray.Parse(await _client.GetStringAsync(Org + "ReadAll?subjectSql=" + Uri.EscapeDataString("SELECT Id, OrgCode, OrgDesc FROM Organization WHERE OrgCode = 'SQL1'")));
            Assert.Contains(rows, o => (string)o["OrgCode"] == "SQL2");
            // A value that is not valid SQL still yields a JSON array rather than an error
            // response.
            Assert.Equal(JTokenType.Array, (await _client.PostJson(Org + "ReadAll?subjectSql=SELECT%20nope", null)).Type);
        }

        [Fact]
        public async Task Update_and_delete_keep_the_flow_chart_rows_in_step()
        {
            await _client.PostJson(Org + "Create", new[] { new { OrgCode = "U1", OrgDesc = "Before", OrgIcon = "old" } });
            string id = (string)(await ReadOrg("U1"))["Id"];

            // The second item names an id that does not exist, so the whole batch fails with 500.
            JToken failed = await _client.PostJson(Org + "Update", new object[] { new { Id = id, OrgCode = "U1", OrgDesc = "After", OrgIcon = "new" }, new { Id = "missing" } });
            Assert.Equal(500, (int)failed["Type"]);
            // The first item's changes are not kept either: description and icon still hold their
            // earlier values.
            Assert.Equal(("Before", "old"), ((string)(await ReadOrg("U1"))["OrgDesc"], (string)(await ReadOrg("U1"))["OrgIcon"]));

            Assert.Equal(200, (int)(await _client.PostJson(Org + "Update", new[] { new { Id = id, OrgCode = "U1", OrgDesc = "After", OrgIcon = "new" } }))["Type"]);
            // Exactly one flow-chart row exists for the organisation, and it carries the new icon.
            Assert.Equal("new", (string)Assert.Single(await FlowChartRows(id))["ORG_ICON"]);
            Assert.Equal("After", (string)(await ReadOrg("U1"))["OrgDesc"]);

            Assert.Equal(200, (int)(await _client.PostJson(Org + "Delete", new[] { id }))["Type"]);
            Assert.Null(await ReadOrg("U1"));
            // Deleting the organisation removes its flow-chart rows as well.
            Assert.Empty(await FlowChartRows(id));
        }

        [Fact]
        public async Task Organisation_types_are_created_and_read()
        {
            await _client.PostJson("api/Base/OrganizationType/Create", new[] { new { Memo_Text = "Plant" }, new { Memo_Text = "Office" } });
            // Page size 1 sorted by Memo_Text: Total still counts both rows, and the one row shown
            // is Office, which sorts before Plant.
            JToken page = await _client.PostJson("api/Base/OrganizationType/Read", new { PageCondition = new { PageIndex = 1, PageSize = 1, SortConditions = new[] { new { SortField = "Memo_Text" } } } });
            Assert.Equal(2, (int)page["Total"]);
            Assert.Equal("Office", (string)Assert.Single(page["Rows"])["Memo_Text"]);
        }
    }
}
