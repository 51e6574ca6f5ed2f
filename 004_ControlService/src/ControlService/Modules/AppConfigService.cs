/*
 * Reads the listening port from the app settings, falling back to a fixed default.
 */
using System.Configuration;
using ConfigurationManager = System.Configuration.ConfigurationManager;

namespace ControlService.Modules;

public class AppConfigService
{
    private const int DefaultPort = 8737;

    private const string PortName = "Port";

    public AppConfigService()
    {
    }

    public uint Port
    {
        get
        {
            try
            {
                var value = ConfigurationManager.AppSettings[PortName];
                // A missing key yields null, which uint.Parse rejects like negative or non-numeric
                // text, so the catch returns the default.
                return uint.Parse(value);
            }
            catch
            {
                return DefaultPort;
            }
        }
    }
}
