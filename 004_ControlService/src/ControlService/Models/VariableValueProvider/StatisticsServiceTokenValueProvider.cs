/*
 * Resolves ($SecretToken) to the statistics settings' Token, substituting an empty string when the
 * token is unset. Null settings throw when the value is read.
 */
using System.Threading.Tasks;
using ControlService.Models.Settings;

namespace ControlService.Models.VariableValueProvider;

public class StatisticsServiceTokenValueProvider : VariableValueProviderBase<GameStatisticsSettings>
{
    protected override string VariableName => "SecretToken";

   
    public StatisticsServiceTokenValueProvider(GameStatisticsSettings value) : base(value)
    {
    }

    public override Task<string> GetValue()
    {
        return Task.FromResult(source.Token ?? "");
    }
}
