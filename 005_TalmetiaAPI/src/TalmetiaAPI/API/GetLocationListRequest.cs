/*
 * Fetches locations from the v2.1 API instead of v2. The constructor replaces ApiDomain, which the
 * base initializer has already set, and chooses either locations/my/ with no_fake_pg=true or the
 * full locations path.
 */
using System.Collections.Generic;
using Talmetia.Model;
using Newtonsoft.Json;

namespace Talmetia.API.Internal
{
    /// <summary>
    /// Get locations request
    /// </summary>
    public class GetLocationListRequest : GetMethod<List<Location>>
    {
        public GetLocationListRequest(bool isSelectedLocation = true)
        {
            Uri = isSelectedLocation ? "locations/my/?no_fake_pg=true" : "locations";
            ApiDomain = Domain + "/api/v2.1";
        }

        protected override string Uri { get; }
    }
}
