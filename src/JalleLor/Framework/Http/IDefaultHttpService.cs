using System.Text;
using Newtonsoft.Json;

namespace JalleLor.Framework.Http
{
    /// <summary>Calls the program's outside HTTP services with JSON.</summary>
    public interface IDefaultHttpService
    {
        /// <summary>Posts <paramref name="body"/> as JSON (none when null) and reads the JSON answer as <typeparamref name="T"/>.</summary>
        Task<T> Post<T>(string url, object body = null);
    }

    public class DefaultHttpService : IDefaultHttpService
    {
        private readonly HttpClient _client;

        public DefaultHttpService(HttpClient client)
        {
            _client = client;
        }

        public async Task<T> Post<T>(string url, object body = null)
        {
            HttpContent content = body == null ? null : new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            using HttpResponseMessage response = await _client.PostAsync(url, content);
            return JsonConvert.DeserializeObject<T>(await response.Content.ReadAsStringAsync());
        }
    }
}
