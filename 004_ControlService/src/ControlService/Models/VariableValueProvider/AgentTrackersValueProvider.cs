using System;
using System.Threading.Tasks;
using Serilog;

namespace ControlService.Models.VariableValueProvider
{
    /// <summary>
    /// класс формирует параметры трекеров агента (-HD -LC -RC -SP -LH -RH -LF -RF) для типа трекинга текущей сессии
    /// </summary>
    public class AgentTrackersValueProvider : VariableValueProviderBase<Agent>
    {
        private Session _session;
        private readonly ILogger log = Log.ForContext<AgentTrackersValueProvider>().ForContext("Location",Startup.CurrentLocationGid);

        public AgentTrackersValueProvider(Agent value, Session session) : base(value)
        {
            _session = session;
        }

        protected override string VariableName => "Agent.Trackers";

        public override Task<string> GetValue()
        {
            if(source == null)
                return Task.FromResult("");
            if(_session == null)
                return Task.FromResult("");

            var trackingType = _session.TrackingType;
            var trackers = new Trackers();

            // Falls back to an empty Trackers, which yields an empty string, when the tracking
            // type has no entry or only an empty one.
            if(source.TrackersByTrackingType.ContainsKey(trackingType) &&
               source.TrackersByTrackingType[trackingType]?.IsEmpty == false)
                trackers = source.TrackersByTrackingType[trackingType];
            try
            {
                // The second helmet's trackers replace the first only when Quest, two helmets and
                // second Oculus are all enabled and that entry is non-empty. Any exception is
                // logged and the earlier choice kept.
                if(_session != null && source.Oculus?.UseOculusQuest == true
                    && source.Oculus.UseTwoHelmets
                    && source.Oculus.UseSecondOculus
                    && source.SecondOculusTrackersByTrackingType.ContainsKey(trackingType)
                    && source.SecondOculusTrackersByTrackingType[trackingType]?.IsEmpty == false)
                    trackers = source.SecondOculusTrackersByTrackingType[trackingType];
            }
            catch(Exception ex)
            {
                log.Error(ex, "error getting trackers");
            }

            var hd = GetArg("HD", trackers.HD);
            var lc = GetArg("LC", trackers.LH);
            var rc = GetArg("RC", trackers.RH);
            var sp = GetArg("SP", trackers.RT);
            var lh = GetArg("LH", trackers.LF);
            var rh = GetArg("RH", trackers.RF);
            var lf = GetArg("LF", trackers.LL);
            var rf = GetArg("RF", trackers.RL);


            // With HD "3" and LH "5" only, the result is "-HD=3 -LC=5 ". Each argument ends with a
            // space.
            var result = $"{hd}{lc}{rc}{sp}{lh}{rh}{lf}{rf}";
            return Task.FromResult(result);
        }

        private static string GetArg(string key, string value)=>string.IsNullOrEmpty(value) ? string.Empty : $"-{key}={value} ";
    }
}
