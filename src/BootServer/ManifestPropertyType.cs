/*
 * Internal list of manifest property kinds, where None is the zero default value.
 */
namespace DRAVEVIO.Robotics.BootServer
{
    internal enum ManifestPropertyType
    {
        None,
        AdditionalFiles,
        Backup,
        BootServerUpgrade,
        Licenses,
        Product,
        System,
        Controller,
        UAS
    }
}
