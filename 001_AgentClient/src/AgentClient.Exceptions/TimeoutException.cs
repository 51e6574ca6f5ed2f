using System;

namespace AgentClient.Exceptions
{
    /// <summary>
    /// An agent did not answer in time.
    /// </summary>
    public class TimeoutException : Exception
    {
        public TimeoutException(string message = null) : base(message)
        {
        }
    }
}
