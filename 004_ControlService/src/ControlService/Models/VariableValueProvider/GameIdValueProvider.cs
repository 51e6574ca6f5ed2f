/*
 * Resolves ($gameid) to the application's Gid as decimal text. It throws ArgumentNullException
 * when no application is given rather than producing an empty value.
 */
using System;
using System.Threading.Tasks;

namespace ControlService.Models.VariableValueProvider
{
    public class GameIdValueProvider : VariableValueProviderBase<Application>
    {
        protected readonly Application _app;

        public GameIdValueProvider(Application value) : base(value)
        {
        }

        protected override string VariableName
        {
            get { return "gameid"; }
        }

        public override Task<string> GetValue()
        {
            if (source is null)
                throw new ArgumentNullException();
            return Task.FromResult(source.Gid.ToString());
        }
    }
}
