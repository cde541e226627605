using System.ComponentModel.DataAnnotations.Schema;
using OSharp.Entity;

namespace JalleLor.Identity.Entities
{
    /// <summary>A role held by a user; the business permission queries read it as IDENTITY_USERROLE.</summary>
    [Table("IDENTITY_USERROLE")]
    public class UserRole : IEntity<Guid>, ISoftDeletable
    {
        public Guid Id { get; set; }

        public int UserId { get; set; }

        public int RoleId { get; set; }

        public DateTime? DeletedTime { get; set; }
    }
}
