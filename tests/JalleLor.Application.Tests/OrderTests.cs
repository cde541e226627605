/*
 * Exercises the order class, status and tab endpoints over HTTP against the shared AppFactory
 * host. Modules seeds SYS_MODULE rows straight through the repository so that a Read can filter
 * order rows by the module's M_CNAME. Read posts a filter group and returns the Memo_Text column
 * in sorted order. The theory runs the same module-name filter checks against all three
 * controllers, and the fact takes OrderClass through Create, ReadAll, Update and Delete.
 */
using JalleLor.Sys.SysModule.Entities;
using Microsoft.Extensions.DependencyInjection;
using OSharp.Entity;

namespace JalleLor.Application.Tests
{
    /// <summary>Order classes, statuses and tabs (api/Base/...): CRUD, ReadAll, and Read by module name through SYS_MODULE.</summary>
    public class OrderTests : IClassFixture<AppFactory>
    {
        private readonly AppFactory _app;
        private readonly HttpClient _client;

        public OrderTests(AppFactory app)
        {
            _app = app;
            _client = app.Client();
        }

        /// <summary>Modules as the system area would store them.</summary>
        private void Modules(params string[] names)
        {
            using IServiceScope scope = _app.Services.CreateScope();
            // A fresh scope gets its own repository and unit of work; the inserted rows reach the
            // database, and so the HTTP calls, only after Commit.
            IRepository<SYS_MODULE, string> modules = scope.ServiceProvider.GetRequiredService<IRepository<SYS_MODULE, string>>();
            // Id and M_CNAME both get the given name, so an order row's MODULEID names the same
            // module whose M_CNAME a rule filters on.
            modules.Insert(names.Select(n => new SYS_MODULE { Id = n, M_CNAME = n }).ToArray());
            modules.UnitOfWork.Commit();
        }

        private async Task<string[]> Read(string controller, params object[] rules)
        {
            // Page 1 of size 50 sorted by Memo_Text gives a fixed order, so the result can be
            // compared to an exact array.
            JToken page = await _client.PostJson($"api/Base/{controller}/Read", new { FilterGroup = new { Rules = rules }, PageCondition = new { PageIndex = 1, PageSize = 50, SortConditions = new[] { new { SortField = "Memo_Text" } } } });
            return page["Rows"].Select(r => (string)r["Memo_Text"]).ToArray();
        }

        [Theory]
        [InlineData("OrderClass")]
        [InlineData("OrderStatus")]
        [InlineData("OrderTab")]
        public async Task Read_filters_by_module_name(string controller)
        {
            // Names are prefixed with the controller because the three theory cases share one
            // database; without the prefix each case would also match the other cases' modules.
            Modules(controller + " 销售订单", controller + " 采购订单", controller + " 库存");
            JToken created = await _client.PostJson($"api/Base/{controller}/Create", new[]
            {
                new { MODULEID = controller + " 销售订单", Memo_Text = "a" },
                new { MODULEID = controller + " 采购订单", Memo_Text = "b" },
                new { MODULEID = controller + " 库存", Memo_Text = "c" }
            });
            Assert.Equal(200, (int)created["Type"]);

            // Both rules must hold: the prefix matches all three modules, but 订单 matches only the
            // first two names, so "c" drops out.
            Assert.Equal(new[] { "a", "b" }, await Read(controller, new { Field = "M_CNAME", Value = controller + " ", Operate = "Contains" }, new { Field = "M_CNAME", Value = "订单", Operate = "Contains" }));
            // The module rules go with the others by And; a name that matches no module gives an empty page, not all rows.
            Assert.Equal(new[] { "b" }, await Read(controller, new { Field = "M_CNAME", Value = controller + " ", Operate = "Contains" }, new { Field = "Memo_Text", Value = "b" }));
            Assert.Empty(await Read(controller, new { Field = "M_CNAME", Value = "无此模块" }));
        }

        [Fact]
        public async Task Order_classes_are_created_read_all_updated_and_deleted()
        {
            const string url = "api/Base/OrderClass/";
            // MODULEID "m" has no SYS_MODULE row; ReadAll below filters on the MODULEID column
            // itself, so no module has to exist.
            await _client.PostJson(url + "Create", new[] { new { Id = "oc-1", MODULEID = "m", Memo_Text = "one" }, new { Id = "oc-2", MODULEID = "m", Memo_Text = "two" } });

            JToken all = await _client.PostJson(url + "ReadAll", new { FilterGroup = new { Rules = new[] { new { Field = "MODULEID", Value = "m" } } } });
            // ReadAll reports its row count as a string in Content and the rows themselves in
            // Data.
            Assert.Equal("2", (string)all["Content"]);
            // Ids are sorted before comparing because the order of ReadAll's rows is not asserted.
            Assert.Equal(new[] { "oc-1", "oc-2" }, all["Data"].Select(r => (string)r["Id"]).OrderBy(i => i));

            Assert.Equal(200, (int)(await _client.PostJson(url + "Update", new[] { new { Id = "oc-1", MODULEID = "m", Memo_Text = "one!" } }))["Type"]);
            Assert.Equal(200, (int)(await _client.PostJson(url + "Delete", new[] { "oc-2" }))["Type"]);
            JToken left = await _client.PostJson(url + "ReadAll", new { FilterGroup = new { Rules = new[] { new { Field = "MODULEID", Value = "m" } } } });
            // After oc-2 is deleted, exactly one row for "m" remains and it carries the updated
            // text.
            Assert.Equal("one!", (string)Assert.Single(left["Data"])["Memo_Text"]);
        }
    }
}
