/*
 * Resolves ($LocationId) to the location's Gid as text. A null location throws when the value is
 * read, not at construction.
 */
using System.Threading.Tasks;

namespace ControlService.Models.VariableValueProvider
{
    public class LocationIdValueProvider : VariableValueProviderBase<Location>
    {
        protected override string VariableName => "LocationId";

        public LocationIdValueProvider(Location location) : base(location)
        {
        }

        public override Task<string> GetValue()
        {
            return Task.FromResult(source.Gid.ToString());
        }
    }
}
