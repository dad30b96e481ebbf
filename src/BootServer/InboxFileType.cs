/*
 * Classifies inbox file kinds, with Controller as the zero default value.
 */
namespace DRAVEVIO.Robotics.BootServer
{
    public enum InboxFileType
    {
        Controller,
        System,
        InstallPackage,
        UpdatePackage,
        UpdateSummary,
        License,
        ProdSettings
    }
}
