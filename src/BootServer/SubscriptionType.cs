/*
 * Lists subscription kinds, with NetScan first and so the zero default.
 */
namespace DRAVEVIO.Robotics.BootServer
{
    public enum SubscriptionType { NetScan, Connection, Filtered, RapidData, UNIT }
}
