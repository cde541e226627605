/*
 * A user who signs in. UserStore gives each new user a UserDetail row, and IdentityPack adds one
 * at start to every stored user who has none.
 */
using OSharp.Entity;

namespace JalleLor.Identity.Entities
{
    /// <summary>A user who signs in.</summary>
    public class User : IEntity<int>
    {
        public int Id { get; set; }

        public string UserName { get; set; }

        public string NickName { get; set; }

        /// <summary>系统用户（超级管理员）</summary>
        public bool IsSystem { get; set; }

        public string Email { get; set; }

        /// <summary>头像</summary>
        public string HeadImg { get; set; }

        public UserDetail UserDetail { get; set; }

        /// <summary>所属机构编码</summary>
        public string OrgCode { get; set; }

        /// <summary>所属机构名称</summary>
        public string OrgDesc { get; set; }
    }
}
