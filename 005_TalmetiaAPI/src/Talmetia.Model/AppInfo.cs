using System;
using System.Collections.Generic;

namespace Talmetia.Model
{
    /// <summary>
    /// An app (game) of the cloud.
    /// </summary>
    public class AppInfo
    {
        public long Id { get; set; }
        public AppType Type { get; set; }
        public string Name { get; set; }
        public string Title { get; set; }
        public string Image { get; set; }
        public string Logo { get; set; }
        public List<string> GameFormat { get; set; }
        public int Duration { get; set; }
        public int MaxPlayers { get; set; }
    }

    public enum AppType
    {
        Game
    }

    /// <summary>
    /// Ids of the apps that have a built-in process table (4, 5 and 6 are written as numbers there).
    /// </summary>
    public enum AppIdentifiers : long
    {
        CityZ = 1,
        Adventure = 2,
        SciFi = 3,
        PlatformProject = 7,
        DragonProject,
        PVP,
        NewPVP,
        CityZExhibitionEventProject,
        CafeManagamentVRPC,
        SurvivalProject,
        HolodeckSandbox,
        CityZHolodeckSession,
        HolodeckStore
    }

    /// <summary>
    /// A process an app runs on an agent.
    /// </summary>
    public class ProcessInfo
    {
        public Guid Id { get; set; }
        public long AppId { get; set; }
        public string Name { get; set; }
        public string Path { get; set; }
        public string Args { get; set; }
    }

    public class Language
    {
        public string Name { get; set; }
        public string Title { get; set; }
    }
}
