/*
 * Resolves ($PlaygroundType) by formatting the playground's Type with the general "G" specifier,
 * which for a defined enum value gives the member name rather than its number.
 */
using System;
using System.Threading.Tasks;
using MaMa.Model;

namespace ControlService.Models.VariableValueProvider
{
    public class PlaygroundTypeValueProvider : VariableValueProviderBase<Playground>
    {
        protected override string VariableName
        {
            get { return "PlaygroundType"; }
        }

        public PlaygroundTypeValueProvider(Playground playground) : base(playground)
        {
        }

        public override Task<string> GetValue()
        {
            return Task.FromResult(source.Type.ToString("G"));
        }
    }
}
