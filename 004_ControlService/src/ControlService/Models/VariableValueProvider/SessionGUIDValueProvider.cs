/*
 * Resolves ($SessionGuid) to the session Guid in the default Guid text form, 32 hex digits in
 * hyphenated groups. A null session throws.
 */
using System;
using System.Threading.Tasks;

namespace ControlService.Models.VariableValueProvider
{
    public class SessionGUIDValueProvider : VariableValueProviderBase<Session>
    {
        protected override string VariableName
        {
            get { return "SessionGuid"; }
        }

        public SessionGUIDValueProvider(Session value) : base(value)
        {
        }

        public override Task<string> GetValue()
        {
            return Task.FromResult(source.Guid.ToString());
        }
    }
}
