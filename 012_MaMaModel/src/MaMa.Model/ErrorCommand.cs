/*
 * Error message whose only added field, error, carries the error text.
 */
namespace MaMa.Model
{
    public class ErrorCommand : Command
    {
        public string error { get; set; }
    }
}
