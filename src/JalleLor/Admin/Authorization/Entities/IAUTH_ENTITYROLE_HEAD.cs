namespace JalleLor.Admin.Authorization.Entities
{
    /// <summary>A role given a data rule on the entities of a group.</summary>
    public interface IAUTH_ENTITYROLE_HEAD
    {
        int ROLEID { get; set; }

        string RULE_CODE { get; set; }

        string GROUP_CODE { get; set; }
    }
}
