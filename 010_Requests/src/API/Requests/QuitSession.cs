/*
 * Calls the quitSession endpoint with Basic auth and no query parameters. The reply is
 * deserialized as a plain object.
 */
namespace RalreLio.API
{
    public class QuitSession : RequestMethod<object>
    {
        public QuitSession(string login, string password, string apiDomain) : base(login, password, apiDomain) { }

        protected override string Uri => "quitSession";
    }
}
