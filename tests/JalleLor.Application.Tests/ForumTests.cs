/*
 * Exercises the forum endpoints for topics, issues and replies as admin and as the regular user
 * bob. It checks approval states, the counts and last-entry fields kept on issues and topic tree
 * nodes, and the messages raised for creators. Helpers create a topic and its issues and read them
 * back by filter, and TreeNode reads the topic tree by search text and picks one topic's node.
 * BaseAreaData adds extension helpers on AppFactory: User makes an account once through the
 * Identity user manager, Setting switches a system setting through its admin endpoint, and
 * Messages reads what the MessageDelivery stub recorded. Tests share one AppFactory and database,
 * so each works inside its own newly named topic.
 */
using JalleLor.Framework.Message.Events;
using JalleLor.Identity.Entities;
using JalleLor.Stubs.Messages;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.DependencyInjection;
using OSharp.Entity;

namespace JalleLor.Application.Tests
{
    /// <summary>The forum (api/Base/Issue, Reply, Topic): approval, counts kept on issues and topics, messages to creators.</summary>
    public class ForumTests : IClassFixture<AppFactory>
    {
        private const string Issue = "api/Base/Issue/", Reply = "api/Base/Reply/", Topic = "api/Base/Topic/";
        private readonly AppFactory _app;
        /// <summary>
        /// Client() with no name acts as admin, as the CreatedUser "admin" checked in ImportTests
        /// shows.
        /// </summary>
        private readonly HttpClient _admin, _bob;
        private readonly User _bobUser;

        public ForumTests(AppFactory app)
        {
            _app = app;
            // Bob's account exists before his client is used, and his record gives the Id that
            // approval messages are checked against.
            _bobUser = app.User("bob");
            _admin = app.Client();
            _bob = app.Client("bob");
        }

        private async Task<int> NewTopic(string name, int? parentId = null)
        {
            // Reads the topic back by name and takes the first row, relying on no other topic name
            // matching this filter.
            await _admin.PostJson(Topic + "Create", new[] { new { Name = name, Code = name, ParentId = parentId } });
            return (int)(await _admin.PostJson(Topic + "Read", new { FilterGroup = new { Rules = new[] { new { Field = "Name", Value = name } } } }))["Rows"][0]["Id"];
        }

        private async Task<int[]> NewIssues(int topicId, params string[] titles)
        {
            // Bob creates all titles in one batch; the read is sorted by Id, so the returned ids
            // follow creation order and ids[0] is the first title.
            await _bob.PostJson(Issue + "Create", titles.Select(t => new { TopicId = topicId, Title = t, Description = "about " + t }));
            JToken page = await _bob.PostJson(Issue + "Read", new { FilterGroup = new { Rules = new[] { new { Field = "TopicId", Value = topicId } } }, PageCondition = new { SortConditions = new[] { new { SortField = "Id" } } } });
            return page["Rows"].Select(r => (int)r["Id"]).ToArray();
        }

        /// <summary>
        /// Each ReadById also counts a view on the issue, as the Views check in the reading test
        /// shows.
        /// </summary>
        private async Task<JToken> GetIssue(int id) => JToken.Parse(await _admin.GetStringAsync(Issue + "ReadById?id=" + id));

        private async Task<JToken> TreeNode(int topicId, string search)
        {
            // ReadTree answers a bare array of root nodes; the search text is the test's topic
            // name, so one root is expected.
            JArray tree = (JArray)await _admin.PostJson(Topic + "ReadTree", new { FilterGroup = new { Rules = new[] { new { Field = "SearchText", Value = search } } } });
            // DescendantsAndSelf walks every nested token, so the topic is found at any depth;
            // only objects with its Id and an Issues field qualify.
            return ((JContainer)tree.Single()).DescendantsAndSelf().OfType<JObject>().Single(n => (int?)n["Id"] == topicId && n["Issues"] != null);
        }

        [Fact]
        public async Task Issues_are_created_and_approved_with_messages_to_the_creator()
        {
            int topic = await NewTopic("approving");
            // With the approve setting at its default, created issues report NeedApprove true.
            JToken created = await _bob.PostJson(Issue + "Create", new[] { new { TopicId = topic, Title = "first" }, new { TopicId = topic, Title = "second" } });
            Assert.True((bool)created["Data"]["NeedApprove"]);
            int[] ids = (await _bob.PostJson(Issue + "Read", new { FilterGroup = new { Rules = new[] { new { Field = "TopicId", Value = topic } } } }))["Rows"].Select(r => (int)r["Id"]).ToArray();

            // Status -1 rejects both issues: each yields a feedback message naming the topic and
            // an approval message to bob with the rejection text, and the topic's issue count
            // stays 0.
            Assert.Equal(200, (int)(await _admin.PostJson(Issue + "ChangeStatus", new { Ids = ids, Status = -1 }))["Type"]);
            // ForeignId carries the issue id as text, so parsing it matches messages against this
            // test's ids.
            var messages = _app.Messages<MessageQueueEventData>().Where(m => ids.Contains(int.Parse(m.ForeignId))).ToList();
            Assert.Equal(2, messages.Count(m => m.TypeName == "问题反馈" && m.Message.Contains("approving")));
            Assert.All(messages.Where(m => m.TypeName == "问题审批"), m => Assert.Equal(_bobUser.Id, m.MessageUserId));
            Assert.Equal(2, messages.Count(m => m.TypeName == "问题审批" && m.Message.Contains("拒绝了")));
            Assert.Equal(0, (int)(await TreeNode(topic, "approving"))["Issues"]);

            // An unknown id makes the whole status change fail with 500.
            Assert.Equal(500, (int)(await _admin.PostJson(Issue + "ChangeStatus", new { Ids = new[] { 9999 }, Status = 0 }))["Type"]);
        }

        [Fact]
        public async Task Issues_of_a_removed_user_are_still_approved()
        {
            int topic = await NewTopic("removed user");
            User dave = _app.User("dave");
            HttpClient client = _app.Client("dave");
            await client.PostJson(Issue + "Create", new[] { new { TopicId = topic, Title = "left behind" } });
            int id = (int)(await client.PostJson(Issue + "Read", new { FilterGroup = new { Rules = new[] { new { Field = "TopicId", Value = topic } } } }))["Rows"][0]["Id"];
            using (IServiceScope scope = _app.Services.CreateScope())
            {
                DefaultDbContext db = scope.ServiceProvider.GetRequiredService<DefaultDbContext>();
                // Removes dave straight from the database, bypassing the endpoints, so his issue
                // outlives its creator.
                db.Remove(db.Set<User>().Single(u => u.Id == dave.Id));
                db.SaveChanges();
            }

            // Status 0 approves; the topic then counts the issue even though its creator is gone.
            Assert.Equal(200, (int)(await _admin.PostJson(Issue + "ChangeStatus", new { Ids = new[] { id }, Status = 0 }))["Type"]);
            Assert.Equal(1, (int)(await TreeNode(topic, "removed user"))["Issues"]);
        }

        [Fact]
        public async Task Issues_need_no_approval_when_the_setting_is_off()
        {
            int topic = await NewTopic("unapproved");
            // Approval is off only for the create; the setting is removed right after so later
            // tests see the default again.
            _app.Setting("HT_FORUM_ISSUE_APPROVE", "False");
            JToken created = await _bob.PostJson(Issue + "Create", new[] { new { TopicId = topic, Title = "direct", Status = 1 } });
            _app.Setting("HT_FORUM_ISSUE_APPROVE", null);

            Assert.False((bool)created["Data"]["NeedApprove"]);
            // The Status 1 sent by the client is not kept: the issue is stored with Status 0.
            Assert.Equal(0, (int)(await _bob.PostJson(Issue + "Read", new { FilterGroup = new { Rules = new[] { new { Field = "TopicId", Value = topic } } } }))["Rows"][0]["Status"]);
        }

        [Fact]
        public async Task Issues_are_read_by_their_creator_counted_and_viewed()
        {
            int topic = await NewTopic("reading");
            int[] ids = await NewIssues(topic, "login bug", "slow page", "bug in menu");
            // Moves the third issue to Status 1, so the two "bug" titles end up in different
            // statuses.
            await _admin.PostJson(Issue + "ChangeStatus", new { Ids = new[] { ids[2] }, Status = 1 });

            // Admin reads no issues of bob's topic, so Read returns only the caller's own issues.
            Assert.Equal(0, (int)(await _admin.PostJson(Issue + "Read", new { FilterGroup = new { Rules = new[] { new { Field = "TopicId", Value = topic } } } }))["Total"]);
            JToken amount = JToken.Parse(await _admin.GetStringAsync($"{Issue}ReadStatusAmount?topicId={topic}&searchText=bug"));
            // Of the two titles containing "bug", one counts into each tuple item.
            Assert.Equal((1, 1), ((int)amount["Item1"], (int)amount["Item2"]));

            // First read; the second one below reports Views 2.
            await GetIssue(ids[0]);
            Assert.Equal(2, (int)(await GetIssue(ids[0]))["Views"]);
        }

        [Fact]
        public async Task Replies_refresh_the_issue_counts_and_message_the_issue_creator()
        {
            int topic = await NewTopic("replies");
            int issue = (await NewIssues(topic, "needs answers"))[0];

            // Two replies by admin: the issue counts 2 with admin's display name as last replier,
            // the topic node counts 2 too, and bob, the issue's creator, gets one sent message per
            // reply at his stored e-mail address.
            await _admin.PostJson(Reply + "Create", new[] { new { IssueId = issue, Content = "try A" }, new { IssueId = issue, Content = "try B" } });
            JToken counted = await GetIssue(issue);
            Assert.Equal((2, "管理员"), ((int)counted["Replies"], (string)counted["LastReplyUserName"]));
            Assert.Equal(2, (int)(await TreeNode(topic, "replies"))["Replies"]);
            var sent = _app.Messages<MessageSendEventData>().Where(m => m.ForeignId == issue.ToString()).ToList();
            Assert.Equal(2, sent.Count);
            Assert.All(sent, m => Assert.Equal("bob@example.com", m.MessageAddress));

            int replyId = (int)(await _admin.PostJson(Reply + "Read", new { FilterGroup = new { Rules = new[] { new { Field = "IssueId", Value = issue } } } }))["Rows"][0]["Id"];
            // Deleting a reply drops the issue's count to 1; deleting it again fails.
            Assert.Equal(200, (int)(await _admin.PostJson(Reply + "Delete", new[] { replyId }))["Type"]);
            Assert.Equal(1, (int)(await GetIssue(issue))["Replies"]);
            Assert.Equal(500, (int)(await _admin.PostJson(Reply + "Delete", new[] { replyId }))["Type"]);
        }

        [Fact]
        public async Task Replies_are_read_by_issue_title_status_and_text()
        {
            int topic = await NewTopic("reply rules");
            int[] issues = await NewIssues(topic, "printer jam", "scanner");
            await _admin.PostJson(Reply + "Create", new[] { new { IssueId = issues[0], Content = "open the tray" }, new { IssueId = issues[0], Content = "call support" }, new { IssueId = issues[1], Content = "reinstall" } });
            // Sorting by IssueTitle then Id keeps the two printer replies in creation order, so
            // replies[0] is "open the tray".
            JToken byTitle = await _admin.PostJson(Reply + "Read", new { FilterGroup = new { Rules = new[] { new { Field = "IssueTitle", Value = "printer" } } }, PageCondition = new { SortConditions = new[] { new { SortField = "IssueTitle" }, new { SortField = "Id" } } } });
            int[] replies = byTitle["Rows"].Select(r => (int)r["Id"]).ToArray();
            Assert.Equal(2, replies.Length);

            Assert.Equal(200, (int)(await _admin.PostJson(Reply + "ChangeStatus", new { Ids = new[] { replies[0] }, Status = 1 }))["Type"]);
            // An unknown reply id fails the status change.
            Assert.Equal(500, (int)(await _admin.PostJson(Reply + "ChangeStatus", new { Ids = new[] { 9999 }, Status = 1 }))["Type"]);

            // Every query adds the printer title rule, so only that issue's replies come back.
            async Task<string[]> Contents(params object[] rules) => (await _admin.PostJson(Reply + "Read", new { FilterGroup = new { Rules = rules.Append(new { Field = "IssueTitle", Value = "printer" }) } }))["Rows"].Select(r => (string)r["Content"]).ToArray();
            // The Status value "10" finds only the reply whose status was just changed.
            Assert.Equal(new[] { "open the tray" }, await Contents(new { Field = "Status", Value = "10" }));
            // An empty Status value sets no condition, so the search text alone picks "call
            // support".
            Assert.Equal(new[] { "call support" }, await Contents(new { Field = "Status", Value = "" }, new { Field = "SearchText", Value = "support" }));
            // A Status value that is not a number is answered with 500.
            Assert.Equal(500, (int)(await _admin.PostJson(Reply + "Read", new { FilterGroup = new { Rules = new[] { new { Field = "Status", Value = "open" } } } }))["Type"]);
        }

        [Fact]
        public async Task Topics_cascade_the_disabled_flag_and_read_as_a_tree()
        {
            // Builds root, child and leaf, each topic's parent being the one before.
            int root = await NewTopic("tree root"), child = await NewTopic("tree child", root), leaf = await NewTopic("tree leaf", child);
            await NewIssues(leaf, "deep question");

            // Disabling root is expected to reach its direct child but not the grandchild.
            Assert.Equal(200, (int)(await _admin.PostJson(Topic + "Update", new[] { new { Id = root, Name = "tree root", Code = "tree root", IsDisabled = true } }))["Type"]);
            Assert.True((bool)JToken.Parse(await _admin.GetStringAsync(Topic + "ReadById?id=" + child))["IsDisabled"]);
            Assert.False((bool)JToken.Parse(await _admin.GetStringAsync(Topic + "ReadById?id=" + leaf))["IsDisabled"]);
            // An unknown id yields an object with Id 0 instead of an error.
            Assert.Equal(0, (int)JToken.Parse(await _admin.GetStringAsync(Topic + "ReadById?id=9999"))["Id"]);

            JArray tree = (JArray)await _admin.PostJson(Topic + "ReadTree", new { FilterGroup = new { Rules = new[] { new { Field = "SearchText", Value = "tree" } } } });
            JToken rootNode = Assert.Single(tree);
            JToken leafNode = Assert.Single(Assert.Single(rootNode["Children"])["Children"]);
            // The leaf node reports its one issue, its title and bob's nick name, which User
            // stores upper-cased.
            Assert.Equal((1, "deep question", "BOB"), ((int)leafNode["Issues"], (string)leafNode["LastIssueTitle"], (string)leafNode["LastIssueUserName"]));
        }

        [Fact]
        public async Task Deleting_issues_refreshes_the_topic_counts()
        {
            int topic = await NewTopic("deleting");
            int[] ids = await NewIssues(topic, "one", "two");

            // Deleting the first issue leaves the topic counting one with "two" as its last issue;
            // deleting again fails.
            Assert.Equal(200, (int)(await _admin.PostJson(Issue + "Delete", new[] { ids[0] }))["Type"]);
            JToken node = await TreeNode(topic, "deleting");
            Assert.Equal((1, "two"), ((int)node["Issues"], (string)node["LastIssueTitle"]));
            Assert.Equal(500, (int)(await _admin.PostJson(Issue + "Delete", new[] { ids[0] }))["Type"]);
        }
    }

    /// <summary>Users, settings and delivered messages of the program under test.</summary>
    public static class BaseAreaData
    {
        /// <summary>The user <paramref name="name"/> (made through the user manager the first time), with an e-mail address and head image after the name.</summary>
        public static User User(this AppFactory app, string name)
        {
            using IServiceScope scope = app.Services.CreateScope();
            // Blocks on the async user manager calls with Result; an existing user is returned as
            // found, otherwise one is created without a password, e.g. "bob" gets nick name BOB
            // and head image bob.png.
            UserManager<User> users = scope.ServiceProvider.GetRequiredService<UserManager<User>>();
            User user = users.FindByNameAsync(name).Result;
            if (user == null)
            {
                user = new User { UserName = name, NickName = name.ToUpper(), Email = name + "@example.com", HeadImg = name + ".png" };
                // A failed create fails the calling test at once.
                Assert.True(users.CreateAsync(user).Result.Succeeded);
            }
            return user;
        }

        /// <summary>Sets the system setting <paramref name="code"/> to <paramref name="value"/> through its screen (api/System/DataField), or removes it for null.</summary>
        public static void Setting(this AppFactory app, string code, string value)
        {
            HttpClient admin = app.Client();
            // Deleting first lets the create replace any stored value, and a null value just
            // leaves the setting removed; Wait blocks until each call finishes.
            admin.PostJson("api/System/DataField/Delete", new[] { code }).Wait();
            if (value != null)
            {
                admin.PostJson("api/System/DataField/Create", new[] { new { Id = code, F_CODE = code, F_CURRENT_VALUE = value } }).Wait();
            }
        }

        /// <summary>
        /// OfType keeps only deliveries of type T, so queued and sent messages are read as separate
        /// lists.
        /// </summary>
        public static IEnumerable<T> Messages<T>(this AppFactory app) => app.Services.GetRequiredService<MessageDelivery>().Delivered.OfType<T>();
    }
}
