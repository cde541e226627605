using OSharp.Entity;

namespace JalleLor.Identity.Entities
{
    /// <summary>A role that users hold and that modules are granted to.</summary>
    public class Role : IEntity<int>
    {
        public int Id { get; set; }

        public string Name { get; set; }
    }
}
