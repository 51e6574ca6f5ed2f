/*
 * Supplies the ($App.Language) token from the session's language name. A session without a
 * language yields null, while a null session throws on access.
 */
using System.Threading.Tasks;
using Talmetia.Model;

using ControlService.Modules.Location;
namespace ControlService.Models.VariableValueProvider
{
    public class AppLanguageValueProvider : VariableValueProviderBase<Session>
    {
        public AppLanguageValueProvider(Session value) : base(value)
        {
        }

        protected override string VariableName
        {
            get { return "App.Language"; }
        }

        public override Task<string> GetValue()
        {
            return Task.FromResult(source.Language?.Name);
        }
    }
}
