using System.Collections.Generic;

namespace ControlService.Models.ADB
{
    public class PackageInfo
    {
        /// <summary>
        /// Package Version Name on HMD
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// Package Last Time Update
        /// </summary>        
        public string TimeStamp { get; set; }

        /// <summary>
        /// Package Permissions on HMD
        /// </summary>
        public List<Permission> RuntimePermissions { get; set; }

        /// <summary>
        /// Stores the list reference as passed, so later changes to that list show through
        /// RuntimePermissions.
        /// </summary>
        public PackageInfo(string version, string timeStamp, List<Permission> runtimePermissions)
        {
            this.Version = version;
            this.TimeStamp = timeStamp;
            this.RuntimePermissions = runtimePermissions;
        }
    }
}
