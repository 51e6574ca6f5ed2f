/*
 * Resolves ($mama_id) arithmetically as the agent's CurrentPlaygroundGid times ten plus its Id, so
 * 12 and 3 give 123. Unlike longId, this is a numeric sum.
 */
using System.Threading.Tasks;

using ControlService.Modules.Location;
namespace ControlService.Models.VariableValueProvider
{
    public class MaMaIdValueProvider : VariableValueProviderBase<Session>
    {
        protected readonly Agent _agent;

        public MaMaIdValueProvider(Session value) : base(value)
        {
        }

        public MaMaIdValueProvider(Session value, Agent agent) : this(value)
        {
            _agent = agent;
        }

        protected override string VariableName
        {
            get { return "mama_id"; }
        }

        public override Task<string> GetValue()
        {
            // An empty string is returned unless both a session and an agent were supplied.
            if (source == null || _agent == null)
                return Task.FromResult("");
            return Task.FromResult((_agent.CurrentPlaygroundGid * 10 + _agent.Id).ToString());
        }
    }
}
