using System.Net.Http.Headers;
using System.Text;
using Newtonsoft.Json;
using OSharp.Core.Packs;

namespace JalleLor.Framework.Http
{
    /// <summary>Calls the program's outside HTTP services and reads their JSON answers.</summary>
    public interface IDefaultHttpService
    {
        /// <summary>GETs <paramref name="url"/>; with <paramref name="withToken"/> the caller's Authorization header goes along.</summary>
        Task<T> Get<T>(string url, bool withToken = false);

        /// <summary>POSTs <paramref name="body"/> as JSON to <paramref name="url"/>; with <paramref name="withToken"/> the caller's Authorization header goes along.</summary>
        Task<T> Post<T>(string url, object body = null, bool withToken = false);
    }

    public class DefaultHttpService : IDefaultHttpService
    {
        private readonly HttpClient _client;
        private readonly IHttpContextAccessor _httpContextAccessor;

        public DefaultHttpService(HttpClient client, IHttpContextAccessor httpContextAccessor)
        {
            _client = client;
            _httpContextAccessor = httpContextAccessor;
        }

        public Task<T> Get<T>(string url, bool withToken = false) => Send<T>(new HttpRequestMessage(HttpMethod.Get, url), withToken);

        public Task<T> Post<T>(string url, object body = null, bool withToken = false)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, url)
            {
                Content = new StringContent(body == null ? "" : JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json")
            };
            return Send<T>(request, withToken);
        }

        /// <summary>Sends the request; an answer that is not a success throws, a text answer is returned as it is when T is string.</summary>
        private async Task<T> Send<T>(HttpRequestMessage request, bool withToken)
        {
            string token = _httpContextAccessor.HttpContext?.Request.Headers.Authorization;
            if (withToken && !string.IsNullOrEmpty(token))
            {
                request.Headers.Authorization = AuthenticationHeaderValue.Parse(token);
            }
            using HttpResponseMessage response = await _client.SendAsync(request);
            string text = await response.Content.ReadAsStringAsync();
            if (!response.IsSuccessStatusCode)
            {
                throw new HttpRequestException($"{(int)response.StatusCode} {response.ReasonPhrase}: {text}", null, response.StatusCode);
            }
            return typeof(T) == typeof(string) ? (T)(object)text : JsonConvert.DeserializeObject<T>(text);
        }
    }

    public class DefaultHttpPack : OsharpPack
    {
        public override IServiceCollection AddServices(IServiceCollection services)
        {
            services.AddHttpClient<IDefaultHttpService, DefaultHttpService>();
            return services;
        }
    }
}
