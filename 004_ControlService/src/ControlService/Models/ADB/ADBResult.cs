/*
 * Reports an operation outcome as a success flag plus message text.
 */
namespace ControlService.Models.ADB
{
    public class ADBResult
    {
        public bool Success { get; set;}
        public string Message { get; set; }
    }
}
