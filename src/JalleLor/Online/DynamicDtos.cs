using Newtonsoft.Json.Linq;
using OSharp.Filter;

namespace JalleLor.Online
{
    /// <summary>A paged query of an online form's or report's SQL, with the values of its SQL parameters.</summary>
    public class DynamicQueryDto : PageRequest
    {
        /// <summary>The form or report configuration</summary>
        public string Id { get; set; }

        public JObject Params { get; set; }
    }

    /// <summary>A row of an online form's table to add or change, by column.</summary>
    public class DynamicInsertOrUpdateDto
    {
        /// <summary>The form configuration</summary>
        public string Id { get; set; }

        public JObject Data { get; set; }
    }

    /// <summary>The keys of the rows of an online form's table to delete.</summary>
    public class DynamicDeleteDto
    {
        /// <summary>The form configuration</summary>
        public string Id { get; set; }

        public JArray DeletedIds { get; set; }
    }
}
