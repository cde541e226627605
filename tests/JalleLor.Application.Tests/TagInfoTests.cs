/*
 * Tests the tag endpoints under api/BaseModel/TagInfo. GetTagList pages through an organisation's
 * tags from the real-time database and marks the ones already imported. ImportRtdb,
 * ImportRtdbByFilter and ImportRtdbAll copy tags into the tag master data, which ValueTypes reads
 * back per organisation. Organisations are seeded through ImportTestData in the constructor. Each
 * assertion on stored rows looks only at the organisation or name range that its own test imports
 * into.
 */
namespace JalleLor.Application.Tests
{
    /// <summary>Tags of the real-time database listed and imported into the tag master data (api/BaseModel/TagInfo).</summary>
    public class TagInfoTests : IClassFixture<AppFactory>
    {
        private const string Url = "api/BaseModel/TagInfo/";
        private readonly HttpClient _client;

        public TagInfoTests(AppFactory app)
        {
            _client = app.Client();
            ImportTestData.SeedOrganizations(app);
        }

        /// <summary>
        /// Builds a paged Read body in which each (Field, Value) tuple becomes one filter rule. For
        /// example, ("OrgCode", "ORG1") picks the organisation and ("NAME", "FIC") narrows the tag
        /// names.
        /// </summary>
        private static object Request(int pageIndex, int pageSize, params (string Field, string Value)[] rules)
            => new { FilterGroup = new { Rules = rules.Select(r => new { r.Field, r.Value }) }, PageCondition = new { PageIndex = pageIndex, PageSize = pageSize } };

        /// <summary>
        /// Maps each imported tag name of the organisation to its value type, from one page of up
        /// to 100 rows. ToDictionary throws on a repeated name, so a tag imported twice also fails
        /// any test that calls this.
        /// </summary>
        private async Task<Dictionary<string, string>> ValueTypes(string orgCode)
        {
            var request = new { FilterGroup = new { Rules = new[] { new { Field = "ORG_CODE", Value = orgCode } } }, PageCondition = new { PageSize = 100 } };
            return (await _client.PostJson("api/BaseModel/TagInfo/Read", request))["Rows"].ToDictionary(r => (string)r["TAGINFO_NAME"], r => (string)r["VALUE_TYPE"]);
        }

        [Fact]
        public async Task Tags_are_paged_by_the_organisations_prefixes_and_stored_ones_are_marked()
        {
            // A1FIC101 is imported first, so the listing below can show it as checked.
            await _client.PostJson(Url + "ImportRtdb", new { OrgCode = "ORG1", Tags = new[] { new { NAME = "A1FIC101" } } });

            JToken first = await _client.PostJson(Url + "GetTagList", Request(1, 2, ("OrgCode", "ORG1"), ("NAME", "FIC")));
            // Three ORG1 tags match FIC. Page 1 of size 2 holds A1FIC101, which is stored, and
            // A1FIC102, which is not; page 2 holds only B2FIC101.
            Assert.Equal(3, (int)first["Total"]);
            Assert.Equal(new[] { ("A1FIC101", true), ("A1FIC102", false) }, first["Rows"].Select(r => ((string)r["NAME"], (bool)r["checked"])));
            JToken last = await _client.PostJson(Url + "GetTagList", Request(2, 2, ("OrgCode", "ORG1"), ("NAME", "FIC")));
            Assert.Equal((3, "B2FIC101"), ((int)last["Total"], (string)Assert.Single(last["Rows"])["NAME"]));

            // ORG2 without a name filter lists 12 tags on one page of 100.
            JToken noPrefix = await _client.PostJson(Url + "GetTagList", Request(1, 100, ("OrgCode", "ORG2")));
            Assert.Equal(12, noPrefix["Rows"].Count());
        }

        [Fact]
        public async Task Imported_tags_lose_their_server_prefix_get_their_value_type_and_are_not_imported_twice()
        {
            // Expected value types: Z1 "2" (PHD1, device table E), Z2 "0" (phd2, table A,
            // IP_TextDef), Z3 "2" (IP21, IP_TextDef), Z4 "1" and Z5 "0". Z2 and Z3 share a parent
            // tag but get different types, so the parent tag alone does not decide the type.
            var tags = new object[]
            {
                new { NAME = "SRV:Z1", SERVERNAME = "PHD1", DEVICE_TABLE = "E", GRAPH_MAXIMUM = "80" },
                new { NAME = "Z2", SERVERNAME = "phd2", DEVICE_TABLE = "A", PARENT_TAGNAME = "IP_TextDef" },
                new { NAME = "Z3", SERVERNAME = "IP21", PARENT_TAGNAME = "IP_TextDef" },
                new { NAME = "Z4", SERVERNAME = "IP21", PARENT_TAGNAME = "ip_discretedef" },
                new { NAME = "Z5", SERVERNAME = "IP21", PARENT_TAGNAME = "IP_AnalogDef" },
            };
            // SRV:Z1 is stored as Z1, with the part up to the colon dropped, which is the key the
            // dictionary below expects.
            Assert.Equal("导入5条数据成功！", (string)(await _client.PostJson(Url + "ImportRtdb", new { OrgCode = "ORGZ", Tags = tags }))["Content"]);
            Assert.Equal(new Dictionary<string, string> { ["Z1"] = "2", ["Z2"] = "0", ["Z3"] = "2", ["Z4"] = "1", ["Z5"] = "0" }, await ValueTypes("ORGZ"));

            // Z1 exists already, so only Z6 is imported and the message counts 1.
            JToken again = await _client.PostJson(Url + "ImportRtdb", new { OrgCode = "ORGZ", Tags = new[] { new { NAME = "Z1" }, new { NAME = "Z6" } } });
            Assert.Equal("导入1条数据成功！", (string)again["Content"]);

            // An empty OrgCode refuses the whole batch with type 500.
            Assert.Equal(500, (int)(await _client.PostJson(Url + "ImportRtdb", new { OrgCode = "", Tags = tags }))["Type"]);
        }

        [Fact]
        public async Task Import_by_filter_takes_one_page()
        {
            // Only page 1 of size 3 of the ORG1 tags matching B2 is imported, which is three rows.
            JToken result = await _client.PostJson(Url + "ImportRtdbByFilter", Request(1, 3, ("OrgCode", "ORG1"), ("NAME", "B2")));
            Assert.Equal("导入3条数据成功！", (string)result["Content"]);
            Assert.Equal(new[] { "B2FIC101", "B2PI201", "B2TX401" }, (await ValueTypes("ORG1")).Keys.Where(k => k.StartsWith("B2")).Order());
        }

        [Fact]
        public async Task Import_all_reads_pages_until_an_empty_one()
        {
            // Filter matches anywhere in the name, not only at the start: C3 also takes A1LIC301,
            // because LIC301 contains C3, so three tags are imported.
            JToken result = await _client.PostJson(Url + "ImportRtdbAll?OrgCode=ORG2&Filter=C3", null);
            Assert.Equal("导入3条数据成功！", (string)result["Content"]);
            Assert.Equal(new[] { "A1LIC301", "C3FIC101", "C3TI102" }, (await ValueTypes("ORG2")).Keys.Order());
        }

        [Fact]
        public async Task Unknown_organisations_servers_and_oversized_pages_are_refused()
        {
            // An unknown organisation and an unknown ServerName rule both get the same 500 reply
            // and content.
            JToken unknownOrg = await _client.PostJson(Url + "GetTagList", Request(1, 10, ("OrgCode", "NOPE")));
            Assert.Equal((500, "请求数据错误"), ((int)unknownOrg["Type"], (string)unknownOrg["Content"]));
            JToken unknownServer = await _client.PostJson(Url + "ImportRtdbByFilter", Request(1, 10, ("OrgCode", "ORG1"), ("ServerName", "PHD9")));
            Assert.Equal((500, "请求数据错误"), ((int)unknownServer["Type"], (string)unknownServer["Content"]));
            // A page size of 1001 is refused, and so is ImportRtdbAll with an empty OrgCode.
            Assert.Equal(500, (int)(await _client.PostJson(Url + "GetTagList", Request(1, 1001, ("OrgCode", "ORG1"))))["Type"]);
            Assert.Equal(500, (int)(await _client.PostJson(Url + "ImportRtdbAll?OrgCode=", null))["Type"]);
        }
    }
}
