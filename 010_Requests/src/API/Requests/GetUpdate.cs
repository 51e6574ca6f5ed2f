/*
 * Fetches the current session state from the getUpdate endpoint into UpdateData, sending no query
 * parameters.
 */
using RalreLio.API.Model;

namespace RalreLio.API
{
    public class GetUpdate : RequestMethod<UpdateData>
    {
        public GetUpdate(string login, string password, string apiDomain) : base(login, password, apiDomain) { }

        protected override string Uri => "getUpdate";
    }
}
