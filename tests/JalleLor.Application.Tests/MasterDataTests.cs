/*
 * Drives the master-data endpoints under api/BaseModel through the shared AppFactory fixture and
 * its signed-in client. Each test posts JSON to Create, Read, Get, Update, Delete or CheckExists
 * and checks the answer's Type code, where 200 is success and 500 a refusal, or the Rows and Total
 * of a Read page. Read takes a FilterGroup of Rules and nested Groups, plus an optional
 * PageCondition with paging and sort conditions. Tests pick their own rows with filters on
 * distinct memo texts or Ids.
 */
using System.Net;

namespace JalleLor.Application.Tests
{
    /// <summary>Master data CRUD (api/BaseModel/...), and the paging, filter and unit-of-work rules it rests on.</summary>
    public class MasterDataTests : IClassFixture<AppFactory>
    {
        /// <summary>
        /// Route prefix; each action name is appended to it, as in Brand + "Read".
        /// </summary>
        private const string Brand = "api/BaseModel/MaterielBrand/";
        private readonly AppFactory _app;
        private readonly HttpClient _client;

        public MasterDataTests(AppFactory app)
        {
            _app = app;
            _client = app.Client();
        }

        /// <summary>
        /// Keeps only the Rows array and drops Total, so a test that needs Total posts to Read
        /// itself.
        /// </summary>
        private async Task<JArray> ReadRows(string url, object filterGroup, object pageCondition = null)
        {
            JToken page = await _client.PostJson(url + "Read", new { FilterGroup = filterGroup, PageCondition = pageCondition });
            return (JArray)page["Rows"];
        }

        [Fact]
        public async Task Brands_are_created_read_updated_and_deleted()
        {
            // Both brands go in one batch; a Create always takes an array of entities.
            JToken created = await _client.PostJson(Brand + "Create", new[] { new { Memo_Text = "job-A", Show_Order = 1 }, new { Memo_Text = "job-B", Show_Order = 2 } });
            Assert.Equal(200, (int)created["Type"]);

            // A rule with Operate Contains on "job-" matches both rows created above.
            var mine = new { Rules = new[] { new { Field = "Memo_Text", Value = "job-", Operate = "Contains" } } };
            // Page 1 of size 1, sorted on Show_Order with direction 1. Since job-B (order 2) comes
            // before job-A (order 1), direction 1 sorts descending. Total still counts both
            // matches.
            JToken page = await _client.PostJson(Brand + "Read", new { FilterGroup = mine, PageCondition = new { PageIndex = 1, PageSize = 1, SortConditions = new[] { new { SortField = "Show_Order", ListSortDirection = 1 } } } });
            Assert.Equal(2, (int)page["Total"]);
            JToken b = Assert.Single(page["Rows"]);
            Assert.Equal("job-B", (string)b["Memo_Text"]);
            // CreatedId 1 expects the default client to be signed in as the user with id 1.
            Assert.Equal(1, (int)b["CreatedId"]);

            // Get takes the id from the query string and needs no body.
            JToken got = await _client.PostJson(Brand + "Get?id=" + b["Id"], null);
            Assert.Equal("job-B", (string)got["Memo_Text"]);

            // Update takes whole entities keyed by Id, so Show_Order is sent again with the new
            // memo.
            JToken updated = await _client.PostJson(Brand + "Update", new[] { new { Id = (string)b["Id"], Memo_Text = "job-B2", Show_Order = 2 } });
            Assert.Equal(200, (int)updated["Type"]);
            Assert.Equal("job-B2", (string)(await ReadRows(Brand, new { Rules = new[] { new { Field = "Id", Value = (string)b["Id"] } } }))[0]["Memo_Text"]);

            JToken deleted = await _client.PostJson(Brand + "Delete", new[] { (string)b["Id"] });
            Assert.Equal(200, (int)deleted["Type"]);
            // After the delete, the job- filter matches job-A only.
            Assert.Single(await ReadRows(Brand, mine));

            var taken = new { Rules = new[] { new { Field = "Memo_Text", Value = "job-A" } } };
            // CheckExists answers 500 while a row matches the filter (job-A exists) and 200 when
            // none does (job-B2 was deleted).
            Assert.Equal(500, (int)(await _client.PostJson(Brand + "CheckExists", taken))["Type"]);
            Assert.Equal(200, (int)(await _client.PostJson(Brand + "CheckExists", new { Rules = new[] { new { Field = "Memo_Text", Value = "job-B2" } } }))["Type"]);
        }

        [Theory]
        [InlineData("ErpMateriel")]
        [InlineData("Materiel")]
        [InlineData("MaterielCharacter")]
        [InlineData("MaterielCharaClass")]
        [InlineData("MaterielMeasure")]
        [InlineData("MaterielSpec")]
        [InlineData("MaterielType")]
        [InlineData("Measure")]
        [InlineData("HT_BASE_CUSTOMER")]
        [InlineData("HT_BASE_PROVIDER")]
        [InlineData("Equipment")]
        [InlineData("EqState")]
        [InlineData("Eqstyle")]
        [InlineData("QltyState")]
        public async Task Each_master_data_service_keeps_its_own_rows(string controller)
        {
            // Each controller gets one row whose Memo_Text is its own name. A null FilterGroup
            // reads without a filter, and Single expects that row to be the only one Read returns.
            string url = $"api/BaseModel/{controller}/";
            Assert.Equal(200, (int)(await _client.PostJson(url + "Create", new[] { new { Memo_Text = controller } }))["Type"]);
            JArray rows = await ReadRows(url, null);
            Assert.Equal(controller, (string)Assert.Single(rows)["Memo_Text"]);
        }

        [Fact]
        public async Task Requests_without_sign_in_are_refused()
        {
            // Client(null) has no sign-in. The refusal is an HTTP 401 status, not a Type code in
            // the body.
            HttpClient anonymous = _app.Client(null);
            Assert.Equal(HttpStatusCode.Unauthorized, (await anonymous.PostAsync(Brand + "Read", null)).StatusCode);
            Assert.Equal(HttpStatusCode.Unauthorized, (await anonymous.PostAsync(Brand + "Create", null)).StatusCode);
            // A user name the application does not know is refused the same way.
            Assert.Equal(HttpStatusCode.Unauthorized, (await _app.Client("nobody").PostAsync(Brand + "Read", null)).StatusCode);
        }

        [Fact]
        public async Task Empty_and_duplicate_input_is_refused()
        {
            // An empty batch may fail with any code except 200.
            Assert.NotEqual(200, (int)(await _client.PostJson(Brand + "Create", Array.Empty<object>()))["Type"]);

            // The duplicate Id is inside one batch, so the whole batch fails and the query below
            // finds no dup-1 row at all.
            JToken twice = await _client.PostJson(Brand + "Create", new[] { new { Id = "dup-1" }, new { Id = "dup-1" } });
            Assert.Equal(500, (int)twice["Type"]);
            Assert.Empty(await ReadRows(Brand, new { Rules = new[] { new { Field = "Id", Value = "dup-1" } } }));

            await _client.PostJson(Brand + "Create", new[] { new { Id = "dup-2" } });
            // The second Create of an Id that already exists is refused.
            Assert.Equal(500, (int)(await _client.PostJson(Brand + "Create", new[] { new { Id = "dup-2" } }))["Type"]);
        }

        [Fact]
        public async Task Read_joins_rules_and_groups_converts_values_and_pages()
        {
            string url = "api/BaseModel/MaterielSpec/";
            // Stop_Flag = i % 2 gives 1,0,1,0,1, so only spec-2 and spec-4 have the flag 0.
            await _client.PostJson(url + "Create", Enumerable.Range(1, 5).Select(i => new { Memo_Text = $"spec-{i}", Show_Order = i, Stop_Flag = i % 2 }));

            // (Show_Order >= "2" and Show_Order < 5) or Memo_Text == spec-5, only rows with the stop flag false (0)
            var filter = new
            {
                Rules = new object[] { new { Field = "Stop_Flag", Value = false } },
                Groups = new[]
                {
                    new
                    {
                        // This group joins its own rule and its subgroup with Or. The top-level
                        // Stop_Flag rule still applies, which drops spec-5 (flag 1). spec-2 and
                        // spec-4 pass the range, with "2" and false converted to the column types.
                        Operate = "Or",
                        Rules = new object[] { new { Field = "Memo_Text", Value = "spec-5" } },
                        Groups = new[] { new { Operate = "And", Rules = new object[] { new { Field = "Show_Order", Value = "2", Operate = "GreaterOrEqual" }, new { Field = "Show_Order", Value = 5, Operate = "Less" } } } }
                    }
                }
            };
            // Sort direction 1 on Show_Order puts spec-4 ahead of spec-2.
            JArray all = await ReadRows(url, filter, new { PageIndex = 1, PageSize = 10, SortConditions = new[] { new { SortField = "Show_Order", ListSortDirection = 1 } } });
            Assert.Equal(new[] { "spec-4", "spec-2" }, all.Select(r => (string)r["Memo_Text"]));

            // Contains "spec-" matches all five rows. Page 2 of size 2 holds matches 3 and 4, so
            // two rows come back.
            JToken second = await _client.PostJson(url + "Read", new { FilterGroup = new { Rules = new[] { new { Field = "Memo_Text", Value = "spec-", Operate = "Contains" }, new { Field = "Memo_Text", Value = "", Operate = "Equal" } } }, PageCondition = new { PageIndex = 2, PageSize = 2 } });
            Assert.Equal(5, (int)second["Total"]);
            Assert.Equal(2, second["Rows"].Count());

            // An unknown field is refused with Type 500 in the body, not with an HTTP error.
            JToken unknown = await _client.PostJson(url + "Read", new { FilterGroup = new { Rules = new[] { new { Field = "NoSuchField", Value = "x" } } } });
            Assert.Equal(500, (int)unknown["Type"]);
        }

        [Fact]
        public async Task A_failed_update_or_delete_is_rolled_back()
        {
            string url = "api/BaseModel/MaterielType/";
            // The fixed Id lets the final check find this row.
            await _client.PostJson(url + "Create", new[] { new { Id = "type-1", Memo_Text = "before" } });

            // The batch pairs a valid row with a missing Id. The 500 answer and the unchanged memo
            // checked below show the valid change is not kept either.
            JToken update = await _client.PostJson(url + "Update", new[] { new { Id = "type-1", Memo_Text = "after" }, new { Id = "type-missing", Memo_Text = "x" } });
            Assert.Equal(500, (int)update["Type"]);
            JToken delete = await _client.PostJson(url + "Delete", new[] { "type-1", "type-missing" });
            Assert.Equal(500, (int)delete["Type"]);

            // type-1 must still read "before" after both failed batches.
            JArray rows = await ReadRows(url, new { Rules = new[] { new { Field = "Id", Value = "type-1" } } });
            Assert.Equal("before", (string)Assert.Single(rows)["Memo_Text"]);
        }
    }
}
