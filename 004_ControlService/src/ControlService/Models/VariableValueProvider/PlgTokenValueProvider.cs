/*
 * Resolves ($PlgToken) to the playground token read once in the constructor. Later changes to
 * session.Playground.Token are not seen, and a null session or playground fails at construction.
 */
using System.Threading.Tasks;
using ControlService.Models.Settings;

namespace ControlService.Models.VariableValueProvider;

public class PlgTokenValueProvider : VariableValueProviderBase<Session>
{
    private readonly Settings.Settings _settings;
    private string _plgtoken;

    protected override string VariableName { get { return "PlgToken"; } }

    public PlgTokenValueProvider(Session session) : base(session)
    {
        _plgtoken = session.Playground.Token;
    }

    public override Task<string> GetValue()
    {
        return Task.FromResult(_plgtoken);
    }
}
