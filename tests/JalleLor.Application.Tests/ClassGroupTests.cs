/*
 * Exercises the shift-schedule API over HTTP as the admin client, against one SQLite database that
 * all tests of the class share through the fixture. Each test builds its own shift rule with Rule,
 * which chains the Create and Read calls of ShiftRule, Class, ClassOrder and ShiftTime and
 * collects the new ids. The test then drives ShiftArray/Create and reads the generated rows back
 * through Rows, flattening them with Show for comparison. Rule names, memos and class names differ
 * from test to test, so rows left behind by one test stay out of another test's filters.
 */
namespace JalleLor.Application.Tests
{
    /// <summary>Shifts and class groups (api/BaseModel/...): CRUD with ReadById, the shift schedule's read rewrite and its generation from the shift rules.</summary>
    public class ClassGroupTests : IClassFixture<AppFactory>
    {
        private const string Url = "api/BaseModel/";
        private readonly HttpClient _client;

        public ClassGroupTests(AppFactory app)
        {
            _client = app.Client();
        }

        /// <summary>
        /// Actions are relative to the fixture's base address. A reply with an empty body comes
        /// back as null, so indexing the result then throws.
        /// </summary>
        private async Task<JToken> Post(string action, object body) => await _client.PostJson(Url + action, body);

        /// <summary>
        /// Only the first page is read, so a filter that matches more than 50 rows loses the rest.
        /// With no sorts an empty list is sent, which leaves the order to the service.
        /// </summary>
        private async Task<JArray> Rows(string controller, object rules, object sorts = null)
        {
            JToken page = await Post(controller + "/Read", new { FilterGroup = new { Rules = rules }, PageCondition = new { PageIndex = 1, PageSize = 50, SortConditions = sorts ?? Array.Empty<object>() } });
            return (JArray)page["Rows"];
        }

        /// <summary>A shift rule with its classes (rotating in the order given) and shifts; gives the rule id and the ids by name.</summary>
        private async Task<(int Rule, Dictionary<string, int> Ids)> Rule(string name, string[] classes, params string[] shifts)
        {
            await Post("ShiftRule/Create", new[] { new { SHIFTRULE_NAME = name } });
            // The rule's id is found again by its name and the first match is taken, so rule names
            // must be unique in the fixture's database.
            int rule = (int)(await Rows("ShiftRule", new[] { new { Field = "SHIFTRULE_NAME", Value = name } }))[0]["Id"];
            await Post("Class/Create", classes.Select(c => new { CLASS_NAME = c, SHIFTRULEID = rule }));
            // Classes are looked up by the new rule's id, so class names only need to be unique
            // within one rule.
            var ids = (await Rows("Class", new object[] { new { Field = "SHIFTRULEID", Value = rule } })).ToDictionary(r => (string)r["CLASS_NAME"], r => (int)r["Id"]);
            // Show_Order follows the array position and starts at 1. For { C, A, B }, C gets 1, A
            // gets 2 and B gets 3, and the generation rotates through the classes in that order.
            await Post("ClassOrder/Create", classes.Select((c, i) => new { SHIFTRULEID = rule, CLASSID = ids[c], Show_Order = i + 1 }));
            // Each shift is written as "name start end" and split on spaces, so a name must not
            // contain a space. Start and end are sent as the strings themselves.
            await Post("ShiftTime/Create", shifts.Select(s => s.Split(' ')).Select(s => new { SHIFTRULEID = rule, SHIFTTIME_NAME = s[0], SHIFTTIME_START = s[1], SHIFTTIME_END = s[2] }));
            foreach (JToken shift in await Rows("ShiftTime", new object[] { new { Field = "SHIFTRULEID", Value = rule } }))
            {
                // Shift ids go into the same dictionary as class ids, so a shift named like a
                // class replaces that class's entry.
                ids[(string)shift["SHIFTTIME_NAME"]] = (int)shift["Id"];
            }
            return (rule, ids);
        }

        /// <summary>
        /// Renders a row as rule, class, shift and the day of month and time of start and end, for
        /// example "gen A night 01 20:00-02 08:00". Month and year are not shown.
        /// </summary>
        private static string[] Show(JArray rows) => rows.Select(r =>
            $"{r["SHIFTRULE_NAME"]} {r["CLASS_NAME"]} {r["SHIFTTIME_NAME"]} {(DateTime)r["WORK_START"]:dd HH:mm}-{(DateTime)r["WORK_END"]:dd HH:mm}").ToArray();

        [Theory]
        [InlineData("Class")]
        [InlineData("ClassGroup")]
        [InlineData("ClassOrder")]
        [InlineData("ShiftBaseTime")]
        [InlineData("ShiftRule")]
        [InlineData("ShiftTime")]
        public async Task Each_service_creates_reads_by_id_and_deletes(string controller)
        {
            // The memo carries the controller's name, so each of the six theory cases, which share
            // one database, finds only its own two rows.
            string memo = "crud-" + controller;
            // Type 200 in the reply marks success. The same body of Memo_Text and Show_Order is
            // sent to every controller.
            Assert.Equal(200, (int)(await Post(controller + "/Create", new[] { new { Memo_Text = memo, Show_Order = 1 }, new { Memo_Text = memo, Show_Order = 2 } }))["Type"]);
            JArray rows = await Rows(controller, new[] { new { Field = "Memo_Text", Value = memo } });
            Assert.Equal(2, rows.Count);

            // ReadById is a GET with the id in the query string, while every other action here is
            // a POST.
            JToken one = JToken.Parse(await _client.GetStringAsync($"{Url}{controller}/ReadById?id={rows[0]["Id"]}"));
            Assert.Equal(memo, (string)one["Memo_Text"]);
            Assert.Equal((int)rows[0]["Id"], (int)one["Id"]);

            // Deleting the first of the two rows must leave exactly the other one under that memo.
            Assert.Equal(200, (int)(await Post(controller + "/Delete", new[] { (int)rows[0]["Id"] }))["Type"]);
            Assert.Single(await Rows(controller, new[] { new { Field = "Memo_Text", Value = memo } }));
        }

        [Fact]
        public async Task Create_generates_the_schedule_from_the_chosen_class_and_shift()
        {
            // Show orders are C 1, A 2, B 3. The shifts are day 08:00-20:00 and night 20:00-08:00.
            var (rule, ids) = await Rule("gen", new[] { "C", "A", "B" }, "day 08:00 20:00", "night 20:00 08:00");

            // From 1 March 00:00 to 3 March 06:00: two whole days; the first day starts at the night shift.
            JToken created = await Post("ShiftArray/Create", new[] { new { SHIFTRULEID = rule, CLASSID = ids["A"], SHIFTTIMEID = ids["night"], WORK_START = "2024-03-01T00:00:00", WORK_END = "2024-03-03T06:00:00" } });
            Assert.Equal(200, (int)created["Type"]);

            // Generation starts with A on night and then walks the class order onward, wrapping
            // from the last class to the first: A (2), B (3), C (1). Shifts alternate night, day,
            // night. The next shift would start at 08:00 on the 3rd, which is past WORK_END 06:00,
            // so three rows come back.
            JArray rows = await Rows("ShiftArray", new object[] { new { Field = "SHIFTRULEID", Value = rule } });
            Assert.Equal(new[] { "gen A night 01 20:00-02 08:00", "gen B day 02 08:00-02 20:00", "gen C night 02 20:00-03 08:00" }, Show(rows));
            // Rows come back in start order, so the class ids read A, B, C even though their show
            // orders are 2, 3, 1.
            Assert.Equal(new[] { ids["A"], ids["B"], ids["C"] }, rows.Select(r => (int)r["CLASSID"]));
        }

        [Fact]
        public async Task Read_turns_a_work_date_into_that_day_and_sorts_by_rule_and_start()
        {
            var (rule, ids) = await Rule("read", new[] { "A", "B" }, "day 08:00 20:00", "night 20:00 08:00");
            // With two classes and two shifts, starting from A on day, A takes every day shift and
            // B every night shift from 1 to 3 April.
            await Post("ShiftArray/Create", new[] { new { SHIFTRULEID = rule, CLASSID = ids["A"], SHIFTTIMEID = ids["day"], WORK_START = "2024-04-01T00:00:00", WORK_END = "2024-04-04T00:00:00" } });

            // WORK_DATE is matched against the start day. The night of the 1st ends at 08:00 on
            // the 2nd and is left out. The night of the 2nd ends on the 3rd and is kept.
            var day = new object[] { new { Field = "SHIFTRULEID", Value = rule }, new { Field = "WORK_DATE", Value = "2024-04-02" } };
            Assert.Equal(new[] { "read A day 02 08:00-02 20:00", "read B night 02 20:00-03 08:00" }, Show(await Rows("ShiftArray", day)));
            // In System.ComponentModel.ListSortDirection, 1 is Descending, so the default
            // ascending order by start is reversed.
            Assert.Equal(new[] { "read B night 02 20:00-03 08:00", "read A day 02 08:00-02 20:00" },
                Show(await Rows("ShiftArray", day, new[] { new { SortField = "WORK_DATE", ListSortDirection = 1 } })));

            // A date that does not parse fails the whole read with Type 500.
            JToken bad = await Post("ShiftArray/Read", new { FilterGroup = new { Rules = new[] { new { Field = "WORK_DATE", Value = "2024-13-45" } } } });
            Assert.Equal(500, (int)bad["Type"]);
        }

        [Fact]
        public async Task Create_again_replaces_only_that_rules_schedule_and_a_failed_one_keeps_it()
        {
            // Rule x has two classes but only one shift, so it gets one row a day, like rule y.
            // For 1 to 3 May each rule gets two rows.
            var (x, xIds) = await Rule("x", new[] { "A", "B" }, "day 08:00 20:00");
            var (y, yIds) = await Rule("y", new[] { "A" }, "day 08:00 20:00");
            await Post("ShiftArray/Create", new[]
            {
                new { SHIFTRULEID = x, CLASSID = xIds["A"], SHIFTTIMEID = xIds["day"], WORK_START = "2024-05-01T00:00:00", WORK_END = "2024-05-03T00:00:00" },
                new { SHIFTRULEID = y, CLASSID = yIds["A"], SHIFTTIMEID = yIds["day"], WORK_START = "2024-05-01T00:00:00", WORK_END = "2024-05-03T00:00:00" }
            });

            // A second generation for x alone, covering one day in June, replaces x's May rows and
            // leaves y's two rows untouched.
            await Post("ShiftArray/Create", new[] { new { SHIFTRULEID = x, CLASSID = xIds["A"], SHIFTTIMEID = xIds["day"], WORK_START = "2024-06-01T00:00:00", WORK_END = "2024-06-02T00:00:00" } });
            Assert.Equal(new[] { "x A day 01 08:00-01 20:00" }, Show(await Rows("ShiftArray", new object[] { new { Field = "SHIFTRULEID", Value = x } })));
            Assert.Equal(2, (await Rows("ShiftArray", new object[] { new { Field = "SHIFTRULEID", Value = y } })).Count);

            // A class of another rule is not in this rule's order: the generation fails and the old schedule stays.
            JToken failed = await Post("ShiftArray/Create", new[] { new { SHIFTRULEID = x, CLASSID = yIds["A"], SHIFTTIMEID = xIds["day"], WORK_START = "2024-07-01T00:00:00", WORK_END = "2024-07-02T00:00:00" } });
            // The failed generation returns Type 500, and x still has exactly its June row. Old
            // rows are removed only when the generation succeeds.
            Assert.Equal(500, (int)failed["Type"]);
            Assert.Single(await Rows("ShiftArray", new object[] { new { Field = "SHIFTRULEID", Value = x } }));
        }

        [Fact]
        public async Task Classes_come_by_show_order_descending_unless_sorted_by_rule()
        {
            // Rule ids 901 and 902 have no rule rows behind them. The classes are stored with the
            // SHIFTRULEID they are given.
            await Post("Class/Create", new[] { new { CLASS_NAME = "order-1", SHIFTRULEID = 901, Show_Order = 1 }, new { CLASS_NAME = "order-2", SHIFTRULEID = 902, Show_Order = 2 } });
            var mine = new[] { new { Field = "CLASS_NAME", Value = "order-", Operate = "Contains" } };
            // With no sort given, classes come by Show_Order descending: order-2 (2) before
            // order-1 (1).
            Assert.Equal(new[] { "order-2", "order-1" }, (await Rows("Class", mine)).Select(r => (string)r["CLASS_NAME"]));
            // A sort on SHIFTRULEID with no direction orders by rule ascending, 901 before 902,
            // and overrides the show order.
            Assert.Equal(new[] { "order-1", "order-2" }, (await Rows("Class", mine, new[] { new { SortField = "SHIFTRULEID" } })).Select(r => (string)r["CLASS_NAME"]));
        }
    }
}
