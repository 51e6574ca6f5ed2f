/*
 * Reads machine facts from Windows: the installed .NET Framework 4.5+ version, mapped from the
 * registry Release value, and the operating system serial number from WMI. Both methods are static
 * and keep no state, and the version lookup throws when no Release value is found.
 */
using System;

namespace HTTPProtocol.Helpers
{
    public static class SystemInfoHelper
    {
        public static Version GetNetFrameworkVersion()
        {
            // Opens the 32-bit registry view of the local machine hive; the null-conditional below
            // turns a missing subkey into the same exception as a missing Release value.
            using (var ndpKey = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry32).OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full\"))
            {
                object releaseKey = ndpKey?.GetValue("Release");
                if (releaseKey != null)
                {
                    return CheckFor45PlusVersion((int)releaseKey);
                }
                else
                {
                    throw new Exception(".NET Framework Version 4.5 or later is not detected.");
                }
            }
        }

        private static Version CheckFor45PlusVersion(int releaseKey)
        {
            // Checks run from the highest threshold down, so the first match wins: a value of
            // 394900 fails the first two checks and returns 4.6.2.
            if (releaseKey >= 461308)
                return new Version("4.7.1");
            if (releaseKey >= 460798)
                return new Version("4.7");
            if (releaseKey >= 394802)
                return new Version("4.6.2");
            if (releaseKey >= 394254)
                return new Version("4.6.1");
            if (releaseKey >= 393295)
                return new Version("4.6");
            if (releaseKey >= 379893)
                return new Version("4.5.2");
            if (releaseKey >= 378675)
                return new Version("4.5.1");
            if (releaseKey >= 378389)
                return new Version("4.5");
            // This code should never execute. A non-null release key should mean
            // that 4.5 or later is installed.
            throw new ArgumentException("releaseKey");
        }

        public static string GetOsSerialNumber()
        {
            var managementClass = new System.Management.ManagementClass("Win32_OperatingSystem");
            var instances = managementClass.GetInstances();
            var serialNumber = string.Empty;
            foreach (var instance in instances)
            {
                var info = (System.Management.ManagementObject)instance;
                // Only the first WMI instance is read; with no instances the initial empty string
                // is returned.
                serialNumber = info.Properties["SerialNumber"].Value.ToString();
                break;
            }
            return serialNumber;
        }
    }
}
