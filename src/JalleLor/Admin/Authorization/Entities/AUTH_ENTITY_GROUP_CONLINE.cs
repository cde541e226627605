/*
 * Stored membership of one entity in a group, which copies the group's description and caption
 * beside ENTITYID.
 */
using OSharp.Entity;

namespace JalleLor.Admin.Authorization.Entities
{
    /// <summary>实体分组明细：分组中的一个实体</summary>
    public class AUTH_ENTITY_GROUP_CONLINE : IEntity<string>
    {
        public string Id { get; set; }

        public string GROUP_CODE { get; set; }

        public string GROUP_DESC { get; set; }

        public string GROUP_CAPTION { get; set; }

        public string ENTITYID { get; set; }
    }
}
