/*
 * Calls the startGame endpoint with Basic auth and no query parameters, returning a plain object.
 */
namespace RalreLio.API
{
    public class StartGame : RequestMethod<object>
    {
        public StartGame(string login, string password, string apiDomain) : base(login, password, apiDomain) { }

        protected override string Uri => "startGame";
    }
}
