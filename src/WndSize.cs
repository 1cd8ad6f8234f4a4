/*
 * Three window size levels, numbered 0 to 2 in declaration order.
 */
namespace LiveUpdate
{
    public enum WndSize { normal = 0, middle, large }
}
