/*
 * Declares StateStatus with three states, with values 0 to 2 in declared order.
 */
namespace AMS.API.Model
{
    public enum StateStatus
    {
        SETTINGUP, READY, NOT_READY
    }
}
