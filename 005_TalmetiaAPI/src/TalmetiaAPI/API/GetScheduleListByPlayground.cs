/*
 * Fetches one playground's schedule through playgrounds/{id}/schedule. The orders flag is kept as
 * 1 or 0, so playground 5 with orders on gives playgrounds/5/schedule/?orders=1.
 */
using System.Collections.Generic;
using Talmetia.Model;
using Newtonsoft.Json;

namespace Talmetia.API.Internal
{
    public class GetScheduleListByPlayground : GetMethod<List<ScheduleItem>>
    {
        protected override string Uri { get; }
        public int orders { get; }

        public GetScheduleListByPlayground(Playground playground) : this(playground.Id)
        {
        }

        public GetScheduleListByPlayground(long playgroundId, bool orders = false)
        {
            this.orders = orders ? 1 : 0;
            Uri = $"playgrounds/{playgroundId}/schedule";
        }
    }
}
