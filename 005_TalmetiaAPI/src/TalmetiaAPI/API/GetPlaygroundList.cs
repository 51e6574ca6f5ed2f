/*
 * Fetches all playgrounds with a GET to playgrounds, adding no query string.
 */
using System.Collections.Generic;
using Talmetia.Model;

namespace Talmetia.API.Internal
{
    public class GetPlaygroundList : GetMethod<List<Playground>>
    {
        protected override string Uri => "playgrounds";
    }
}
