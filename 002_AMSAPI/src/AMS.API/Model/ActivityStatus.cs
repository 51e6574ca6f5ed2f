/*
 * Lists three activity states, with implicit values 0 to 2 in declared order.
 */
namespace AMS.API.Model
{
    public enum ActivityStatus
    {
        DELETED, STOPPED, RUNNING
    }
}
