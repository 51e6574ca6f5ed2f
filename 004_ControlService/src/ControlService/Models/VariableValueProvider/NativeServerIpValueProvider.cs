/*
 * Resolves ($ServerIp) to exactly the string given at construction, with no settings or session
 * lookup. ServerIpValueProvider uses the same token but chooses its value differently.
 */
using System.Threading.Tasks;
using ControlService.Models.Settings;

namespace ControlService.Models.VariableValueProvider
{
    public class NativeServerIpValueProvider : VariableValueProviderBase<string>
    {
        private readonly Settings.Settings _settings;
        private string _serverIp;

        protected override string VariableName => "ServerIp";

        public NativeServerIpValueProvider(string server) : base(server)
        {
            _serverIp = server;
        }

        public override Task<string> GetValue()
        {
            string serverIp = _serverIp;
            return Task.FromResult(serverIp);
        }
    }
}
