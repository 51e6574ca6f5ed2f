/*
 * Resolves ($teamid) to the agent's PVPTeamId as text, or to an empty string when no agent is
 * given. NativeTeamIdProvider uses the same token with a database lookup.
 */
using System.Threading.Tasks;

namespace ControlService.Models.VariableValueProvider
{
    public class TeamIdValueProvider : VariableValueProviderBase<Agent>
    {
        protected readonly Agent _value;

        public TeamIdValueProvider(Agent value) : base(value)
        {
            this._value = value;
        }

        protected override string VariableName
        {
            get { return "teamid"; }
        }

        public override Task<string> GetValue()
        {
            if (_value is null)
                return Task.FromResult("");
            return Task.FromResult(_value.PVPTeamId.ToString());
        }
    }
}
