/*
 * Lists restart modes in declared order, with WarmStart as the zero default.
 */
namespace DRAVEVIO.Robotics.BootServer
{
    public enum RestartModeType { WarmStart, ColdStart, PStart, IStart, XStart, SStart, BStart }
}
