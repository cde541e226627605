/*
 * Holds one tag's attributes as plain string properties, which Newtonsoft.Json fills from a JSON
 * object by property name, whatever form each value takes.
 */
namespace JalleLor.Framework.Http.Rtdb
{
    /// <summary>A tag of the real-time database, with its attributes as the database gives them (numbers as text).</summary>
    public class TagProperty
    {
        public string NAME { get; set; }

        public string SERVERNAME { get; set; }

        public string DESCRIPTION { get; set; }

        public string PARENT_TAGNAME { get; set; }

        public string ENG_UNITS { get; set; }

        public string GRAPH_MAXIMUM { get; set; }

        public string GRAPH_MINIMUM { get; set; }

        /// <summary>
        /// Limits stay text; CastToDecimal turns one into a number, or into null when it is empty
        /// or not a number.
        /// </summary>
        public string HIGH_LIMIT { get; set; }

        public string LOW_LIMIT { get; set; }

        public string HIGH_HIGH_LIMIT { get; set; }

        public string LOW_LOW_LIMIT { get; set; }

        public string SRC_COLLECTOR { get; set; }

        public string SRC_TAGNAME { get; set; }

        public string SRC_SCANSECS { get; set; }

        public string DEVICE_TABLE { get; set; }
    }
}
