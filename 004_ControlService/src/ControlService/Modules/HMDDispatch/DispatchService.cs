/*
 * Keeps the link between a headset (known by HMD guid or by serial) and the agent that serves it
 * in the HMDBindList table, and turns a headset into that agent's network address. Construction
 * replays every stored row through Add. Each method opens Startup.dataContext itself and saves
 * before returning. Dispatch joins the stored agent guid with the live LocationService.Agents to
 * get the address.
 */
using Microsoft.EntityFrameworkCore;
using ControlService.DataBaseContext;
using ControlService.Models;
using ControlService.Modules.Location;

namespace ControlService.Modules.HMDDispatch
{
    public class DispatchService
    {
        private readonly ConfigService _config;

        public DispatchService(ConfigService config)
        {
            _config = config;
            // Runs in the constructor, so stored links are written back once before any caller
            // uses the service; each row finds itself in Add and is updated in place.
            RestoreLinks();
        }

        private void RestoreLinks()
        {
            using (var dataContext = Startup.dataContext)
            {
                var pairs = dataContext.HMDBindList.ToList();
                foreach (var p in pairs)
                {
                    Add(p.Name, p.HMD, p.IP, p.HMDSerial, p.PlaygroundsGids, p.PVPTeamId);
                }
            }
        }

        public IEnumerable<HMDtoAgentBind> List()
        {
            using var dataContext = Startup.dataContext;
            return dataContext.HMDBindList.ToList();
        }
       
        public void Add(string name, string hmdGuid, string agentGuid, string serial, HashSet<int> playgrounds, int teamId = 0)
        {
            using var dataContext = Startup.dataContext;
            // Matches on either key, so a headset with a new guid but a known serial reuses the
            // old row: for a row with HMD "A" and serial "S1", Add with hmdGuid "B" and serial
            // "S1" keeps HMD "A" and replaces the name, agent, playgrounds and team, leaving
            // LastTimeSeen as it was.
            var bind = dataContext.HMDBindList.FirstOrDefault(b => b.HMD == hmdGuid || b.HMDSerial == serial);
            if (bind != null)
            {
                bind.Name = name;
                // The IP column holds the agent guid, which Dispatch later turns into an address.
                bind.IP = agentGuid;
                bind.HMDSerial = serial;
                bind.PlaygroundsGids = playgrounds;
                bind.PVPTeamId = teamId;
                dataContext.HMDBindList.UpdateRange(bind);
                dataContext.SaveChanges();
            }
            else
            {
                var lists = dataContext.HMDBindList.ToList();
                lists.Add(new HMDtoAgentBind() { Name = name, HMD = hmdGuid, IP = agentGuid, HMDSerial = serial, PlaygroundsGids = playgrounds, LastTimeSeen = DateTime.Now,PVPTeamId = teamId });
                dataContext.HMDBindList.UpdateRange(lists);
                dataContext.SaveChanges();
            }
        }

        public void Remove(string hmdGuid)
        {
            using var dataContext = Startup.dataContext;
            // Loads every row and filters in memory; only the first row with this HMD is deleted,
            // and an unknown guid returns without saving.
            var bind = dataContext.HMDBindList.ToList().Where(bind => bind.HMD == hmdGuid).FirstOrDefault();
            if (bind == null) return;
            dataContext.HMDBindList.Remove(bind);
            dataContext.SaveChanges();
            RemoveLinkFromSettings(hmdGuid, bind.IP);
        }

        private void RemoveLinkFromSettings(string hmdGuid, string agentGuid)
        {
            using var dataContext = Startup.dataContext;
            var list = dataContext.HMDBindList.ToList();
            list.RemoveAll(item => item.HMD == hmdGuid && item.IP == agentGuid);
            dataContext.HMDBindList.UpdateRange(list);
            dataContext.SaveChanges();
        }

        public string? Dispatch(string HMDGuid)
        {
            string? agentGuid;
            using var dataContext = Startup.dataContext;
            agentGuid = dataContext.HMDBindList.FirstOrDefault(h => h.HMD == HMDGuid)?.IP;
            // Guids are compared as lower-case strings. With no link, agentGuid is null, nothing
            // matches and null is returned, as it is when the linked agent is not in Agents.
            string? agentAddress = LocationService.Agents.Values.FirstOrDefault(ag => ag.Model.Guid.ToString().ToLower() == agentGuid?.ToLower())?.Model.Addr;
            return agentAddress;
        }
    }
}
