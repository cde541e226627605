/*
 * Builds Excel workbooks in memory with NPOI, posts them as multipart uploads to the import
 * endpoints and checks the rows that land in the tag and brand tables. A test first creates an
 * import configuration: one table row with column rows that map sheet headers, fixed values,
 * placeholders, foreign-key lookups and SQL onto table columns. It then uploads template or data
 * files against that import code. SeedOrganizations puts two organisations in the database for the
 * foreign-key lookups. The tests cover configuration CRUD, template replacement on disk, duplicate
 * handling chosen by DISTINCT_OPTYPE, generated keys and the export configuration.
 */
using JalleLor.Admin.BasicManage.Entities;
using JalleLor.BasicManage.Entities;
using Microsoft.Extensions.DependencyInjection;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using OSharp.Entity;

namespace JalleLor.Application.Tests
{
    internal static class ImportTestData
    {
        /// <summary>Two organisations: ORG1 (一车间) with tag prefixes A1 and B2, ORG2 (二车间) without.</summary>
        public static void SeedOrganizations(AppFactory app)
        {
            using IServiceScope scope = app.Services.CreateScope();
            // xUnit runs the test class constructor for every test against one fixture database,
            // so the Any check keeps the organisations from being added twice.
            DefaultDbContext db = scope.ServiceProvider.GetRequiredService<DefaultDbContext>();
            if (db.Set<Organization>().Any())
            {
                return;
            }
            // The lookups below match an organisation by Memo_Text and store its OrgCode, e.g. 二车间
            // becomes ORG2.
            db.AddRange(new Organization { Id = "o1", OrgCode = "ORG1", Memo_Text = "一车间" }, new Organization { Id = "o2", OrgCode = "ORG2", Memo_Text = "二车间" },
                new HT_BASE_ORGANIZATION_FLOWCHART { Id = "f1", ORG_ID = "o1", ORG_TAGPREFIX = "A1,B2" });
            db.SaveChanges();
        }
    }

    /// <summary>Import configuration, template upload, Excel import and export configuration (api/Base/Import*, ExportManager).</summary>
    public class ImportTests : IClassFixture<AppFactory>
    {
        private const string Url = "api/Base/";
        private readonly AppFactory _app;
        private readonly HttpClient _client;

        public ImportTests(AppFactory app)
        {
            _app = app;
            _client = app.Client();
            ImportTestData.SeedOrganizations(app);
        }

        /// <summary>
        /// xls true gives the binary .xls format (HSSF), false .xlsx (XSSF); each object array
        /// becomes one row, doubles become numeric cells and every other value is cast to string,
        /// so "abc" under a numeric header makes a text cell.
        /// </summary>
        private static byte[] Sheet(bool xls, params object[][] rows)
        {
            IWorkbook book = xls ? new HSSFWorkbook() : new XSSFWorkbook();
            ISheet sheet = book.CreateSheet();
            for (int r = 0; r < rows.Length; r++)
            {
                IRow row = sheet.CreateRow(r);
                // Rows may be shorter than the header, e.g. { "F1" }, leaving the later cells
                // absent.
                for (int c = 0; c < rows[r].Length; c++)
                {
                    if (rows[r][c] is double d) row.CreateCell(c).SetCellValue(d); else row.CreateCell(c).SetCellValue((string)rows[r][c]);
                }
            }
            using var stream = new MemoryStream();
            // Writes the whole workbook into memory and returns its bytes for the upload.
            book.Write(stream);
            return stream.ToArray();
        }

        private async Task<JToken> Upload(string action, string importCode, byte[] file, string name = "t.xlsx")
        {
            var form = new MultipartFormDataContent();
            // With no file the form has no parts, which the upload answers with its
            // choose-template message.
            if (file != null)
            {
                form.Add(new ByteArrayContent(file), "file", name);
            }
            // The import code travels in the query string; the body is parsed whatever the status
            // code, so errors are read from Content.
            HttpResponseMessage response = await _client.PostAsync($"{Url}ImportManager/{action}?importCode={importCode}", form);
            return JToken.Parse(await response.Content.ReadAsStringAsync());
        }

        /// <summary>A config importing tags: name (unique), text, limit, organisation by its name, server by SQL, key and time by code.</summary>
        private async Task<string> CreateTagConfig(string code, string distinctOptype)
        {
            // Ten columns: $GUID$, $NOW$ and $USERNAME$ fill Id, time and user. TAGINFO_NAME is
            // the duplicate key, and the 装置 text is looked up in Organization by Memo_Text and
            // stored as its OrgCode. The SQL gets the 位号 cell for ?, so A1FIC101 yields PHD1 and
            // B2PI201 IP21. Stop_Flag gets a fixed 0, and the Memo_Text column is switched off by
            // its own Stop_Flag, so imports leave Memo_Text null and the export omits it.
            var columns = new object[]
            {
                new { COLUMN_NAME = "Id", TEMPLATE_COLUMN_NAME = "$GUID$" },
                new { COLUMN_NAME = "TAGINFO_NAME", TEMPLATE_COLUMN_NAME = "位号", COLUMN_DISTINCT = 1 },
                new { COLUMN_NAME = "TAGINFO_DESC", TEMPLATE_COLUMN_NAME = "描述" },
                new { COLUMN_NAME = "HIGH_LIMIT", TEMPLATE_COLUMN_NAME = "上限", COLUMN_TYPE = "decimal" },
                new { COLUMN_NAME = "ORG_CODE", TEMPLATE_COLUMN_NAME = "装置", FK_TABLE_NAME = "Organization", FK_COLUMN_NAME = "OrgCode", FK_WHERE = "Memo_Text" },
                new { COLUMN_NAME = "SERVER_NAME", TEMPLATE_COLUMN_NAME = "位号", COLUMN_EXECUTESQL = "select case when ? like 'A1%' then 'PHD1' else 'IP21' end" },
                new { COLUMN_NAME = "CreatedTime", TEMPLATE_COLUMN_NAME = "$NOW$", COLUMN_TYPE = "datetime" },
                new { COLUMN_NAME = "CreatedUser", TEMPLATE_COLUMN_NAME = "$USERNAME$" },
                new { COLUMN_NAME = "Stop_Flag", COLUMN_VAL = "0", COLUMN_TYPE = "int" },
                new { COLUMN_NAME = "Memo_Text", COLUMN_VAL = "stopped column", Stop_Flag = 1 },
            };
            // The tests show distinctOptype "2" updating a duplicate in place, "0" replacing it
            // with a new row and "1" refusing the import.
            return await CreateConfig(code, "HT_BASE_TAGINFO", distinctOptype, columns);
        }

        private async Task<string> CreateConfig(string code, string tableName, string distinctOptype, object[] columns)
        {
            // Creates the table and its columns in one call, with the columns nested under items.
            var table = new { IMPORT_CODE = code, IMPORT_DESC = "位号", TABLE_NAME = tableName, PRIMARY_KEY = "Id", DISTINCT_FLAG = 1, DISTINCT_OPTYPE = distinctOptype, items = columns };
            Assert.Equal(200, (int)(await _client.PostJson(Url + "ImportTable/CreateImportTableLine", new[] { table }))["Type"]);
            // Returns the configuration's Id, found again by import code.
            return (string)(await GetInfo(code))["Data"]["Id"];
        }

        /// <summary>
        /// An unknown code gives Data null.
        /// </summary>
        private Task<JToken> GetInfo(string code) => _client.PostJson($"{Url}ImportManager/GetInfoByImportCode?importCode={code}", null);

        private async Task<JArray> Tags(string name)
        {
            var request = new { FilterGroup = new { Rules = new[] { new { Field = "TAGINFO_NAME", Value = name } } } };
            return (JArray)(await _client.PostJson("api/BaseModel/TagInfo/Read", request))["Rows"];
        }

        /// <summary>
        /// Header cells; data rows put their values in the same order.
        /// </summary>
        private static readonly object[] Header = { "位号", "描述", "上限", "装置" };

        [Fact]
        public async Task Table_configs_are_created_read_updated_and_deleted_with_their_columns()
        {
            string id = await CreateTagConfig("CFG", "1");
            var mine = new { FilterGroup = new { Rules = new[] { new { Field = "TABLE_CODE", Value = id } } } };
            // ReadAll reports the column count as text in Content and the paged read as Total: 10
            // for the ten columns.
            Assert.Equal("10", (string)(await _client.PostJson(Url + "ImportColumn/ReadAll", mine))["Content"]);
            Assert.Equal(10, (int)(await _client.PostJson(Url + "ImportColumn/ReadAll_PageData", mine))["Total"]);

            var update = new { Id = id, IMPORT_CODE = "CFG", TABLE_NAME = "HT_BASE_TAGINFO", items = new[] { new { COLUMN_NAME = "TAGINFO_NAME", TEMPLATE_COLUMN_NAME = "名称" } } };
            // Update replaces the column list, so the one item given is all that remains.
            Assert.Equal(200, (int)(await _client.PostJson(Url + "ImportTable/UpdateImportTableLine", new[] { update }))["Type"]);
            JToken column = Assert.Single((await _client.PostJson(Url + "ImportColumn/ReadAll", mine))["Data"]);
            Assert.Equal("名称", (string)column["TEMPLATE_COLUMN_NAME"]);

            // Without an Id the update fails with the missing-key message.
            JToken noId = await _client.PostJson(Url + "ImportTable/UpdateImportTableLine", new[] { new { IMPORT_CODE = "CFG", items = new object[0] } });
            Assert.Equal("数据表配置主表的主键参数不能为空", (string)noId["Content"]);
            // In a batch where only the second item lacks an Id, the whole update fails and the
            // first item's empty column list is not applied, so one column is still there.
            JToken laterNoId = await _client.PostJson(Url + "ImportTable/UpdateImportTableLine", new object[] { new { Id = id, IMPORT_CODE = "CFG", items = new object[0] }, new { IMPORT_CODE = "CFG", items = new object[0] } });
            Assert.Equal((500, "数据表配置主表的主键参数不能为空"), ((int)laterNoId["Type"], (string)laterNoId["Content"]));
            Assert.Single((await _client.PostJson(Url + "ImportColumn/ReadAll", mine))["Data"]);

            // Seed data generation reports success for the configuration's id.
            JToken seed = await _client.PostJson(Url + "ImportTable/GeneImportSeedData", new[] { id });
            Assert.Equal("生成成功", (string)seed["Data"]);

            // Deleting the configuration also deletes its columns and makes its code unknown.
            Assert.Equal(200, (int)(await _client.PostJson(Url + "ImportTable/Delete", new[] { id }))["Type"]);
            Assert.Equal("0", (string)(await _client.PostJson(Url + "ImportColumn/ReadAll", mine))["Content"]);
            Assert.Equal(JTokenType.Null, (await GetInfo("CFG"))["Data"].Type);
        }

        [Fact]
        public async Task A_template_upload_replaces_the_stored_file()
        {
            await CreateTagConfig("UPL", "1");
            Assert.Equal("上传成功！", (string)(await Upload("UploadExcel", "UPL", Sheet(false, Header)))["Content"]);
            string webRoot = Path.Combine(_app.Services.GetRequiredService<Microsoft.AspNetCore.Hosting.IWebHostEnvironment>().ContentRootPath, "wwwroot");
            // IMPORT_LOCALTION is a web path; backslashes become slashes and the leading slash is
            // removed, so Path.Combine joins it under wwwroot instead of treating it as rooted.
            string first = Path.Combine(webRoot, ((string)(await GetInfo("UPL"))["Data"]["IMPORT_LOCALTION"]).Replace('\\', '/').TrimStart('/'));
            Assert.True(File.Exists(first));

            await Task.Delay(5);
            // Uploading an .xls template replaces the stored .xlsx: the new path ends in .xls and
            // the old file is gone.
            await Upload("UploadExcel", "UPL", Sheet(true, Header), "t.xls");
            string second = Path.Combine(webRoot, ((string)(await GetInfo("UPL"))["Data"]["IMPORT_LOCALTION"]).Replace('\\', '/').TrimStart('/'));
            Assert.EndsWith(".xls", second);
            Assert.True(File.Exists(second));
            Assert.False(File.Exists(first));
            // Removes the file the test left on disk.
            File.Delete(second);

            // An unknown import code and a missing file each get their own message.
            Assert.Equal("模板Key错误", (string)(await Upload("UploadExcel", "NOPE", Sheet(false, Header)))["Content"]);
            Assert.Equal("请选择模板", (string)(await Upload("UploadExcel", "UPL", null))["Content"]);
        }

        [Fact]
        public async Task An_xlsx_sheet_is_imported_through_its_columns_config()
        {
            await CreateTagConfig("IMP", "2");
            JToken result = await Upload("ImportData", "IMP", Sheet(false, Header, new object[] { "A1FIC101", "进料", 120.5, "一车间" }, new object[] { "B2PI201", "压力", 4d, "二车间" }));
            // InsertNum lists zero-based data row indexes, one per inserted row.
            Assert.Equal(new[] { 0, 1 }, result["Data"]["InsertNum"].Select(n => (int)n));

            JToken a1 = Assert.Single(await Tags("A1FIC101"));
            // Each mapping at work: sheet description and limit, organisation code found by name,
            // server chosen by the SQL, and the importing user.
            Assert.Equal(("进料", 120.5m, "ORG1", "PHD1", "admin"), ((string)a1["TAGINFO_DESC"], (decimal)a1["HIGH_LIMIT"], (string)a1["ORG_CODE"], (string)a1["SERVER_NAME"], (string)a1["CreatedUser"]));
            Assert.Null((string)a1["Memo_Text"]);
            JToken b2 = Assert.Single(await Tags("B2PI201"));
            Assert.Equal(("ORG2", "IP21"), ((string)b2["ORG_CODE"], (string)b2["SERVER_NAME"]));

            // A header-only sheet yields the empty-data message, and an unknown code fails once
            // there is a row to import.
            Assert.Equal("读取数据为空！", (string)(await Upload("ImportData", "IMP", Sheet(false, Header)))["Content"]);
            Assert.StartsWith("参数“tableData”不能为空", (string)(await Upload("ImportData", "NOPE", Sheet(false, Header, new object[] { "N1" })))["Content"]);
        }

        [Fact]
        public async Task A_foreign_key_without_a_sheet_column_is_looked_up_by_its_fixed_value()
        {
            // ORG_CODE has a fixed name and no sheet column, yet it is still looked up, so every
            // row gets ORG2.
            object[] columns =
            {
                new { COLUMN_NAME = "Id", TEMPLATE_COLUMN_NAME = "$GUID$" }, new { COLUMN_NAME = "TAGINFO_NAME", TEMPLATE_COLUMN_NAME = "位号" }, new { COLUMN_NAME = "Stop_Flag", COLUMN_VAL = "0" },
                new { COLUMN_NAME = "CreatedTime", TEMPLATE_COLUMN_NAME = "$NOW$" }, new { COLUMN_NAME = "ORG_CODE", COLUMN_VAL = "二车间", FK_TABLE_NAME = "Organization", FK_COLUMN_NAME = "OrgCode", FK_WHERE = "Memo_Text" }
            };
            await CreateConfig("FIX", "HT_BASE_TAGINFO", "2", columns);
            await Upload("ImportData", "FIX", Sheet(false, Header, new object[] { "F1" }, new object[] { "F2" }));
            // Result blocks on each async Tags call inside the projection.
            Assert.Equal(new[] { "ORG2", "ORG2" }, new[] { "F1", "F2" }.Select(n => (string)Tags(n).Result.Single()["ORG_CODE"]));
        }

        [Fact]
        public async Task Duplicates_are_updated_replaced_or_skipped_as_configured_and_bad_values_fail_their_row()
        {
            // All three configs import into the same table, so each one acts on the same X1 row.
            await CreateTagConfig("UPD", "2");
            await CreateTagConfig("DEL", "0");
            await CreateTagConfig("SKIP", "1");
            await Upload("ImportData", "UPD", Sheet(false, Header, new object[] { "X1", "old", 1d, "一车间" }));
            string id = (string)(await Tags("X1"))[0]["Id"];

            // Under UPD the existing X1 row is updated in place (index 0), while X2, with text in
            // the decimal column, fails (index 1) and is not stored.
            JToken updated = await Upload("ImportData", "UPD", Sheet(true, Header, new object[] { "X1", "new", 2d, "二车间" }, new object[] { "X2", "bad", "abc", "一车间" }), "t.xls");
            Assert.Equal("0|1", $"{string.Join(",", updated["Data"]["UpdateNum"])}|{string.Join(",", updated["Data"]["ErrorNum"])}");
            JToken x1 = Assert.Single(await Tags("X1"));
            Assert.Equal((id, "new", "ORG2"), ((string)x1["Id"], (string)x1["TAGINFO_DESC"], (string)x1["ORG_CODE"]));
            Assert.Empty(await Tags("X2"));

            // Under SKIP a duplicate makes the import answer with a duplicate message and leaves
            // X1 unchanged.
            JToken skipped = await Upload("ImportData", "SKIP", Sheet(false, Header, new object[] { "X1", "skipped", 3d, "一车间" }));
            Assert.Equal("导入重复", (string)skipped["Content"]);
            Assert.Equal("new", (string)Assert.Single(await Tags("X1"))["TAGINFO_DESC"]);

            // Under DEL the duplicate is replaced by a new row with a new Id.
            await Upload("ImportData", "DEL", Sheet(false, Header, new object[] { "X1", "replaced", 4d, "一车间" }));
            x1 = Assert.Single(await Tags("X1"));
            Assert.Equal("replaced", (string)x1["TAGINFO_DESC"]);
            Assert.NotEqual(id, (string)x1["Id"]);

            // A replacing row that fails keeps the row it was to replace.
            await Upload("ImportData", "DEL", Sheet(false, Header, new object[] { "X1", "lost", "abc", "一车间" }));
            Assert.Equal("replaced", (string)Assert.Single(await Tags("X1"))["TAGINFO_DESC"]);
        }

        [Fact]
        public async Task New_keys_come_from_the_tables_numbering_rule_and_else_from_a_sequential_guid()
        {
            // A numbering rule for the tag table: fixed "K" then a 3-long counter.
            await _client.PostJson(Url + "TableDict/Create", new[] { new { TABLEDICT_TABLENAME = "HT_BASE_TAGINFO" } });
            var dict = new { FilterGroup = new { Rules = new[] { new { Field = "TABLEDICT_TABLENAME", Value = "HT_BASE_TAGINFO" } } } };
            string dictId = (string)(await _client.PostJson(Url + "TableDict/Read", dict))["Rows"][0]["Id"];
            await _client.PostJson(Url + "TableRule/Create", new object[] { new { TABLEDICT_ID = dictId, TABLERULE_TYPE = "0", TABLERULE_VALUE = "K", Show_Order = 1 }, new { TABLEDICT_ID = dictId, TABLERULE_TYPE = "2", TABLERULE_LENGTH = 3, Show_Order = 2 } });
            // Id has no sheet column and a length of 20; Append builds a new sequence for each
            // config and leaves this array as it is.
            object[] columns = { new { COLUMN_NAME = "Id", COLUMN_LENGTH = 20 }, new { COLUMN_NAME = "Stop_Flag", COLUMN_VAL = "0" }, new { COLUMN_NAME = "CreatedTime", TEMPLATE_COLUMN_NAME = "$NOW$" } };
            await CreateConfig("KEY", "HT_BASE_TAGINFO", "1", columns.Append(new { COLUMN_NAME = "TAGINFO_NAME", TEMPLATE_COLUMN_NAME = "位号", COLUMN_DISTINCT = 1 }).ToArray());
            await CreateConfig("GUID", "HT_BASE_BRAND", "1", columns.Append(new { COLUMN_NAME = "Memo_Text", TEMPLATE_COLUMN_NAME = "位号", COLUMN_DISTINCT = 1 }).ToArray());

            // Keys continue across uploads: K1 and K2 get K001 and K002, then K3 gets K003.
            await Upload("ImportData", "KEY", Sheet(false, Header, new object[] { "K1" }, new object[] { "K2" }));
            await Upload("ImportData", "KEY", Sheet(false, Header, new object[] { "K3" }));
            Assert.Equal(new[] { "K001", "K002", "K003" }, new[] { "K1", "K2", "K3" }.Select(n => (string)Tags(n).Result.Single()["Id"]));

            // The brand table has no numbering rule, so its Id is a 20-character string of hex
            // digits and hyphens.
            await Upload("ImportData", "GUID", Sheet(false, Header, new object[] { "G1" }));
            var brand = new { FilterGroup = new { Rules = new[] { new { Field = "Memo_Text", Value = "G1" } } } };
            Assert.Matches("^[0-9a-f-]{20}$", (string)(await _client.PostJson("api/BaseModel/MaterielBrand/Read", brand))["Rows"].Single()["Id"]);
        }

        [Fact]
        public async Task The_export_config_is_the_table_with_its_active_columns()
        {
            string id = await CreateTagConfig("EXP", "1");
            // The export answers a tuple: the table configuration as Item1 and its columns as
            // Item2.
            JToken export = JToken.Parse(await _client.GetStringAsync(Url + "ExportManager/ExportImportData?importCode=EXP"));
            Assert.Equal(id, (string)export["Item1"]["Id"]);
            // Nine of the ten columns are active; the switched-off Memo_Text column is left out.
            Assert.Equal(9, export["Item2"].Count());
            Assert.DoesNotContain(export["Item2"], c => (string)c["COLUMN_NAME"] == "Memo_Text");
            // An unknown code gets the same tableData message as an import.
            HttpResponseMessage unknown = await _client.GetAsync(Url + "ExportManager/ExportImportData?importCode=NOPE");
            Assert.StartsWith("参数“tableData”不能为空", (string)JToken.Parse(await unknown.Content.ReadAsStringAsync())["Content"]);
        }
    }
}
