/*
 * Resolves ($AnchorPreset) to the session's AnchorPreset as is. A null session or an unset preset
 * yields null instead of an empty string.
 */
using System.Threading.Tasks;

namespace ControlService.Models.VariableValueProvider
{
    public class SessionAnchorPresetValueProvider : VariableValueProviderBase<Session>
    {
        protected override string VariableName
        {
            get { return "AnchorPreset"; }
        }

        public SessionAnchorPresetValueProvider(Session value) : base(value)
        {
        }

        public override Task<string> GetValue()
        {
            return Task.FromResult(source?.AnchorPreset);
        }
    }
}
