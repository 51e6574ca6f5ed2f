/*
 * Resolves ($newplayers) to the -newplayers flag only when InitialLaunch is true. Any other case,
 * including a null session, yields an empty string.
 */
using System.Threading.Tasks;

namespace ControlService.Models.VariableValueProvider
{
    public class NewPlayersValueProvider : VariableValueProviderBase<Session>
    {
        public NewPlayersValueProvider(Session value) : base(value)
        {
        }

        protected override string VariableName
        {
            get { return "newplayers"; }
        }

        public override Task<string> GetValue()
        {
            return Task.FromResult(source?.InitialLaunch == true ? "-newplayers" : string.Empty);
        }
    }
}
