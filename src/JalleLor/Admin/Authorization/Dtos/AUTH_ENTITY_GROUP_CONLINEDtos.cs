/*
 * Input and output shapes of one entity within a group. Each line repeats the group's code,
 * description and caption next to ENTITYID, so the group's text travels with every line.
 */
using OSharp.Entity;

namespace JalleLor.Admin.Authorization.Dtos
{
    public class AUTH_ENTITY_GROUP_CONLINEInputDto : IInputDto<string>
    {
        public string Id { get; set; }

        public string GROUP_CODE { get; set; }

        public string GROUP_DESC { get; set; }

        public string GROUP_CAPTION { get; set; }

        public string ENTITYID { get; set; }
    }

    public class AUTH_ENTITY_GROUP_CONLINEOutputDto : IOutputDto
    {
        public string Id { get; set; }

        public string GROUP_CODE { get; set; }

        public string GROUP_DESC { get; set; }

        public string GROUP_CAPTION { get; set; }

        public string ENTITYID { get; set; }
    }
}
