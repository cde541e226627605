using OSharp.Entity;

namespace JalleLor.Authorization.Entities
{
    /// <summary>A function module granted to a role.</summary>
    public class ModuleRole : IEntity<Guid>
    {
        public Guid Id { get; set; }

        public int ModuleId { get; set; }

        public int RoleId { get; set; }
    }
}
