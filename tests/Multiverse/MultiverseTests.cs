/*
 * Checks that multiverse data written through MultiverseService reads back with its universe,
 * tilt, standing yaw and base station poses unchanged. It then removes base stations through
 * SteamVrHelper and checks two levels of removal. A plain removal takes a base station out of its
 * universe but leaves it in the base station collection. A removal with the extra true argument
 * also takes it out of the collection. The multiverse record is removed in a finally block, so
 * later tests in the shared service start without it.
 */
using ControlService.Modules.Helpers;
using ControlService.Modules.Multiverse;
using ControlService.Tests.Service;
using Valve.VR.Model;
using Xunit;

namespace ControlService.Tests.Multiverse;

[Collection(nameof(RunningService))]
public class MultiverseTests
{
    [Fact]
    public void Multiverse_data_round_trips_through_the_database_and_a_base_station_is_removed_from_its_universe()
    {
        var multiverse = ServiceHost.Get<MultiverseService>();
        // The two serial numbers are the base stations listed both in BaseStationCollection and in
        // the universe's BaseStations, so removals can be checked in both lists.
        const ulong universeId = 18446744073709551000, first = 3405691582, second = 2882400001;
        multiverse.Create(new MultiverseData
        {
            BaseStationCollection = new() { new() { Config = new() { SerialNumber = first } }, new() { Config = new() { SerialNumber = second } } },
            UniverseCollection = new()
            {
                new(new LighthouseUniverse
                {
                    Id = universeId,
                    Tilt = new Tilt { Pitch = 0.5f },
                    BaseStations = new()
                    {
                        new() { BaseSerialNumber = first, TargetPose = new() { Pose = new[] { 1f, 0, 0, 0, 2.5f, 2.4f, -1 } } },
                        new() { BaseSerialNumber = second, TargetPose = new() }
                    }
                }, new ChaperoneUniverse { UniverseId = universeId, Standing = new() { Translation = new[] { 0.1f, 0, 0.2f }, Yaw = 1.5f } })
            }
        });
        // The create happens before try, so the finally cleanup runs only once data has been
        // written.
        try
        {
            var stored = multiverse.Item();
            var universe = Assert.Single(stored.UniverseCollection);
            Assert.Equal((universeId, universeId, 0.5f, 1.5f),
                (universe.LighthouseUniverse.Id, universe.ChaperoneUniverse.UniverseId, universe.LighthouseUniverse.Tilt.Pitch, universe.ChaperoneUniverse.Standing.Yaw));
            Assert.Equal(new[] { 1f, 0, 0, 0, 2.5f, 2.4f, -1 }, universe.LighthouseUniverse.BaseStations[0].TargetPose.Pose);

            var steamVr = ServiceHost.Get<SteamVrHelper>();
            // This removal has no second argument, so the checks that follow expect the base
            // station gone from the universe only.
            Assert.True(steamVr.RemoveBaseStationInternal(first.ToString()));
            stored = multiverse.Item();
            Assert.Equal(new[] { second }, stored.UniverseCollection[0].LighthouseUniverse.BaseStations.Select(b => b.BaseSerialNumber));
            // The first serial number stays in the collection after the plain removal, in its
            // original order.
            Assert.Equal(new[] { first, second }, stored.BaseStationCollection.Select(b => b.Config.SerialNumber));

            // Passing true also drops the second serial number from BaseStationCollection, leaving
            // only the first one there.
            Assert.True(steamVr.RemoveBaseStationInternal(second.ToString(), true));
            Assert.Equal(new[] { first }, multiverse.Item().BaseStationCollection.Select(b => b.Config.SerialNumber));
            // The second base station is now in neither list, so removing it again returns false.
            Assert.False(steamVr.RemoveBaseStationInternal(second.ToString()));
        }
        finally
        {
            multiverse.Remove();
        }
    }
}
