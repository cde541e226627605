/*
 * Applies a BusinessAuthCacheRefreshEventData to the distributed cache in three passes. It first
 * writes the type states, then removes grants that are gone, then writes one JSON array for each
 * master, key and type. StateKey and GrantKey are public, so other code can build the same keys.
 */
using Microsoft.Extensions.Caching.Distributed;
using Newtonsoft.Json;
using OSharp.EventBuses;

namespace JalleLor.System.SysPermission
{
    /// <summary>
    /// Keeps the business permission cache: "BusinessAuth:{P_MASTER}:{P_ACCESS}" holds the state of a
    /// type, "BusinessAuth:{P_MASTER}:{P_MASTERKEY}:{P_ACCESS}" the rows granted to a master.
    /// </summary>
    public class BusinessAuthCacheRefreshEventHandler : IEventHandler<BusinessAuthCacheRefreshEventData>
    {
        private readonly IDistributedCache _cache;

        public BusinessAuthCacheRefreshEventHandler(IDistributedCache cache)
        {
            _cache = cache;
        }

        public static string StateKey(string master, string access) => $"BusinessAuth:{master}:{access}";

        public static string GrantKey(string master, object masterKey, string access) => $"BusinessAuth:{master}:{masterKey}:{access}";

        public async Task HandleAsync(BusinessAuthCacheRefreshEventData eventData)
        {
            foreach (BusinessAuthCacheItem item in eventData.BusinessAuthConItems)
            {
                // Convert.ToString turns a null P_MASTERKEY into an empty string rather than
                // throwing.
                await _cache.SetStringAsync(StateKey(item.P_MASTER, item.P_ACCESS), Convert.ToString(item.P_MASTERKEY));
            }
            foreach (BusinessAuthCacheItem item in eventData.RemoveItems)
            {
                // Removals run before sets, so a key that appears in both lists ends up holding
                // the new rows.
                await _cache.RemoveAsync(GrantKey(item.P_MASTER, item.P_MASTERKEY, item.P_ACCESS));
            }
            // Items that share a key merge into one value, which replaces the old entry wholly.
            // For example, three items for ROLE, 5 and X give one array of three rows under
            // BusinessAuth:ROLE:5:X.
            foreach (var grants in eventData.SetItems.GroupBy(i => GrantKey(i.P_MASTER, i.P_MASTERKEY, i.P_ACCESS)))
            {
                var rows = grants.Select(i => new { i.P_ACCESSKEY, i.P_ACCESSVAL });
                await _cache.SetStringAsync(grants.Key, JsonConvert.SerializeObject(rows));
            }
        }
    }
}
