namespace IxneVia.Client.CommonUtils.Web
{
    /// <summary>
    /// Outcome of a call to a web API: whether it succeeded and, when not, why.
    /// </summary>
    public class ApiStatus<T>
    {
        public bool Success { get; set; }
        public T ErrorCode { get; set; }
    }
}
