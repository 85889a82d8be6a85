/*
 * Two states, with Disabled as zero, the enum's default value.
 */
namespace JallaRel.DbMonitor
{
    internal enum MonitorState
    {
        Disabled = 0,
        Enabled = 1,
    }
}
