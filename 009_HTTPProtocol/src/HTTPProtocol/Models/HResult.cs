/*
 * Generic wrapper pairing a success flag, false until set, with a payload.
 */
using Newtonsoft.Json;

namespace HTTPProtocol
{

    public class HResult<T>
    {
        public bool Success { get; set; } = false;
        public T Result { get; set; }

        public HResult() { }
    }
}
