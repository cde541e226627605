/*
 * Tests the workplace endpoints as two callers, admin and bob. They cover per-user menu rows and
 * calendar entries whose repeats expand into one row per occurrence and are moved or deleted as a
 * group. They also cover schedule messages and the smart and MES configuration rows, which rely on
 * the stub servers. The constructor makes sure a bob user exists, so a second caller is available.
 * Tests against the stub servers put a fresh GUID into their texts and filter on it.
 */
using JalleLor.Identity.Entities;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using OSharp.Entity;

namespace JalleLor.Application.Tests
{
    /// <summary>My menu, the calendar (api/Workplace/...) and the workplace of the smart and MES servers (stubs/Servers must run).</summary>
    public class WorkplaceTests : IClassFixture<AppFactory>
    {
        private const string Module = "api/Workplace/HT_SMART_USER_MODULE_CON/", Schedule = "api/Workplace/HT_SMART_USER_SCHEDULE_CON/", Smart = "api/Workplace/WorkplaceSmart/";
        private readonly AppFactory _app;

        public WorkplaceTests(AppFactory app)
        {
            _app = app;
            using IServiceScope scope = app.Services.CreateScope();
            var context = scope.ServiceProvider.GetRequiredService<DefaultDbContext>();
            // The Any check keeps bob to a single row, because xUnit builds a new test class
            // instance, and so runs this constructor, for each test.
            if (!context.Set<User>().Any(u => u.UserName == "bob"))
            {
                context.Add(new User { UserName = "bob" });
                context.SaveChanges();
            }
        }

        /// <summary>
        /// Posts as the named user through a client the fixture makes for that user.
        /// </summary>
        private Task<JToken> Post(string user, string url, object body) => _app.Client(user).PostJson(url, body);

        /// <summary>
        /// Builds one filter rule, Equal unless told otherwise, on a page of 500 sorted by
        /// START_DATE. 500 exceeds the largest series here (365), so indexes like weekly[1] count
        /// occurrences in date order.
        /// </summary>
        private static object Where(string field, object value, string operate = "Equal")
            => new { FilterGroup = new { Rules = new[] { new { Field = field, Value = value, Operate = operate } } }, PageCondition = new { PageIndex = 1, PageSize = 500, SortConditions = new[] { new { SortField = "START_DATE" } } } };

        [Fact]
        public async Task My_menu_reads_only_the_callers_rows()
        {
            await Post("admin", Module + "Create", new[] { new { Memo_Text = "物料" }, new { Memo_Text = "设备" } });
            await Post("bob", Module + "Create", new[] { new { Memo_Text = "bob" } });
            // Read with an empty body returns only the caller's rows: bob sees his one and admin
            // his two.
            Assert.Equal(new[] { "bob" }, (await Post("bob", Module + "Read", new { }))["Rows"].Select(r => (string)r["Memo_Text"]));
            Assert.Equal(2, (int)(await Post("admin", Module + "Read", new { }))["Total"]);
        }

        [Fact]
        public async Task Calendar_repeats_are_expanded_moved_and_deleted_as_a_whole()
        {
            JToken created = await Post("admin", Schedule + "Create", new object[]
            {
                new { TITLE = "weekly", START_DATE = "2026-01-05T09:00:00", END_DATE = "2026-01-05T10:00:00", REPEAT_FLAG = true, REPEAT_MODE = "w" },
                new { TITLE = "workdays", START_DATE = "2026-01-02T08:00:00", REPEAT_FLAG = true, REPEAT_MODE = "wd" },
                new { TITLE = "once", START_DATE = "2026-01-06T09:00:00" },
                new { TITLE = "kept", START_DATE = "2026-01-06T10:00:00" },
                new { TITLE = "monthly", START_DATE = "2026-01-31T09:00:00", REPEAT_FLAG = true, REPEAT_MODE = "m" }
            });
            Assert.Equal(200, (int)created["Type"]);
            JToken[] weekly = (await Post("admin", Schedule + "Read", Where("TITLE", "weekly")))["Rows"].ToArray();
            // The counts fit occurrences within one year of the first start, end excluded. Weekly
            // from Monday 2026-01-05 runs to 2027-01-04, giving 53 rows, each keeping its 1-hour
            // length, so the second ends at 2026-01-12T10:00.
            Assert.Equal(53, weekly.Length);
            Assert.Equal("2026-01-12T10:00:00", ((DateTime)weekly[1]["END_DATE"]).ToString("s"));
            JToken[] workdays = (await Post("admin", Schedule + "Read", Where("TITLE", "workdays")))["Rows"].ToArray();
            // Workdays from Friday 2026-01-02 skip weekends: 52 full weeks give 260 rows, plus
            // Friday 2027-01-01, making 261.
            Assert.DoesNotContain(workdays, r => ((DateTime)r["START_DATE"]).DayOfWeek is DayOfWeek.Saturday or DayOfWeek.Sunday);
            Assert.Equal(261, workdays.Length);
            // Schedule rows are per user, so bob sees none of admin's entries.
            Assert.Equal(0, (int)(await Post("bob", Schedule + "Read", Where("TITLE", "once")))["Total"]);
            // The third monthly occurrence is 2026-03-31, so each month is counted from the
            // original 31st and not from the shorter February date before it.
            Assert.Equal("2026-03-31", ((DateTime)(await Post("admin", Schedule + "Read", Where("TITLE", "monthly")))["Rows"][2]["START_DATE"]).ToString("yyyy-MM-dd"));

            // Moving the series to Wednesdays 14:00-16:00 from a later occurrence starts it in the first week.
            JToken moved = await Post("admin", Schedule + "UpdateWhole", new[] { new { TITLE = "weekly2", START_DATE = "2026-03-11T14:00:00", END_DATE = "2026-03-11T16:00:00", REPEAT_FLAG = true, REPEAT_MODE = "w", REPEAT_CONID = (string)weekly[0]["REPEAT_CONID"] } });
            Assert.Equal(200, (int)moved["Type"]);
            // No row keeps the old title, so the whole series was replaced and not only one
            // occurrence.
            Assert.Equal(0, (int)(await Post("admin", Schedule + "Read", Where("TITLE", "weekly")))["Total"]);
            JToken first = (await Post("admin", Schedule + "Read", Where("TITLE", "weekly2")))["Rows"][0];
            // The new weekday and times are kept, but the series starts in the week of the old
            // first start: Wednesday 2026-01-07, two days after Monday 2026-01-05.
            Assert.Equal(("2026-01-07T14:00:00", "2026-01-07T16:00:00"), (((DateTime)first["START_DATE"]).ToString("s"), ((DateTime)first["END_DATE"]).ToString("s")));

            // A single event switched to daily replaces itself alone.
            string once = (string)(await Post("admin", Schedule + "Read", Where("TITLE", "once")))["Rows"][0]["Id"];
            await Post("admin", Schedule + "UpdateWhole", new[] { new { Id = once, TITLE = "once", START_DATE = "2026-01-06T11:00:00", REPEAT_FLAG = true, REPEAT_MODE = "d" } });
            // Daily from 2026-01-06 gives 365 rows under the same one-year window, while the
            // unrelated "kept" entry is untouched.
            Assert.Equal((365, 1), ((int)(await Post("admin", Schedule + "Read", Where("TITLE", "once")))["Total"], (int)(await Post("admin", Schedule + "Read", Where("TITLE", "kept")))["Total"]));

            // Deleting a group returns 203 for bob, who did not create it, and for an unknown
            // group id. The owner's delete removes all 261 workday rows and gives that count in
            // its message.
            Assert.Equal(203, (int)(await Post("bob", Schedule + "DeleteWhole", new[] { (string)workdays[0]["REPEAT_CONID"] }))["Type"]);
            JToken deleted = await Post("admin", Schedule + "DeleteWhole", new[] { (string)workdays[0]["REPEAT_CONID"] });
            Assert.Equal("261个信息删除成功", (string)deleted["Content"]);
            Assert.Equal(203, (int)(await Post("admin", Schedule + "DeleteWhole", new[] { "no-such-group" }))["Type"]);
        }

        [Fact]
        public async Task Schedule_messages_are_kept()
        {
            const string Message = "api/Workplace/HT_SMART_USER_SCHEDULE_MESSAGE/";
            await Post("admin", Message + "Create", new[] { new { Memo_Text = "m1" }, new { Memo_Text = "m2" } });
            JToken[] rows = (await Post("admin", Message + "Read", new { }))["Rows"].ToArray();
            Assert.Equal(2, rows.Length);
            Assert.Equal(200, (int)(await Post("admin", Message + "Delete", new[] { (string)rows[0]["Id"] }))["Type"]);
            // Deleting the same id a second time fails with 500, because the row is gone.
            Assert.Equal(500, (int)(await Post("admin", Message + "Delete", new[] { (string)rows[0]["Id"] }))["Type"]);
        }

        [Fact]
        public async Task Smart_rows_are_added_listed_per_user_updated_and_deleted()
        {
            string tag = Guid.NewGuid().ToString("N");
            Assert.Equal("操作成功", (string)(await Post("admin", Smart + "AddKPICon", new[] { new { Memo_Text = tag + "a" }, new { Memo_Text = tag + "b" } }))["Content"]);
            await Post("bob", Smart + "AddKPICon", new[] { new { Memo_Text = tag + "bob" } });
            // Contains on the GUID matches all three rows, whoever added them, so the difference
            // between the reads below comes from the endpoints themselves.
            object mine = new { FilterGroup = new { Rules = new[] { new { Field = "Memo_Text", Value = tag, Operate = "Contains" } } }, PageCondition = new { PageIndex = 1, PageSize = 10 } };
            JToken[] rows = (await Post("admin", Smart + "GetUserKPICon", mine))["Rows"].ToArray();
            // GetUserKPICon returns only admin's two rows, while GetKPICon counts all three;
            // GetTagVal also lists just admin's two.
            Assert.Equal(2, rows.Length);
            Assert.Equal(3, (int)(await Post("admin", Smart + "GetKPICon", mine))["Total"]);
            Assert.Equal(2, (await Post("admin", Smart + "GetTagVal", new { }))["Rows"].Count(r => ((string)r["Memo_Text"]).StartsWith(tag)));

            Assert.Equal(200, (int)(await Post("admin", Smart + "UpdateUserKPICon", new[] { new { Id = (string)rows[0]["Id"], Memo_Text = tag + "c" } }))["Type"]);
            JToken missing = await Post("bob", Smart + "DeleteUserKPICon", new[] { (string)rows[1]["Id"] });
            // bob cannot delete admin's row. He gets a 500 whose not-found message holds the row's
            // Id.
            Assert.Equal((500, $"编号为“{rows[1]["Id"]}”的数据不存在"), ((int)missing["Type"], (string)missing["Content"]));
            Assert.Equal(200, (int)(await Post("admin", Smart + "DeleteUserKPICon", new[] { (string)rows[1]["Id"] }))["Type"]);
            // After admin's update and delete, his single remaining row carries the updated text.
            Assert.Equal(new[] { tag + "c" }, (await Post("admin", Smart + "GetUserKPICon", mine))["Rows"].Select(r => (string)r["Memo_Text"]));
        }

        [Fact]
        public async Task Overview_updates_send_the_kpi_parameters_as_memo()
        {
            string tag = Guid.NewGuid().ToString("N");
            await Post("admin", Smart + "AddOVERVIEWCon", new[] { new { Memo_Text = tag } });
            // This filter has no Operate and no PageCondition, and Memo_Text must equal the GUID.
            object mine = new { FilterGroup = new { Rules = new[] { new { Field = "Memo_Text", Value = tag } } } };
            string id = (string)(await Post("admin", Smart + "GetUserOVERVIEWCon", mine))["Rows"][0]["Id"];
            // KPI_PARAMS replaces Memo_Text in the stored row: the row is found below under tag-p,
            // not under "old".
            await Post("admin", Smart + "UpdateUserOVERVIEWCon", new[] { new { Id = id, Memo_Text = "old", KPI_PARAMS = tag + "-p" } });
            object updated = new { FilterGroup = new { Rules = new[] { new { Field = "Memo_Text", Value = tag + "-p" } } } };
            Assert.Equal(id, (string)(await Post("admin", Smart + "GetOVERVIEWCon", updated))["Rows"][0]["Id"]);
        }

        [Fact]
        public async Task Mes_values_fill_the_users_mes_rows_that_have_readings()
        {
            // "kpi#" plus a GUID keeps the names unique. The -none row shares that prefix, so the
            // Contains filter below matches both rows, but no reading is ever posted for it.
            string kpi = "kpi#" + Guid.NewGuid().ToString("N");
            await Post("admin", Smart + "AddMESCon", new[] { new { KPI_NAME = kpi, EQ_UNIT_CODE = "U1" }, new { KPI_NAME = kpi + "-none", EQ_UNIT_CODE = "U1" } });
            // A plain HttpClient posts straight to the MES stub at the configured mesUrls base,
            // not through the application, to store one reading for the first KPI and unit U1.
            using var mes = new HttpClient();
            await mes.PostJson(_app.Services.GetRequiredService<IConfiguration>()["mesUrls"] + "api/KPI/addConData", new { conName = kpi, orgCode = "U1", RPT_VAL = "12.5", RPT_DATE = "2026-12-01 08:00" });

            object mine = new { FilterGroup = new { Rules = new[] { new { Field = "KPI_NAME", Value = kpi, Operate = "Contains" } } } };
            JToken values = await Post("admin", Smart + "GetMESVal", mine);
            Assert.Equal(200, (int)values["Type"]);
            // Both rows come back in Data. Sorted by name, the row with the posted reading has
            // RPT_VAL 12.5 and the -none row has null.
            Assert.Equal(new[] { "12.5", null }, values["Data"].OrderBy(r => (string)r["KPI_NAME"]).Select(r => (string)r["RPT_VAL"]));
        }
    }
}
