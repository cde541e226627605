using OSharp.Entity;

namespace JalleLor.Authorization.Entities
{
    /// <summary>
    /// A function module of the program: the root, an area, a position, a service or one of its
    /// functions. TreePath is the dotted path of codes from the root, e.g. "Root.System.SysModules.SysModule".
    /// </summary>
    public class Module : IEntity<int>
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public string Code { get; set; }

        public string TreePath { get; set; }

        public int? ParentId { get; set; }
    }
}
