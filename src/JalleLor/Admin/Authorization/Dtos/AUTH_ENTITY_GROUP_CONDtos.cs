/*
 * Input and output shapes of an entity group. Id carries the group code, which the entity uses as
 * its primary key, beside the group's description and caption.
 */
using OSharp.Entity;

namespace JalleLor.Admin.Authorization.Dtos
{
    public class AUTH_ENTITY_GROUP_CONInputDto : IInputDto<string>
    {
        public string Id { get; set; }

        public string GROUP_DESC { get; set; }

        public string GROUP_CAPTION { get; set; }
    }

    public class AUTH_ENTITY_GROUP_CONOutputDto : IOutputDto
    {
        public string Id { get; set; }

        public string GROUP_DESC { get; set; }

        public string GROUP_CAPTION { get; set; }
    }
}
