/*
 * Resolves ($GlobalConfigPath) to the agent's TalmetiaGlobalSettingsPath captured at construction.
 * A null agent leaves the path null, and later changes on the agent are not seen.
 */
using System.Threading.Tasks;

namespace ControlService.Models.VariableValueProvider
{
    public class TalmetiaGlobalConfigProvider : VariableValueProviderBase<Agent>
    {
        protected override string VariableName => "GlobalConfigPath";

        private string _globalConfigPath;
        public TalmetiaGlobalConfigProvider(Agent agent) : base(agent)
        {
            if(agent is null)
                return;
            _globalConfigPath = agent.TalmetiaGlobalSettingsPath;
        }

        public override Task<string> GetValue()
        {
            return Task.FromResult(_globalConfigPath);
        }
    }
}
