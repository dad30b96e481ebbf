using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace DRAVEVIO.Robotics.BootServer.Tests
{
    /// <summary>
    /// Install System from the stand-in's USB device (bd0), opened from the welcome screen.
    /// </summary>
    public class InstallTests
    {
        private static int Install(params Answer[] answers)
        {
            using (WelcomeFrm welcome = new WelcomeFrm())
            {
                return Ui.Run(() => Ui.Click(welcome, "btnInstallSystem"), answers);
            }
        }

        private static ListBox Files(InstallSystemSelectPath f)
        {
            return Ui.Get<ListBox>(f, "lbFiles");
        }

        /// <summary>Taps the folders in turn, as the operator browses to a system.</summary>
        private static void Browse(InstallSystemSelectPath f, params string[] items)
        {
            foreach (string item in items) Files(f).SelectedItem = item;
        }

        private static void Setting(string from, string to)
        {
            string ini = Path.Combine(Sandbox.Root, "controller.ini");
            File.WriteAllText(ini, File.ReadAllText(ini).Replace(from, to));
        }

        private static readonly Answer Continue = Answer.Tap<MessageFrm>("btnOK");

        [Fact]
        public void NotEnoughDiskSpaceStopsTheInstall()
        {
            Sandbox.Fresh();
            File.AppendAllText(Path.Combine(Sandbox.Root, "controller.ini"), "disk.capacity=1000000\n");
            string title = null;
            Assert.Equal(1, Install(Answer.On<MessageFrm>(m => { title = m.Title; Ui.Click(m, "btnOK"); }),
                Answer.Tap<InstallSystemSelectPath>("btnCancel")));
            Assert.Equal("Not enough disk space", title);
        }

        [Fact]
        public void BrowseFindsTheRootAndTheSystem()
        {
            Sandbox.Fresh();
            Install(Continue, Answer.On<InstallSystemSelectPath>(f =>
            {
                Assert.Contains("/bd0", Files(f).Items.Cast<string>());
                Browse(f, "/bd0");
                Assert.Equal(new[] { "..", "MyPackage" }, Files(f).Items.Cast<string>());
                Browse(f, "..");
                Assert.Contains("/bd0", Files(f).Items.Cast<string>());
                Browse(f, "/bd0", "MyPackage");
                Assert.Equal(new[] { "MySystem" }, Files(f).Items.Cast<string>());
                Assert.False(Ui.Get<Button>(f, "btnOK").Enabled);
                Browse(f, "MySystem");
                Assert.Equal("System found", Ui.Get<Label>(f, "lblHint").Text);
                Assert.Equal("Root folder: '/bd0/MyPackage'\r\n\r\nSystem name: 'MySystem'", Ui.Get<TextBox>(f, "tbSummary").Text);
                Assert.True(Ui.Get<Button>(f, "btnOK").Enabled);
                Ui.Click(f, "btnCancel");
            }));
        }

        [Fact]
        public void PackageIsCopiedAndInstalled()
        {
            Sandbox.Fresh();
            Assert.Equal(0, Install(Continue, Answer.On<InstallSystemSelectPath>(f =>
            {
                Browse(f, "/bd0", "MyPackage", "MySystem");
                Ui.Click(f, "btnOK");
            }), Answer.On<MessageFrm>(m => { Assert.Equal("Install System - Copy Complete", m.Title); Ui.Click(m, "btnOK"); })));
            Assert.True(File.Exists(Path.Combine(Sandbox.Root, "hd0a/MySystem/system_manifest.xml")));
            Assert.Contains("MySystem", Common.Controller.GetSystemNames());
        }
    }
}
