using OSharp.Entity;

namespace JalleLor.Identity.Entities
{
    /// <summary>The details of a user, one row per user.</summary>
    public class UserDetail : IEntity<int>
    {
        public int Id { get; set; }

        public int UserId { get; set; }

        public User User { get; set; }
    }
}
