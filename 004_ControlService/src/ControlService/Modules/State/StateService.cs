using ControlService.Models;
using ControlService.Models.State;
using Microsoft.EntityFrameworkCore;

namespace ControlService.Modules.State
{
    /// <summary>
    /// Gathers the whole state of the service that the web UI receives when it connects.
    /// </summary>
    public class StateService
    {
        public Task<FullState> GetFullState()
        {
            using var db = Startup.dataContext;
            var state = new FullState
            {
                Locations = db.Locations.ToList(),
                Location = db.Locations.FirstOrDefault(l => l.Gid == Startup.CurrentLocationGid),
                TrackingTypes = Enum.GetNames<TrackingType>(),
                Languages = Language.Languages,
                Settings = db.SettingsItems.FirstOrDefault(),
                AllAgents = db.Agents.ToList(),
                AllApplications = db.Applications.ToList(),
                AnchorPresetBindings = db.AnchorPresetBindings.Where(b => b.IsActive).ToList(),
                DefaultTrackersPresets = db.DefaultTrackersPresets.ToList(),
                QRSStoPlaygroundBindList = db.QRSStoPlaygroundBindList.ToList(),
                HMDBindList = db.HMDBindList.ToList(),
                VideoSurfaceSettings = db.VideoSurfaceSettingsList.Include(v => v.Surfaces).FirstOrDefault() ?? new(),
                BuildServerInfos = db.BuildServerInfos.ToList(),
                TimeStamp = DateTime.Now
            };
            return Task.FromResult(state);
        }
    }
}
