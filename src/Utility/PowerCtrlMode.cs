/*
 * Power actions with explicit codes: Shutdown 0, Reboot 1, Shutdown2 2.
 */
namespace LiveUpdate.Utility
{
    public enum PowerCtrlMode
    {
        Shutdown = 0,
        Reboot = 1,
        Shutdown2 = 2,
    }
}
