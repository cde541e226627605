/*
 * Exercises the table dictionary and numbering-rule endpoints over HTTP and through
 * IGenerateService. Table creates a dictionary row, reads its Id back by name and attaches rule
 * segments. TestGenId previews the next number without using it up. GetTableNumber inside a
 * service scope advances the serial, and after the unit of work's Commit a later preview sees that
 * advance. Each test uses its own table names, so the shared AppFactory fixture can hold all of
 * them.
 */
using JalleLor.Core.Utils;
using Microsoft.Extensions.DependencyInjection;
using OSharp.Entity;

namespace JalleLor.Application.Tests
{
    /// <summary>Table dictionary and numbering rules (api/Base/...): the duplicate-name check, TestGenId and the numbers the rules make.</summary>
    public class TableDictTests : IClassFixture<AppFactory>
    {
        /// <summary>
        /// URL prefixes; action names such as Create, Read, Update and Delete are appended to them.
        /// </summary>
        private const string Dict = "api/Base/TableDict/", Rule = "api/Base/TableRule/";
        private readonly AppFactory _app;
        private readonly HttpClient _client;

        public TableDictTests(AppFactory app)
        {
            _app = app;
            _client = app.Client();
        }

        /// <summary>
        /// Returns the Rows of the first page of 50 that match one filter rule, so any matches past
        /// 50 would be cut off.
        /// </summary>
        private async Task<JArray> Rows(string url, string field, object value)
        {
            JToken page = await _client.PostJson(url + "Read", new { FilterGroup = new { Rules = new[] { new { Field = field, Value = value } } }, PageCondition = new { PageIndex = 1, PageSize = 50 } });
            return (JArray)page["Rows"];
        }

        /// <summary>A table with numbering segments "type value length", in that order.</summary>
        private async Task<string> Table(string name, params string[] segments)
        {
            await _client.PostJson(Dict + "Create", new[] { new { TABLEDICT_TABLENAME = name } });
            // The new Id is not taken from the Create reply but read back by name, and [0] takes
            // the first match, so the name must not already exist.
            string id = (string)(await Rows(Dict, "TABLEDICT_TABLENAME", name))[0]["Id"];
            // Each segment is split on single spaces into type, value and length, so a value
            // cannot contain a space, and Show_Order is the 1-based position. Example: "2 - 3"
            // gives type 2, value "-" and length 3.
            await _client.PostJson(Rule + "Create", segments.Select(s => s.Split(' ')).Select((s, i) =>
                new { TABLEDICT_ID = id, TABLERULE_TYPE = s[0], TABLERULE_VALUE = s[1], TABLERULE_LENGTH = int.Parse(s[2]), Show_Order = i + 1 }));
            return id;
        }

        /// <summary>
        /// Passes the table name in the query string with a null body and returns the reply's
        /// Content field.
        /// </summary>
        private async Task<string> TestGenId(string table) => (string)(await _client.PostJson(Dict + "TestGenId?strTableName=" + table, null))["Content"];

        [Fact]
        public async Task Create_refuses_a_table_name_that_is_taken()
        {
            Assert.Equal(200, (int)(await _client.PostJson(Dict + "Create", new[] { new { TABLEDICT_TABLENAME = "T_A" }, new { TABLEDICT_TABLENAME = "T_B" } }))["Type"]);

            // A batch that contains a taken name fails as a whole: T_C, valid on its own, is not
            // saved, and T_A still has exactly one row.
            JToken taken = await _client.PostJson(Dict + "Create", new[] { new { TABLEDICT_TABLENAME = "T_C" }, new { TABLEDICT_TABLENAME = "T_A" } });
            Assert.Equal(500, (int)taken["Type"]);
            Assert.Equal("指定参数的数据已存在", (string)taken["Content"]);
            Assert.Empty(await Rows(Dict, "TABLEDICT_TABLENAME", "T_C"));
            Assert.Single(await Rows(Dict, "TABLEDICT_TABLENAME", "T_A"));
        }

        [Fact]
        public async Task TestGenId_shows_the_next_number_without_using_it()
        {
            // The segments are the literal TAG, the year by format yyyy, then a 3-digit serial, so
            // in 2026 the first number is TAG2026001.
            await Table("HT_BASE_TAGINFO", "0 TAG 0", "1 yyyy 0", "2 - 3");
            string expected = "TAG" + DateTime.Now.Year + "001";
            // Without strTableName the endpoint answers for HT_BASE_TAGINFO. The second call gets
            // the same number, which shows that the preview does not consume it.
            Assert.Equal(expected, (string)(await _client.PostJson(Dict + "TestGenId", null))["Content"]);
            Assert.Equal(expected, await TestGenId("HT_BASE_TAGINFO"));
            // A table without rules has no number.
            Assert.Equal("Success", await TestGenId("NO_SUCH_TABLE"));
        }

        [Fact]
        public async Task Table_rules_are_created_updated_and_deleted()
        {
            string id = await Table("T_RULES", "0 X 0", "2 - 2");
            JArray rules = await Rows(Rule, "TABLEDICT_ID", id);
            Assert.Equal(2, rules.Count);
            int serial = (int)rules.Single(r => (string)r["TABLERULE_TYPE"] == "2")["Id"];

            // The update sets length 4 and serial 41, so the next number is 42 padded to four
            // digits after the literal X: X0042.
            await _client.PostJson(Rule + "Update", new[] { new { Id = serial, TABLEDICT_ID = id, TABLERULE_TYPE = "2", TABLERULE_LENGTH = 4, TABLERULE_SERIAL = 41, Show_Order = 2 } });
            Assert.Equal("X0042", await TestGenId("T_RULES"));
            await _client.PostJson(Rule + "Delete", new[] { (int)rules.Single(r => (string)r["TABLERULE_TYPE"] == "0")["Id"] });
            // With the literal segment deleted, only the serial remains, and it is still 42
            // because previews do not advance it.
            Assert.Equal("0042", await TestGenId("T_RULES"));
        }

        [Fact]
        public async Task Numbers_count_up_in_a_unit_of_work_and_skip_stopped_segments()
        {
            string id = await Table("T_COUNT", "0 N 0", "0 stopped 0", "2 - 2");
            JToken stopped = (await Rows(Rule, "TABLEDICT_ID", id)).Single(r => (string)r["TABLERULE_VALUE"] == "stopped");
            // Stop_Flag is set by sending the whole row back through Update, so the row's other
            // fields keep their read values.
            stopped["Stop_Flag"] = 1;
            await _client.PostJson(Rule + "Update", new[] { stopped });

            using (IServiceScope scope = _app.Services.CreateScope())
            {
                IGenerateService numbers = scope.ServiceProvider.GetRequiredService<IGenerateService>();
                // The stopped segment is skipped, so each number is N plus a 2-digit serial. Each
                // call in the scope advances the serial: 01, then 02 with the prefix P- put in
                // front.
                Assert.Equal("N01", numbers.GetTableNumber("T_COUNT"));
                Assert.Equal("P-N02", numbers.GetTableNumber("T_COUNT", "P-"));
                scope.ServiceProvider.GetRequiredService<IUnitOfWork>().Commit();
            }
            // After Commit the preview shows the following serial, 03.
            Assert.Equal("N03", await TestGenId("T_COUNT"));
        }
    }
}
