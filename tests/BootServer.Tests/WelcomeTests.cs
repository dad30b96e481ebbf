/*
 * Runs the welcome form against a fresh copy of the sample controller folder, which Sandbox.Fresh
 * creates and points the form at through an environment variable before each test. The tests cover
 * the default logon at start, copying and showing the startup error report, switching users
 * through the login dialog and opening that dialog when the default logon is refused. Ui.Run
 * answers the dialogs the form opens in order, and Ui.Get reads the form's private labels, buttons
 * and login form.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace DRAVEVIO.Robotics.BootServer.Tests
{
    public class WelcomeTests
    {
        [Fact]
        public void StartLogsOnTheDefaultUserAndShowsNameVersionAndInstallRight()
        {
            Sandbox.Fresh();
            LoginFrm login;
            using (WelcomeFrm welcome = new WelcomeFrm())
            {
                Assert.Equal(LoginFrm.DefaultUser, Ui.Get<Label>(welcome, "lblUser").Text);
                // The version label must show the release.name value from the sandbox settings
                // file.
                Assert.Equal(Sandbox.State("release.name"), Ui.Get<Label>(welcome, "lblVersion").Text);
                Assert.True(Ui.Get<Button>(welcome, "btnInstallSystem").Enabled);
                login = Ui.Get<LoginFrm>(welcome, "_loginFrm");
            }
            // Disposing the welcome form also disposes its login form.
            Assert.True(login.IsDisposed);
        }

        [Fact]
        public void StartupErrorReportIsCopiedAndShownOnlyWhenPresent()
        {
            // Deletes any copy left by an earlier run, so the first start finds no report.
            File.Delete("/temp/BSReason");
            Sandbox.Fresh();
            // A result of 1 means the ErrorFrm answer went unused, so no error form opened without
            // a report.
            Assert.Equal(1, Ui.Run(() => new WelcomeFrm().Dispose(), Answer.Tap<ErrorFrm>("btnOK")));

            string report = Path.Combine(Sandbox.Root, "hd0a/INTERNAL/BSReason");
            Directory.CreateDirectory(Path.GetDirectoryName(report));
            // The report is placed in the sandbox folder, where the form looks for it at start.
            File.WriteAllText(report, "Disk check failed\nSystem SysA not started\n");
            string details = null;
            Assert.Equal(0, Ui.Run(() => new WelcomeFrm().Dispose(), Answer.On<ErrorFrm>(f => { details = f.Details; Ui.Click(f, "btnOK"); })));
            Assert.Equal(File.ReadAllText(report), File.ReadAllText("/temp/BSReason"));
            // The shown details carry the report's \n line breaks as \r\n.
            Assert.Contains("Disk check failed\r\nSystem SysA not started\r\n", details);
        }

        [Fact]
        public void LogOffAndLogOnAsAnotherUser()
        {
            Sandbox.Fresh();
            using (WelcomeFrm welcome = new WelcomeFrm())
            {
                // Tapping the user picture asks for confirmation with Cancel available; OK logs
                // off and opens the login dialog.
                Ui.Run(() => Ui.Click(welcome, "pbUser"), Answer.On<MessageFrm>(m => { Assert.True(m.CancelEnabled); Ui.Click(m, "btnOK"); }));
                LoginFrm login = Ui.Get<LoginFrm>(welcome, "_loginFrm");
                ListBox users = Ui.Get<ListBox>(login, "lbUsers");
                Assert.True(login.Visible);
                Assert.Equal(new[] { "Default User", "Operator", "Admin" }, users.Items.Cast<string>());

                users.SelectedItem = "Operator";
                Ui.Get<TextBox>(login, "tbPassword").Text = "wrong";
                // A wrong password opens one message, which is answered, and the login dialog
                // stays open.
                Assert.Equal(0, Ui.Run(() => Ui.Click(login, "btnOK"), Answer.Tap<MessageFrm>("btnOK")));
                Assert.True(login.Visible);

                Ui.Get<TextBox>(login, "tbPassword").Text = "operator";
                Ui.Click(login, "btnOK");
                Assert.False(login.Visible);
                Assert.Equal("Operator", Ui.Get<Label>(welcome, "lblUser").Text);
                // After Operator logs on, the dialog closes, the user label changes and installing
                // is disabled for that user.
                Assert.False(Ui.Get<Button>(welcome, "btnInstallSystem").Enabled);
            }
        }

        [Fact]
        public void RefusedDefaultLogonOpensTheLoginDialog()
        {
            Sandbox.Fresh();
            // Changes the default user's stored password so the logon at start is refused.
            Sandbox.Setting("Default User;robotics", "Default User;changed");
            using (WelcomeFrm welcome = new WelcomeFrm())
            {
                welcome.Show();
                LoginFrm login = Ui.Get<LoginFrm>(welcome, "_loginFrm");
                // Showing the form starts the refused logon, and the login dialog appears through
                // the message loop.
                Ui.Until(() => login.Visible);
                Assert.True(login.Visible);
                login.Hide();
            }
        }
    }
}
