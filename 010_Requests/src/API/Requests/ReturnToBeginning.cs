/*
 * Calls the returnToBeginning endpoint with Basic auth and no query parameters. The reply is
 * deserialized as a plain object.
 */
namespace RalreLio.API
{
    public class ReturnToBeginning : RequestMethod<object>
    {
        public ReturnToBeginning(string login, string password, string apiDomain) : base(login, password, apiDomain) { }

        protected override string Uri => "returnToBeginning";
    }
}
