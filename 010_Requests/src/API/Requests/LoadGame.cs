/*
 * Calls the loadGame endpoint; its GameId property goes into the query string, for example
 * "?GameId=7".
 */
namespace RalreLio.API
{
    public class LoadGame : RequestMethod<object>
    {
        public LoadGame(string login, string password, string apiDomain) : base(login, password, apiDomain) { }

        public string GameId { get; set; }

        protected override string Uri => "loadGame";
    }
}
