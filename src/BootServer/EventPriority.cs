/*
 * Lists event priorities in declared order, with High as the zero default.
 */
namespace DRAVEVIO.Robotics.BootServer
{
    public enum EventPriority { High, Normal, Low, EventLog, Tpx, Mastership }
}
