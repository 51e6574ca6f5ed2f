/*
 * Plain data holder for a session Guid and its canStream flag.
 */
using Newtonsoft.Json;
using System;

namespace VideoSurface.API
{
    public class SessionInfo
    {
        public Guid guid;
        public bool canStream;
    }
}
