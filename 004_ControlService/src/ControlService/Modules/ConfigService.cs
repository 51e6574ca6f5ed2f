using System;
using System.IO;

namespace ControlService.Modules
{
    public class ConfigService
    {
        /// <summary>
        /// The maker's folder on this PC; builds, tracking inis, ADB and playground images go under it.
        /// </summary>
        public static string GetPathToTalmetiaFolder =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "Talmetia");
    }
}
