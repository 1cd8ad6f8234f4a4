/*
 * Resolution classes with explicit codes: normal 0, r3K 1, r4K 2.
 */
using System.Windows;

namespace LiveUpdate.Utility
{
    public enum SysResolution
    {
        normal=0,
        r3K=1,
        r4K=2
    }
    
}
