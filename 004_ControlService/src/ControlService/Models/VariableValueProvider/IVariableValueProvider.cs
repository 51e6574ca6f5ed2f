using System.Threading.Tasks;

namespace ControlService.Models.VariableValueProvider
{
    /// <summary>
    /// Gives the value of one variable, such as ($Session.Id), in a build's launch arguments.
    /// </summary>
    public interface IVariableValueProvider
    {
        string GetVariable();

        Task<string> GetValue();
    }
}
