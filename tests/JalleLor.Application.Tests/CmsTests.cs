/*
 * Drives the article CMS over HTTP with two clients of one fixture, admin and carol, and adds dave
 * where comments need another author. NewClass creates each column and reads its id back by
 * description. Carol creates the articles and checks them through Read or ReadUserArticle, while
 * admin approves, tops and forbids them and counts clicks. The approve_title and approve_comment
 * switches are changed on the fixture around a single create and set back to null right after, so
 * the other tests, which share the database, still see new articles and comments start unapproved.
 */
namespace JalleLor.Application.Tests
{
    /// <summary>The CMS (api/Base/ArticleClass, ArticleList, ArticleComment): columns, articles and their approval, comments.</summary>
    public class CmsTests : IClassFixture<AppFactory>
    {
        private const string Class = "api/Base/ArticleClass/", Article = "api/Base/ArticleList/", Comment = "api/Base/ArticleComment/";
        private readonly AppFactory _app;
        private readonly HttpClient _admin, _carol;

        public CmsTests(AppFactory app)
        {
            _app = app;
            // User("carol") runs before carol's client is made. xUnit builds the class anew for
            // every test, so the call repeats each time.
            app.User("carol");
            _admin = app.Client();
            _carol = app.Client("carol");
        }

        private async Task<int> NewClass(string desc, int parent = 0)
        {
            // Parent 0 puts the column at the top level. The column is found again by its exact
            // description and the first match is taken, so every description used in the class
            // differs.
            await _admin.PostJson(Class + "Create", new[] { new { CLASS_PID = parent, CLASS_DESC = desc } });
            return (int)(await _admin.PostJson(Class + "ReadAll", new { FilterGroup = new { Rules = new[] { new { Field = "CLASS_DESC", Value = desc } } } }))["Data"][0]["Id"];
        }

        /// <summary>Carol's articles in the column, by title, as Read gives them.</summary>
        private async Task<JToken[]> CarolsArticles(int column, string url = Article + "Read")
            => (await _carol.PostJson(url, new { FilterGroup = new { Rules = new[] { new { Field = "ART_CLOUMN_ID", Value = column } } } }))["Rows"].ToArray();

        [Fact]
        public async Task Columns_are_read_flat_by_parent_and_as_a_tree()
        {
            // Builds News and Notices at the top, Local news under News, and City news under Local
            // news.
            int news = await NewClass("News"), notices = await NewClass("Notices"), local = await NewClass("Local news", news);
            int city = await NewClass("City news", local);

            // " news" with its leading space matches "Local news" and "City news" but not "News",
            // which has no space before it. So Content reports "2" and Data holds two rows.
            JToken all = await _admin.PostJson(Class + "ReadAll", new { FilterGroup = new { Rules = new[] { new { Field = "CLASS_DESC", Value = " news", Operate = "Contains" } } } });
            Assert.Equal(("2", 2), ((string)all["Content"], all["Data"].Count()));

            // With no Id the top level comes back, led by an entry with key 0 that comes before
            // the real columns.
            JArray top = (JArray)await _admin.PostJson(Class + "ReadArticleClass", null);
            Assert.Equal((0, "全部"), ((int)top[0]["key"], (string)top[0]["title"]));
            Assert.Contains(top, c => (int)c["key"] == notices);
            // With Id set, only the direct children of that column come back: News gives Local
            // news and not City news.
            Assert.Equal(new[] { local }, ((JArray)await _admin.PostJson(Class + "ReadArticleClass?Id=" + news, null)).Select(c => (int)c["key"]));

            // In the tree a column with children is marked expanded.
            JToken newsNode = ((JArray)await _admin.PostJson(Class + "ReadArticleClassTree", null)).Single(n => (int)n["key"] == news);
            Assert.True((bool)newsNode["expanded"]);
            JToken cityNode = newsNode["children"].Single()["children"].Single();
            // City news, three levels down, is a leaf: nodeType "0" and an empty children list.
            Assert.Equal((city, "0", 0), ((int)cityNode["key"], (string)cityNode["nodeType"], cityNode["children"].Count()));
        }

        [Fact]
        public async Task Articles_are_approved_topped_and_forbidden_before_users_read_them()
        {
            int column = await NewClass("Articles");
            await _carol.PostJson(Article + "Create", new[] { new { ART_TITLE = "plain", ART_CLOUMN_ID = column }, new { ART_TITLE = "topped", ART_CLOUMN_ID = column } });
            JToken[] rows = await CarolsArticles(column);
            // New articles start with APPROVE_FLAG 0. Carol's Read lists them, but ReadUserArticle
            // hides them and admin's Read of the same column finds none.
            Assert.All(rows, r => Assert.Equal(0, (int)r["APPROVE_FLAG"]));
            Assert.Empty(await CarolsArticles(column, Article + "ReadUserArticle"));
            Assert.Empty((await _admin.PostJson(Article + "Read", new { FilterGroup = new { Rules = new[] { new { Field = "ART_CLOUMN_ID", Value = column } } } }))["Rows"]);

            // UpdateStatus takes the rows as Read gave them under dtos, and action chooses what it
            // does to them.
            await _admin.PostJson(Article + "UpdateStatus", new { action = "approve", dtos = rows });
            JToken[] approved = await CarolsArticles(column);
            // Approval fills in the approver and the column name for ART_CLOUMN_ID. The title
            // picture is "carol.png" for carol's articles.
            Assert.All(approved, r => Assert.Equal(("管理员", "Articles", "carol.png"), ((string)r["APPROVE_USER"], (string)r["ART_CLOUMN_NAME"], (string)r["ART_TITLE_PIC"])));
            // Topping one article puts it before the other in ReadUserArticle.
            await _admin.PostJson(Article + "UpdateStatus", new { action = "top", dtos = approved.Where(r => (string)r["ART_TITLE"] == "topped") });
            Assert.Equal(new[] { "topped", "plain" }, (await CarolsArticles(column, Article + "ReadUserArticle")).Select(r => (string)r["ART_TITLE"]));

            // Forbidding takes the topped article out of what users read, leaving only "plain".
            await _admin.PostJson(Article + "UpdateStatus", new { action = "forbid", dtos = approved.Where(r => (string)r["ART_TITLE"] == "topped") });
            Assert.Equal("plain", (string)Assert.Single(await CarolsArticles(column, Article + "ReadUserArticle"))["ART_TITLE"]);
            // UpdateStatus with no dtos fails with Type 500.
            Assert.Equal(500, (int)(await _admin.PostJson(Article + "UpdateStatus", new { action = "top" }))["Type"]);
        }

        [Fact]
        public async Task Every_new_article_is_approved_when_approval_is_off()
        {
            int column = await NewClass("Unchecked");
            // The switch is stored in the DataField table and shows up there as F_CURRENT_VALUE.
            _app.Setting("approve_title", "false");
            JToken setting = (await _admin.PostJson("api/System/DataField/ReadAll", new { FilterGroup = new { Rules = new[] { new { Field = "F_CODE", Value = "approve_title" } } } }))["Data"];
            Assert.Equal("false", (string)Assert.Single(setting)["F_CURRENT_VALUE"]);
            await _carol.PostJson(Article + "Create", new[] { new { ART_TITLE = "a", ART_CLOUMN_ID = column }, new { ART_TITLE = "b", ART_CLOUMN_ID = column } });
            // The switch is set back before the check. The flag is written at create time, so both
            // articles stay at APPROVE_FLAG 1 afterwards.
            _app.Setting("approve_title", null);
            Assert.All(await CarolsArticles(column), r => Assert.Equal(1, (int)r["APPROVE_FLAG"]));
        }

        [Fact]
        public async Task Articles_are_selected_by_checked_columns_and_their_children()
        {
            int parent = await NewClass("Checked"), child = await NewClass("Checked child", parent), other = await NewClass("Unchecked other");
            await _carol.PostJson(Article + "Create", new object[]
            {
                new { ART_TITLE = "in parent", ART_CLOUMN_ID = parent, APPROVE_FLAG = 1 }, new { ART_TITLE = "in child", ART_CLOUMN_ID = child, APPROVE_FLAG = 1 },
                new { ART_TITLE = "in other", ART_CLOUMN_ID = other, APPROVE_FLAG = 1 }, new { ART_TITLE = "unapproved", ART_CLOUMN_ID = parent, APPROVE_FLAG = 0 }
            });

            // Only parent is checked, and its child comes along with it. The unchecked other
            // column and the unapproved article in parent are left out.
            JToken selected = await _admin.PostJson(Article + "selectArtByCol", new[] { new { key = parent, value = true }, new { key = other, value = false } });
            // Titles are sorted before the comparison because the order of Data is not checked.
            Assert.Equal(new[] { "in child", "in parent" }, selected["Data"].Select(r => (string)r["ART_TITLE"]).Order());
        }

        [Fact]
        public async Task Clicks_are_counted()
        {
            int column = await NewClass("Clicked");
            await _carol.PostJson(Article + "Create", new[] { new { ART_TITLE = "clicked", ART_CLOUMN_ID = column } });
            int id = (int)(await CarolsArticles(column))[0]["Id"];

            // Each call adds one click, so two calls give ART_CLICK_NUM 2.
            await _admin.PostJson(Article + "IncreaseClickNum", new { Id = id });
            await _admin.PostJson(Article + "IncreaseClickNum", new { Id = id });
            Assert.Equal(2, (int)(await CarolsArticles(column))[0]["ART_CLICK_NUM"]);
            // An id with no article gives Type 203 rather than 500.
            Assert.Equal(203, (int)(await _admin.PostJson(Article + "IncreaseClickNum", new { Id = 9999 }))["Type"]);
        }

        [Fact]
        public async Task Comments_are_approved_and_read_with_their_author_and_article()
        {
            int column = await NewClass("Commented");
            await _carol.PostJson(Article + "Create", new[] { new { ART_TITLE = "discussed", ART_CLOUMN_ID = column } });
            int article = (int)(await CarolsArticles(column))[0]["Id"];
            // Dave needs the same User call as carol before his client is made.
            _app.User("dave");
            HttpClient dave = _app.Client("dave");
            await dave.PostJson(Comment + "Create", new[] { new { COM_DESC = "waiting", COM_ART_ID = article }, new { COM_DESC = "also waiting", COM_ART_ID = article } });
            // Upper-case "FALSE" turns comment approval off just as "false" did for articles, so
            // the third comment is approved at once.
            _app.Setting("approve_comment", "FALSE");
            await dave.PostJson(Comment + "Create", new[] { new { COM_DESC = "at once", COM_ART_ID = article } });
            _app.Setting("approve_comment", null);

            // Sorting by Id keeps the comments in creation order, which the flag lists below rely
            // on.
            async Task<JToken[]> Comments() => (await _admin.PostJson(Comment + "Read_InnerJoin", new { FilterGroup = new { Rules = new[] { new { Field = "COM_ART_ID", Value = article } } }, PageCondition = new { SortConditions = new[] { new { SortField = "Id" } } } }))["Rows"].ToArray();
            JToken[] comments = await Comments();
            Assert.Equal(new[] { 0, 0, 1 }, comments.Select(c => (int)c["APPROVE_FLAG"]));
            // Read_InnerJoin fills in author and article for each comment. CreatedUser is the
            // upper-cased user name, COM_IP holds "dave.png", and APPROVE_NOTE holds the article's
            // title.
            Assert.All(comments, c => Assert.Equal(("DAVE", "dave.png", "discussed"), ((string)c["CreatedUser"], (string)c["COM_IP"], (string)c["APPROVE_NOTE"])));

            // Comment UpdateStatus takes the rows themselves, with no action, and approves them:
            // the first comment goes from 0 to 1.
            Assert.Equal(200, (int)(await _admin.PostJson(Comment + "UpdateStatus", comments.Take(1)))["Type"]);
            Assert.Equal(new[] { 1, 0, 1 }, (await Comments()).Select(c => (int)c["APPROVE_FLAG"]));
            // An unknown comment id fails with Type 500, unlike the 203 that IncreaseClickNum
            // gives.
            Assert.Equal(500, (int)(await _admin.PostJson(Comment + "UpdateStatus", new[] { new { Id = 9999 } }))["Type"]);
        }
    }
}
