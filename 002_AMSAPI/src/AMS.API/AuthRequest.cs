using System;

namespace AMS.API
{
    /// <summary>
    /// Non-generic base, so it has no GetAsync or PostAsync of its own.
    /// </summary>
    public class AuthRequest : RequestMethod
    {
        // NOTE: Not used, but declared in abstract class RequestMethod
        protected override String Uri => throw new NotSupportedException();
    }
}
