/*
 * Resolves ($teamid) by looking up the first HMDBindList entry whose HMD equals the given string
 * and returning its PVPTeamId as text, or "-1" when no entry matches.
 */
using System.Linq;
using System.Threading.Tasks;
using ControlService.DataBaseContext;

namespace ControlService.Models.VariableValueProvider
{
    public class NativeTeamIdProvider : VariableValueProviderBase<string>
    {
        protected readonly string _value;

        public NativeTeamIdProvider(string value) : base(value)
        {
            this._value = value;
        }

        protected override string VariableName 
            => "teamid";
        
        public override Task<string> GetValue()
        {
            using DataContext context = Startup.dataContext;
            HMDtoAgentBind agent = context.HMDBindList.FirstOrDefault(h => h.HMD == _value);
            // The database is queried on every GetValue call.
            return agent == null ? Task.FromResult("-1") : Task.FromResult(agent.PVPTeamId.ToString());
        }
    }
}
