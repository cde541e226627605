namespace JalleLor.Framework.Extensions.Data
{
    /// <summary>The answer of an outside service: an error flag and message, or the data and the total it counts.</summary>
    public class AjaxResult<T>
    {
        public bool IsError { get; set; }

        public string Message { get; set; }

        public int Total { get; set; }

        public T Data { get; set; }
    }
}
