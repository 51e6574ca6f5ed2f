/*
 * Resolves ($PlaygroundId) to the session playground's Gid as text. A null session or playground
 * throws when the value is read rather than yielding an empty string.
 */
using System.Threading.Tasks;

namespace ControlService.Models.VariableValueProvider
{
    public class PlaygroundIdValueProvider : VariableValueProviderBase<Session>
    {
        protected override string VariableName
        {
            get
            {
                return "PlaygroundId";
            }
        }
        public PlaygroundIdValueProvider(Session session) : base(session)
        {
        }

        public override Task<string> GetValue()
        {
            return Task.FromResult(source.Playground.Gid.ToString());
        }
    }
}
