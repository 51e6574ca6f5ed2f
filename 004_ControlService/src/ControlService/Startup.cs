using System;
using System.IO;
using ControlService.DataBaseContext;

namespace ControlService
{
    public class Startup
    {
        /// <summary>
        /// The service's SQLite database, in its config folder.
        /// </summary>
        public static string ConnectionString { get; } = "Data Source=" + Path.Combine(BuildConfigRoot(), "ControlService.db");

        /// <summary>
        /// A new context on every access: the callers dispose it.
        /// </summary>
        public static DataContext dataContext => new DataContext();

        /// <summary>
        /// The Gid of the current location; -1 while there is none.
        /// </summary>
        public static int CurrentLocationGid { get; set; } = -1;

        private static string BuildConfigRoot()
        {
            var dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create),
                "Talmetia", "Location Control System", "ControlService", "Config");
            Directory.CreateDirectory(dir);
            return dir;
        }
    }
}
