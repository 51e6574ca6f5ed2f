/*
 * Resolves ($playername) by finding the first HMDBindList entry whose HMD equals the given string
 * and returning its Name, or "undefined" when nothing matches.
 */
using System.Linq;
using System.Threading.Tasks;
using ControlService.DataBaseContext;

namespace ControlService.Models.VariableValueProvider
{
    public class NativeClientNameValueProvider : VariableValueProviderBase<string>
    {
        protected readonly string _value;

        public NativeClientNameValueProvider(string value) : base(value)
        {
            this._value = value;
        }

        protected override string VariableName 
            => "playername";
        
        /// <summary>
        /// Shares its token with ClientNameValueProvider, but falls back to "undefined" rather than
        /// an empty string.
        /// </summary>
        public override Task<string> GetValue()
        {
            using DataContext context = Startup.dataContext;
            HMDtoAgentBind agent = context.HMDBindList.FirstOrDefault(h => h.HMD == _value);
            return agent == null ? Task.FromResult("undefined") : Task.FromResult(agent.Name);
        }
    }
}
