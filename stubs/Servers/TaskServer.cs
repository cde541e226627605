// Stand-in for the outside task scheduler (cannot be had here), under /task/. Callers add jobs
// (TaskBackGround/AddJob: taskName, groupName, the url it POSTs to, intervalSecond; 0 runs it only
// when asked), run one at once (TaskBackGround/RunJob), and read the jobs (TaskBackGround/GetJobs)
// and each job's run log, newest first, 10 a page (TaskBackGround/GetRunLog).
using System.Collections.Concurrent;

public static class TaskServer
{
    private record Job(string taskName, string groupName, string url, int intervalSecond)
    {
        public List<RunLog> Logs { get; } = new List<RunLog>();

        public Timer Timer { get; set; }
    }

    private record RunLog(DateTime beginDate, DateTime endDate, string msg);

    private static readonly ConcurrentDictionary<(string, string), Job> Jobs = new();
    private static readonly HttpClient Client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

    public static void Map(WebApplication app)
    {
        app.MapPost("/task/TaskBackGround/AddJob", (Job job) =>
        {
            if (string.IsNullOrWhiteSpace(job.taskName) || !Uri.TryCreate(job.url, UriKind.Absolute, out _))
            {
                return Results.BadRequest("任务需要 taskName 和绝对地址 url");
            }
            Job added = Jobs.AddOrUpdate((job.taskName, job.groupName ?? ""), job, (_, old) => { old.Timer?.Dispose(); return job; });
            if (job.intervalSecond > 0)
            {
                added.Timer = new Timer(_ => Run(added).Wait(), null, TimeSpan.FromSeconds(job.intervalSecond), TimeSpan.FromSeconds(job.intervalSecond));
            }
            return Results.Ok(new { added.taskName, added.groupName });
        });
        app.MapPost("/task/TaskBackGround/RunJob", async (string taskName, string groupName) =>
            Jobs.TryGetValue((taskName, groupName ?? ""), out Job job) ? Results.Ok(await Run(job)) : Results.NotFound($"任务“{taskName}”不存在"));
        app.MapGet("/task/TaskBackGround/GetJobs", () => Jobs.Values.OrderBy(j => j.groupName).ThenBy(j => j.taskName).Select(j =>
        {
            lock (j.Logs)
            {
                RunLog last = j.Logs.LastOrDefault();
                return new { j.taskName, j.groupName, j.url, j.intervalSecond, runCount = j.Logs.Count, lastRunTime = last?.beginDate, lastMsg = last?.msg };
            }
        }));
        app.MapPost("/task/TaskBackGround/GetRunLog", (string taskName, string groupName, int page) =>
        {
            if (!Jobs.TryGetValue((taskName ?? "", groupName ?? ""), out Job job))
            {
                return Results.Ok(Array.Empty<RunLog>());
            }
            lock (job.Logs)
            {
                return Results.Ok(job.Logs.AsEnumerable().Reverse().Skip((Math.Max(page, 1) - 1) * 10).Take(10).ToArray());
            }
        });
    }

    /// <summary>POSTs to the job's url and logs when it ran and what came back.</summary>
    private static async Task<RunLog> Run(Job job)
    {
        DateTime begin = DateTime.Now;
        string msg;
        try
        {
            using HttpResponseMessage response = await Client.PostAsync(job.url, null);
            string text = await response.Content.ReadAsStringAsync();
            msg = $"{(response.IsSuccessStatusCode ? "执行成功" : "执行失败")}({(int)response.StatusCode}):{text}";
        }
        catch (Exception ex)
        {
            msg = "执行失败:" + ex.Message;
        }
        var log = new RunLog(begin, DateTime.Now, msg);
        lock (job.Logs)
        {
            job.Logs.Add(log);
        }
        return log;
    }
}
