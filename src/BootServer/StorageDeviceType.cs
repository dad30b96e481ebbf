/*
 * Device kinds carry explicit values; TPU jumps to 10, leaving 5 through 9 unassigned.
 */
namespace DRAVEVIO.Robotics.BootServer
{
    public enum StorageDeviceType
    {
        Unknown = 0,
        Removable = 1,
        Ramdisk = 2,
        Remote = 3,
        Fixed = 4,
        TPU = 10
    }
}
