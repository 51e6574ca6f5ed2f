/*
 * Wraps a failed HTTP reply as an exception, so a 404 with body "x" gives the message "Code:
 * NotFound; Message: x".
 */
using System;
using System.Net;

namespace Talmetia.API
{
    /// <summary>
    /// API exception
    /// </summary>
    public class ApiException : Exception
    {
        public ApiException(HttpStatusCode code, string content) : base(
            $"Code: {code}; Message: {content}")
        {
        }
    }
}
