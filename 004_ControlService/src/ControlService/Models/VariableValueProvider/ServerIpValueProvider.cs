/*
 * Resolves ($ServerIp) in two stages: the constructor picks DefaultServerIp or the local IP, then
 * GetValue may prefer the session's own ServerIp.
 */
using System.Threading.Tasks;

namespace ControlService.Models.VariableValueProvider;

/// <summary>
/// возвращает IP основного игорового сервера
/// </summary>
public class ServerIpValueProvider : VariableValueProviderBase<Session>
{
    private readonly Settings.Settings _settings;
    private string _serverIp;

    protected override string VariableName => "ServerIp";

    public ServerIpValueProvider(Session session, string localServerIp, Settings.Settings settings) : base(session)
    {
        _settings = settings;
        _serverIp = _settings.DefaultServerIp;
        // Sessions not launched by the hub get the local IP, while hub launches keep
        // DefaultServerIp.
        if(!session.LaunchedByHub)
            _serverIp = localServerIp;
    }

    public override Task<string> GetValue()
    {
        // Only a client matchmaking session with a non-empty ServerIp uses the session's own
        // address.
        var serverIp = (source.IsClientMatchmakingSession == true && !string.IsNullOrEmpty(source.ServerIp))
            ? source.ServerIp
            : _serverIp;
        return Task.FromResult(serverIp);
    }
}
