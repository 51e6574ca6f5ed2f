namespace MMSessionService.Models
{
    /// <summary>
    /// The local MM service answers as the remote one does (MM.Talmetia.Tech.Api's RequestResult).
    /// </summary>
    public class RequestResult<T> : MM.Talmetia.Tech.Api.RequestResult<T>
    {
        public RequestResult(T value, bool success, string message) : base(value, success, message)
        {
        }
    }
}
