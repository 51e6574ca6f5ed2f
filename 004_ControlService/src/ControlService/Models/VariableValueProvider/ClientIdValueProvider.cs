/*
 * Resolves the ($id) token to the key under which a given agent appears in the session's Agents
 * collection, matched by agent Id.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

using ControlService.Modules.Location;
namespace ControlService.Models.VariableValueProvider
{
    public class ClientIdValueProvider : VariableValueProviderBase<Session>
    {
        protected readonly Agent _agent;

        public ClientIdValueProvider(Session value) : base(value)
        {
        }

        public ClientIdValueProvider(Session value, Agent agent) : this(value)
        {
            this._agent = agent;
        }

        protected override string VariableName
        {
            get { return "id"; }
        }

        public override Task<string> GetValue()
        {
            // With the one-argument constructor _agent stays null, so the value is always an empty
            // string.
            if (source is null || _agent == null)
                return Task.FromResult("");
            var agent = source.Agents?.FirstOrDefault(p => p.Value.Id == _agent.Id);
            // A null lookup, for instance when Agents is null, raises InvalidOperationException
            // instead of returning empty.
            if (agent == null)
                throw new InvalidOperationException("Cannot find agent in session");
            return Task.FromResult(agent?.Key.ToString());
        }
    }
}
