/*
 * Runs the Install System flow from the welcome screen against files in the sandbox. It covers the
 * disk-space check, browsing to a package on bd0 in the path dialog, copying and installing it,
 * cancelling at several points of the copy, checking the boot application version, and a package
 * the controller rejects. In most tests one message is acknowledged with Continue before the path
 * dialog opens. Several tests first edit controller.ini or the package manifest to steer the
 * controller into the case under test. The assertions then inspect the hd0a system folder and the
 * inbox.
 */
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
                // Returns how many answers went unused, so 0 means every expected dialog appeared.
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
            // Setting SelectedItem acts as the tap, and each step changes the listing in which the
            // next item is looked up.
            foreach (string item in items) Files(f).SelectedItem = item;
        }

        /// <summary>
        /// Answers the message that opens ahead of the path dialog by tapping OK, so the install
        /// goes on.
        /// </summary>
        private static readonly Answer Continue = Answer.Tap<MessageFrm>("btnOK");

        [Fact]
        public void NotEnoughDiskSpaceStopsTheInstall()
        {
            Sandbox.Fresh();
            // Lowering the reported capacity makes the space check fail. The result of 1 shows
            // that the path dialog answer was never used.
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
                // Inside /bd0 the list holds the parent entry and the package, and ".." goes back
                // to the root listing.
                Assert.Equal(new[] { "..", "MyPackage" }, Files(f).Items.Cast<string>());
                Browse(f, "..");
                Assert.Contains("/bd0", Files(f).Items.Cast<string>());
                Browse(f, "/bd0", "MyPackage");
                Assert.Equal(new[] { "MySystem" }, Files(f).Items.Cast<string>());
                // OK stays disabled until a folder holding a system is chosen.
                Assert.False(Ui.Get<Button>(f, "btnOK").Enabled);
                Browse(f, "MySystem");
                Assert.Equal("System found", Ui.Get<Label>(f, "lblHint").Text);
                // The summary puts the root folder and the system name on separate lines with a
                // blank line between them, using \r\n breaks.
                Assert.Equal("Root folder: '/bd0/MyPackage'\r\n\r\nSystem name: 'MySystem'", Ui.Get<TextBox>(f, "tbSummary").Text);
                Assert.True(Ui.Get<Button>(f, "btnOK").Enabled);
                Ui.Click(f, "btnCancel");
            }));
        }

        [Fact]
        public void PackageIsCopiedAndInstalled()
        {
            Sandbox.Fresh();
            Form select = null;
            Assert.Equal(0, Install(Continue, Answer.On<InstallSystemSelectPath>(f =>
            {
                select = f;
                Browse(f, "/bd0", "MyPackage", "MySystem");
                Ui.Click(f, "btnOK");
            }), Answer.On<MessageFrm>(m => { Assert.Equal("Install System - Copy Complete", m.Title); Ui.Click(m, "btnOK"); })));
            // The path dialog must already be disposed, and the system must exist both on disk
            // under hd0a and in the controller's list.
            Assert.True(select.IsDisposed);
            Assert.True(File.Exists(Path.Combine(Sandbox.Root, "hd0a/MySystem/system_manifest.xml")));
            Assert.Contains("MySystem", Common.Controller.GetSystemNames());
        }
   
        [Fact]
        public void CancelDuringTheCopyStopsItAndClearsTheInbox()
        {
            Sandbox.Fresh();
            // A 1500 ms copy delay keeps the copy running long enough for Cancel to be tapped
            // while lblSteps still reads "Copying".
            File.AppendAllText(Path.Combine(Sandbox.Root, "controller.ini"), "copy.delay.ms=1500\n");
            Assert.Equal(0, Install(Continue, Answer.On<InstallSystemSelectPath>(f =>
            {
                Browse(f, "/bd0", "MyPackage", "MySystem");
                Ui.Click(f, "btnOK");
            }), Answer.On<InstallSystemCopyFiles>(f =>
            {
                Ui.Until(() => Ui.Get<Label>(f, "lblSteps").Text.StartsWith("Copying"));
                Ui.Click(f, "btnCancel");
            }), Answer.On<MessageFrm>(m =>
            {
                Assert.Equal("Do you want to cancel the installation process?", m.Summary);
                Ui.Click(m, "btnOK");
            })));
            // Confirming the cancel must leave neither the system folder nor the inbox.
            Assert.False(Directory.Exists(Path.Combine(Sandbox.Root, "hd0a/MySystem")));
            Assert.False(Directory.Exists(Path.Combine(Sandbox.Root, "hd0a/inbox")));
        }

        [Fact]
        public void CancelDuringThePrecheckCopyClearsTheInbox()
        {
            Sandbox.Fresh();
            File.AppendAllText(Path.Combine(Sandbox.Root, "controller.ini"), "copy.delay.ms=1500\n");
            string manifest = Path.Combine(Sandbox.Root, "bd0/MyPackage/installationpackage_manifest.xml");
            // installationpackage_manifest.xml is listed ahead of system_manifest.xml in the
            // package manifest, so the precheck copy has one more file to copy.
            File.WriteAllText(manifest, File.ReadAllText(manifest).Replace(">system_manifest.xml<", ">installationpackage_manifest.xml;system_manifest.xml<"));
            string inbox = Path.Combine(Sandbox.Root, "hd0a/inbox");
            Assert.Equal(0, Install(Continue, Answer.On<InstallSystemSelectPath>(f =>
            {
                Browse(f, "/bd0", "MyPackage", "MySystem");
                Ui.Click(f, "btnOK");
            }), Answer.On<InstallSystemCopyFiles>(f =>
            {
                // Cancel is tapped as soon as the inbox folder appears, and the last answer
                // acknowledges the message that follows.
                Ui.Until(() => Directory.Exists(inbox));
                Ui.Click(f, "btnCancel");
            }), Continue));
            Assert.False(Directory.Exists(inbox));
        }

        [Fact]
        public void CancelWhileTheCopyCompleteQuestionIsOpenInstallsNothing()
        {
            Sandbox.Fresh();
            InstallSystemCopyFiles copy = null;
            MessageFrm complete = null;
            Assert.Equal(0, Install(Continue, Answer.On<InstallSystemSelectPath>(f =>
            {
                Browse(f, "/bd0", "MyPackage", "MySystem");
                Ui.Click(f, "btnOK");
            }), Answer.On<InstallSystemCopyFiles>(f => copy = f), Answer.On<MessageFrm>(m =>
            {
                // The question belongs to the copy thread; the form's Cancel is tapped meanwhile.
                complete = m;
                // BeginInvoke queues the tap on the copy form's thread, so this answer returns and
                // leaves the question open.
                copy.BeginInvoke(new MethodInvoker(() => Ui.Click(copy, "btnCancel")));
            }), Answer.On<MessageFrm>(m =>
            {
                // Once the cancel is confirmed, Continue is tapped on the open question.
                Ui.Click(m, "btnOK");
                // A worker thread waits until CancelState becomes true and then queues a tap on
                // Continue through the question's own thread.
                new System.Threading.Thread(() =>
                {
                    while (!copy.CancelState) System.Threading.Thread.Sleep(10);
                    complete.BeginInvoke(new MethodInvoker(() => Ui.Click(complete, "btnOK")));
                }).Start();
            })));
            string inbox = Path.Combine(Sandbox.Root, "hd0a/inbox");
            // The test waits here because the inbox may still exist when Install returns.
            Ui.Until(() => !Directory.Exists(inbox));
            Assert.False(Directory.Exists(inbox));
            Assert.True(copy.IsDisposed);
            Assert.False(Directory.Exists(Path.Combine(Sandbox.Root, "hd0a/MySystem")));
        }

        [Fact]
        public void BootApplicationVersionIsCheckedAgainstTheController()
        {
            Sandbox.Fresh();
            // Raising the controller's boot application version above the package's makes browsing
            // into the package report a mismatch.
            Sandbox.Setting("bootapp.version=1.0.0", "bootapp.version=2.0.0");
            string summary = null;
            Assert.Equal(0, Install(Continue, Answer.On<InstallSystemSelectPath>(f => Browse(f, "/bd0", "MyPackage")),
                Answer.On<MessageFrm>(m => { summary = m.Summary; Ui.Click(m, "btnOK"); })));
            Assert.StartsWith("There is mismatch between Boot Application version", summary);

            Sandbox.Setting("bootapp.version=2.0.0", "bootapp.version=1.0.0");
            string package = Path.Combine(Sandbox.Root, "bd0/MyPackage");
            // A newer package version together with a BootServerUpgrade folder makes the
            // controller offer an upgrade instead, and the upgrade files must end up in the inbox.
            File.WriteAllText(Path.Combine(package, "installationpackage_manifest.xml"),
                File.ReadAllText(Path.Combine(package, "installationpackage_manifest.xml")).Replace("1.0.0", "1.1.0"));
            Directory.CreateDirectory(Path.Combine(package, "BootServerUpgrade"));
            File.WriteAllText(Path.Combine(package, "BootServerUpgrade/bootapp.bin"), "new boot application");
            Install(Continue, Answer.On<InstallSystemSelectPath>(f =>
            {
                Browse(f, "/bd0", "MyPackage");
                Ui.Click(f, "btnCancel");
            }), Answer.On<MessageFrm>(m => { Assert.Equal("Boot Application Upgrade", m.Title); Ui.Click(m, "btnOK"); }));
            Assert.Equal("/hd0a/inbox/BootServerUpgrade", Sandbox.State("bootapp.upgrade"));
            Assert.True(File.Exists(Path.Combine(Sandbox.Root, "hd0a/inbox/BootServerUpgrade/bootapp.bin")));
        }

        [Fact]
        public void RejectedPackageShowsTheRejection()
        {
            Sandbox.Fresh();
            string manifest = Path.Combine(Sandbox.Root, "bd0/MyPackage/installationpackage_manifest.xml");
            // Listing readme.txt in place of the system manifest makes the controller reject the
            // package, and Cancel on the message must leave nothing installed.
            File.WriteAllText(manifest, File.ReadAllText(manifest).Replace(">system_manifest.xml<", ">readme.txt<"));
            string summary = null;
            Assert.Equal(0, Install(Continue, Answer.On<InstallSystemSelectPath>(f =>
            {
                Browse(f, "/bd0", "MyPackage", "MySystem");
                Ui.Click(f, "btnOK");
            }), Answer.On<MessageFrm>(m => { summary = m.Summary; Ui.Click(m, "btnCancel"); })));
            Assert.Equal("The installation package was rejected by the controller.", summary);
            Assert.False(Directory.Exists(Path.Combine(Sandbox.Root, "hd0a/MySystem")));
        }
    }
}
