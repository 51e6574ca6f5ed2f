/*
 * Reports an operation's text result together with a success flag.
 */
namespace ControlService.Models.AMS
{
    public class AMSOperationResult
    {
        public string Result { get; set; }
        public bool Success { get; set; }
    }
}
