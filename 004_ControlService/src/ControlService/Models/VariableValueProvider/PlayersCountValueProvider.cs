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
        int count = ary.Agents.Count;
        if (ary.ClientServer != null)
            count++;
        return Task.FromResult(count.ToString());
    }
}
