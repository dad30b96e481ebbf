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
                return Ui.Run(() => Ui.Click(welcome, button), answers);
            }
        }

        private static void Type(NumPad pad, TextBox box, string digits)
        {
            box.Focus();
            foreach (char c in digits) Ui.Tap(Ui.Get<Control>(pad, "lbl" + c));
        }

        [Fact]
        public void NetworkSettingsAreReadTypedOnTheNumPadAndWritten()
        {
            Sandbox.Fresh();
            Assert.Equal(0, FromWelcome("btnSettings", Answer.On<SettingsHomeForm>(f =>
            {
                Assert.True(Ui.Get<RadioButton>(f, "rbStaticIP").Checked);
                Assert.Equal("192.168.125.1", Ui.Get<IpAddress>(f, "ucIpAddress").ToString());
                NumPad pad = Ui.Get<NumPad>(f, "numPadControl");
                Ui.Click(pad, "lblClr");
                Type(pad, Ui.Get<TextBox>(Ui.Get<IpAddress>(f, "ucIpAddress"), "ipfield0"), "1921681005");
                Type(pad, Ui.Get<TextBox>(Ui.Get<IpAddress>(f, "ucSubnet"), "ipfield0"), "2552552550");
                Ui.Click(f, "btnOK");
            }), Answer.On<MessageFrm>(m => { Assert.Equal("Network Connection", m.Title); Ui.Click(m, "btnOK"); })));
            Assert.Equal("FIXIP", Sandbox.State("lan.method"));
            Assert.Equal("192.168.100.5", Sandbox.State("lan.address"));
            Assert.Equal("255.255.255.0", Sandbox.State("lan.submask"));
            Assert.Equal("", Sandbox.State("lan.gateway"));

            FromWelcome("btnSettings", Answer.On<SettingsHomeForm>(f =>
            {
                Ui.Click(f, "rbObtainAuto");
                Ui.Click(f, "btnCancel");
            }));
            Assert.Equal("FIXIP", Sandbox.State("lan.method"));
            FromWelcome("btnSettings", Answer.On<SettingsHomeForm>(f =>
            {
                Ui.Click(f, "rbObtainAuto");
                Ui.Click(f, "btnOK");
            }), Answer.Tap<MessageFrm>("btnOK"));
            Assert.Equal("DHCP", Sandbox.State("lan.method"));
        }

        [Fact]
        public void InvalidAddressIsReportedAndNothingWritten()
        {
            Sandbox.Fresh();
            string summary = null;
            FromWelcome("btnSettings", Answer.On<SettingsHomeForm>(f =>
            {
                Ui.Get<IpAddress>(f, "ucIpAddress").IpSettings = "300.1.1.1";
                Ui.Click(f, "btnOK");
            }), Answer.On<MessageFrm>(m => { summary = m.Summary; Ui.Click(m, "btnOK"); }));
            Assert.Equal("Entered IP Address is not valid.", summary);
            Assert.Equal("192.168.125.1", Sandbox.State("lan.address"));
        }

        [Fact]
        public void ServicePCInformationOpensFromSettings()
        {
            Sandbox.Fresh();
            string ip = null;
            FromWelcome("btnSettings", Answer.On<SettingsHomeForm>(f =>
            {
                Ui.Click(f, "btnServPCInfo");
                Ui.Click(f, "btnCancel");
            }), Answer.On<ServicePCInfoForm>(f => { ip = Ui.Get<Label>(f, "lblServPortIPText").Text; Ui.Click(f, "btnOK"); }));
            Assert.Equal("192.168.125.10", ip);
        }

        [Fact]
        public void PendantInformationShowsTheRegistryValues()
        {
            Sandbox.Fresh();
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../../stubs/registry")));
            string[] texts = null;
            FromWelcome("btnSettings", Answer.On<SettingsHomeForm>(f =>
            {
                Ui.Click(f, "btnMisc");
                Ui.Click(f, "btnCancel");
            }), Answer.On<MiscForm>(f =>
            {
                texts = new[] { "lblImageVerText", "lblPlatformText", "lblPlatformversionText" }.Select(l => Ui.Get<Label>(f, l).Text).ToArray();
                Ui.Click(f, "btnOK");
            }));
            Assert.Equal(new[] { "7.1.2-standin", "Pendant stand-in", "4.0" }, texts);
        }

        [Fact]
        public void SelectAnotherSystem()
        {
            Sandbox.Fresh();
            string restartNote = null;
            FromWelcome("btnSelectSystem", Answer.On<SelectSystemForm>(f =>
            {
                ListBox systems = Ui.Get<ListBox>(f, "lbSystems");
                Assert.Equal(new[] { "SysA", "SysB" }, systems.Items.Cast<string>());
                Assert.Equal("SysA", Ui.Get<TextBox>(f, "tbSelectedSystem").Text);
                systems.SelectedItem = "SysB";
                Ui.Click(f, "btnSelect");
                Ui.Click(f, "btnOK");
            }), Answer.On<MessageFrm>(m => { restartNote = m.Summary; Ui.Click(m, "btnOK"); }));
            Assert.Equal("SysB", Sandbox.State("selected"));
            Assert.Contains("'SysB'", restartNote);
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
            Assert.Equal("", Sandbox.State("selected"));
            Assert.False(Directory.Exists(Path.Combine(Sandbox.Root, "hd0a/SysB")));
        }

        [Fact]
        public void RestartOffersResetOnlyForReleaseSixSystems()
        {
            Sandbox.Fresh();
            FromWelcome("btnRestartController", Answer.On<RestartControllerForm>(f =>
            {
                CheckBox reset = Ui.Get<CheckBox>(f, "cbResetSystem");
                Assert.True(reset.Visible);
                reset.Checked = true;
                Ui.Click(f, "btnOK");
            }));
            Assert.Equal("I_START", Sandbox.State("restart"));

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
