/*
 * Tests the file-operation endpoints of the document area and checks both the answer and what ends
 * up on disk under the fixture's web root. The helpers find the seeded root folders through
 * GetMenu, look up file ids through CheckExists and folder rows through Read, and list folder
 * contents through GetFolderFile. Disk turns the stored backslash paths into web-root paths, so
 * the assertions can read files directly. All tests share one DocAppFactory and so one "我的文件"
 * folder, and each test uses its own file and folder names so that one test's files do not turn up
 * in another's checks.
 */
using System.IO.Compression;
using System.Text;
using Newtonsoft.Json;

namespace JalleLor.Application.Tests
{
    /// <summary>File operations on the versioned documents (api/Doc/FileOperation/...): files on disk under the web root and their rows.</summary>
    public class FileOperationTests : IClassFixture<DocAppFactory>
    {
        private const string Op = "api/Doc/FileOperation/";
        private readonly DocAppFactory _app;
        private readonly HttpClient _client;

        public FileOperationTests(DocAppFactory app)
        {
            _app = app;
            _client = app.Client();
        }

        /// <summary>
        /// Finds a seeded root folder by its name in the menu and returns its Id.
        /// </summary>
        private async Task<string> Root(string name) => (string)((JArray)await _client.PostJson("api/Doc/FileFolder/GetMenu", null)).First(f => (string)f["DOC_FOLDER_DESC"] == name)["Id"];

        /// <summary>
        /// Stored paths use backslashes, as in UploadFiles\Files\我的文件. They are turned into slashes
        /// so that Path.Combine gives a path that also works where '\' is not a separator.
        /// </summary>
        private string Disk(string relative) => Path.Combine(_app.WebRoot, relative.Replace('\\', '/'));

        /// <summary>
        /// The folder code and any extra query, which must start with "&amp;", go in the URL. The
        /// text content is sent as UTF-8 bytes.
        /// </summary>
        private async Task<JToken> Upload(string folder, string name, string content, string query = "")
        {
            var form = new MultipartFormDataContent { { new ByteArrayContent(Encoding.UTF8.GetBytes(content)), "file", name } };
            return JToken.Parse(await (await _client.PostAsync($"{Op}Upload?DOC_FOLDER_CODE={folder}{query}", form)).Content.ReadAsStringAsync());
        }

        /// <summary>
        /// Gets a file's id by its name from the Data of CheckExists.
        /// </summary>
        private async Task<string> Id(string desc) => (string)(await _client.PostJson("api/Doc/FileInfo/CheckExists", new { Rules = new[] { new { Field = "DOC_DESC", Value = desc } } }))["Data"]["Id"];

        /// <summary>
        /// SingleOrDefault gives null when no folder has that name, which the folder-delete test
        /// relies on. Two folders with the same name would throw.
        /// </summary>
        private async Task<JToken> Folder(string desc) => (await _client.PostJson("api/Doc/FileFolder/Read", new { FilterGroup = new { Rules = new[] { new { Field = "DOC_FOLDER_DESC", Value = desc } } } }))["Rows"].SingleOrDefault();

        /// <summary>
        /// The sent path is the parent path, then the marker, then the name. For parent ...\fo-a
        /// and name fo-sub it sends ...\fo-a\@#$&amp;*fo-sub, and ...\fo-a\fo-sub is stored.
        /// </summary>
        private async Task<string> CreateFolder(string parent, string parentPath, string name)
        {
            await _client.PostJson(Op + "CreateFolder", new { DOC_FOLDER_DESC = name, DOC_PARENT_CODE = parent, DOC_FOLDER_PATH = parentPath + @"\@#$&*" + name });
            return (string)(await Folder(name))["Id"];
        }

        /// <summary>
        /// Lists the file names in a folder using the plain folder kind 0.
        /// </summary>
        private async Task<string[]> List(string folder) => (await _client.PostJson("api/Doc/FileInfo/GetFolderFile", new { dto = new { Id = folder, DOC_FOLDER_FLAG = 0 } }))["Rows"].Select(r => (string)r["DOC_DESC"]).ToArray();

        /// <summary>
        /// Entry names are sorted, so the zip's own order does not matter.
        /// </summary>
        private static string[] Entries(string zip) => ZipFile.OpenRead(zip).Entries.Select(e => e.FullName).OrderBy(e => e).ToArray();

        [Fact]
        public async Task Upload_adds_files_replaces_them_as_new_versions_or_keeps_renamed_copies()
        {
            string mine = await Root("我的文件");
            // Upload answers with the ids of the stored files, and the first one is kept to follow
            // this file across versions.
            string first = (string)(await Upload(mine, "up-a.txt", "v1"))["Data"][0];
            await Upload(mine, "up-b.txt", "b");
            Assert.Equal("v1", File.ReadAllText(Disk(@"UploadFiles\Files\我的文件\up-a.txt")));

            // A new version: the old file moves to History as name_V{old version}, with a history row linked to the file.
            JToken updated = await Upload(mine, "up-a.txt", "v2", "&uploadType=update");
            // Updating keeps the file's row and id and moves only the content on.
            Assert.Equal(first, (string)updated["Data"][0]);
            // The old content goes to a History tree that mirrors the folder, named name_V{old
            // version}: up-a.txt at 1.0.0 becomes up-a_V1.0.0.txt.
            Assert.Equal("v1", File.ReadAllText(Disk(@"UploadFiles\Files\History\我的文件\up-a_V1.0.0.txt")));
            JToken his = await _client.PostJson($"api/Doc/FileHistory/ReadHis?DOC_CODE={first}", null);
            Assert.Equal(("up-a_V1.0.0.txt", @"UploadFiles\Files\History\我的文件"), ((string)his["his"][0]["DOC_DESC"], (string)his["his"][0]["DOC_PATH"]));
            // The version is raised from 1.0.0 to 1.0.1, and the new version starts out
            // unpublished.
            Assert.Equal(("1.0.1", 0), ((string)his["file"][0]["DOC_VERSION"], (int)his["file"][0]["DOC_PUBLISH_FLAG"]));

            // A renamed copy gets its own row; a plain upload overwrites and keeps the row.
            await Upload(mine, "up-a.txt", "v3", "&uploadType=newFile&rename=up-c.txt");
            // A plain upload under a name that already exists overwrites the file and returns the
            // same id.
            Assert.Equal(first, (string)(await Upload(mine, "up-a.txt", "v4"))["Data"][0]);
            Assert.Equal(("v4", "v3"), (File.ReadAllText(Disk(@"UploadFiles\Files\我的文件\up-a.txt")), File.ReadAllText(Disk(@"UploadFiles\Files\我的文件\up-c.txt"))));
            // Only names starting with "up-" are compared, because other tests add files to the
            // same shared root.
            Assert.Equal(new[] { "up-a.txt", "up-b.txt", "up-c.txt" }, (await List(mine)).Where(n => n.StartsWith("up-")));
        }

        [Fact]
        public async Task Uploads_without_a_folder_or_outside_it_are_refused()
        {
            string mine = await Root("我的文件");
            // With no folder code the upload is refused.
            Assert.Equal("操作失败", (string)(await Upload("", "x.txt", "x"))["Content"]);
            // A file name that climbs out of the folder is refused, and nothing is written one
            // level up.
            Assert.Equal("操作失败", (string)(await Upload(mine, "../x.txt", "x"))["Content"]);
            Assert.False(File.Exists(Disk(@"UploadFiles\Files\x.txt")));

            // A new version of a file that has no row fails and leaves the stored file as it was.
            File.WriteAllText(Disk(@"UploadFiles\Files\我的文件\no-row.txt"), "kept");
            // The file exists on disk but has no row, so there is no version to move to History.
            // The update fails before the file is overwritten.
            Assert.Equal(500, (int)(await Upload(mine, "no-row.txt", "new", "&uploadType=update"))["Type"]);
            Assert.Equal("kept", File.ReadAllText(Disk(@"UploadFiles\Files\我的文件\no-row.txt")));
        }

        [Fact]
        public async Task Download_gives_the_path_of_one_file_or_a_zip_of_several_or_of_a_folder()
        {
            string mine = await Root("我的文件");
            // The files go into a fresh subfolder, so the folder zip holds only these two.
            string folder = await CreateFolder(mine, @"UploadFiles\Files\我的文件", "dl");
            await Upload(folder, "dl-1.txt", "one");
            await Upload(folder, "dl-2.txt", "two");
            string one = await Id("dl-1.txt"), two = await Id("dl-2.txt");

            // For one id the answer is a JSON string holding the file's relative path, which the
            // host then serves as a static file.
            string path = JsonConvert.DeserializeObject<string>(await PostText($"[\"{one}\"]"));
            Assert.Equal("one", await _client.GetStringAsync("/" + path.Replace('\\', '/')));

            // For several ids the answer is the path of a zip that holds each file by its name.
            string several = JsonConvert.DeserializeObject<string>(await PostText($"[\"{one}\",\"{two}\"]"));
            Assert.Equal(new[] { "dl-1.txt", "dl-2.txt" }, Entries(Disk(several)));
            // With isFile=false the id is a folder, and the zip holds that folder's files.
            string whole = JsonConvert.DeserializeObject<string>(await PostText($"[\"{folder}\"]", "?isFile=false"));
            Assert.Equal(new[] { "dl-1.txt", "dl-2.txt" }, Entries(Disk(whole)));
            // An empty list gets a plain error text, not JSON, which is why PostText returns the
            // raw body.
            Assert.Equal("操作错误！", await PostText("[]"));
        }

        /// <summary>
        /// Sends the id list as a raw JSON array and returns the response text as it is.
        /// </summary>
        private async Task<string> PostText(string ids, string query = "")
            => await (await _client.PostAsync($"{Op}Download{query}", new StringContent(ids, Encoding.UTF8, "application/json"))).Content.ReadAsStringAsync();

        [Fact]
        public async Task Files_are_copied_renamed_and_moved_on_disk_and_in_their_rows()
        {
            string mine = await Root("我的文件");
            string target = await CreateFolder(mine, @"UploadFiles\Files\我的文件", "cp-target");
            await Upload(mine, "cp-1.txt", "1");
            await Upload(mine, "cp-2", "2");
            string one = await Id("cp-1.txt");

            // Both files are copied in one call. The name without an extension shows where "_复制"
            // goes when there is no suffix.
            Assert.Equal(200, (int)(await _client.PostJson(Op + "Copy", new[] { one, await Id("cp-2") }))["Type"]);
            // The copy's name is the name, then "_复制", then the extension: cp-1.txt becomes
            // cp-1_复制.txt.
            Assert.Equal("1", File.ReadAllText(Disk(@"UploadFiles\Files\我的文件\cp-1_复制.txt")));
            Assert.Contains("cp-2_复制", await List(mine));
            // A second copy finds its name taken.
            Assert.Equal(500, (int)(await _client.PostJson(Op + "Copy", new[] { one }))["Type"]);

            // A new name that climbs out of the folder is refused.
            Assert.Equal("操作失败", (string)(await _client.PostJson($"{Op}Rename?id={one}&DOC_FOLDER_DESC=../cp-out&isFile=true", null))["Content"]);
            // Only the base name is sent, and the extension is kept, so the file becomes
            // cp-renamed.txt.
            await _client.PostJson($"{Op}Rename?id={one}&DOC_FOLDER_DESC=cp-renamed&isFile=true", null);
            // The move takes the renamed file both on disk and in its row, which the next two
            // checks read.
            await _client.PostJson($"{Op}Move?id={one}&newFolderId={target}&isFile=true", null);
            Assert.Equal(new[] { "cp-renamed.txt" }, await List(target));
            Assert.Equal("1", File.ReadAllText(Disk(@"UploadFiles\Files\我的文件\cp-target\cp-renamed.txt")));
            // An unknown target folder is refused with its own message.
            Assert.Equal("找不到目标文件夹", (string)(await _client.PostJson($"{Op}Move?id={one}&newFolderId=none&isFile=true", null))["Content"]);
        }

        [Fact]
        public async Task Folders_are_created_renamed_moved_and_deleted_with_their_subtree()
        {
            string mine = await Root("我的文件");
            string a = await CreateFolder(mine, @"UploadFiles\Files\我的文件", "fo-a");
            string b = await CreateFolder(mine, @"UploadFiles\Files\我的文件", "fo-b");
            string sub = await CreateFolder(a, @"UploadFiles\Files\我的文件\fo-a", "fo-sub");
            // The marker is dropped from the path and the folder is coded below its parent.
            JToken subRow = await Folder("fo-sub");
            Assert.Equal(@"UploadFiles\Files\我的文件\fo-a\fo-sub", (string)subRow["DOC_FOLDER_PATH"]);
            Assert.StartsWith((string)(await Folder("fo-a"))["DOC_CHILD"], (string)subRow["DOC_CHILD"]);
            await Upload(sub, "fo-file.txt", "f");

            // Folder renames refuse names that climb out of the folder, the same as file renames.
            Assert.Equal("操作失败", (string)(await _client.PostJson($"{Op}Rename?id={a}&DOC_FOLDER_DESC=../fo-out&isFile=false", null))["Content"]);
            // Renaming a folder renames the directory on disk, and its subfolders go with it.
            await _client.PostJson($"{Op}Rename?id={a}&DOC_FOLDER_DESC=fo-a2&isFile=false", null);
            Assert.True(Directory.Exists(Disk(@"UploadFiles\Files\我的文件\fo-a2\fo-sub")));
            JToken moved = await _client.PostJson($"{Op}Move?id={a}&newFolderId={b}&isFile=false", null);
            // Move answers with the target folder's row.
            Assert.Equal(b, (string)moved["Data"]["Id"]);
            Assert.Equal("f", File.ReadAllText(Disk(@"UploadFiles\Files\我的文件\fo-b\fo-a2\fo-sub\fo-file.txt")));
            // The stored path is compared through Disk, so the backslash form does not affect the
            // comparison.
            Assert.Equal(Disk(@"UploadFiles\Files\我的文件\fo-b\fo-a2\fo-sub"), Disk((string)(await Folder("fo-sub"))["DOC_FOLDER_PATH"]));
            // After the move, the subtree's codes are rebuilt below the new parent.
            Assert.StartsWith((string)(await Folder("fo-b"))["DOC_CHILD"], (string)(await Folder("fo-sub"))["DOC_CHILD"]);
            // The file row is still found under the same folder id after two moves of its
            // ancestors.
            Assert.Equal(new[] { "fo-file.txt" }, await List(sub));

            // Deleting fo-b takes the moved subtree with it: fo-a2, fo-sub and the file in it.
            Assert.Equal(200, (int)(await _client.PostJson($"{Op}Delete?isFile=false", new[] { b }))["Type"]);
            Assert.Null(await Folder("fo-sub"));
            Assert.Equal(200, (int)(await _client.PostJson("api/Doc/FileInfo/CheckExists", new { Rules = new[] { new { Field = "DOC_DESC", Value = "fo-file.txt" } } }))["Type"]);
            Assert.False(Directory.Exists(Disk(@"UploadFiles\Files\我的文件\fo-b")));
            // The root that held the deleted folder stays in place.
            Assert.NotNull(await Folder("我的文件"));
            // With no path given, creating a folder is refused.
            Assert.Equal("操作失败,路径参数为空", (string)(await _client.PostJson(Op + "CreateFolder", new { DOC_FOLDER_DESC = "x" }))["Content"]);
            // A path outside the Files tree is refused, and no directory is made.
            Assert.Equal("操作失败", (string)(await _client.PostJson(Op + "CreateFolder", new { DOC_FOLDER_DESC = "out", DOC_PARENT_CODE = mine, DOC_FOLDER_PATH = @"UploadFiles\fo-out" }))["Content"]);
            Assert.False(Directory.Exists(Disk(@"UploadFiles\fo-out")));
        }

        [Fact]
        public async Task Deleting_a_file_removes_its_history_too()
        {
            string mine = await Root("我的文件");
            await Upload(mine, "del.txt", "1");
            // The update puts a History copy on disk and adds a history row, and the delete below
            // has to remove both.
            await Upload(mine, "del.txt", "2", "&uploadType=update");
            string id = await Id("del.txt");
            Assert.Equal("操作成功", (string)(await _client.PostJson($"{Op}Delete?isFile=true", new[] { id }))["Content"]);
            // Both the current file and its History copy are gone from disk.
            Assert.False(File.Exists(Disk(@"UploadFiles\Files\我的文件\del.txt")) || File.Exists(Disk(@"UploadFiles\Files\History\我的文件\del_V1.0.0.txt")));
            // Its history rows are removed too.
            Assert.Empty((await _client.PostJson($"api/Doc/FileHistory/ReadHis?DOC_CODE={id}", null))["his"]);
            // An empty id list gets its own message.
            Assert.Equal("找不到操作目标", (string)(await _client.PostJson($"{Op}Delete?isFile=true", Array.Empty<string>()))["Content"]);
        }

        [Fact]
        public async Task Collect_adds_and_removes_favourites()
        {
            string mine = await Root("我的文件");
            await Upload(mine, "fav.txt", "1");
            string folder = await CreateFolder(mine, @"UploadFiles\Files\我的文件", "fav-folder");
            // Collect takes the item's id, kind and name, for both files and folders.
            await _client.PostJson(Op + "Collect", new { Id = await Id("fav.txt"), TYPE_FLAG = "file", DOC_DESC = "fav.txt" });
            await _client.PostJson(Op + "Collect", new { Id = folder, TYPE_FLAG = "folder", DOC_DESC = "fav-folder" });
            var favourites = new { dto = new { Id = "fav", DOC_FOLDER_FLAG = 3 } };
            JToken list = await _client.PostJson("api/Doc/FileInfo/GetFolderFile", favourites);
            // The names are sorted by ordinal, so fav-folder comes before fav.txt because '-' is
            // 0x2D and '.' is 0x2E.
            Assert.Equal(new[] { "fav-folder", "fav.txt" }, list["Rows"].Select(r => (string)r["DOC_DESC"]).OrderBy(n => n, StringComparer.Ordinal));

            // Un-collecting uses the COLLECT_ID from the favourites list, not the file or folder
            // id. Whichever row comes first, one favourite is left.
            Assert.Equal("操作成功", (string)(await _client.PostJson($"{Op}Collect?collect=false", new { COLLECT_ID = (string)list["Rows"][0]["COLLECT_ID"] }))["Content"]);
            Assert.Single((await _client.PostJson("api/Doc/FileInfo/GetFolderFile", favourites))["Rows"]);
            // An unknown collection id fails.
            Assert.Equal("操作失败", (string)(await _client.PostJson($"{Op}Collect?collect=false", new { COLLECT_ID = "none" }))["Content"]);
            // A missing body is refused with its own message.
            Assert.Equal("找不到操作对象", (string)(await _client.PostJson(Op + "Collect", null))["Content"]);
        }

        [Fact]
        public async Task SetOrgIndex_keeps_one_index_file_a_folder()
        {
            string mine = await Root("我的文件");
            await Upload(mine, "idx-1.txt", "1");
            await Upload(mine, "idx-2.txt", "2");
            string one = await Id("idx-1.txt"), two = await Id("idx-2.txt");
            // Reads INDEX_FLAG back through FileInfo Get, so each check sees the stored value.
            async Task<int> Flag(string id) => (int)(await _client.PostJson($"api/Doc/FileInfo/Get?id={id}", null))["INDEX_FLAG"];

            // Setting the same file twice leaves it at 1.
            await _client.PostJson($"{Op}SetOrgIndex?cancel=false", new { Id = one, DOC_FOLDER_CODE = mine });
            await _client.PostJson($"{Op}SetOrgIndex?cancel=false", new { Id = one, DOC_FOLDER_CODE = mine });
            Assert.Equal(1, await Flag(one));
            // Setting a second file in the same folder clears the first, so a folder keeps one
            // index file.
            await _client.PostJson($"{Op}SetOrgIndex?cancel=false", new { Id = two, DOC_FOLDER_CODE = mine });
            Assert.Equal((0, 1), (await Flag(one), await Flag(two)));
            // cancel=true clears the flag on the given file.
            await _client.PostJson($"{Op}SetOrgIndex?cancel=true", new { Id = two, DOC_FOLDER_CODE = mine });
            Assert.Equal(0, await Flag(two));
            // A missing body is refused, even with cancel=true.
            Assert.Equal("操作失败，请检查参数", (string)(await _client.PostJson($"{Op}SetOrgIndex?cancel=true", null))["Content"]);
        }

        [Fact]
        public async Task CreateOrgFlow_adds_a_folder_for_each_organisation_under_the_flow_chart_root()
        {
            // The plant has no flow-chart folder name, while the workshop below it names one.
            await _client.PostJson("api/Base/Organization/Create", new[] { new { OrgCode = "FLOW-1", OrgDesc = "总厂", OrgFlowChartFolder = (string)null } });
            // ReadAll is a GET with a bare array, and the plant's Id becomes the workshop's
            // OrgParent.
            string root = (string)JArray.Parse(await _client.GetStringAsync("api/Base/Organization/ReadAll")).First(o => (string)o["OrgCode"] == "FLOW-1")["Id"];
            await _client.PostJson("api/Base/Organization/Create", new[] { new { OrgCode = "FLOW-2", OrgDesc = "一车间", OrgParent = root, OrgFlowChartFolder = "ws1" } });

            // One folder is made per organisation: two here.
            Assert.Equal("生成2条", (string)(await _client.PostJson(Op + "CreateOrgFlow", null))["Content"]);
            JToken plant = await Folder("总厂"), shop = await Folder("一车间");
            // The workshop's folder has kind 4, carries its org code and sits under the plant's
            // folder.
            Assert.Equal((4, "FLOW-2", (string)plant["Id"]), ((int)shop["DOC_FOLDER_FLAG"], (string)shop["ORG_CODE"], (string)shop["DOC_PARENT_CODE"]));
            // The path runs under the 流程图 root: the plant by its description, then the workshop by
            // its OrgFlowChartFolder value ws1.
            Assert.Equal(Disk(@"UploadFiles\Files\流程图\总厂\ws1"), Disk((string)shop["DOC_FOLDER_PATH"]));
            // The workshop's DOC_CHILD extends the plant's, as with folders made by CreateFolder.
            Assert.StartsWith((string)plant["DOC_CHILD"], (string)shop["DOC_CHILD"]);
        }

        [Fact]
        public async Task PreviewExcel_answers_an_existing_preview_and_refuses_a_missing_workbook()
        {
            string mine = await Root("我的文件");
            await Upload(mine, "pv.xlsx", "sheet");
            // The preview is looked for beside the workbook as {base name}{version}.html: pv with
            // 1.0.0 gives pv1.0.0.html.
            File.WriteAllText(Disk(@"UploadFiles\Files\我的文件\pv1.0.0.html"), "<table/>");
            var workbook = new { DOC_PATH = @"UploadFiles\Files\我的文件", DOC_DESC = "pv.xlsx", DOC_POSTFIX = ".xlsx", DOC_VERSION = "1.0.0" };
            // The preview already exists, so it is answered straight away, with its web path in
            // Data.
            JToken preview = await _client.PostJson(Op + "PreviewExcel", workbook);
            Assert.Equal("转换成功", (string)preview["Content"]);
            Assert.Equal("<table/>", await _client.GetStringAsync(((string)preview["Data"]).Replace('\\', '/')));
            // A workbook name with no file on disk is refused, even though its preview name would
            // differ.
            Assert.Equal("物理文件不存在，请联系管理员", (string)(await _client.PostJson(Op + "PreviewExcel", new { workbook.DOC_PATH, DOC_DESC = "none.xlsx", workbook.DOC_POSTFIX, workbook.DOC_VERSION }))["Content"]);
            // Only workbooks under the documents folder are previewed.
            File.WriteAllText(Disk(@"UploadFiles\pv.xlsx"), "sheet");
            File.WriteAllText(Disk(@"UploadFiles\pv1.0.0.html"), "<table/>");
            // The workbook and its preview exist directly under UploadFiles, but that path is
            // outside the documents folder, so the request is refused.
            Assert.Equal("物理文件不存在，请联系管理员", (string)(await _client.PostJson(Op + "PreviewExcel", new { DOC_PATH = "UploadFiles", workbook.DOC_DESC, workbook.DOC_POSTFIX, workbook.DOC_VERSION }))["Content"]);
        }
    }
}
