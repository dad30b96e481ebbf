/*
 * Lists the IP address methods, with None as the zero default value.
 */
namespace DRAVEVIO.Robotics.BootServer
{
    public enum IPMethod { None, FixIP, DHCP }
}
