namespace JalleLor.Core
{
    /// <summary>The keys of the values that the program keeps in the distributed cache.</summary>
    public static class CacheKey
    {
        /// <summary>The modules (not buttons) that access events are matched against.</summary>
        public const string SysEventModuleKey = "JalleLor:SysEvent:Modules";

        /// <summary>All organisations.</summary>
        public const string OrganizationKey = "JalleLor:BasicManage:Organizations";
    }
}
