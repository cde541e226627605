/*
 * Input and output shapes of a data rule. Id is the rule code, FILTERGROUPJSON holds the condition
 * as a serialized filter group, and RULE_DESC describes it.
 */
using OSharp.Entity;

namespace JalleLor.Admin.Authorization.Dtos
{
    public class AUTH_ENTITY_RULE_CONInputDto : IInputDto<string>
    {
        public string Id { get; set; }

        public string FILTERGROUPJSON { get; set; }

        public string RULE_DESC { get; set; }
    }

    public class AUTH_ENTITY_RULE_CONOutputDto : IOutputDto
    {
        public string Id { get; set; }

        public string FILTERGROUPJSON { get; set; }

        public string RULE_DESC { get; set; }
    }
}
