using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ControlService.Models.VariableValueProvider
{
    /// <summary>
    /// The paths of the location's other games, comma-separated, for a session that offers them (the hub).
    /// </summary>
    public class GamesListValueProvider : VariableValueProviderBase<List<Application>>
    {
        private readonly Session _session;

        public GamesListValueProvider(List<Application> apps, Session session) : base(apps)
        {
            _session = session;
        }

        protected override string VariableName => "GamesList";

        /// <summary>
        /// Leaves out deleted apps and the session's own app; a null source gives an empty string.
        /// Two remaining apps with paths a and b give "a,b".
        /// </summary>
        public override Task<string> GetValue()
        {
            var games = source?.Where(a => !a.IsDeleted && a.Gid != _session.App?.Gid).Select(a => a.Path) ?? Enumerable.Empty<string>();
            return Task.FromResult(string.Join(",", games));
        }
    }
}
