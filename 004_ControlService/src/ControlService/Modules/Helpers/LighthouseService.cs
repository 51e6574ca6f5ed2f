/*
 * Two small helpers. One reads the current location id straight from the SQLite settings table.
 * The other unlinks a Lighthouse base station from the multiverse data and saves the change
 * through MultiverseService.
 */
using ControlService.Modules.Multiverse;
using System.Text.Json;
using Valve.VR.Model;
using Serilog;

namespace ControlService.Modules.Helpers
{
    public class LocationHelper
    {
        public static int GetLocationGid(WebApplicationBuilder bld)
        {
            try
            {
                // Opens its own connection from Startup.ConnectionString rather than using the
                // shared data context.
                using (var connection = new Microsoft.Data.Sqlite.SqliteConnection(Startup.ConnectionString))
                {
                    connection.Open();
                    var command = connection.CreateCommand();
                    command.CommandText = "SELECT CurrentlocationGid FROM SettingsItems";
                    // ExecuteScalar reads only the first row. An empty table gives null, which
                    // Convert.ToInt32 turns into 0, while any failure, such as a missing table,
                    // returns -1.
                    int currentLocationGid = Convert.ToInt32(command.ExecuteScalar());
                    return currentLocationGid;
                }
            }catch(Exception)
            {
                return -1;
            }
        }
    }

    public class SteamVrHelper
    {
        private readonly MultiverseService _multiverseService;
        private readonly ILogger log = Log.ForContext(typeof(SteamVrHelper)).ForContext("Location", Startup.CurrentLocationGid);
        public SteamVrHelper(MultiverseService multiverseService)
        {
            _multiverseService = multiverseService;
        }
        public bool RemoveBaseStationInternal(string guid, bool removeFromCollaction = false)
        {
            try
            {
                MultiverseData multiverse = _multiverseService.Item();
                if (multiverse == null) return false;
                // The guid argument must be the base station's serial number in decimal; text that
                // does not parse as UInt64 returns false.
                if (!UInt64.TryParse(guid, out var id)) return false;
                var baseStationToRemove = multiverse.BaseStationCollection.FirstOrDefault(bs => bs.Config.SerialNumber == id);
                if (baseStationToRemove == null) return false;
                // The station must be both in the collection and in some universe; only the first
                // universe listing it is changed.
                var universeData = multiverse.UniverseCollection.FirstOrDefault(u => u.LighthouseUniverse.BaseStations.Any(ubs => ubs.BaseSerialNumber == id));
                if (universeData == null) return false;
                var universeBaseStation = universeData.LighthouseUniverse.BaseStations.FirstOrDefault(ubs => ubs.BaseSerialNumber == id);
                if (universeBaseStation == null) return false;
                // By default the station stays in BaseStationCollection and is only unlinked from
                // its universe.
                if (removeFromCollaction) multiverse.BaseStationCollection.Remove(baseStationToRemove);
                universeData.LighthouseUniverse.BaseStations.Remove(universeBaseStation);
                // Saved only after the removals; each early exit returns false without saving.
                _multiverseService.Update(multiverse);
                return true;
            }catch(Exception e)
            {
                log.Error(e, $"Error removing base station {guid}");
                return false;
            }
        }
    }
}
