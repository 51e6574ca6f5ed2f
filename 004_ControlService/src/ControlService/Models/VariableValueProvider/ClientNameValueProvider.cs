/*
 * Resolves the ($playername) token to the agent's Name, or to an empty string when no agent is
 * given. A null Name passes through as null.
 */
using System.Threading.Tasks;

namespace ControlService.Models.VariableValueProvider
{
    public class ClientNameValueProvider : VariableValueProviderBase<Agent>
    {
        public ClientNameValueProvider(Agent value) : base(value)
        {
        }

        protected override string VariableName
        {
            get { return "playername"; }
        }

        public override Task<string> GetValue()
        {
            if (source is null)
                return Task.FromResult("");
            return Task.FromResult(source.Name);
        }
    }
}
