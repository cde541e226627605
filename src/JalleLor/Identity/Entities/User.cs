using OSharp.Entity;

namespace JalleLor.Identity.Entities
{
    /// <summary>A user who signs in.</summary>
    public class User : IEntity<int>
    {
        public int Id { get; set; }

        public string UserName { get; set; }

        public string NickName { get; set; }
    }
}
