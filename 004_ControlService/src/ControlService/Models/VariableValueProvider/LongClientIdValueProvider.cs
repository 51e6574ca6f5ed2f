/*
 * Resolves ($longId) by string concatenation of the playground Gid and the agent Id, not addition:
 * Gid 12 and Id 3 give 123, and Id 15 gives 1215.
 */
using System.Threading.Tasks;

namespace ControlService.Models.VariableValueProvider
{
    public class LongClientIdValueProvider : VariableValueProviderBase<Session>
    {
        private readonly Agent _agent;

        public LongClientIdValueProvider(Session value) : base(value)
        {
        }

        public LongClientIdValueProvider(Session value, Agent agent) : this(value)
        {
            _agent = agent;
        }

        protected override string VariableName
        {
            get
            {
                return "longId";
            }
        }

        public override Task<string> GetValue()
        {
            // Without an agent (as with the one-argument constructor) or without a session, the
            // value is empty.
            if (source == null || _agent == null)
                return Task.FromResult("");
            return Task.FromResult(source.Playground.Gid + _agent.Id.ToString());
        }
    }
}
