/*
 * Same shape as HResult with an added Message string, and Success stays false until it is set.
 */
using Newtonsoft.Json;

namespace HTTPProtocol.Models
{
    public class TResult<T>
    {
        public bool Success { get; set; } = false;
        public T Result { get; set; }
        public string Message { get; set; }

        public TResult() { }
    }
}
