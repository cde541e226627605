/*
 * Drives leave requests through a three-node approval flow over HTTP, acting as different users,
 * and checks the stored leave row and each user's work lists after every step. FlowApp supplies
 * configuration that gives the second and third nodes to boss and hr and copies the third to cc.
 * The constructor then seeds those users and a key-numbering rule for the leave table. Most tests
 * launch a request as admin through SaveLaunch, post Approval, Return, Revoke, Cancel or Invoke as
 * the acting user, and read the results back through Row and Works. All tests in the class share
 * one FlowApp and its database, so checks look for their own work id or title.
 */
using JalleLor.Identity.Entities;
using JalleLor.TableDict.Entities;
using Microsoft.Extensions.DependencyInjection;
using OSharp.Entity;

namespace JalleLor.Application.Tests
{
    /// <summary>Leave requests (api/Flow/LeaveFlow) and the workflow lists (api/Flow/WorkFlow), on a flow admin → boss → hr, copied to cc.</summary>
    public class FlowTests : IClassFixture<FlowTests.FlowApp>
    {
        /// <summary>
        /// Fixture shared by every test in the class through IClassFixture; it differs from the
        /// plain AppFactory only by the Settings below.
        /// </summary>
        public class FlowApp : AppFactory
        {
            /// <summary>
            /// Keys use the colon-path array syntax of Microsoft.Extensions.Configuration, so
            /// Flows:0:Nodes:1 is the second node of the first flow; no key here sets node 0, and
            /// only the third node gets a copy recipient.
            /// </summary>
            protected override IDictionary<string, string> Settings => new Dictionary<string, string>
            {
                ["WorkFlow:Flows:0:Nodes:1:Accepters"] = "boss",
                ["WorkFlow:Flows:0:Nodes:2:Accepters"] = "hr",
                ["WorkFlow:Flows:0:Nodes:2:Cc"] = "cc"
            };
        }

        /// <summary>
        /// Route prefixes that the action name is appended to, e.g. Leave + "Approval" gives
        /// api/Flow/LeaveFlow/Approval.
        /// </summary>
        private const string Leave = "api/Flow/LeaveFlow/", Flow = "api/Flow/WorkFlow/";
        private readonly FlowApp _app;

        /// <summary>
        /// xUnit builds a new instance for each test while the fixture lives for the whole class,
        /// so this seeding runs repeatedly against one database and each part is guarded by an
        /// existence check.
        /// </summary>
        public FlowTests(FlowApp app)
        {
            _app = app;
            using IServiceScope scope = app.Services.CreateScope();
            var context = scope.ServiceProvider.GetRequiredService<DefaultDbContext>();
            // Only user names not yet stored are added; the three names are distinct, so one pass
            // can't add the same user twice.
            foreach (string name in new[] { "boss", "hr", "cc" }.Where(n => !context.Set<User>().Any(u => u.UserName == n)))
            {
                context.Add(new User { UserName = name });
            }
            // A new leave row takes its key from the numbering rule of its table.
            if (!context.Set<HT_BASE_TABLEDICT>().Any(d => d.TABLEDICT_TABLENAME == "HT_OA_FLOW_LEAVE"))
            {
                // The dictionary row ties the key rules to the leave table by name; its Id is what
                // the two rules reference.
                context.Add(new HT_BASE_TABLEDICT { Id = "leave", TABLEDICT_TABLENAME = "HT_OA_FLOW_LEAVE" });
                // Show_Order puts this fixed part first and the 4-long counter part second, the
                // same pattern that yields K001, K002 for a "K" prefix and length 3 in
                // ImportTests.
                context.Add(new HT_BASE_TABLERULE { TABLEDICT_ID = "leave", TABLERULE_TYPE = "0", TABLERULE_VALUE = "QJ", Show_Order = 1 });
                context.Add(new HT_BASE_TABLERULE { TABLEDICT_ID = "leave", TABLERULE_TYPE = "2", TABLERULE_LENGTH = 4, Show_Order = 2 });
            }
            context.SaveChanges();
        }

        /// <summary>
        /// A null body is replaced by an empty object, so every call posts a JSON body; the client
        /// carries the given user's identity.
        /// </summary>
        private Task<JToken> Post(string user, string url, object body = null) => _app.Client(user).PostJson(url, body ?? new { });

        private async Task<string> SaveLaunch(string title)
        {
            // Saves a new row and launches it in one call; a Type of 200 marks success, and the
            // returned WorkID names the running work in every later call.
            JToken launched = await Post("admin", Leave + "SaveLaunch", new { WF_FK_FLOW = "001", WF_FLOWNAME = "请假流程", WF_TITLE = title, Memo_Text = title });
            Assert.Equal(200, (int)launched["Type"]);
            return (string)launched["Data"]["WorkID"];
        }

        /// <summary>
        /// Reads the row as admin, the starter of every request made through SaveLaunch.
        /// </summary>
        private async Task<JToken> Row(string workId)
            => (await Post("admin", Leave + "GetFormByFlow", new { Work_ID = workId }))["Data"];

        /// <summary>
        /// Reduces a list endpoint's rows to their work ids, so tests can use Contains whatever
        /// other tests left in the list.
        /// </summary>
        private async Task<string[]> Works(string user, string list)
            => (await Post(user, Flow + list))["Data"].Select(t => (string)t["WorkID"]).ToArray();

        [Fact]
        public async Task A_leave_request_moves_from_user_to_user_until_it_is_approved()
        {
            string work = await SaveLaunch("年假");
            // Right after launch the row already sits at the first approval node: boss has it to
            // do, admin sees it in transit, and hr gets nothing until boss passes it.
            Assert.Equal("部门经理审批", (string)(await Row(work))["WF_NODENAME"]);
            Assert.Contains(work, await Works("boss", "GetWorkDoTask"));
            Assert.Contains(work, await Works("admin", "GetWorkDoTransit"));
            Assert.DoesNotContain(work, await Works("hr", "GetWorkDoTask"));

            // Boss's pass moves the work to hr, into boss's approved list and into cc's copy list,
            // since cc is configured on the third node.
            Assert.Equal(200, (int)(await Post("boss", Leave + "Approval", new { Work_ID = work, Opinion = "同意" }))["Type"]);
            Assert.Contains(work, await Works("hr", "GetWorkDoTask"));
            Assert.Contains(work, await Works("boss", "GetWorkDoApproval"));
            Assert.Contains(work, await Works("cc", "GetWorkCcTask"));

            JToken last = await Post("hr", Leave + "Approval", new { Work_ID = work, Opinion = "准" });
            // Hr acts at the last node, so the response flags the end and the row records data
            // state "2", finish state 1 and hr's opinion as the finishing one.
            Assert.True((bool)last["Data"]["IsEndNode"]);
            JToken row = await Row(work);
            Assert.Equal("2", (string)row["WF_DATA_STATE"]);
            Assert.Equal(1, (int)row["WF_FINISH_STATE"]);
            Assert.Equal("准", (string)row["WF_FINISH_OPINION"]);
            Assert.Contains(work, await Works("admin", "GetWorkDoFinish"));
            JToken all = (await Post("admin", Flow + "GetWorkDoList"))["Data"];
            Assert.Contains(work, all["Finish"].Select(t => (string)t["WorkID"]));
            // The track lists the launch followed by one pass per approval node, in that order.
            Assert.Equal(new[] { "发起", "通过", "通过" }, (await Post("admin", Flow + "GetWorkTrack", new { Work_ID = work }))["Data"].Select(t => (string)t["Action"]));
            // Single holds because FlowApp configures just one flow.
            Assert.Equal("请假流程", (string)Assert.Single((await Post("admin", Flow + "GetWorkFlowList"))["Data"])["FlowName"]);
        }

        [Fact]
        public async Task Leave_requests_are_created_launched_read_updated_and_deleted()
        {
            // Both titles share the "crud-" prefix, so the Contains filter below finds exactly
            // these two rows.
            Assert.Equal(200, (int)(await Post("admin", Leave + "Create", new[] { new { WF_FK_FLOW = "001", WF_TITLE = "crud-1" }, new { WF_FK_FLOW = "001", WF_TITLE = "crud-2" } }))["Type"]);
            var mine = new { FilterGroup = new { Rules = new[] { new { Field = "WF_TITLE", Value = "crud-", Operate = "Contains" } } } };
            string[] ids = (await Post("admin", Leave + "Read", mine))["Rows"].Select(r => (string)r["Id"]).ToArray();
            Assert.Equal(2, ids.Length);

            // Launch takes an array of row ids and answers one message per id.
            JToken launched = await Post("admin", Leave + "Launch", ids);
            Assert.Equal(new[] { "发起成功", "发起成功" }, launched["Data"].Select(t => (string)t));
            JToken[] rows = (await Post("admin", Leave + "Read", mine))["Rows"].ToArray();
            Assert.All(rows, r => Assert.Equal("1", (string)r["WF_DATA_STATE"]));

            Assert.Equal(200, (int)(await Post("admin", Leave + "Update", new[] { new { Id = ids[0], WF_FK_FLOW = "001", WF_TITLE = "crud-1b" } }))["Type"]);
            Assert.Equal(200, (int)(await Post("admin", Leave + "Delete", new[] { ids[1] }))["Type"]);
            Assert.Equal("crud-1b", (string)Assert.Single((await Post("admin", Leave + "Read", mine))["Rows"])["WF_TITLE"]);
            // Uses rows read before the delete to get the deleted row's work id, and expects that
            // work gone from boss's to-do list as well.
            Assert.DoesNotContain((string)rows.First(r => (string)r["Id"] == ids[1])["WF_WORK_ID"], await Works("boss", "GetWorkDoTask"));
        }

        [Fact]
        public async Task Return_to_the_start_rejects_and_a_new_launch_resubmits()
        {
            string work = await SaveLaunch("退回");
            await Post("boss", Leave + "Approval", new { Work_ID = work });
            // After boss passes, hr returns the work to node 101; the row falls back to data state
            // "-1" and approval state -1 and lands in admin's to-do list, so 101 is the starting
            // node here.
            JToken back = await Post("hr", Leave + "Return", new { Work_ID = work, Opinion = "补材料", ReturnFK_Node = 101 });
            Assert.Equal(101, (int)back["Data"]["ToFK_Node"]);
            JToken row = await Row(work);
            Assert.Equal(("-1", -1), ((string)row["WF_DATA_STATE"], (int)row["WF_APPROVAL_STATE"]));
            Assert.Contains(work, await Works("admin", "GetWorkDoTask"));

            // Passing the returned row's Id relaunches that row and keeps its WorkID instead of
            // starting new work.
            JToken again = await Post("admin", Leave + "SaveLaunch", new { Id = (string)row["Id"], WF_FK_FLOW = "001", WF_TITLE = "退回" });
            Assert.Equal(work, (string)again["Data"]["WorkID"]);
            Assert.Contains(work, await Works("boss", "GetWorkDoTask"));

            await Post("boss", Leave + "Approval", new { Work_ID = work });
            // A Return with no target node sends the work one step back to boss, and the data
            // state stays "1".
            await Post("hr", Leave + "Return", new { Work_ID = work });
            Assert.Equal("1", (string)(await Row(work))["WF_DATA_STATE"]);
            Assert.Contains(work, await Works("boss", "GetWorkDoTask"));
        }

        [Fact]
        public async Task Invoke_runs_the_named_operation_on_a_row_found_by_work()
        {
            string work = await SaveLaunch("invoke");
            // An operation name the endpoint does not know, such as Reject, is answered with 500.
            Assert.Equal(500, (int)(await Post("boss", Leave + "Invoke", new { WorkID = work, Operation = "Reject" }))["Type"]);
            // Invoke finds the row by WorkID here and by row Id below; NodeName in the result is
            // the node the work moved on to.
            JToken passed = await Post("boss", Leave + "Invoke", new { WorkID = work, Operation = "Approval", Opinion = "ok" });
            Assert.Equal("人事审批", (string)passed["Data"]["NodeName"]);
            Assert.Equal(1, (int)(await Row(work))["WF_APPROVAL_STATE"]);
            await Post("hr", Leave + "Invoke", new { WorkID = work, Operation = "Return" });
            JToken row = await Row(work);
            Assert.Equal((-1, "-1"), ((int)row["WF_APPROVAL_STATE"], (string)row["WF_DATA_STATE"]));
            // Cancel through Invoke is refused for boss and allowed for admin, the starter;
            // afterwards even Approval is refused.
            Assert.Equal(500, (int)(await Post("boss", Leave + "Invoke", new { Id = (string)row["Id"], Operation = "Cancel" }))["Type"]);
            Assert.Equal(200, (int)(await Post("admin", Leave + "Invoke", new { Id = (string)row["Id"], Operation = "Cancel" }))["Type"]);
            row = await Row(work);
            Assert.Equal(("3", -1), ((string)row["WF_DATA_STATE"], (int)row["WF_FINISH_STATE"]));
            Assert.Equal(500, (int)(await Post("boss", Leave + "Invoke", new { Id = (string)row["Id"], Operation = "Approval" }))["Type"]);
        }

        [Fact]
        public async Task Only_the_acting_user_passes_a_node_and_only_the_starter_cancels()
        {
            string work = await SaveLaunch("rights");
            // Hr is not the acting user at boss's node, so the pass fails with a message naming hr
            // and the node stays where it was.
            JToken wrong = await Post("hr", Leave + "Approval", new { Work_ID = work });
            Assert.Equal(500, (int)wrong["Type"]);
            Assert.Contains("hr", (string)wrong["Content"]);
            Assert.Equal("部门经理审批", (string)(await Row(work))["WF_NODENAME"]);
            // Boss can neither return the work to node 103 nor cancel it, and hr, who has not
            // acted yet, may not read its track.
            Assert.Equal(500, (int)(await Post("boss", Leave + "Return", new { Work_ID = work, ReturnFK_Node = 103 }))["Type"]);
            Assert.Equal(500, (int)(await Post("boss", Leave + "Cancel", new { Work_ID = work }))["Type"]);
            Assert.Equal(500, (int)(await Post("hr", Flow + "GetWorkTrack", new { Work_ID = work }))["Type"]);

            // Buttons depend on the caller: the acting user gets Approval, Return and Track, the
            // starter Cancel, Revoke and Track.
            Assert.Equal(new[] { "Approval", "Return", "Track" }, (await Post("boss", Flow + "GetWorkButtons", new { Work_ID = work }))["Data"].Select(b => (string)b["No"]));
            Assert.Equal(new[] { "Cancel", "Revoke", "Track" }, (await Post("admin", Flow + "GetWorkButtons", new { Work_ID = work }))["Data"].Select(b => (string)b["No"]));

            // The starter's cancel ends the work with data state "3" and finish state -1, removes
            // it from boss's list and makes a later Revoke fail.
            JToken cancelled = await Post("admin", Leave + "Cancel", new { Work_ID = work, Opinion = "不请了" });
            Assert.Equal(200, (int)cancelled["Type"]);
            JToken row = await Row(work);
            Assert.Equal(("3", -1), ((string)row["WF_DATA_STATE"], (int)row["WF_FINISH_STATE"]));
            Assert.DoesNotContain(work, await Works("boss", "GetWorkDoTask"));
            Assert.Equal(500, (int)(await Post("admin", Leave + "Revoke", new { Work_ID = work }))["Type"]);
        }

        [Fact]
        public async Task The_starter_revokes_a_running_request_back_to_waiting()
        {
            string work = await SaveLaunch("revoke");
            await Post("boss", Leave + "Approval", new { Work_ID = work });
            // After boss's pass only the starter may revoke; hr, now the acting user, gets 500.
            Assert.Equal(500, (int)(await Post("hr", Leave + "Revoke", new { Work_ID = work }))["Type"]);
            JToken revoked = await Post("admin", Leave + "Revoke", new { Work_ID = work });
            Assert.Equal("撤销成功", (string)revoked["Content"]);
            JToken row = await Row(work);
            // Revoke puts the row back to data state "0" at the first node and into admin's to-do
            // list.
            Assert.Equal(("0", "填写请假单"), ((string)row["WF_DATA_STATE"], (string)row["WF_NODENAME"]));
            Assert.DoesNotContain(work, await Works("hr", "GetWorkDoTask"));
            Assert.Contains(work, await Works("admin", "GetWorkDoTask"));
        }

        [Fact]
        public async Task Launching_again_by_mistake_keeps_the_running_work()
        {
            // Created without a title, so the title in boss's list is built from the flow name and
            // the row Id.
            await Post("admin", Leave + "Create", new[] { new { WF_FK_FLOW = "001", WF_FLOWNAME = "请假流程", Memo_Text = "twice" } });
            JToken row = (await Post("admin", Leave + "Read", new { FilterGroup = new { Rules = new[] { new { Field = "Memo_Text", Value = "twice" } } } }))["Rows"][0];
            string id = (string)row["Id"];
            string work = (string)(await Post("admin", Leave + "SaveLaunch", new { Id = id, WF_FK_FLOW = "001", WF_FLOWNAME = "请假流程", Memo_Text = "twice" }))["Data"]["WorkID"];
            Assert.Equal($"请假流程[{id}]", (string)(await Post("boss", Flow + "GetWorkDoTask"))["Data"].First(t => (string)t["WorkID"] == work)["Title"]);

            // Launching the running row again, by Launch or by SaveLaunch with its work id, is
            // refused and leaves the work with boss.
            Assert.Equal(500, (int)(await Post("admin", Leave + "Launch", new[] { id }))["Type"]);
            Assert.Equal(500, (int)(await Post("admin", Leave + "SaveLaunch", new { Id = id, WF_FK_FLOW = "001", WF_WORK_ID = work }))["Type"]);
            Assert.Contains(work, await Works("boss", "GetWorkDoTask"));
            Assert.Equal(200, (int)(await Post("boss", Leave + "Approval", new { Work_ID = work }))["Type"]);
        }

        [Fact]
        public async Task Read_marks_deleting_and_failed_launches()
        {
            string work = await SaveLaunch("read");
            await Post("boss", Flow + "SetWorkRead", new { Work_ID = work });
            Assert.True((bool)(await Post("boss", Flow + "GetWorkDoTask"))["Data"].First(t => (string)t["WorkID"] == work)["IsRead"]);
            await Post("boss", Flow + "SetWorkUnRead", new { Work_ID = work });
            Assert.False((bool)(await Post("boss", Flow + "GetWorkDoTask"))["Data"].First(t => (string)t["WorkID"] == work)["IsRead"]);

            // Only admin, the starter, may delete the work; on success the work leaves boss's
            // list.
            Assert.Equal(500, (int)(await Post("boss", Flow + "DeleteWorkFlow?workId=" + work))["Type"]);
            Assert.Equal("删除成功", (string)(await Post("admin", Flow + "DeleteWorkFlow?workId=" + work))["Data"][0]);
            Assert.DoesNotContain(work, await Works("boss", "GetWorkDoTask"));

            // Flow "999" is unknown, so SaveLaunch fails with a message naming it, and the Read
            // below shows that no row was saved.
            JToken unknown = await Post("admin", Leave + "SaveLaunch", new { WF_FK_FLOW = "999", WF_TITLE = "no-flow" });
            Assert.Equal((500, "流程“999”不存在"), ((int)unknown["Type"], (string)unknown["Content"]));
            var noFlow = new { FilterGroup = new { Rules = new[] { new { Field = "WF_TITLE", Value = "no-flow" } } } };
            Assert.Equal(0, (int)(await Post("admin", Leave + "Read", noFlow))["Total"]);
        }
    }
}
