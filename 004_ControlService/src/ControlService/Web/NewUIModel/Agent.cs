/*
 * Declares an empty Agent class with a parameterless constructor.
 */
namespace ControlService.Web.NewUIModel
{
    public class Agent
    {
        public Agent()
        {

        }
    }
}
