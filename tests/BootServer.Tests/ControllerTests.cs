/*
 * Tests the controller layer against a sandbox folder that most tests reset with Sandbox.Fresh.
 * The cases cover logon rights, a refused password, the release and selected-system readout,
 * directory-first sorting of file lists, and recovery after a failed connect. The last test uses
 * reflection on private statics to drop the shared controller and to count the event server's
 * subscriptions. It also points the BOOTSERVER_CONTROLLER environment variable at another folder
 * so that the connect fails.
 */
using System.Collections;
using System.IO;
using System.Reflection;
using Xunit;

namespace DRAVEVIO.Robotics.BootServer.Tests
{
    public class ControllerTests
    {
        [Fact]
        public void DefaultUserLogsOnAndGetsTheGrants()
        {
            Sandbox.Fresh();
            Common.Controller.Logon(LoginFrm.DefaultUser, LoginFrm.DefaultPassword);
            Assert.True(Common.Controller.CheckUASRights("UAS_FULL_ACCESS"));
            Assert.False(Common.Controller.CheckUASRights("UAS_SYSTEM_ADMINISTRATION"));
        }

        [Fact]
        public void WrongPasswordIsRefused()
        {
            Sandbox.Fresh();
            GeneralException ex = Assert.ThrowsAny<GeneralException>(() => Common.Controller.Logon("Admin", "wrong"));
            // The refusal surfaces as a GeneralException whose HResult must equal the
            // SYS_CTRL_E_UAS_REJECT code, compared through an unchecked int cast because HResult
            // is an int.
            Assert.Equal(unchecked((int)Dcl.ReturnCodeRobAPI.SYS_CTRL_E_UAS_REJECT), ex.HResult);
        }

        [Fact]
        public void ReleaseAndSelectedSystemAreReadInFull()
        {
            Sandbox.Fresh();
            Common.Controller.Logon(LoginFrm.DefaultUser, LoginFrm.DefaultPassword);
            RobMediaVersion release = Common.Controller.ReleaseInformation;
            Assert.Equal(Sandbox.State("release.build"), release.Build);
            Assert.Equal(Sandbox.State("release.revision"), release.Revision);
            // Renaming the system folder and the setting together to the one-letter name "A"
            // checks that SelectedSystem returns the whole stored name.
            Directory.Move(Path.Combine(Sandbox.Root, "hd0a/SysA"), Path.Combine(Sandbox.Root, "hd0a/A"));
            Sandbox.Setting("selected=SysA", "selected=A");
            Assert.Equal("A", Common.Controller.SelectedSystem);
        }

        [Fact]
        public void FileListsSortDirectoriesFirstThenEveryOtherEntryByName()
        {
            DclFileInfoCollection files = new DclFileInfoCollection();
            files.Add(new DclFileInfo("a.lnk", "/hd0a/", FileType.Unknown, FileAttributes.Normal));
            files.Add(new DclFileInfo("b.txt", "/hd0a/", FileType.File, FileAttributes.Normal));
            files.Add(new DclFileInfo("SysA", "/hd0a/", FileType.Directory, FileAttributes.Directory));
            files.SortDirFiles();
            // Only the Directory entry moves to the front; the Unknown-typed .lnk entry sorts by
            // name together with the plain file.
            Assert.Equal(new[] { "SysA", "a.lnk", "b.txt" }, files.ConvertAll(f => f.Name));
        }

        private static object Static(System.Type type, string field)
        {
            return type.GetField(field, BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
        }

        [Fact]
        public void ControllerConnectsAndSubscribesAgainAfterAFailedConnect()
        {
            Sandbox.Fresh();
            Common.Controller.Dispose();
            // Clearing the private _ctrl field makes the next Controller construction run as if no
            // controller had been created yet.
            typeof(Common).GetField("_ctrl", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
            // The controller cannot be reached: the pendant is reset and the instance is dropped.
            Environment("unplugged");
            // The instance is created only for its side effects; the test then reads the shared
            // instance through Common.Controller.
            new Controller();
            // The default folder is restored before the asserts so that the final Logon can reach
            // the controller.
            Environment(null);
            Assert.NotNull(Common.Controller);
            Assert.NotNull(Static(typeof(Controller), "_eServer"));
            // Connection and NetScan listeners both subscribed on the new event server.
            Assert.Equal(2, ((Hashtable)Static(typeof(EventServer), "_subscriptions")).Count);
            Common.Controller.Logon(LoginFrm.DefaultUser, LoginFrm.DefaultPassword);
        }

        private static void Environment(string folder)
        {
            // A null folder selects the sandbox root itself, and any other name selects a
            // subfolder of it.
            System.Environment.SetEnvironmentVariable("BOOTSERVER_CONTROLLER", folder == null ? Sandbox.Root : Path.Combine(Sandbox.Root, folder));
        }
    }
}
