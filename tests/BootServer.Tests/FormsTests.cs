/*
 * Drives the welcome screen's Settings, Select System and Restart Controller dialogs end to end.
 * Each test then checks the sandbox state the dialogs wrote and that each dialog is disposed once
 * the welcome screen closes. FromWelcome taps one welcome button and hands each modal dialog that
 * opens to the next Answer in turn. Network values are typed through the NumPad's digit labels. A
 * separate test exercises the group box, NumPad, TextBox and MultiLineButton on a bare host form.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace DRAVEVIO.Robotics.BootServer.Tests
{
    /// <summary>
    /// Settings, Select System and Restart Controller, opened from the welcome screen.
    /// </summary>
    public class FormsTests
    {
        /// <summary>Taps a welcome screen button and answers the dialogs it opens; returns the answers left.</summary>
        private static int FromWelcome(string button, params Answer[] answers)
        {
            using (WelcomeFrm welcome = new WelcomeFrm())
            {
                // The using block disposes the welcome form as soon as Run returns, before the
                // caller's checks run.
                return Ui.Run(() => Ui.Click(welcome, button), answers);
            }
        }

        private static void Type(NumPad pad, TextBox box, string digits)
        {
            // The box is focused first so the NumPad types into it; each character c is tapped on
            // the label named "lbl" + c, for example "lbl7".
            box.Focus();
            foreach (char c in digits) Ui.Tap(Ui.Get<Control>(pad, "lbl" + c));
        }

        [Fact]
        public void NetworkSettingsAreReadTypedOnTheNumPadAndWritten()
        {
            Sandbox.Fresh();
            SettingsHomeForm settings = null;
            // A return of 0 means both answers were used. The settings form is kept so that its
            // disposal can be checked after the welcome screen closes.
            Assert.Equal(0, FromWelcome("btnSettings", Answer.On<SettingsHomeForm>(f =>
            {
                settings = f;
                Assert.True(Ui.Get<RadioButton>(f, "rbStaticIP").Checked);
                Assert.Equal("192.168.125.1", Ui.Get<IpAddress>(f, "ucIpAddress").ToString());
                NumPad pad = Ui.Get<NumPad>(f, "numPadControl");
                Ui.Click(pad, "lblClr");
                // Ten digits are typed starting in the first field and flow across the fields. The
                // fourth field is then set directly and edited with Delete.
                Type(pad, Ui.Get<TextBox>(Ui.Get<IpAddress>(f, "ucIpAddress"), "ipfield0"), "1921681005");
                TextBox last = Ui.Get<TextBox>(Ui.Get<IpAddress>(f, "ucIpAddress"), "ipfield3");
                last.Focus();
                last.Text = "55";
                // Only the first of the two characters is selected, so lblDelete removes that one
                // and leaves "5".
                last.Select(0, 1);
                Ui.Tap(Ui.Get<Control>(pad, "lblDelete"));
                Assert.Equal("5", last.Text);
                Type(pad, Ui.Get<TextBox>(Ui.Get<IpAddress>(f, "ucSubnet"), "ipfield0"), "2552552550");
                // OK writes the settings and opens a "Network Connection" message, which the
                // second answer acknowledges.
                Ui.Click(f, "btnOK");
            }), Answer.On<MessageFrm>(m => { Assert.Equal("Network Connection", m.Title); Ui.Click(m, "btnOK"); })));
            // Closing the welcome screen releases the settings dialog and its controls.
            foreach (string control in new[] { "numPadControl", "ucIpAddress", "gbContainer", "btnOK" })
                Assert.True(Ui.Get<Control>(settings, control).IsDisposed, control);
            Assert.True(settings.IsDisposed);
            // The method FIXIP records the static choice, and the gateway stays empty because
            // nothing was typed into it.
            Assert.Equal("FIXIP", Sandbox.State("lan.method"));
            Assert.Equal("192.168.100.5", Sandbox.State("lan.address"));
            Assert.Equal("255.255.255.0", Sandbox.State("lan.submask"));
            Assert.Equal("", Sandbox.State("lan.gateway"));

            // Cancel must leave the stored method unchanged even though automatic addressing was
            // picked in the dialog.
            FromWelcome("btnSettings", Answer.On<SettingsHomeForm>(f =>
            {
                Ui.Click(f, "rbObtainAuto");
                Ui.Click(f, "btnCancel");
            }));
            Assert.Equal("FIXIP", Sandbox.State("lan.method"));
            // The same choice confirmed with OK is written once its message is acknowledged.
            FromWelcome("btnSettings", Answer.On<SettingsHomeForm>(f =>
            {
                Ui.Click(f, "rbObtainAuto");
                Ui.Click(f, "btnOK");
            }), Answer.Tap<MessageFrm>("btnOK"));
            Assert.Equal("DHCP", Sandbox.State("lan.method"));
        }

        /// <summary>Enters text into one address field, taps OK and returns the error shown.</summary>
        private static string Refused(string field, string text)
        {
            // The message answer copies the summary before tapping OK, so the caller still has the
            // text after the dialogs close.
            string summary = null;
            FromWelcome("btnSettings", Answer.On<SettingsHomeForm>(f =>
            {
                // IpSettings sets the whole control from a dotted string, bypassing the NumPad.
                Ui.Get<IpAddress>(f, field).IpSettings = text;
                Ui.Click(f, "btnOK");
            }), Answer.On<MessageFrm>(m => { summary = m.Summary; Ui.Click(m, "btnOK"); }));
            return summary;
        }

        [Fact]
        public void InvalidAddressIsReportedAndNothingWritten()
        {
            Sandbox.Fresh();
            // Each refusal must leave the stored value at its default. A first octet of 300 is
            // above 255, and a mask whose one-bits are not contiguous is not a valid subnet mask.
            Assert.Equal("Entered IP Address is not valid.", Refused("ucIpAddress", "300.1.1.1"));
            Assert.Equal("192.168.125.1", Sandbox.State("lan.address"));
            Assert.Equal("Entered Subnet mask is not valid.", Refused("ucSubnet", "255.0.255.0"));
            Assert.Equal("255.255.255.0", Sandbox.State("lan.submask"));
        }

        private static bool Differ(System.Drawing.Bitmap a, System.Drawing.Bitmap b)
        {
            // Pixels are compared one by one using a's width and height, and the loop stops at the
            // first difference; callers pass two renderings of the same control.
            for (int x = 0; x < a.Width; x++)
                for (int y = 0; y < a.Height; y++)
                    if (a.GetPixel(x, y) != b.GetPixel(x, y)) return true;
            return false;
        }

        [Fact]
        public void SettingsControlsRedrawMoveTheCaretAndLeaveTheTextBoxToItsForm()
        {
            using (Form host = new Form())
            {
                // The controls are placed apart so that none of them overlaps the group box being
                // painted.
                GroupBox group = new GroupBox();
                group.Bounds = new System.Drawing.Rectangle(0, 0, 300, 60);
                NumPad pad = new NumPad();
                pad.Top = 60;
                TextBox box = new TextBox();
                box.Left = 300;
                MultiLineButton button = new MultiLineButton();
                host.Controls.AddRange(new Control[] { group, pad, box, button });
                host.Show();
                // DoEvents lets the shown host create and lay out its controls before they are
                // painted.
                Application.DoEvents();

                System.Drawing.Bitmap before = TpsTests.Paint(group);
                group.Title = "Network";
                System.Drawing.Bitmap titled = TpsTests.Paint(group);
                // Setting a title and then a new font must each change the rendered group box.
                Assert.True(Differ(before, titled));
                group.Font = new System.Drawing.Font("Tahoma", 20f);
                Assert.True(Differ(titled, TpsTests.Paint(group)));

                pad.Target = box;
                box.Text = "12345";
                box.Focus();
                box.SelectionStart = 3;
                // With the NumPad targeting the focused box, lblRight moves the caret one place,
                // from 3 to 4.
                Ui.Tap(Ui.Get<Control>(pad, "lblRight"));
                Assert.Equal(4, box.SelectionStart);
                pad.Dispose();
                // Disposing the NumPad must not dispose its target, which belongs to the host
                // form.
                Assert.False(box.IsDisposed);

                // Switching MultiLine on and then off again must leave it off.
                button.MultiLine = true;
                button.MultiLine = false;
                Assert.False(button.MultiLine);
            }
        }

        [Fact]
        public void ServicePCInformationOpensFromSettings()
        {
            Sandbox.Fresh();
            string ip = null;
            Form info = null;
            FromWelcome("btnSettings", Answer.On<SettingsHomeForm>(f =>
            {
                Ui.Click(f, "btnServPCInfo");
                Ui.Click(f, "btnCancel");
            }), Answer.On<ServicePCInfoForm>(f => { info = f; ip = Ui.Get<Label>(f, "lblServPortIPText").Text; Ui.Click(f, "btnOK"); }));
            Assert.Equal("192.168.125.10", ip);
            Assert.True(info.IsDisposed);
        }

        [Fact]
        public void PendantInformationShowsTheRegistryValues()
        {
            Sandbox.Fresh();
            // Points the registry lookup at a stubs/registry folder five levels above the test
            // binaries, so the Misc form reads known values.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../../stubs/registry")));
            string[] texts = null;
            Form misc = null;
            FromWelcome("btnSettings", Answer.On<SettingsHomeForm>(f =>
            {
                Ui.Click(f, "btnMisc");
                Ui.Click(f, "btnCancel");
            }), Answer.On<MiscForm>(f =>
            {
                misc = f;
                texts = new[] { "lblImageVerText", "lblPlatformText", "lblPlatformversionText" }.Select(l => Ui.Get<Label>(f, l).Text).ToArray();
                Ui.Click(f, "btnOK");
            }));
            // The three labels must show the registry values in this order: image version,
            // platform and platform version.
            Assert.Equal(new[] { "7.1.2-standin", "Pendant stand-in", "4.0" }, texts);
            Assert.True(misc.IsDisposed);
        }

        [Fact]
        public void SelectAnotherSystem()
        {
            Sandbox.Fresh();
            string restartNote = null;
            Form select = null, note = null;
            FromWelcome("btnSelectSystem", Answer.On<SelectSystemForm>(f =>
            {
                select = f;
                ListBox systems = Ui.Get<ListBox>(f, "lbSystems");
                // Before anything changes, the list shows both systems and the text box shows the
                // selected one.
                Assert.Equal(new[] { "SysA", "SysB" }, systems.Items.Cast<string>());
                Assert.Equal("SysA", Ui.Get<TextBox>(f, "tbSelectedSystem").Text);
                systems.SelectedItem = "SysB";
                // Select is tapped and then OK. Afterwards the stored selection must be SysB and
                // the follow-up message must quote the name in single quotes.
                Ui.Click(f, "btnSelect");
                Ui.Click(f, "btnOK");
            }), Answer.On<MessageFrm>(m => { note = m; restartNote = m.Summary; Ui.Click(m, "btnOK"); }));
            Assert.Equal("SysB", Sandbox.State("selected"));
            Assert.Contains("'SysB'", restartNote);
            Assert.True(select.IsDisposed && note.IsDisposed);
        }

        [Fact]
        public void DeselectAndDeleteSystems()
        {
            Sandbox.Fresh();
            FromWelcome("btnSelectSystem", Answer.On<SelectSystemForm>(f =>
            {
                Ui.Click(f, "btnDeselect");
                Assert.Equal("<No System>", Ui.Get<TextBox>(f, "tbSelectedSystem").Text);
                ListBox systems = Ui.Get<ListBox>(f, "lbSystems");
                systems.SelectedItem = "SysB";
                Ui.Click(f, "btnDelete");
                Assert.Equal(new[] { "SysA" }, systems.Items.Cast<string>());
                Ui.Click(f, "btnOK");
            }), Answer.Tap<MessageFrm>("btnOK"), Answer.Tap<MessageFrm>("btnOK"));
            // Two messages follow OK and both are acknowledged. Deselect stores an empty
            // selection, and Delete removes the system's folder as well as its list entry.
            Assert.Equal("", Sandbox.State("selected"));
            Assert.False(Directory.Exists(Path.Combine(Sandbox.Root, "hd0a/SysB")));
        }

        [Fact]
        public void RestartOffersResetOnlyForReleaseSixSystems()
        {
            Sandbox.Fresh();
            Form restart = null;
            FromWelcome("btnRestartController", Answer.On<RestartControllerForm>(f =>
            {
                restart = f;
                CheckBox reset = Ui.Get<CheckBox>(f, "cbResetSystem");
                // With SysA selected the reset box is visible, and checking it must make the
                // restart mode I_START.
                Assert.True(reset.Visible);
                reset.Checked = true;
                Ui.Click(f, "btnOK");
            }));
            Assert.Equal("I_START", Sandbox.State("restart"));
            Assert.True(restart.IsDisposed);

            // Once SysB is the selection, the reset box must be hidden and the restart mode must
            // be WARM.
            Sandbox.Setting("selected=SysA", "selected=SysB");
            FromWelcome("btnRestartController", Answer.On<RestartControllerForm>(f =>
            {
                Assert.False(Ui.Get<CheckBox>(f, "cbResetSystem").Visible);
                Ui.Click(f, "btnOK");
            }));
            Assert.Equal("WARM", Sandbox.State("restart"));
        }
    }
}
