using System.Net.Http.Headers;
using System.Text;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Newtonsoft.Json;

// The program keeps process-wide state (its configuration singleton), so the apps of the test
// classes run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace JalleLor.Application.Tests
{
    /// <summary>The program in memory, on a fresh SQLite file.</summary>
    public class AppFactory : WebApplicationFactory<Program>
    {
        private readonly string _dbFile = Path.Combine(Path.GetTempPath(), $"jallelor-test-{Guid.NewGuid():N}.db");

        /// <summary>Settings a test class changes, besides the database.</summary>
        protected virtual IDictionary<string, string> Settings => new Dictionary<string, string>();

        protected override void ConfigureWebHost(IWebHostBuilder builder)
        {
            builder.UseSetting("ConnectionStrings:Default", $"Data Source={_dbFile};Pooling=False");
            foreach (var (key, value) in Settings)
            {
                builder.UseSetting(key, value);
            }
        }

        /// <summary>A client signed in as <paramref name="userName"/>, or anonymous for null.</summary>
        public HttpClient Client(string userName = "admin")
        {
            HttpClient client = CreateClient();
            if (userName != null)
            {
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", userName);
            }
            return client;
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            File.Delete(_dbFile);
        }
    }

    public static class HttpClientExtensions
    {
        /// <summary>Posts <paramref name="body"/> as JSON and reads the answer as JSON.</summary>
        public static async Task<JToken> PostJson(this HttpClient client, string url, object body)
        {
            HttpResponseMessage response = await client.PostAsync(url, new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json"));
            string text = await response.Content.ReadAsStringAsync();
            return text.Length == 0 ? null : JToken.Parse(text);
        }
    }
}
