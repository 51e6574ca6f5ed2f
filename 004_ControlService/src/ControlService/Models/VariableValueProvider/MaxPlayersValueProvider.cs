/*
 * Resolves ($MaxPlayers) to the application's MaxPlayers as text. A null application throws when
 * the value is read.
 */
using System.Threading.Tasks;

namespace ControlService.Models.VariableValueProvider
{
    public class MaxPlayersValueProvider : VariableValueProviderBase<Application>
    {
        public MaxPlayersValueProvider(Application value) : base(value)
        {
        }

        protected override string VariableName
        {
            get { return "MaxPlayers"; }
        }

        public override Task<string> GetValue()
        {
            return Task.FromResult(source.MaxPlayers.ToString());
        }
    }
}
