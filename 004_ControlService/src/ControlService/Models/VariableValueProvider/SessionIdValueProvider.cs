/*
 * Resolves ($SessionId) to the session's numeric Id, which is distinct from the Guid used by
 * ($SessionGuid). A null session throws when the value is read.
 */
using System.Threading.Tasks;

namespace ControlService.Models.VariableValueProvider
{
    public class SessionIdValueProvider : VariableValueProviderBase<Session>
    {
        protected override string VariableName
        {
            get { return "SessionId"; }
        }

        public SessionIdValueProvider(Session value) : base(value)
        {
        }

        public override Task<string> GetValue()
        {
            return Task.FromResult(source.Id.ToString());
        }
    }
}
