/*
 * Resolves ($HubServerIp) per session. An application whose Type equals the compared literal uses
 * MaMaSettings.HubServerIp when that is non-empty. Every other case, including an empty setting,
 * falls back to DefaultHubServerIp.
 */
using System.Threading.Tasks;
using ControlService.Models.Settings;

namespace ControlService.Models.VariableValueProvider
{
    class HubServerIpValueProvider : VariableValueProviderBase<Session>
    {
        private readonly Settings.Settings _settings;

        protected override string VariableName => "HubServerIp";

        public HubServerIpValueProvider(Session session, Settings.Settings settings) : base(session)
        {
            _settings = settings;
        }

        public override Task<string> GetValue()
        {
            var hubServerIp = source.App.Type == " HubClientOnly" && !string.IsNullOrEmpty(_settings.MaMaSettings.HubServerIp)
                ? _settings.MaMaSettings.HubServerIp
                : _settings.DefaultHubServerIp;
            return Task.FromResult(hubServerIp);
        }
    }
}
