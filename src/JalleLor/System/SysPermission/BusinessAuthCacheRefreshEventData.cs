using OSharp.Authorization;

namespace JalleLor.System.SysPermission
{
    /// <summary>
    /// One entry of the business permission cache: for P_MASTER "BusinessAuthState" or
    /// "BusinessAuthApplyAll" the state of a permission type (P_ACCESS) held in P_MASTERKEY; otherwise
    /// a row (P_ACCESSKEY, P_ACCESSVAL) granted to a master (e.g. "ROLE" and a role id) for a type.
    /// </summary>
    public class BusinessAuthCacheItem
    {
        public string P_MASTER { get; set; }

        public object P_MASTERKEY { get; set; }

        public string P_ACCESS { get; set; }

        public string P_ACCESSKEY { get; set; }

        public string P_ACCESSVAL { get; set; }

        public BusinessAuthOperation Operation { get; set; }
    }

    /// <summary>The changes of the business permission cache after a permission setting is saved.</summary>
    public class BusinessAuthCacheRefreshEventData
    {
        /// <summary>States of permission types.</summary>
        public List<BusinessAuthCacheItem> BusinessAuthConItems { get; } = new List<BusinessAuthCacheItem>();

        /// <summary>Rows granted; together the new grants of their master, key and type.</summary>
        public List<BusinessAuthCacheItem> SetItems { get; } = new List<BusinessAuthCacheItem>();

        /// <summary>Masters, keys and types whose grants are gone.</summary>
        public List<BusinessAuthCacheItem> RemoveItems { get; } = new List<BusinessAuthCacheItem>();

        public bool HasData() => BusinessAuthConItems.Count > 0 || SetItems.Count > 0 || RemoveItems.Count > 0;
    }
}
