/*
 * Names the states of a host search screen, with None (0) as the unset state.
 */
namespace FenleRix.Controls.Flow
{
    public enum HostSearchControlScreen_State
    {
        None = 0,
        Failed = 1,
        Scanning = 2,
        Success = 3,
    }
}
