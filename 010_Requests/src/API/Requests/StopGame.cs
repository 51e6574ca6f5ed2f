/*
 * Calls the stopGame endpoint with Basic auth and no query parameters, returning a plain object.
 */
namespace RalreLio.API
{
    public class StopGame : RequestMethod<object>
    {
        public StopGame(string login, string password, string apiDomain) : base(login, password, apiDomain) { }

        protected override string Uri => "stopGame";
    }
}
