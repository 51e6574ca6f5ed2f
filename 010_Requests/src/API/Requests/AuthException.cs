/*
 * Signals that a GET response body was the API's authentication-error text.
 */
using System;

namespace RalreLio.API
{
    public class AuthException : Exception
    {
        public AuthException(string message) : base(message) { }
    }
}
