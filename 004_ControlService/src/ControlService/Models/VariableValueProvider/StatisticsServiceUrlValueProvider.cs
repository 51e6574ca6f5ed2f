using System.Threading.Tasks;
using ControlService.Models.Settings;
using ControlService.Modules;

namespace ControlService.Models.VariableValueProvider;

public class StatisticsServiceUrlValueProvider : VariableValueProviderBase<GameStatisticsSettings>
{
    private Session _session;
    private readonly AppConfigService _appConfigService;

    protected override string VariableName => "StatisticsUrl";

   
    /// <summary>
    /// Private, so every instance is created through the three-argument constructor, which also
    /// sets the session and the config service.
    /// </summary>
    private StatisticsServiceUrlValueProvider(GameStatisticsSettings value) : base(value)
    {
    }

    public StatisticsServiceUrlValueProvider(Session session, GameStatisticsSettings value, AppConfigService appConfigService) : this(value)
    {
        _session = session;
        _appConfigService = appConfigService;
    }

    public override Task<string> GetValue()
    {
        return Task.FromResult($"\"http://127.0.0.1:{_appConfigService.Port}/api/statistics/send/{_session.Guid}\"");
    }
}
