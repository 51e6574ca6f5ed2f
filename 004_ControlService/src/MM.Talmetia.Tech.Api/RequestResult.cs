namespace MM.Talmetia.Tech.Api
{
    /// <summary>
    /// The answer of the MM service: a value, whether the call succeeded, and why not.
    /// </summary>
    public class RequestResult<T>
    {
        public T Value { get; set; }
        public bool Success { get; set; }
        public string Message { get; set; }

        public RequestResult()
        {
        }

        public RequestResult(T value, bool success, string message)
        {
            Value = value;
            Success = success;
            Message = message;
        }
    }
}
