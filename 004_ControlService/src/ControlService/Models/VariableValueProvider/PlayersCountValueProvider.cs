/*
 * Resolves ($PlayersCount) to the number of session agents plus one when a ClientServer is set,
 * for example four agents and a client server give 5.
 */
using System.Threading.Tasks;

namespace ControlService.Models.VariableValueProvider;

public class PlayersCountValueProvider : VariableValueProviderBase<Session>
{
    protected override string VariableName => "PlayersCount";

    public PlayersCountValueProvider(Session session) : base(session)
    {
    }

    public override Task<string> GetValue()
    {
        int count = source.Agents.Count;
        if (source.ClientServer != null)
            count++;
        return Task.FromResult(count.ToString());
    }
}
