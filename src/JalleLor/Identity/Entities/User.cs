using OSharp.Entity;

namespace JalleLor.Identity.Entities
{
    /// <summary>A user who signs in.</summary>
    public class User : IEntity<int>
    {
        public int Id { get; set; }

        public string UserName { get; set; }

        public string NickName { get; set; }

        public string Email { get; set; }

        /// <summary>头像</summary>
        public string HeadImg { get; set; }

        public UserDetail UserDetail { get; set; }
    }
}
