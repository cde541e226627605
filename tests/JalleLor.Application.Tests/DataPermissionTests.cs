/*
 * Tests data permissions built from three parts: rules that hold a filter as JSON in
 * FILTERGROUPJSON, groups of entity types linked through SaveConline, and heads that tie one role
 * to a rule and a group. After each call, Roles reads the EntityRole rows these parts keep
 * straight from the database. Setup makes a rule that filters on CreatedId equal to 1 and a group
 * linked to the fixed ids E1 and E2. The last test seeds bob's roles directly in the database and
 * checks through the brand API that the rules narrow what bob reads, updates and deletes, while
 * the admin client reads every row.
 */
using JalleLor.Authorization.Entities;
using JalleLor.Materirels.Entities;
using JalleLor.Identity.Entities;
using Microsoft.Extensions.DependencyInjection;
using OSharp.Entity;

namespace JalleLor.Application.Tests
{
    /// <summary>Data permissions (api/Admin/EntityRuleCon, EntityGroupCon, EntityRoleHead), the EntityRole rows they keep, and the rows they let users read, change and delete.</summary>
    public class DataPermissionTests : IClassFixture<AppFactory>
    {
        private const string Rule = "api/Admin/EntityRuleCon/", Group = "api/Admin/EntityGroupCon/", Head = "api/Admin/EntityRoleHead/";
        /// <summary>
        /// Two entity ids that SaveConline links to a group, joined with a comma.
        /// </summary>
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
            // A new scope gives a fresh DbContext, so each call sees what the API has saved by
            // then. The scope is disposed on return.
            return scope.ServiceProvider.GetRequiredService<DefaultDbContext>().Set<EntityRole>().Where(r => r.ENTITY_GROUP_CODE == group).ToArray();
        }

        private async Task Setup(string group, string rule)
        {
            // The filter is kept as a JSON string and copied into the FilterGroupJson of each
            // EntityRole row written for the rule.
            await _client.PostJson(Rule + "Create", new[] { new { Id = rule, RULE_DESC = "mine", FILTERGROUPJSON = "{\"Rules\":[{\"Field\":\"CreatedId\",\"Value\":1}]}" } });
            await _client.PostJson(Group + "Create", new[] { new { Id = group, GROUP_DESC = "materials", GROUP_CAPTION = "M" } });
            // SaveConline sets the group's links to the ids in the comma-separated ENTITYID; here
            // there are two.
            Assert.Equal(200, (int)(await _client.PostJson(Group + "SaveConline", new { GROUP_CODE = group, GROUP_DESC = "materials", ENTITYID = E1 + "," + E2 }))["Type"]);
        }

        [Fact]
        public async Task Assigning_a_rule_to_roles_writes_their_entity_roles()
        {
            await Setup("G1", "R1");
            // ReadConline counts one link per entity, so 2.
            Assert.Equal(2, (int)(await _client.PostJson(Group + "ReadConline?group_code=G1", null))["Total"]);
            // Each head writes three EntityRole rows per linked entity: 2 roles × 2 entities × 3 =
            // 12.
            Assert.Equal(200, (int)(await _client.PostJson(Head + "Create", new[] { new { ROLEID = 1, RULE_CODE = "R1", GROUP_CODE = "G1" }, new { ROLEID = 2, RULE_CODE = "R1", GROUP_CODE = "G1" } }))["Type"]);
            EntityRole[] roles = Roles("G1");
            Assert.Equal(12, roles.Length);
            Assert.All(roles, r => Assert.Contains("CreatedId", r.FilterGroupJson));
            Assert.Equal(2, (int)(await _client.PostJson(Head + "Read", new { }))["Total"]);

            // After the second head read is moved to role 3, the role ids left are 1 and 3, so
            // that head held role 2 and its rows are rewritten.
            string head = (string)(await _client.PostJson(Head + "Read", new { }))["Rows"][1]["Id"];
            await _client.PostJson(Head + "Update", new[] { new { Id = head, ROLEID = 3, RULE_CODE = "R1", GROUP_CODE = "G1" } });
            Assert.Equal(new[] { 1, 3 }, Roles("G1").Select(r => r.RoleId).Distinct().OrderBy(i => i));
            // Deleting that head removes its rows and leaves the other role's 2 entities × 3 = 6.
            await _client.PostJson(Head + "Delete", new[] { head });
            Assert.Equal(6, Roles("G1").Length);
        }

        [Fact]
        public async Task Rules_and_groups_in_use_are_not_deleted_and_changes_rebuild_the_roles()
        {
            await Setup("G2", "R2");
            await _client.PostJson(Head + "Create", new[] { new { ROLEID = 5, RULE_CODE = "R2", GROUP_CODE = "G2" } });
            // A second head with the same role, rule and group is refused with Type 500.
            JToken duplicate = await _client.PostJson(Head + "Create", new[] { new { ROLEID = 5, RULE_CODE = "R2", GROUP_CODE = "G2" } });
            Assert.Equal(500, (int)duplicate["Type"]);

            // A rule with no filter can still head a role, but it writes no EntityRole rows for
            // that role.
            await _client.PostJson(Rule + "Create", new[] { new { Id = "R-none", RULE_DESC = "no filter" } });
            Assert.Equal(200, (int)(await _client.PostJson(Head + "Create", new[] { new { ROLEID = 6, RULE_CODE = "R-none", GROUP_CODE = "G2" } }))["Type"]);
            Assert.DoesNotContain(Roles("G2"), r => r.RoleId == 6);

            // A rule used by a head cannot be deleted, and the message names the rule by its
            // description, mine.
            Assert.Equal("数据权限表存在规则为mine的记录，不能删除！", (string)(await _client.PostJson(Rule + "Delete", new[] { "R2" }))["Content"]);
            // The group is in use as well, so its delete fails and its two links stay.
            Assert.Equal(500, (int)(await _client.PostJson(Group + "Delete", new[] { "G2" }))["Type"]);
            Assert.Equal(2, (int)(await _client.PostJson(Group + "ReadConline?group_code=G2", null))["Total"]);

            // Changing the rule's filter rewrites the FilterGroupJson of the EntityRole rows
            // already written.
            await _client.PostJson(Rule + "Update", new[] { new { Id = "R2", RULE_DESC = "mine", FILTERGROUPJSON = "{\"Rules\":[{\"Field\":\"Stop_Flag\",\"Value\":0}]}" } });
            Assert.All(Roles("G2"), r => Assert.Contains("Stop_Flag", r.FilterGroupJson));

            // A new group description is copied to every link row of the group.
            await _client.PostJson(Group + "Update", new[] { new { Id = "G2", GROUP_DESC = "equipment", GROUP_CAPTION = "E" } });
            Assert.All((await _client.PostJson(Group + "ReadConline?group_code=G2", null))["Rows"], l => Assert.Equal("equipment", (string)l["GROUP_DESC"]));

            // Cutting the links down to E1 leaves role 5's rows for a single entity: 1 × 3 = 3.
            await _client.PostJson(Group + "SaveConline", new { GROUP_CODE = "G2", GROUP_DESC = "equipment", ENTITYID = E1 });
            Assert.Equal(3, Roles("G2").Length);
            // An id that is not a GUID fails the save and leaves the previous link, E1, in place.
            JToken bad = await _client.PostJson(Group + "SaveConline", new { GROUP_CODE = "G2", GROUP_DESC = "equipment", ENTITYID = "not-a-guid" });
            Assert.Equal(500, (int)bad["Type"]);
            Assert.Equal(E1, (string)Assert.Single((await _client.PostJson(Group + "ReadConline?group_code=G2", null))["Rows"])["ENTITYID"]);
            // An empty ENTITYID is accepted and leaves the group with no EntityRole rows.
            Assert.Equal(200, (int)(await _client.PostJson(Group + "SaveConline", new { GROUP_CODE = "G2", GROUP_DESC = "equipment", ENTITYID = "" }))["Type"]);
            Assert.Empty(Roles("G2"));

            // Once the group's heads are deleted, the rule and the group can be deleted, and the
            // group's links go with it.
            await _client.PostJson(Head + "Delete", (await _client.PostJson(Head + "Read", new { FilterGroup = new { Rules = new[] { new { Field = "GROUP_CODE", Value = "G2" } } } }))["Rows"].Select(h => (string)h["Id"]));
            Assert.Equal(200, (int)(await _client.PostJson(Rule + "Delete", new[] { "R2" }))["Type"]);
            Assert.Equal(200, (int)(await _client.PostJson(Group + "Delete", new[] { "G2" }))["Type"]);
            Assert.Equal(0, (int)(await _client.PostJson(Group + "ReadConline?group_code=G2", null))["Total"]);
        }

        [Fact]
        public async Task A_role_rule_limits_what_its_users_read_change_and_delete()
        {
            const string brand = "api/BaseModel/MaterielBrand/";
            string entityId;
            using (IServiceScope scope = _app.Services.CreateScope())
            {
                DefaultDbContext db = scope.ServiceProvider.GetRequiredService<DefaultDbContext>();
                // The brand entity's EntityInfo id is found by HT_BASE_BRAND's full type name, so
                // the group covers the rows served by MaterielBrand.
                entityId = db.Set<EntityInfo>().Single(e => e.TypeName == typeof(HT_BASE_BRAND).FullName).Id.ToString();
                // Bob gets roles 2 and 3 through UserRole rows written directly. They are saved
                // before the scope ends, ahead of any HTTP call.
                db.AddRange(new[] { 2, 3 }.Select(role => new UserRole { Id = Guid.NewGuid(), UserId = _app.User("bob").Id, RoleId = role }));
                db.SaveChanges();
            }
            // R3 keeps rows whose CreatedId is 1. Bob reading b-admin but not b-bob below shows
            // that the admin client's rows carry that id.
            await _client.PostJson(Rule + "Create", new[] { new { Id = "R3", RULE_DESC = "admin's", FILTERGROUPJSON = "{\"Rules\":[{\"Field\":\"CreatedId\",\"Value\":1}]}" } });
            await _client.PostJson(Group + "Create", new[] { new { Id = "G3", GROUP_DESC = "brands" } });
            await _client.PostJson(Group + "SaveConline", new { GROUP_CODE = "G3", GROUP_DESC = "brands", ENTITYID = entityId });
            // The heads get explicit Ids, H3 here, so they can be deleted by name later.
            await _client.PostJson(Head + "Create", new[] { new { Id = "H3", ROLEID = 2, RULE_CODE = "R3", GROUP_CODE = "G3" } });

            HttpClient bob = _app.Client("bob");
            await _client.PostJson(brand + "Create", new[] { new { Id = "b-admin", Memo_Text = "admin's" } });
            await bob.PostJson(brand + "Create", new[] { new { Id = "b-bob", Memo_Text = "bob's" } });
            // Ids are sorted so the asserts do not depend on the order in which Read returns rows.
            async Task<string[]> Brands(HttpClient client) => (await client.PostJson(brand + "Read", new { }))["Rows"].Select(r => (string)r["Id"]).Order().ToArray();
            // Role 2's rule shows bob only b-admin, while the admin client reads both rows.
            Assert.Equal(new[] { "b-admin" }, await Brands(bob));
            Assert.Equal(new[] { "b-admin", "b-bob" }, await Brands(_client));

            // The same rule limits writes. Bob gets Type 500 for updating or deleting his own
            // b-bob, which the filter excludes, and 200 for b-admin, which it lets through.
            Assert.Equal(500, (int)(await bob.PostJson(brand + "Update", new[] { new { Id = "b-bob", Memo_Text = "changed" } }))["Type"]);
            Assert.Equal(500, (int)(await bob.PostJson(brand + "Delete", new[] { "b-bob" }))["Type"]);
            Assert.Equal(200, (int)(await bob.PostJson(brand + "Update", new[] { new { Id = "b-admin", Memo_Text = "by bob" } }))["Type"]);
            // The refused update left b-bob's memo as it was.
            Assert.Equal("bob's", (string)(await _client.PostJson(brand + "Read", new { }))["Rows"].Single(r => (string)r["Id"] == "b-bob")["Memo_Text"]);

            // The rules of bob's two roles let a row through when either does; each removal counts at once.
            await _client.PostJson(Rule + "Create", new[] { new { Id = "R4", RULE_DESC = "bob's", FILTERGROUPJSON = "{\"Rules\":[{\"Field\":\"Memo_Text\",\"Value\":\"bob's\"}]}" } });
            // R4 on role 3 matches b-bob by its memo. b-admin's memo is now "by bob" and does not
            // match, so each head lets one row through.
            await _client.PostJson(Head + "Create", new[] { new { Id = "H4", ROLEID = 3, RULE_CODE = "R4", GROUP_CODE = "G3" } });
            Assert.Equal(new[] { "b-admin", "b-bob" }, await Brands(bob));
            // Without H3 only R4 applies, so bob sees b-bob alone.
            await _client.PostJson(Head + "Delete", new[] { "H3" });
            Assert.Equal(new[] { "b-bob" }, await Brands(bob));
            // With neither head left no rule limits bob, and he reads both rows again.
            await _client.PostJson(Head + "Delete", new[] { "H4" });
            Assert.Equal(new[] { "b-admin", "b-bob" }, await Brands(bob));
        }
    }
}
