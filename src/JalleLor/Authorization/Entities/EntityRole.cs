using OSharp.Authorization;
using OSharp.Entity;

namespace JalleLor.Authorization.Entities
{
    /// <summary>A data permission: a role may do an operation on the rows of an entity that its filter group selects.</summary>
    public class EntityRole : IEntity<Guid>
    {
        public Guid Id { get; set; }

        public int RoleId { get; set; }

        public Guid EntityId { get; set; }

        public DataAuthOperation Operation { get; set; }

        public string FilterGroupJson { get; set; }

        public string ENTITY_GROUP_CODE { get; set; }

        public string ENTITY_RULE_CODE { get; set; }

        public string MODULE_CODE { get; set; }
    }
}
