/*
 * Filter values are distinct powers of two, so they can be OR-combined.
 */
namespace DRAVEVIO.Robotics.BootServer
{
    public enum EventFilter
    {
        None = 0,
        Mirror = 1,
        EventOnly = 2,
        Controller = 4,
        PrioHigh = 8,
    }
}
