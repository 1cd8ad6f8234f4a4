/*
 * Process states with explicit codes 0 to 2, where Idle is 0.
 */
namespace LiveUpdate.Utility
{
    public enum ProcessState
    {
        Idle = 0,
        Busy_In_Updating = 1,
        New_Program_For_Update = 2,
    }
}
