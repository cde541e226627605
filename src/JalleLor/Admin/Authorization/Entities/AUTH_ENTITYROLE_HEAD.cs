/*
 * Stored row that links an integer role id to a rule code and a group code under its own string
 * Id.
 */
using OSharp.Entity;

namespace JalleLor.Admin.Authorization.Entities
{
    /// <summary>数据规则分配：角色按规则访问分组中的实体</summary>
    public class AUTH_ENTITYROLE_HEAD : IEntity<string>, IAUTH_ENTITYROLE_HEAD
    {
        public string Id { get; set; }

        public int ROLEID { get; set; }

        public string RULE_CODE { get; set; }

        public string GROUP_CODE { get; set; }
    }
}
