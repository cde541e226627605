/*
 * Stored data rule with a string code as key, filter-group JSON as the condition, and a
 * description.
 */
using OSharp.Entity;

namespace JalleLor.Admin.Authorization.Entities
{
    /// <summary>数据规则：规则编号为主键，条件为筛选组JSON</summary>
    public class AUTH_ENTITY_RULE_CON : IEntity<string>
    {
        public string Id { get; set; }

        public string FILTERGROUPJSON { get; set; }

        public string RULE_DESC { get; set; }
    }
}
