/*
 * Stored entity group whose string Id is the group code, with a description and caption.
 */
using OSharp.Entity;

namespace JalleLor.Admin.Authorization.Entities
{
    /// <summary>实体分组：分组编号为主键</summary>
    public class AUTH_ENTITY_GROUP_CON : IEntity<string>
    {
        public string Id { get; set; }

        public string GROUP_DESC { get; set; }

        public string GROUP_CAPTION { get; set; }
    }
}
