// Stand-in for the OSharp library (not served here): the distributed-cache helper that reads a
// value, or makes it and keeps it as JSON.
using Microsoft.Extensions.Caching.Distributed;
using Newtonsoft.Json;

namespace OSharp.Caching
{
    public static class DistributedCacheExtensions
    {
        /// <summary>The cached value of <paramref name="key"/>; when there is none, the value of <paramref name="getFunc"/>, kept under the key.</summary>
        public static T Get<T>(this IDistributedCache cache, string key, Func<T> getFunc, DistributedCacheEntryOptions options)
        {
            string json = cache.GetString(key);
            if (json != null)
            {
                return JsonConvert.DeserializeObject<T>(json);
            }
            T value = getFunc();
            if (value != null)
            {
                cache.SetString(key, JsonConvert.SerializeObject(value), options);
            }
            return value;
        }
    }
}
