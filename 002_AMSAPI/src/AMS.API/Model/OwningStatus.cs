/*
 * Four ownership states, with implicit values 0 to 3 in declared order.
 */
namespace AMS.API.Model
{
    public enum OwningStatus
    {
        FREE, CLOSED, PROVIDED, HOLDED
    }
}
