/*
 * Defines four lowercase schedule item states; their underlying numbers run 0 to 3 in declaration
 * order.
 */
namespace ControlService.Web.Model
{
    public enum ScheduleItemStatus
    {
        ongoing,
        closed,
        confirmed,
        free
    }
}
