/*
 * Runs the document endpoints end to end against a test host whose web root is a fresh temp
 * folder, so uploads land on a real disk and can be checked there. DocAppFactory supplies that
 * root and two settings, adds sign-in users on demand, and deletes the folder when it is disposed.
 * DocTests takes it as a class fixture, so every test in the class shares one host and one web
 * root, and data written by one test can be seen by another. Most tests post JSON through the
 * fixture's client and check Content, Type, Rows or Data in the answer. Uploads go through a
 * multipart helper, and the stored file is then read back from WebRoot.
 */
using System.Net.Http.Headers;
using JalleLor.Identity.Entities;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using OSharp.Entity;

namespace JalleLor.Application.Tests
{
    /// <summary>The program with its web root (the upload folders) in a temp folder.</summary>
    public class DocAppFactory : AppFactory
    {
        /// <summary>
        /// The folder is created as soon as the factory is built, and a new guid per instance keeps
        /// separate factories from writing into the same directory.
        /// </summary>
        public string WebRoot { get; } = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), $"jallelor-web-{Guid.NewGuid():N}")).FullName;

        /// <summary>
        /// "webroot" points the host at the temp folder. The ServerUrl value is the prefix that
        /// QueryFileList puts in front of each stored path to form DOC_URL, which the attachment
        /// test checks.
        /// </summary>
        protected override IDictionary<string, string> Settings => new Dictionary<string, string>
        {
            ["webroot"] = WebRoot,
            ["JalleLor:JalleLorDoc:Accachment:ServerUrl"] = "http://files.test"
        };

        /// <summary>Adds users (name, org code) the tests sign in as.</summary>
        public void Users(params (string Name, string OrgCode)[] users)
        {
            using IServiceScope scope = Services.CreateScope();
            // A fresh scope is needed because the repository is a scoped service and the factory
            // itself has no request scope.
            IRepository<User, int> repository = scope.ServiceProvider.GetRequiredService<IRepository<User, int>>();
            // Names that already exist are skipped, so several tests sharing the fixture can ask
            // for the same user without inserting it twice. If every name exists, an empty array
            // is inserted.
            repository.Insert(users.Where(u => !repository.CheckExists(m => m.UserName == u.Name))
                .Select(u => new User { UserName = u.Name, NickName = u.Name, OrgCode = u.OrgCode }).ToArray());
            // Nothing reaches the store until the unit of work is committed.
            repository.UnitOfWork.Commit();
        }

        /// <summary>
        /// The host is shut down first, and only then is the temp web root removed with everything
        /// under it.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (Directory.Exists(WebRoot))
            {
                Directory.Delete(WebRoot, true);
            }
        }
    }

    /// <summary>Folders, file lists and history, attachments and the plain tables of the document area (api/Doc/...).</summary>
    public class DocTests : IClassFixture<DocAppFactory>
    {
        /// <summary>
        /// Route prefixes that the helpers below and the tests add an action name to.
        /// </summary>
        private const string Folder = "api/Doc/FileFolder/", Info = "api/Doc/FileInfo/", Attach = "api/Doc/DocAttachment/";
        private readonly DocAppFactory _app;
        private readonly HttpClient _client;

        public DocTests(DocAppFactory app)
        {
            _app = app;
            _client = app.Client();
        }

        /// <summary>
        /// GetMenu takes no body and answers with a bare JSON array, not a page object.
        /// </summary>
        private async Task<JArray> Menu() => (JArray)await _client.PostJson(Folder + "GetMenu", null);

        /// <summary>
        /// Turns a page into "TYPE_FLAG:DOC_DESC" strings, such as "file:a.txt" or "folder:草稿", so
        /// one assert checks kind, name and order together.
        /// </summary>
        private static string[] Rows(JToken page) => page["Rows"].Select(r => $"{r["TYPE_FLAG"]}:{r["DOC_DESC"]}").ToArray();

        /// <summary>
        /// Each listed controller has a different table, so the ids "a" and "b" can be reused
        /// across the rows of this theory.
        /// </summary>
        [Theory]
        [InlineData("FilebaseGategory")]
        [InlineData("FileLog")]
        [InlineData("SmartUserDocCon")]
        [InlineData("DocAttachmentCon")]
        [InlineData("FileHistory")]
        public async Task Plain_tables_are_created_read_updated_and_deleted(string controller)
        {
            // The create message carries the number of rows added, here 2 for the two items sent.
            string url = $"api/Doc/{controller}/";
            Assert.Equal("2个信息添加成功", (string)(await _client.PostJson(url + "Create", new[] { new { Id = "a", Memo_Text = "one" }, new { Id = "b", Memo_Text = "two" } }))["Content"]);
            // Update and Delete both find rows by Id: "a" gets new text and "b" is removed, which
            // leaves exactly one row for Read.
            await _client.PostJson(url + "Update", new[] { new { Id = "a", Memo_Text = "one!" } });
            await _client.PostJson(url + "Delete", new[] { "b" });
            JToken page = await _client.PostJson(url + "Read", new { });
            Assert.Equal("one!", (string)Assert.Single(page["Rows"])["Memo_Text"]);
        }

        [Fact]
        public async Task GetMenu_lists_the_active_top_level_folders_in_order()
        {
            // Only the active root gets through. "top-off" is stopped, and "child" has a parent
            // other than "-1". Show_Order 0 puts "公共文档" ahead of the seeded roots.
            await _client.PostJson(Folder + "Create", new object[]
            {
                new { Id = "top-a", DOC_FOLDER_DESC = "公共文档", DOC_PARENT_CODE = "-1", DOC_FOLDER_FLAG = -1, Show_Order = 0 },
                new { Id = "top-off", DOC_FOLDER_DESC = "停用", DOC_PARENT_CODE = "-1", Stop_Flag = 1 },
                new { Id = "child", DOC_FOLDER_DESC = "子目录", DOC_PARENT_CODE = "top-a" }
            });
            // The seeded roots: my files and the flow-chart folder.
            Assert.Equal(new[] { "公共文档", "我的文件", "流程图" }, (await Menu()).Select(f => (string)f["DOC_FOLDER_DESC"]));
        }

        [Fact]
        public async Task GetFolderFile_lists_what_the_folder_kind_lets_the_user_see()
        {
            // Two users share ORG1 and one is in ORG2, so visibility by organisation can be told
            // apart from visibility by owner.
            _app.Users(("doc-li", "ORG1"), ("doc-wang", "ORG1"), ("doc-zhao", "ORG2"));
            HttpClient li = _app.Client("doc-li"), wang = _app.Client("doc-wang");
            // The seeded personal root is found by its name, and its Id is used as the folder code
            // for personal files.
            string mine = (string)(await Menu()).First(f => (string)f["DOC_FOLDER_DESC"] == "我的文件")["Id"];
            // The parent "-2" is not a menu root, so these folders stay out of GetMenu.
            // DOC_FOLDER_FLAG marks the kind: 1 is organisation and -1 is public.
            await li.PostJson(Folder + "Create", new object[]
            {
                new { Id = "org", DOC_FOLDER_DESC = "机构文档", DOC_PARENT_CODE = "-2", DOC_FOLDER_FLAG = 1 },
                new { Id = "org-sub", DOC_FOLDER_DESC = "制度", DOC_PARENT_CODE = "org", ORG_CODE = "ORG1" },
                new { Id = "pub", DOC_FOLDER_DESC = "公共", DOC_PARENT_CODE = "-2", DOC_FOLDER_FLAG = -1 },
                new { Id = "pub-sub", DOC_FOLDER_DESC = "共享", DOC_PARENT_CODE = "pub", ORG_CODE = "ORG1" },
                new { Id = "li-sub", DOC_FOLDER_DESC = "草稿", DOC_PARENT_CODE = mine }
            });
            // li's files carry mixed publish flags and versions. The files in "org" and "pub"
            // carry ORG1, which lets the org rules match them.
            await li.PostJson(Info + "Create", new object[]
            {
                new { Id = "li-b", DOC_FOLDER_CODE = mine, DOC_DESC = "b.txt", DOC_VERSION = "1.0.0", DOC_PUBLISH_FLAG = 1 },
                new { Id = "li-a", DOC_FOLDER_CODE = mine, DOC_DESC = "a.txt", DOC_VERSION = "1.0.1" },
                new { Id = "org-pub", DOC_FOLDER_CODE = "org", DOC_DESC = "pub.txt", DOC_PUBLISH_FLAG = 1, ORG_CODE = "ORG1" },
                new { Id = "org-draft", DOC_FOLDER_CODE = "org", DOC_DESC = "draft.txt", ORG_CODE = "ORG1" },
                new { Id = "pub-b", DOC_FOLDER_CODE = "pub", DOC_DESC = "b.txt", DOC_PUBLISH_FLAG = 1, ORG_CODE = "ORG1" },
                new { Id = "pub-a", DOC_FOLDER_CODE = "pub", DOC_DESC = "a.txt", DOC_PUBLISH_FLAG = 0, ORG_CODE = "ORG1" }
            });
            // wang adds a private file in the personal root and an unpublished file of his own in
            // the public folder.
            await wang.PostJson(Info + "Create", new[] { new { Id = "wang-c", DOC_FOLDER_CODE = mine, DOC_DESC = "c.txt" }, new { Id = "pub-c", DOC_FOLDER_CODE = "pub", DOC_DESC = "c.txt" } });

            // No folder given: "我的文件", own files and folders only, by name; the folder's path comes with each file.
            JToken own = await li.PostJson(Info + "GetFolderFile", new { });
            // Files come before folders, and each kind is sorted by name. wang's c.txt sits in the
            // same folder but is not listed for li.
            Assert.Equal(new[] { "file:a.txt", "file:b.txt", "folder:草稿" }, Rows(own));
            Assert.Equal(@"UploadFiles\Files\我的文件", (string)own["Rows"][0]["DOC_PATH"]);
            // Filtered to files, there are two rows, a.txt and b.txt. ListSortDirection 1 is
            // Descending, which gives b, a, and page 2 of size 1 is a.txt. Total counts the
            // filtered rows, not the page.
            JToken paged = await li.PostJson(Info + "GetFolderFile", new { request = new { FilterGroup = new { Rules = new[] { new { Field = "TYPE_FLAG", Value = "file" } } }, PageCondition = new { PageIndex = 2, PageSize = 1, SortConditions = new[] { new { SortField = "DOC_DESC", ListSortDirection = 1 } } } } });
            Assert.Equal(2, (int)paged["Total"]);
            Assert.Equal(new[] { "file:a.txt" }, Rows(paged));

            // Organisation folder: published files of the user's org or own drafts, folders of the org.
            var org = new { dto = new { Id = "org", DOC_FOLDER_FLAG = 1 } };
            // li is the owner of draft.txt, so he sees it even though it is unpublished.
            Assert.Equal(new[] { "file:draft.txt", "file:pub.txt", "folder:制度" }, Rows(await li.PostJson(Info + "GetFolderFile", org)));
            // wang, in the same org but not the owner, gets only the published file and the org's
            // folder.
            Assert.Equal(new[] { "file:pub.txt", "folder:制度" }, Rows(await wang.PostJson(Info + "GetFolderFile", org)));
            // zhao is in ORG2, so both the ORG1 files and the ORG1 folder are hidden from him.
            Assert.Empty(Rows(await _app.Client("doc-zhao").PostJson(Info + "GetFolderFile", org)));
            // Public kind (-1): own or published files, every folder.
            Assert.Equal(new[] { "file:b.txt", "file:c.txt", "folder:共享" }, Rows(await wang.PostJson(Info + "GetFolderFile", new { dto = new { Id = "pub", DOC_FOLDER_FLAG = -1 } })));
            // The kind is the stored folder's, whatever the request says.
            Assert.Equal(new[] { "file:c.txt" }, Rows(await wang.PostJson(Info + "GetFolderFile", new { dto = new { Id = mine, DOC_FOLDER_FLAG = -1 } })));
            // The request says public, but the stored folder is an org folder, so zhao still sees
            // nothing.
            Assert.Empty(Rows(await _app.Client("doc-zhao").PostJson(Info + "GetFolderFile", new { dto = new { Id = "org", DOC_FOLDER_FLAG = -1 } })));

            // Viewing shows a published history version in place of an unpublished file, and hides the rest.
            await li.PostJson("api/Doc/FileHistory/Create", new[]
            {
                new { DOC_CODE = "li-a", DOC_DESC = "a_V1.0.0.txt", DOC_VERSION = "1.0.0", DOC_PUBLISH_FLAG = 1, DOC_PATH = @"UploadFiles\Files\History\我的文件" },
                new { DOC_CODE = "li-a", DOC_DESC = "a_V0.9.0.txt", DOC_VERSION = "0.9.0", DOC_PUBLISH_FLAG = 1, DOC_PATH = "old" }
            });
            // li-a itself has no publish flag, so the view shows one of its published history rows
            // in its place, and that row's version and path take over.
            JToken view = await li.PostJson(Info + "GetFolderFile", new { requestType = "view" });
            Assert.Equal(new[] { "file:a.txt", "file:b.txt", "folder:草稿" }, Rows(view));
            // The 1.0.0 history row is the one shown, not 0.9.0, and its own DOC_PATH replaces the
            // file's.
            Assert.Equal(("1.0.0", @"UploadFiles\Files\History\我的文件"), ((string)view["Rows"][0]["DOC_VERSION"], (string)view["Rows"][0]["DOC_PATH"]));

            // Favourites: the user's collected files and folders, with when they were collected.
            await li.PostJson("api/Doc/SmartUserDocCon/Create", new object[]
            {
                new { Id = "fav-1", USERID = 2, CON_FLAG = "file", DOC_CODE = "org-pub" },
                new { Id = "fav-2", USERID = 2, CON_FLAG = "folder", DOC_CODE = "org-sub", DOC_FOLDER_CODE = "org-sub" }
            });
            // DOC_FOLDER_FLAG 3 with the id "fav" lists the caller's favourites instead of a real
            // folder.
            JToken favourites = await li.PostJson(Info + "GetFolderFile", new { dto = new { Id = "fav", DOC_FOLDER_FLAG = 3 } });
            Assert.Equal(new[] { "file:pub.txt", "folder:制度" }, Rows(favourites));
            // Each favourite row carries the id of its collection record in COLLECT_ID, which is
            // what un-collecting needs.
            Assert.Equal("fav-1", (string)favourites["Rows"][0]["COLLECT_ID"]);
        }

        [Fact]
        public async Task ReadHis_gives_the_history_newest_first_and_the_current_version()
        {
            // The name has two dots on purpose, to show how the version is put into it.
            await _client.PostJson(Info + "Create", new[] { new { Id = "his-f", DOC_FOLDER_CODE = "x", DOC_DESC = "plan.v.xlsx", DOC_VERSION = "1.0.2" } });
            await _client.PostJson("api/Doc/FileHistory/Create", new[] { new { DOC_CODE = "his-f", DOC_VERSION = "1.0.0" } });
            await _client.PostJson("api/Doc/FileHistory/Create", new[] { new { DOC_CODE = "his-f", DOC_VERSION = "1.0.1" } });

            // The FileHistory route is built from the FileInfo prefix, and the file to ask about
            // goes in the query string.
            JToken his = await _client.PostJson(Info.Replace("FileInfo", "FileHistory") + "ReadHis?DOC_CODE=his-f", null);
            // Newest first: 1.0.1 was added after 1.0.0 and comes before it.
            Assert.Equal(new[] { "1.0.1", "1.0.0" }, his["his"].Select(h => (string)h["DOC_VERSION"]));
            JToken file = Assert.Single(his["file"]);
            // Memo_Text is the current file's name with the version added before the last dot:
            // plan.v.xlsx with 1.0.2 becomes plan.v_V1.0.2.xlsx.
            Assert.Equal(("plan.v_V1.0.2.xlsx", "管理员"), ((string)file["Memo_Text"], (string)file["LastUpdatedUser"]));
            // With no DOC_CODE there is no current file, and "file" comes back as JSON null.
            Assert.Equal(JTokenType.Null, (await _client.PostJson("api/Doc/FileHistory/ReadHis", null))["file"].Type);
        }

        [Fact]
        public async Task CheckExists_puts_the_found_file_in_the_answer()
        {
            // Two ids share the prefix "ex", which the Contains filter at the end depends on.
            await _client.PostJson(Info + "Create", new[] { new { Id = "ex-1", DOC_DESC = "exists.txt" }, new { Id = "ex-2", DOC_DESC = "other.txt" } });
            JToken found = await _client.PostJson(Info + "CheckExists", new { Rules = new[] { new { Field = "DOC_DESC", Value = "exists.txt" } } });
            // When a match exists, the answer carries the matching row in Data, not only a
            // message.
            Assert.Equal(("指定参数的数据已存在", "ex-1"), ((string)found["Content"], (string)found["Data"]["Id"]));
            JToken missing = await _client.PostJson(Info + "CheckExists", new { Rules = new[] { new { Field = "DOC_DESC", Value = "none.txt" } } });
            // A miss is not an error: Type stays 200 and Data is null.
            Assert.Equal((200, JTokenType.Null), ((int)missing["Type"], missing["Data"].Type));
            // The Contains operator matches both "ex-1" and "ex-2".
            Assert.Equal(2, (int)(await _client.PostJson(Info + "Read", new { FilterGroup = new { Rules = new[] { new { Field = "Id", Value = "ex", Operate = "Contains" } } } }))["Total"]);
        }

        /// <summary>
        /// Sends size zero bytes as the "file" part, plus each pair as a text form field. The
        /// answer is parsed whatever its status code, so refusals can be checked by Type and
        /// Content.
        /// </summary>
        private async Task<JToken> Upload(string name, int size, params (string Key, string Value)[] fields)
        {
            var form = new MultipartFormDataContent();
            var file = new ByteArrayContent(new byte[size]);
            file.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
            form.Add(file, "file", name);
            foreach (var (key, value) in fields)
            {
                form.Add(new StringContent(value), key);
            }
            // A raw PostAsync is used here because the body is multipart, not JSON.
            return JToken.Parse(await (await _client.PostAsync(Attach + "UploadFiles", form)).Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task Attachments_are_uploaded_by_their_config_listed_and_deleted()
        {
            // "qc" stores files with rows, a 2 KB limit and two allowed suffixes. "only" stores
            // files without rows and gives a type code to use as the folder.
            await _client.PostJson("api/Doc/DocAttachmentCon/Create", new object[]
            {
                new { Id = "qc", DOC_SAVE_TYPE = "1", LIMIT_SIZE = "2kb", ALLOW_POSTFIX = ".PNG,.txt", DOC_BUSINESS_CODE = "QMS", BUSINESS_TABLE_CODE = "ORDER" },
                new { Id = "only", DOC_SAVE_TYPE = "0", DOC_BUSINESS_CODE = "QMS", BUSINESS_TABLE_CODE = "PLAN", DOC_TYPE_CODE = "pic" }
            });
            // 2048 bytes is exactly 2 KB and is accepted, so the limit includes its boundary.
            // ".PNG" in the list matches "scan.png", so suffixes are compared without regard to
            // case.
            JToken first = await Upload("scan.png", 2048, ("CON_CODE", "qc"), ("DOC_ORDER_KEY", "ORD-1"));
            await Upload("note.txt", 10, ("CON_CODE", "qc"), ("DOC_ORDER_KEY", "ORD-1"), ("DOC_ORDER_DESC", "订单1"));
            string path = (string)first["Data"]["DOC_PATH"];
            // The stored path is built as /UploadFiles/{business}/{table}/{yyyyMMdd}/{config
            // id}/{name}_{digits}{suffix}, here QMS, ORDER, today, qc and scan_….png.
            Assert.Matches($@"^/UploadFiles/QMS/ORDER/{DateTime.Now:yyyyMMdd}/qc/scan_\d+\.png$", path);
            // The path starts with "/", so adding it to WebRoot gives the file on disk.
            Assert.Equal(2048, new FileInfo(_app.WebRoot + path).Length);

            JToken list = await _client.PostJson(Attach + "QueryFileList", new { CON_CODE = "qc", DOC_ORDER_KEY = "ORD-1" });
            // DOC_SIZE is in KB with two decimals: 10/1024 rounds to 0.01, and 2048/1024 is 2. The
            // upload that sent no DOC_ORDER_DESC gets "暂无". The list is sorted here because its
            // order from the server is not asserted.
            Assert.Equal(new[] { "note.txt:0.01:订单1", "scan.png:2:暂无" }, list["Data"].Select(a => $"{a["DOC_DESC"]}:{a["DOC_SIZE"]}:{a["DOC_ORDER_DESC"]}").OrderBy(a => a));
            Assert.Contains(list["Data"], a => (string)a["DOC_URL"] == "http://files.test" + path);

            // Deleting takes the config and the DOC_CODE returned by the upload, and it leaves the
            // other attachment of the same order in place.
            Assert.Equal(200, (int)(await _client.PostJson(Attach + "DeleteFiles", new { CON_CODE = "qc", DOC_CODE = (string)first["Data"]["DOC_CODE"] }))["Type"]);
            Assert.Single((await _client.PostJson(Attach + "QueryFileList", new { CON_CODE = "qc", DOC_ORDER_KEY = "ORD-1" }))["Data"]);

            // Save type "0" stores the file under the type code and writes no row; the code is a new guid.
            JToken only = await Upload("a.bin", 5, ("CON_CODE", "only"));
            // For save type "0" the folder segment is the type code "pic", not the config id.
            Assert.StartsWith($"/UploadFiles/QMS/PLAN/{DateTime.Now:yyyyMMdd}/pic/a_", (string)only["Data"]["DOC_PATH"]);
            // Without a config the file goes under UploadFiles/SCOPE.
            JToken scoped = await Upload("b.txt", 5, ("SCOPE", "notes/x"));
            // The path given in SCOPE is used below UploadFiles, and the file is found there on
            // disk.
            Assert.True(File.Exists(_app.WebRoot + (string)scoped["Data"]["DOC_PATH"]));
        }

        [Fact]
        public async Task Published_app_packages_download_from_the_address_that_publishing_writes()
        {
            // The web root is the empty temp folder, so the download templates shipped under the
            // content root's wwwroot are copied into it before anything is published.
            string templates = Path.Combine(_app.WebRoot, "UploadFiles", "AppPublish", "DownLoadTemplate");
            Directory.CreateDirectory(templates);
            foreach (string file in Directory.GetFiles(Path.Combine(_app.Services.GetRequiredService<IWebHostEnvironment>().ContentRootPath, "wwwroot", "UploadFiles", "AppPublish", "DownLoadTemplate")))
            {
                File.Copy(file, Path.Combine(templates, Path.GetFileName(file)), true);
            }
            foreach (var (platform, name) in new[] { ("android", "dl.apk"), ("ios", "dl.ipa") })
            {
                // Each package file is uploaded first, and its stored path becomes the package's
                // DOWNLOAD_URL.
                string uploaded = (string)(await Upload(name, 300, ("SCOPE", "Temp/App")))["Data"]["DOC_PATH"];
                await _client.PostJson("api/System/HT_SMART_SYS_UPGRADEPACKAGE/Create", new[] { new { Id = platform, APP_ID = "com.dl", APP_NAME = "DL", PACKAGE_PLATFORM = platform, PACKAGE_VERSION = "1", PACKAGE_TYPE = "app", SERVER_DOMAIN = "dl.test", DOWNLOAD_URL = uploaded } });
                // Each platform's row is published by Id and APP_ID right after it is created.
                Assert.Equal("发布成功", (string)(await _client.PostJson("api/System/HT_SMART_SYS_UPGRADEPACKAGE/Publish", new { Id = platform, APP_ID = "com.dl" }))["Content"]);
            }

            // A client with no user shows that the list and the downloads need no sign-in.
            HttpClient anonymous = _app.Client(null);
            JToken rows = (await anonymous.PostJson("api/System/HT_SMART_SYS_UPGRADEPACKAGE/ReadUpgadepack", new { }))["Rows"];
            // The android address from the list serves back the same 300 zero bytes that were
            // uploaded.
            Assert.Equal(new byte[300], await anonymous.GetByteArrayAsync((string)rows.Single(r => (string)r["Id"] == "android")["DOWNLOAD_URL"]));
            // For ios, publishing writes a plist under Publish/{APP_ID}/{platform}/{version}, and
            // the web root serves it as it is on disk.
            const string plist = "UploadFiles/AppPublish/Publish/com.dl/ios/1/smartapp.plist";
            Assert.Equal(File.ReadAllBytes(Path.Combine(_app.WebRoot, plist)), await anonymous.GetByteArrayAsync(plist));
        }

        /// <summary>
        /// Rows by cause: 2049 bytes is one over 2 KB; ".exe" is not in the list; save type 1 needs
        /// DOC_ORDER_KEY; save type 2 is not supported; an unknown config; an empty file; and
        /// neither a config nor a SCOPE.
        /// </summary>
        [Theory]
        [InlineData("big.txt", 2049, "qc2", "ORD", "文件太大,最大不能超过2kb")]
        [InlineData("run.exe", 10, "qc2", "ORD", "只能上传后缀为[.PNG,.txt]的文件")]
        [InlineData("a.txt", 10, "qc2", "", "参数DOC_ORDER_KEY不能为空")]
        [InlineData("a.txt", 10, "custom", "ORD", "暂时不支持自定义附件表存储")]
        [InlineData("a.txt", 10, "none", "ORD", "根据属性CON_CODE[none]未检索到附件上传配置")]
        [InlineData("a.txt", 0, "qc2", "ORD", "未获取到附件内容")]
        [InlineData("a.txt", 10, "", "", "附件存储相对路径参数不能为空")]
        public async Task Uploads_that_break_the_config_are_refused(string name, int size, string con, string key, string message)
        {
            // The configs are posted again for every row of the theory, with the same ids each
            // time.
            await _client.PostJson("api/Doc/DocAttachmentCon/Create", new object[]
            {
                new { Id = "qc2", DOC_SAVE_TYPE = "1", LIMIT_SIZE = "2kb", ALLOW_POSTFIX = ".PNG,.txt" },
                new { Id = "custom", DOC_SAVE_TYPE = "2" }
            });
            JToken result = await Upload(name, size, ("CON_CODE", con), ("DOC_ORDER_KEY", key));
            // Each refusal comes back as Type 500 with its message, not as an HTTP failure,
            // because Upload parses the body whatever the status.
            Assert.Equal((500, message), ((int)result["Type"], (string)result["Content"]));
        }

        [Fact]
        public async Task A_scope_outside_the_upload_folder_and_list_or_delete_on_other_save_types_are_refused()
        {
            // "plain" has save type "0", which writes no rows, so listing and deleting are refused
            // for it below.
            await _client.PostJson("api/Doc/DocAttachmentCon/Create", new[] { new { Id = "plain", DOC_SAVE_TYPE = "0" } });
            // A SCOPE that climbs out of the upload folder is refused before any file is written.
            Assert.Equal("附件存储相对路径参数无效", (string)(await Upload("a.txt", 5, ("SCOPE", "../../etc")))["Content"]);
            // Uploads by SCOPE refuse ".html" even though no config limits suffixes.
            Assert.Equal("不能上传后缀为[.html]的文件", (string)(await Upload("a.html", 5, ("SCOPE", "notes")))["Content"]);
            Assert.False(Directory.Exists(Path.Combine(_app.WebRoot, "..", "etc")) && File.Exists(Path.Combine(_app.WebRoot, "..", "etc", "a.txt")));
            // Listing and deleting are only answered for the save type that keeps rows.
            Assert.Equal("暂时不支持对当前附件存储类型的附件列表查询", (string)(await _client.PostJson(Attach + "QueryFileList", new { CON_CODE = "plain", DOC_ORDER_KEY = "K" }))["Content"]);
            Assert.Equal("暂时不支持对当前附件存储类型的附件删除", (string)(await _client.PostJson(Attach + "DeleteFiles", new { CON_CODE = "plain", DOC_CODE = "x" }))["Content"]);
        }
    }
}
