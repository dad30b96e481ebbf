/*
 * Tells files from directories; Unknown is first and so the zero default.
 */
namespace DRAVEVIO.Robotics.BootServer
{
    public enum FileType { Unknown, File, Directory }
}
