/*
 * Resolves ($ZeroPose) to a -ZeroPose= argument built from settings.ZeroPose, but only for
 * Hmd_2Controller_1Tracker and only when that setting is non-null. Every other case gives an empty
 * string.
 */
using System.Threading.Tasks;
using ControlService.Models.Settings;

namespace ControlService.Models.VariableValueProvider
{
    public class ZeroPoseValueProvider : VariableValueProviderBase<TrackingType>
    {
        private Settings.Settings _settings;

        protected override string VariableName
        {
            get { return "ZeroPose"; }
        }

        public ZeroPoseValueProvider(TrackingType value, Settings.Settings settings) : base(value)
        {
            _settings = settings;
        }

        public override Task<string> GetValue()
        {
            var zeroPoseCmd = source == TrackingType.Hmd_2Controller_1Tracker && _settings.ZeroPose != null
                ? "-ZeroPose=" + _settings.ZeroPose
                : string.Empty;
            return Task.FromResult(zeroPoseCmd);
        }
    }
}
