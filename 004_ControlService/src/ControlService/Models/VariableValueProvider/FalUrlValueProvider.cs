/*
 * Resolves ($FalUrl) to a fixed loopback URL ending with the session Guid and a trailing slash. A
 * null session throws when the string is built.
 */
using System.Threading.Tasks;

namespace ControlService.Models.VariableValueProvider
{
    public class FalUrlValueProvider : VariableValueProviderBase<Session>
    {
        public FalUrlValueProvider(Session value) : base(value)
        {
        }

        protected override string VariableName
        {
            get { return "FalUrl"; }
        }

        public override Task<string> GetValue()
        {
            return Task.FromResult($"http://127.0.0.1:8737/api/sessions/fal/{source.Guid}/");
        }
    }
}
