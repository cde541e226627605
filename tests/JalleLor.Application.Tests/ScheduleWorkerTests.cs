/*
 * Checks the background worker that turns due schedule reminders into messages. FastWorkerApp sets
 * the poll interval setting to one second, and the test writes schedule rows straight into the
 * database. It then waits for the first message in the MessageDelivery record, waits several
 * seconds more, and checks that only due rows were sent, each at most once.
 */
using JalleLor.Framework.Message.Events;
using JalleLor.Stubs.Messages;
using JalleLor.Workplace.Entities;
using Microsoft.Extensions.DependencyInjection;
using OSharp.Entity;

namespace JalleLor.Application.Tests
{
    /// <summary>The schedule worker, polling every second.</summary>
    public class ScheduleWorkerTests : IClassFixture<ScheduleWorkerTests.FastWorkerApp>
    {
        public class FastWorkerApp : AppFactory
        {
            /// <summary>
            /// ExecuteSecond 1 makes the worker poll every second, so the test finishes within
            /// seconds.
            /// </summary>
            protected override IDictionary<string, string> Settings => new Dictionary<string, string> { ["JalleLor:UserSchedule:ExecuteSecond"] = "1" };
        }

        private readonly FastWorkerApp _app;

        public ScheduleWorkerTests(FastWorkerApp app)
        {
            _app = app;
        }

        [Fact]
        public async Task Due_reminders_are_published_once_and_others_are_not()
        {
            MessageDelivery delivery = _app.Services.GetRequiredService<MessageDelivery>();
            using (IServiceScope scope = _app.Services.CreateScope())
            {
                // Range(4, 12) gives i from 4 to 15, so start dates lie 15 minutes plus 2 to 7.5
                // seconds ahead; with a 15min reminder each row falls due between 2 and 7.5
                // seconds after saving.
                var context = scope.ServiceProvider.GetRequiredService<DefaultDbContext>();
                // A poll that runs late can miss an entry (its window is as wide as the interval), so
                // the due entries are spread over several seconds.
                context.AddRange(Enumerable.Range(4, 12).Select(i => new HT_SMART_USER_SCHEDULE_CON
                {
                    Id = "due" + i, TITLE = "meeting", U_CNAME = "admin", REMIND_FLAG = true, REMIND_MODE = "15min",
                    START_DATE = DateTime.Now.AddMinutes(15).AddSeconds(i / 2.0), CreatedId = 1
                }));
                // Neither extra row should be sent: "done" is marked finished, and "later" starts
                // in two hours with a one-hour reminder, so it is not due for about an hour.
                context.AddRange(
                    new HT_SMART_USER_SCHEDULE_CON { Id = "done", TITLE = "done", REMIND_FLAG = true, FINISH_FLAG = true, START_DATE = DateTime.Now.AddSeconds(2) },
                    new HT_SMART_USER_SCHEDULE_CON { Id = "later", TITLE = "later", REMIND_FLAG = true, REMIND_MODE = "1h", START_DATE = DateTime.Now.AddHours(2) });
                context.SaveChanges();
            }

            MessageQueueEventData message = null;
            // Polls for up to ten seconds, 100 rounds of 100 ms, until the first message shows up.
            for (int i = 0; i < 100 && message == null; i++)
            {
                await Task.Delay(100);
                message = delivery.Delivered.OfType<MessageQueueEventData>().FirstOrDefault();
            }
            Assert.NotNull(message);
            // Only the due rows have CreatedId 1, so the message is addressed to that user.
            Assert.Equal(1, message.MessageUserId);
            Assert.Contains("meeting", message.Message);

            // Nine more seconds cover the remaining due times and several further polls, so a row
            // sent twice would show up as a repeated ForeignId.
            await Task.Delay(9000);
            string[] sent = delivery.Delivered.OfType<MessageQueueEventData>().Select(m => m.ForeignId).ToArray();
            // ForeignId holds the schedule row's Id; every id starting with "due" means neither
            // "done" nor "later" was sent.
            Assert.All(sent, id => Assert.StartsWith("due", id));
            Assert.Equal(sent.Length, sent.Distinct().Count());
        }
    }
}
