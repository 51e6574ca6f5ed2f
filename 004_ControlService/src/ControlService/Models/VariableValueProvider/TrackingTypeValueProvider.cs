/*
 * Turns a TrackingType into a command-line style argument for the ($TrackingType) token. Each of
 * the six handled values maps to a short code, and the result is prefixed with -TrackingType=.
 */
using System;
using System.Threading.Tasks;

namespace ControlService.Models.VariableValueProvider
{
    public class TrackingTypeValueProvider : VariableValueProviderBase<TrackingType>
    {
        public TrackingTypeValueProvider(TrackingType value) : base(value)
        {
        }

        protected override string VariableName { get { return "TrackingType"; } }

        public override Task<string> GetValue()
        {
            string trackingType;
            switch (source)
            {
                // For example, Hmd_2Controller_3Tracker gives -TrackingType=VR_3x2. Each case sets
                // trackingType before its break.
                case TrackingType.Hmd_2Controller:
                    trackingType = "VR_0x2";
                    break;
                case TrackingType.Hmd_2Controller_3Tracker:
                    trackingType = "VR_3x2";
                    break;
                case TrackingType.Hmd_NoController_5Tracker:
                    trackingType = "VR_5x0";
                    break;
                case TrackingType.Hmd_1Controller_5Tracker:
                    trackingType = "VR_5x1";
                    break;
                case TrackingType.Hmd_2Controller_5Tracker:
                    trackingType = "VR_5x2";
                    break;
                case TrackingType.Hmd_2Controller_1Tracker:
                    trackingType = "VR_0x2x1";
                    break;

                default:
                    // Any value without a case here throws ArgumentOutOfRangeException, so a new
                    // tracking type needs its own case.
                    throw new ArgumentOutOfRangeException("_value", source, null);
            }
            return Task.FromResult("-TrackingType=" + trackingType);
        }
    }
}
