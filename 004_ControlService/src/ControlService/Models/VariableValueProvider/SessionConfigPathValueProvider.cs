/*
 * Resolves ($SessionConfigPath) to the session's full config path unchanged, or null for a null
 * session. GameConfigDirectoryValueProvider derives its folder from the same property.
 */
using System.Threading.Tasks;

namespace ControlService.Models.VariableValueProvider
{
    public class SessionConfigPathValueProvider : VariableValueProviderBase<Session>
    {
        protected override string VariableName
        {
            get { return "SessionConfigPath"; }
        }

        public SessionConfigPathValueProvider(Session value) : base(value)
        {
        }

        public override Task<string> GetValue()
        {
            return Task.FromResult(source?.SessionConfigPath);
        }
    }
}
