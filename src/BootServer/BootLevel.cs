/*
 * Enumerates boot levels; Unknown is first, so it is the zero default.
 */
namespace DRAVEVIO.Robotics.BootServer
{
    public enum BootLevel { Unknown, System, Bootserver }
}
