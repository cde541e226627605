/*
 * Input and output shapes of a role's data-rule assignment. The input type implements
 * IAUTH_ENTITYROLE_HEAD, as the entity does, so code written against that interface can take
 * either one.
 */
using JalleLor.Admin.Authorization.Entities;
using OSharp.Entity;

namespace JalleLor.Admin.Authorization.Dtos
{
    public class AUTH_ENTITYROLE_HEADInputDto : IInputDto<string>, IAUTH_ENTITYROLE_HEAD
    {
        public string Id { get; set; }

        public int ROLEID { get; set; }

        public string RULE_CODE { get; set; }

        public string GROUP_CODE { get; set; }
    }

    public class AUTH_ENTITYROLE_HEADOutputDto : IOutputDto
    {
        public string Id { get; set; }

        public int ROLEID { get; set; }

        public string RULE_CODE { get; set; }

        public string GROUP_CODE { get; set; }
    }
}
