/*
 * Resolves ($GameConfigDirectory) to the folder holding the session's config file, for example
 * C:\cfg\s1\game.ini gives C:\cfg\s1.
 */
using System;
using System.IO;
using System.Threading.Tasks;

namespace ControlService.Models.VariableValueProvider
{
    public class GameConfigDirectoryValueProvider : VariableValueProviderBase<Session>
    {
        public GameConfigDirectoryValueProvider(Session value) : base(value)
        {
        }

        protected override string VariableName
        {
            get { return "GameConfigDirectory"; }
        }

        public override Task<string> GetValue()
        {
            // A null session throws ArgumentNullException, while a null SessionConfigPath makes
            // Path.GetDirectoryName return null.
            if (source is null)
                throw new ArgumentNullException();
            return Task.FromResult(Path.GetDirectoryName(source?.SessionConfigPath));
        }
    }
}
