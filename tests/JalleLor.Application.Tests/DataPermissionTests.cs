using JalleLor.Authorization.Entities;
using Microsoft.Extensions.DependencyInjection;
using OSharp.Entity;

namespace JalleLor.Application.Tests
{
    /// <summary>Data permissions (api/Admin/EntityRuleCon, EntityGroupCon, EntityRoleHead) and the EntityRole rows they keep.</summary>
    public class DataPermissionTests : IClassFixture<AppFactory>
    {
        private const string Rule = "api/Admin/EntityRuleCon/", Group = "api/Admin/EntityGroupCon/", Head = "api/Admin/EntityRoleHead/";
        private const string E1 = "11111111-1111-1111-1111-111111111111", E2 = "22222222-2222-2222-2222-222222222222";
        private readonly AppFactory _app;
        private readonly HttpClient _client;

        public DataPermissionTests(AppFactory app)
        {
            _app = app;
            _client = app.Client();
        }

        private EntityRole[] Roles(string group)
        {
            using IServiceScope scope = _app.Services.CreateScope();
            return scope.ServiceProvider.GetRequiredService<DefaultDbContext>().Set<EntityRole>().Where(r => r.ENTITY_GROUP_CODE == group).ToArray();
        }

        private async Task Setup(string group, string rule)
        {
            await _client.PostJson(Rule + "Create", new[] { new { Id = rule, RULE_DESC = "mine", FILTERGROUPJSON = "{\"Rules\":[{\"Field\":\"CreatedId\",\"Value\":1}]}" } });
            await _client.PostJson(Group + "Create", new[] { new { Id = group, GROUP_DESC = "materials", GROUP_CAPTION = "M" } });
            Assert.Equal(200, (int)(await _client.PostJson(Group + "SaveConline", new { GROUP_CODE = group, GROUP_DESC = "materials", ENTITYID = E1 + "," + E2 }))["Type"]);
        }

        [Fact]
        public async Task Assigning_a_rule_to_roles_writes_their_entity_roles()
        {
            await Setup("G1", "R1");
            Assert.Equal(2, (int)(await _client.PostJson(Group + "ReadConline?group_code=G1", null))["Total"]);
            Assert.Equal(200, (int)(await _client.PostJson(Head + "Create", new[] { new { ROLEID = 1, RULE_CODE = "R1", GROUP_CODE = "G1" }, new { ROLEID = 2, RULE_CODE = "R1", GROUP_CODE = "G1" } }))["Type"]);
            EntityRole[] roles = Roles("G1");
            Assert.Equal(12, roles.Length);
            Assert.All(roles, r => Assert.Contains("CreatedId", r.FilterGroupJson));
            Assert.Equal(2, (int)(await _client.PostJson(Head + "Read", new { }))["Total"]);

            string head = (string)(await _client.PostJson(Head + "Read", new { }))["Rows"][1]["Id"];
            await _client.PostJson(Head + "Update", new[] { new { Id = head, ROLEID = 3, RULE_CODE = "R1", GROUP_CODE = "G1" } });
            Assert.Equal(new[] { 1, 3 }, Roles("G1").Select(r => r.RoleId).Distinct().OrderBy(i => i));
            await _client.PostJson(Head + "Delete", new[] { head });
            Assert.Equal(6, Roles("G1").Length);
        }

        [Fact]
        public async Task Rules_and_groups_in_use_are_not_deleted_and_changes_rebuild_the_roles()
        {
            await Setup("G2", "R2");
            await _client.PostJson(Head + "Create", new[] { new { ROLEID = 5, RULE_CODE = "R2", GROUP_CODE = "G2" } });
            JToken duplicate = await _client.PostJson(Head + "Create", new[] { new { ROLEID = 5, RULE_CODE = "R2", GROUP_CODE = "G2" } });
            Assert.Equal(500, (int)duplicate["Type"]);

            await _client.PostJson(Rule + "Create", new[] { new { Id = "R-none", RULE_DESC = "no filter" } });
            Assert.Equal(200, (int)(await _client.PostJson(Head + "Create", new[] { new { ROLEID = 6, RULE_CODE = "R-none", GROUP_CODE = "G2" } }))["Type"]);
            Assert.DoesNotContain(Roles("G2"), r => r.RoleId == 6);

            Assert.Equal("数据权限表存在规则为mine的记录，不能删除！", (string)(await _client.PostJson(Rule + "Delete", new[] { "R2" }))["Content"]);
            Assert.Equal(500, (int)(await _client.PostJson(Group + "Delete", new[] { "G2" }))["Type"]);
            Assert.Equal(2, (int)(await _client.PostJson(Group + "ReadConline?group_code=G2", null))["Total"]);

            await _client.PostJson(Rule + "Update", new[] { new { Id = "R2", RULE_DESC = "mine", FILTERGROUPJSON = "{\"Rules\":[{\"Field\":\"Stop_Flag\",\"Value\":0}]}" } });
            Assert.All(Roles("G2"), r => Assert.Contains("Stop_Flag", r.FilterGroupJson));

            await _client.PostJson(Group + "Update", new[] { new { Id = "G2", GROUP_DESC = "equipment", GROUP_CAPTION = "E" } });
            Assert.All((await _client.PostJson(Group + "ReadConline?group_code=G2", null))["Rows"], l => Assert.Equal("equipment", (string)l["GROUP_DESC"]));

            await _client.PostJson(Group + "SaveConline", new { GROUP_CODE = "G2", GROUP_DESC = "equipment", ENTITYID = E1 });
            Assert.Equal(3, Roles("G2").Length);
            JToken bad = await _client.PostJson(Group + "SaveConline", new { GROUP_CODE = "G2", GROUP_DESC = "equipment", ENTITYID = "not-a-guid" });
            Assert.Equal(500, (int)bad["Type"]);
            Assert.Equal(E1, (string)Assert.Single((await _client.PostJson(Group + "ReadConline?group_code=G2", null))["Rows"])["ENTITYID"]);

            await _client.PostJson(Head + "Delete", (await _client.PostJson(Head + "Read", new { FilterGroup = new { Rules = new[] { new { Field = "GROUP_CODE", Value = "G2" } } } }))["Rows"].Select(h => (string)h["Id"]));
            Assert.Equal(200, (int)(await _client.PostJson(Rule + "Delete", new[] { "R2" }))["Type"]);
            Assert.Equal(200, (int)(await _client.PostJson(Group + "Delete", new[] { "G2" }))["Type"]);
            Assert.Equal(0, (int)(await _client.PostJson(Group + "ReadConline?group_code=G2", null))["Total"]);
        }
    }
}
