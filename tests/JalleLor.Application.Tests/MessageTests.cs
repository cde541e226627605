/*
 * Tests message types (api/Messages/BaseType) and the per-user message settings
 * (api/Messages/UserCon), including the _ADMIN actions that act on other users. Types() seeds
 * three types only when none exist yet, so every test can call it first, whatever order they run
 * in. A ReadAll answer returns rows in Data and a count in Content. Rows() flattens each row to a
 * sorted "type:user:SMS_FLAG" string for comparison.
 */
using JalleLor.Identity.Entities;
using Microsoft.Extensions.DependencyInjection;
using OSharp.Entity;

namespace JalleLor.Application.Tests
{
    /// <summary>Message types and each user's message settings (api/Messages/...).</summary>
    public class MessageTests : IClassFixture<AppFactory>
    {
        /// <summary>
        /// Route prefixes for the type and setting controllers.
        /// </summary>
        private const string Type = "api/Messages/BaseType/", Con = "api/Messages/UserCon/";
        private readonly AppFactory _app;
        private readonly HttpClient _client;

        public MessageTests(AppFactory app)
        {
            _app = app;
            _client = app.Client();
        }

        private async Task Types()
        {
            // Seeds only when Read reports a Total of 0, so repeated calls do not create duplicate
            // Ids. The "old" type has Stop_Flag 1, which makes it a stopped type.
            if ((int)(await _client.PostJson(Type + "Read", new { }))["Total"] == 0)
            {
                await _client.PostJson(Type + "Create", new object[]
                {
                    new { Id = "order", TYPE_DESC = "订单提醒", SMS_FLAG = 1, APP_FLAG = 1 },
                    new { Id = "alarm", TYPE_DESC = "设备报警", SMS_FLAG = 0, APP_FLAG = 1 },
                    new { Id = "old", TYPE_DESC = "旧提醒", Stop_Flag = 1 }
                });
            }
        }

        /// <summary>
        /// Wraps the rules in a FilterGroup, giving a whole request body.
        /// </summary>
        private static object Rules(params object[] rules) => new { FilterGroup = new { Rules = rules } };

        /// <summary>Each row of a ReadAll answer as "type:user:SMS_FLAG".</summary>
        private static string[] Rows(JToken result) => result["Data"].Select(r => $"{r["Id"]}:{r["USERID"]}:{r["SMS_FLAG"]}").OrderBy(r => r).ToArray();

        [Fact]
        public async Task Message_types_are_created_read_updated_and_deleted()
        {
            await Types();
            // Of the three seeded descriptions, only the alarm type's contains the searched text.
            JToken page = await _client.PostJson(Type + "Read", Rules(new { Field = "TYPE_DESC", Value = "报警", Operate = "Contains" }));
            Assert.Equal("alarm", (string)Assert.Single(page["Rows"])["Id"]);

            await _client.PostJson(Type + "Create", new[] { new { Id = "tmp", TYPE_DESC = "临时" } });
            Assert.Equal(200, (int)(await _client.PostJson(Type + "Update", new[] { new { Id = "tmp", TYPE_DESC = "临时2" } }))["Type"]);
            Assert.Equal(200, (int)(await _client.PostJson(Type + "Delete", new[] { "tmp" }))["Type"]);
            // A Total of 0 for Id tmp confirms the Delete took effect.
            Assert.Equal(0, (int)(await _client.PostJson(Type + "Read", Rules(new { Field = "Id", Value = "tmp" })))["Total"]);
            // Read is for signed-in users only.
            Assert.Equal(401, (int)(await _app.Client(null).PostAsync(Type + "Read", null)).StatusCode);
        }

        [Fact]
        public async Task A_user_sets_and_reads_own_settings_for_every_active_type()
        {
            await Types();
            // USERID sent is replaced by the caller's own; the set replaces the earlier one.
            await _client.PostJson(Con + "Create", new[] { new { TYPE_CODE = "alarm", USERID = 77, SMS_FLAG = 1 } });
            // This second set names only the order type, so the alarm setting from the call above
            // is replaced.
            await _client.PostJson(Con + "Create", new[] { new { TYPE_CODE = "order", USERID = 77, SMS_FLAG = 0 } });

            JToken all = await _client.PostJson(Con + "ReadAll", new { });
            // The stopped type is left out; a type without a setting still has its row.
            Assert.Equal("2", (string)all["Content"]);
            // In "alarm:1:", 1 is the caller's id rather than the 77 sent, and the flag is empty
            // because the alarm setting was replaced.
            Assert.Equal(new[] { "alarm:1:", "order:1:0" }, Rows(all));
            // Each row carries the nickname of the user the settings belong to.
            Assert.Equal("管理员", (string)all["Data"][0]["NickName"]);
            // SMS_ENABLE_FLAG 1 matches the order type's own SMS_FLAG of 1, while the row's
            // SMS_FLAG holds the user's 0.
            Assert.Equal(1, (int)all["Data"].First(r => (string)r["Id"] == "order")["SMS_ENABLE_FLAG"]);

            // The filter works on type columns, and only the alarm type passes it.
            JToken filtered = await _client.PostJson(Con + "ReadAll", Rules(new { Field = "TYPE_DESC", Value = "报警" }));
            Assert.Equal(new[] { "alarm:1:" }, Rows(filtered));
        }

        [Fact]
        public async Task The_admin_replaces_and_reads_the_settings_of_other_users()
        {
            await Types();
            // User 40 is inserted straight into the repository and committed in its own scope, so
            // the later HTTP calls can find that user.
            using (IServiceScope scope = _app.Services.CreateScope())
            {
                IRepository<User, int> users = scope.ServiceProvider.GetRequiredService<IRepository<User, int>>();
                users.Insert(new User { Id = 40, UserName = "msg-user", NickName = "张三" });
                users.UnitOfWork.Commit();
            }
            // Gives user 40 a setting for both active types.
            await _client.PostJson(Con + "Create_ADMIN", new[] { new { TYPE_CODE = "alarm", USERID = 40, SMS_FLAG = 1 }, new { TYPE_CODE = "order", USERID = 40, SMS_FLAG = 1 } });

            // One bad USERID refuses the whole batch before anything is deleted.
            JToken bad = await _client.PostJson(Con + "Create_ADMIN", new[] { new { TYPE_CODE = "order", USERID = 40, SMS_FLAG = 0 }, new { TYPE_CODE = "alarm", USERID = 0, SMS_FLAG = 0 } });
            // The message names the type code of the entry with the bad USERID.
            Assert.Equal("类型为alarm的消息用户信息错误", (string)bad["Content"]);

            // Sends only the order setting. The empty alarm flag read back below shows that every
            // earlier setting of user 40 was replaced.
            JToken replaced = await _client.PostJson(Con + "Create_ADMIN", new[] { new { TYPE_CODE = "order", USERID = 40, SMS_FLAG = 0 } });
            Assert.Equal("1个信息更新成功", (string)replaced["Content"]);
            // Here the Id rule selects the user whose settings are read, not a type.
            JToken user = await _client.PostJson(Con + "ReadAll_ADMIN", Rules(new { Field = "Id", Value = 40 }));
            Assert.Equal(new[] { "alarm:40:", "order:40:0" }, Rows(user));
            Assert.Equal("张三", (string)user["Data"][0]["NickName"]);

            // Without an Id rule it reads the system user (admin).
            JToken system = await _client.PostJson(Con + "ReadAll_ADMIN", new { });
            // With no filter, every row belongs to user 1.
            Assert.All(system["Data"], r => Assert.Equal(1, (int)r["USERID"]));
        }
    }
}
