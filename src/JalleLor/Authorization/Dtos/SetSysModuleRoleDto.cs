namespace JalleLor.Authorization.Dtos
{
    /// <summary>The menu entries (SYS_MODULE ids) that a role may open.</summary>
    public class SetSysModuleRoleDto
    {
        public int RoleId { get; set; }

        public string[] ModuleIds { get; set; } = Array.Empty<string>();
    }
}
