/*
 * Input for one data permission. CreateEntityRoles copies each field to an EntityRole, turns
 * FilterGroup into JSON, and treats RoleId, EntityId and Operation together as the duplicate key.
 */
using OSharp.Authorization;
using OSharp.Filter;

namespace JalleLor.Authorization.Dtos
{
    public class EntityRoleInputDto
    {
        public int RoleId { get; set; }

        public Guid EntityId { get; set; }

        public DataAuthOperation Operation { get; set; }

        public FilterGroup FilterGroup { get; set; }

        public string ENTITY_GROUP_CODE { get; set; }

        public string ENTITY_RULE_CODE { get; set; }

        public string MODULE_CODE { get; set; }
    }
}
