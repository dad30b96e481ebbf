/*
 * Lets the user choose how the controller gets its network address (no address, automatic through
 * DHCP, or a static address with subnet mask and optional gateway) and applies the choice through
 * Common.Controller. Init must be called first: it stores the form to return to and loads the
 * radio buttons and address fields from the controller's current configuration. The radio buttons
 * share one handler that enables the address fields and shows the number pad only for the static
 * choice. Focus handlers on the text boxes inside each address field point the number pad at
 * whichever box has focus. On OK, static values pass three validators before SetIPSettings is
 * called; then either an error dialog keeps this form up or a restart notice hands control back to
 * the parent form.
 */
using System;
using DRAVEVIO.Robotics.Dcl;
using System.Drawing;
using System.Windows.Forms;
using System.Text.RegularExpressions;

namespace DRAVEVIO.Robotics.BootServer
{
    /// <summary>
    /// SettingsHomeForm for the network connection settings of the controller
    /// </summary>
    public class SettingsHomeForm : System.Windows.Forms.Form
    {
        private MultiLineButton btnCancel;
        private GroupBox gbContainer;
        private System.Windows.Forms.Panel pnlButtons;
        private MultiLineButton btnOK;
        private MultiLineButton btnMisc;
        private MultiLineButton btnServPCInfo;
        private System.Windows.Forms.Label lblGateway;
        private System.Windows.Forms.Label lblSubnet;
        private System.Windows.Forms.RadioButton rbObtainAuto;
        private System.Windows.Forms.RadioButton rbStaticIP;
        private System.Windows.Forms.RadioButton rbNoIP;
        private System.Windows.Forms.Label lblIpAddress;
        private IpAddress ucIpAddress;
        private IpAddress ucGateway;
        private IpAddress ucSubnet;
        /// <summary>
        /// Form shown again when this one finishes; it is set only by Init, and OnOKClick (on
        /// success) and OnCancelClick both call Show on it, so Init must run before either button
        /// is used.
        /// </summary>
        private Form _parent;
        /// <summary>
        /// Shared number pad; the focus handlers below switch its Target between the text boxes of
        /// the three address fields.
        /// </summary>
        private NumPad numPadControl;

        /// <summary>
        /// Constructor
        /// </summary>
        public SettingsHomeForm()
        {
            InitializeComponent();

            // Runs after InitializeComponent because it walks the child controls that the designer
            // code creates inside each address field.
            TextBoxFocusEvent();
        }

        /// <summary>
        /// Wires all three address fields; a failure is reported through ExceptionHelp and the
        /// constructor still completes.
        /// </summary>
        private void TextBoxFocusEvent()
        {
            try
            {
                RegisterEvents(ucIpAddress);
                RegisterEvents(ucSubnet);
                RegisterEvents(ucGateway);
            }
            catch (Exception ex)
            {
               ExceptionHelp.HandleException(this, "TextBoxFocusEvent", ex);
            }
        }

        /// <summary>
        /// Hooks only the direct children of the address control that are text boxes; any other
        /// child, and anything nested deeper, gets no handlers, so the number pad never targets it.
        /// </summary>
        private void RegisterEvents(IpAddress ipControl)
        {
            TextBox textBox;
            foreach (Object control in ipControl.Controls)
            {
                textBox = control as TextBox;
                if (textBox != null)
                {
                    textBox.GotFocus += new EventHandler(SettingsHomeForm_GotFocus);
                    textBox.LostFocus += new EventHandler(SettingsHomeForm_LostFocus);
                }
            }
        }

        private void SettingsHomeForm_LostFocus(object sender, EventArgs e)
        {
            // Clearing on focus loss keeps the number pad from typing into a box that no longer
            // has focus; it has no target until another box gains focus.
            numPadControl.Target = null;
        }

        private void SettingsHomeForm_GotFocus(object sender, EventArgs e)
        {
            // Every text box of all three address fields shares this handler, so the pad follows
            // the most recently focused box.
            numPadControl.Target = sender as TextBox;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                // Child controls are disposed only on an explicit Dispose call, not from a
                // finalizer. If one Common.Dispose call throws, the rest of the list is skipped,
                // but the error is reported and base.Dispose below still runs.
                if (disposing)
                {
                    Common.Dispose(btnCancel);
                    Common.Dispose(gbContainer);
                    Common.Dispose(pnlButtons);
                    Common.Dispose(btnOK);
                    Common.Dispose(btnMisc);
                    Common.Dispose(btnServPCInfo);
                    Common.Dispose(lblGateway);
                    Common.Dispose(lblSubnet);
                    Common.Dispose(rbObtainAuto);
                    Common.Dispose(rbStaticIP);
                    Common.Dispose(rbNoIP);
                    Common.Dispose(lblIpAddress);
                    Common.Dispose(ucIpAddress);
                    Common.Dispose(ucGateway);
                    Common.Dispose(ucSubnet);
                    Common.Dispose(numPadControl);
                }
            }
            catch (Exception e)
            {
                ExceptionHelp.HandleException(this, "Dispose", e);
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.pnlButtons = new System.Windows.Forms.Panel();
            this.btnCancel = new MultiLineButton();
            this.btnOK = new MultiLineButton();
            this.btnMisc = new MultiLineButton();
            this.btnServPCInfo = new MultiLineButton();
            this.gbContainer = new GroupBox();
            this.numPadControl = new NumPad();
            this.lblGateway = new System.Windows.Forms.Label();
            this.lblSubnet = new System.Windows.Forms.Label();
            this.rbObtainAuto = new System.Windows.Forms.RadioButton();
            this.rbStaticIP = new System.Windows.Forms.RadioButton();
            this.rbNoIP = new System.Windows.Forms.RadioButton();
            this.lblIpAddress = new System.Windows.Forms.Label();
            this.ucGateway = new DRAVEVIO.Robotics.BootServer.IpAddress();
            this.ucSubnet = new DRAVEVIO.Robotics.BootServer.IpAddress();
            this.ucIpAddress = new DRAVEVIO.Robotics.BootServer.IpAddress();
            this.pnlButtons.SuspendLayout();
            this.gbContainer.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlButtons
            // 
            this.pnlButtons.BackColor = System.Drawing.Color.WhiteSmoke;
            this.pnlButtons.Controls.Add(this.btnCancel);
            this.pnlButtons.Controls.Add(this.btnOK);
            this.pnlButtons.Controls.Add(this.btnMisc);
            this.pnlButtons.Controls.Add(this.btnServPCInfo);
            this.pnlButtons.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pnlButtons.Location = new System.Drawing.Point(0, 396);
            this.pnlButtons.Name = "pnlButtons";
            this.pnlButtons.Size = new System.Drawing.Size(640, 84);
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.btnCancel.BackColor = System.Drawing.Color.WhiteSmoke;
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Font = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Regular);
            this.btnCancel.Location = new System.Drawing.Point(495, 12);
            this.btnCancel.MultiLine = false;
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(118, 56);
            this.btnCancel.TabIndex = 7;
            this.btnCancel.Tag = "4";
            this.btnCancel.Text = "Cancel";
            this.btnCancel.Click += new System.EventHandler(this.OnCancelClick);
            // 
            // btnOK
            // 
            this.btnOK.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.btnOK.BackColor = System.Drawing.Color.WhiteSmoke;
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Font = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Regular);
            this.btnOK.Location = new System.Drawing.Point(339, 12);
            this.btnOK.MultiLine = false;
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(118, 56);
            this.btnOK.TabIndex = 8;
            this.btnOK.Tag = "3";
            this.btnOK.Text = "OK";
            this.btnOK.Click += new System.EventHandler(this.OnOKClick);
            // 
            // btnMisc
            // 
            this.btnMisc.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.btnMisc.BackColor = System.Drawing.Color.WhiteSmoke;
            this.btnMisc.Font = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Regular);
            this.btnMisc.Location = new System.Drawing.Point(183, 12);
            this.btnMisc.Name = "btnMisc";
            this.btnMisc.Size = new System.Drawing.Size(118, 56);
            this.btnMisc.TabIndex = 6;
            this.btnMisc.Tag = "2";
            this.btnMisc.Text = "Misc.";
            this.btnMisc.Click += new System.EventHandler(this.OnMiscClick);
            // 
            // btnServPCInfo
            // 
            this.btnServPCInfo.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.btnServPCInfo.BackColor = System.Drawing.Color.WhiteSmoke;
            this.btnServPCInfo.Font = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Regular);
            this.btnServPCInfo.Location = new System.Drawing.Point(27, 12);
            this.btnServPCInfo.MultiLine = true;
            this.btnServPCInfo.Name = "btnServPCInfo";
            this.btnServPCInfo.Size = new System.Drawing.Size(118, 56);
            this.btnServPCInfo.TabIndex = 5;
            this.btnServPCInfo.Tag = "1";
            this.btnServPCInfo.Text = "Service PC Information";
            this.btnServPCInfo.Click += new System.EventHandler(this.OnServicePCInfoClick);
            // 
            // gbContainer
            // 
            this.gbContainer.BackColor = System.Drawing.Color.WhiteSmoke;
            this.gbContainer.Controls.Add(this.numPadControl);
            this.gbContainer.Controls.Add(this.lblGateway);
            this.gbContainer.Controls.Add(this.lblSubnet);
            this.gbContainer.Controls.Add(this.rbObtainAuto);
            this.gbContainer.Controls.Add(this.rbStaticIP);
            this.gbContainer.Controls.Add(this.rbNoIP);
            this.gbContainer.Controls.Add(this.lblIpAddress);
            this.gbContainer.Controls.Add(this.ucGateway);
            this.gbContainer.Controls.Add(this.ucSubnet);
            this.gbContainer.Controls.Add(this.ucIpAddress);
            this.gbContainer.Location = new System.Drawing.Point(25, 12);
            this.gbContainer.Name = "gbContainer";
            this.gbContainer.Size = new System.Drawing.Size(590, 378);
            this.gbContainer.Title = "Network Connection";
            // 
            // numPadControl
            // 
            this.numPadControl.BackColor = System.Drawing.Color.WhiteSmoke;
            this.numPadControl.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Regular);
            this.numPadControl.Location = new System.Drawing.Point(391, 65);
            this.numPadControl.Name = "numPadControl";
            this.numPadControl.Size = new System.Drawing.Size(192, 267);
            this.numPadControl.TabIndex = 13;
            this.numPadControl.ClearAllClicked += new System.EventHandler(this.numPadControl_ClearAllClicked);
            // 
            // lblGateway
            // 
            this.lblGateway.BackColor = System.Drawing.Color.WhiteSmoke;
            this.lblGateway.Font = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Regular);
            this.lblGateway.Location = new System.Drawing.Point(58, 303);
            this.lblGateway.Name = "lblGateway";
            this.lblGateway.Size = new System.Drawing.Size(152, 26);
            this.lblGateway.Text = "Default gateway:";
            // 
            // lblSubnet
            // 
            this.lblSubnet.BackColor = System.Drawing.Color.WhiteSmoke;
            this.lblSubnet.Font = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Regular);
            this.lblSubnet.Location = new System.Drawing.Point(58, 250);
            this.lblSubnet.Name = "lblSubnet";
            this.lblSubnet.Size = new System.Drawing.Size(148, 26);
            this.lblSubnet.Text = "Subnet mask:";
            // 
            // rbObtainAuto
            // 
            this.rbObtainAuto.BackColor = System.Drawing.Color.WhiteSmoke;
            this.rbObtainAuto.Font = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Regular);
            this.rbObtainAuto.Location = new System.Drawing.Point(54, 100);
            this.rbObtainAuto.Name = "rbObtainAuto";
            this.rbObtainAuto.Size = new System.Drawing.Size(336, 26);
            this.rbObtainAuto.TabIndex = 11;
            this.rbObtainAuto.TabStop = false;
            this.rbObtainAuto.Tag = "1";
            this.rbObtainAuto.Text = "Obtain an IP address automatically";
            this.rbObtainAuto.CheckedChanged += new System.EventHandler(this.OnCheckedChanged);
            // 
            // rbStaticIP
            // 
            this.rbStaticIP.BackColor = System.Drawing.Color.WhiteSmoke;
            this.rbStaticIP.Font = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Regular);
            this.rbStaticIP.Location = new System.Drawing.Point(54, 135);
            this.rbStaticIP.Name = "rbStaticIP";
            this.rbStaticIP.Size = new System.Drawing.Size(287, 26);
            this.rbStaticIP.TabIndex = 10;
            this.rbStaticIP.TabStop = false;
            this.rbStaticIP.Tag = "2";
            this.rbStaticIP.Text = "Use the following IP settings:";
            this.rbStaticIP.CheckedChanged += new System.EventHandler(this.OnCheckedChanged);
            // 
            // rbNoIP
            // 
            this.rbNoIP.BackColor = System.Drawing.Color.WhiteSmoke;
            this.rbNoIP.Checked = true;
            this.rbNoIP.Font = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Regular);
            this.rbNoIP.Location = new System.Drawing.Point(54, 65);
            this.rbNoIP.Name = "rbNoIP";
            this.rbNoIP.Size = new System.Drawing.Size(287, 26);
            this.rbNoIP.TabIndex = 9;
            this.rbNoIP.Tag = "0";
            this.rbNoIP.Text = "Use no IP address";
            this.rbNoIP.CheckedChanged += new System.EventHandler(this.OnCheckedChanged);
            // 
            // lblIpAddress
            // 
            this.lblIpAddress.BackColor = System.Drawing.Color.WhiteSmoke;
            this.lblIpAddress.Font = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Regular);
            this.lblIpAddress.Location = new System.Drawing.Point(58, 197);
            this.lblIpAddress.Name = "lblIpAddress";
            this.lblIpAddress.Size = new System.Drawing.Size(132, 26);
            this.lblIpAddress.Text = "IP Address:";
            // 
            // ucGateway
            // 
            this.ucGateway.BackColor = System.Drawing.Color.WhiteSmoke;
            this.ucGateway.Font = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Regular);
            this.ucGateway.IpSettings = "192.168.8.254";
            this.ucGateway.Location = new System.Drawing.Point(210, 299);
            this.ucGateway.Name = "ucGateway";
            this.ucGateway.Size = new System.Drawing.Size(175, 33);
            this.ucGateway.TabIndex = 9;
            // 
            // ucSubnet
            // 
            this.ucSubnet.BackColor = System.Drawing.Color.WhiteSmoke;
            this.ucSubnet.Font = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Regular);
            this.ucSubnet.IpSettings = "255.255.255.0";
            this.ucSubnet.Location = new System.Drawing.Point(210, 245);
            this.ucSubnet.Name = "ucSubnet";
            this.ucSubnet.Size = new System.Drawing.Size(175, 33);
            this.ucSubnet.TabIndex = 8;
            // 
            // ucIpAddress
            // 
            this.ucIpAddress.BackColor = System.Drawing.Color.WhiteSmoke;
            this.ucIpAddress.Font = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Regular);
            this.ucIpAddress.IpSettings = "192.168.8.100";
            this.ucIpAddress.Location = new System.Drawing.Point(210, 191);
            this.ucIpAddress.Name = "ucIpAddress";
            this.ucIpAddress.Size = new System.Drawing.Size(175, 33);
            this.ucIpAddress.TabIndex = 7;
            // 
            // SettingsHomeForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.Color.WhiteSmoke;
            this.ClientSize = new System.Drawing.Size(640, 480);
            this.ControlBox = false;
            this.Controls.Add(this.gbContainer);
            this.Controls.Add(this.pnlButtons);
            this.Font = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Regular);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SettingsHomeForm";
            this.TopMost = true;
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.pnlButtons.ResumeLayout(false);
            this.gbContainer.ResumeLayout(false);
            this.ResumeLayout(false);
        }
        #endregion

        private void numPadControl_ClearAllClicked(object sender, EventArgs e)
        {
            try
            {
                // Clear All empties all three address fields at once, not just the box the number
                // pad currently targets.
                ucIpAddress.IpSettings = string.Empty;
                ucSubnet.IpSettings = string.Empty;
                ucGateway.IpSettings = string.Empty;
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "numPadControl_ClearAllClicked", ex);
            }
        }

        private void OnServicePCInfoClick(object sender, EventArgs e)
        {
            try
            {
                // The dialog is modal and is disposed by the using block before this form is shown
                // again.
                using (ServicePCInfoForm frm = new ServicePCInfoForm())
                {
                    frm.ShowDialog();
                }

                // return to chain of forms.
                this.Show();
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "OnServicePCInfoClick", ex);
            }
        }

        private void OnMiscClick(object sender, EventArgs e)
        {
            try
            {
                using (MiscForm frm = new MiscForm())
                {
                    frm.Init();
                    frm.ShowDialog();
                }

                // return to chain of forms.
                this.Show();
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "OnMiscClick", ex);
            }
        }

        private void OnOKClick(object sender, EventArgs e)
        {
            // checkIP turns false only in the static branch, on a validation or apply failure;
            // errorSummary and errorDescription carry the text for the error dialog.
            bool checkIP = true;
            string errorSummary = String.Empty;
            string errorDescription = String.Empty;

            try
            {
                // no IP 
                if (rbNoIP.Checked)
                {
                    // For no address and DHCP, the controller is written only when its current
                    // method differs, but the restart notice below is shown in either case.
                    if (Common.Controller.IPConfiguration != IPMethod.None)
                    {
                        Common.Controller.SetIPConfiguration(IPMethod.None);
                    }
                }
                else if (rbObtainAuto.Checked)
                {
                    if (Common.Controller.IPConfiguration != IPMethod.DHCP)
                    {
                        Common.Controller.SetIPConfiguration(IPMethod.DHCP);
                    }
                }
                else // static IP
                {
                    // Validation runs in the order IP address, subnet mask, gateway, and stops at
                    // the first failure, so each OK reports only one error.
                    if (ValidIPAddress(ucIpAddress.ToString()))
                    {
                        if (ValidSubnetMask(ucSubnet.ToString()))
                        {
                            // A gateway of "..." counts as blank and passes ValidGatewayAddress;
                            // any other value must be a valid IP address.
                            if (!(ValidGatewayAddress(ucGateway.ToString())
                                || (ucGateway.ToString().Split('.').Length == 0)))
                            {
                                errorSummary = "Entered Default Gateway is not valid.";
                                errorDescription = "Enter Default Gateway in the form of '192.168.10.1' or leave blank in Default Gateway field.";
                                checkIP = false;
                            }
                            else
                            {
                                try
                                {
                                    // The blank gateway string "..." is turned into an empty
                                    // string before it reaches the controller.
                                    string gateway = ucGateway.ToString() == "..." ? String.Empty
                                        : ucGateway.ToString();
                                    Common.Controller.SetIPSettings(ucIpAddress.ToString(), ucSubnet.ToString(), gateway);
                                }
                                catch (Exception ex)
                                {
                                    // An apply failure leaves errorDescription empty, so the error dialog
                                    // has a summary but no description.
                                    ExceptionHelp.HandleException(this, String.Empty, ex);
                                    checkIP = false;
                                    errorSummary = "The Network Settings could not be applied to the controller.";
                                }
                            }
                        }
                        else
                        {
                            errorSummary = "Entered Subnet mask is not valid.";
                            errorDescription = "Enter Subnet mask in the form of '255.255.255.0' in Subnet mask field.";
                            checkIP = false;
                        }
                    }
                    else
                    {
                        errorSummary = "Entered IP Address is not valid.";
                        errorDescription = "Enter an address in the form of '192.168.10.8' in IP Address field.";
                        checkIP = false;
                    }
                }

                // On failure this form stays on screen through Show; on success the restart notice
                // is shown and control returns to the parent form instead.
                if (rbStaticIP.Checked && !(checkIP))
                {
                    using (MessageFrm msgfrm = new MessageFrm())
                    {
                        msgfrm.CancelEnabled = false;
                        msgfrm.Title = "Error";
                        msgfrm.Summary = errorSummary;
                        msgfrm.Description = errorDescription;
                        msgfrm.ShowDialog();
                    }

                    // return to chain of forms.
                    this.Show();
                }
                else
                {
                    using (MessageFrm msgfrm = new MessageFrm())
                    {
                        msgfrm.CancelEnabled = false;
                        msgfrm.Title = "Network Connection";
                        msgfrm.Summary = string.Format("In order to use the new settings, you have to restart the Controller.");
                        msgfrm.Description = "Tap OK and then Restart Controller to perform this operation.";
                        msgfrm.ShowDialog();
                    }

                    // return to booter startup
                    _parent.Show();
                }
            }
            catch (GeneralException ex)
            {
                // specified in methodcall
                string summary = "Network Settings - Error";
                // generic error indicating at which level
                // the user got error, like inside this method.
                string description = string.Format("Failed to update the network settings.");
                // specified in te called methods, like Controller.IPSettings
                string solution = string.Empty;

                // A GeneralException from the controller calls is reported through
                // Common.ShowMessage with a fixed summary and description; any other exception
                // goes to the generic handler below.
                Common.ShowMessage(ex, summary, description, solution);
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "OnOKClick", ex);
            }
        }

        /// <summary>
        /// Treats "..." as an empty gateway and accepts it; any other string must pass
        /// ValidIPAddress. It returns false if an exception is caught.
        /// </summary>
        private bool ValidGatewayAddress(String ip)
        {
            bool regexResult = false;

            try
            {
                if ("..." == ip)
                {
                    regexResult = true;
                }
                else
                {
                    regexResult = ValidIPAddress(ip);
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "ValidSubnetMask", ex);
            }

            return regexResult;
        }

        private bool ValidSubnetMask(String ip)
        {
            bool regexResult = false;

            try
            {
                // The allowed octet values are those whose one bits are contiguous from the top
                // (255, 254, 252 down to 128), plus zero; 0+ also accepts a run of zeros such as
                // "00".
                string number = @"(255|254|252|248|240|224|192|128|0+)";

                Regex subnetMaskRegex = new Regex(@"^(?:" + number + @"(?:\.(?!$)|$)){4}$");

                // An empty string skips both checks and returns false.
                if (ip != "")
                {
                    regexResult = subnetMaskRegex.IsMatch(ip, 0);
                    // The mask's ones must be contiguous: inverted, its ones are all at the low
                    // end, so adding one to it shares no bit with it.
                    if (regexResult)
                    {
                        uint inverted = 0;
                        foreach (string octet in ip.Split('.'))
                        {
                            inverted = (inverted << 8) | (255 - uint.Parse(octet));
                        }
                        regexResult = (inverted & (inverted + 1)) == 0;
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "ValidSubnetMask", ex);
            }

            return regexResult;
        }

        private bool ValidIPAddress(String ip)
        {
            bool regexResult = false;

            try
            {
                // Each octet alternative limits the value to 0–255 (25x, 2xx, or up to three
                // digits starting with 0 or 1); \b marks word boundaries, not the start and end of
                // the string.
                const string ipv4Pattern = @"\b(?:(?:25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.){3}(?:25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\b";

                Regex isIpValid = new Regex(ipv4Pattern);

                regexResult = isIpValid.IsMatch(ip);
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "ValidIPAddress", ex);
            }

            return (regexResult);
        }

        /// <summary>
        /// Returns to the parent without writing anything to the controller.
        /// </summary>
        private void OnCancelClick(object sender, EventArgs e)
        {
            // return to booter startup
            _parent.Show();
        }


        /// <summary>
        /// Shared by all three radio buttons; it fires both for the button being cleared and for
        /// the one being checked, and each call recomputes the state from the current selection.
        /// </summary>
        private void OnCheckedChanged(object sender, EventArgs e)
        {
            try
            {
                // static IP selects, enable all the controls else disable
                if (rbNoIP.Checked || rbObtainAuto.Checked)
                {
                    ShowIPControls(false);
                }
                else
                {
                    ShowIPControls(true);
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "OnCheckedChanged", ex);
            }
        }


        /// <summary>
        /// Enabling and pad visibility change together, so the pad is visible only while the
        /// address fields can be edited.
        /// </summary>
        private void ShowIPControls(bool state)
        {
            ucGateway.Enabled = state;
            ucIpAddress.Enabled = state;
            ucSubnet.Enabled = state;
            numPadControl.Visible = state;
        }

        /// <summary>
        /// Init the form.
        /// </summary>
        public void Init(Form parent)
        {
            try
            {
                _parent = parent;

                // An IPConfiguration value outside these three cases leaves the radio buttons and
                // fields as they were.
                switch (Common.Controller.IPConfiguration)
                {
                    // The fields are not reloaded for no address, so they keep their previous or
                    // designer values.
                    case IPMethod.None:
                        rbNoIP.Checked = true;
                        numPadControl.Visible = false;
                        ShowIPControls(false);
                        break;

                    // The controller's current addresses are loaded for display, but the fields
                    // stay disabled.
                    case IPMethod.DHCP:
                        rbObtainAuto.Checked = true;
                        numPadControl.Visible = false;
                        UpdateIPSettings();
                        ShowIPControls(false);
                        break;

                    case IPMethod.FixIP:
                        rbStaticIP.Checked = true;
                        numPadControl.Visible = true;	// enable numpad
                        UpdateIPSettings();
                        ShowIPControls(true);
                        break;
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "Init", ex);
            }
        }

        /// <summary>
        /// update the controll to the controller setting.
        /// </summary>
        private void UpdateIPSettings()
        {
            string strIP = string.Empty;
            string strNM = string.Empty;
            string strGW = string.Empty;

            try
            {
                // GetIPSettings fills the three strings by ref; if it throws, the assignments
                // below are skipped and the fields keep their old values.
                Common.Controller.GetIPSettings(ref strIP, ref strNM, ref strGW);
                ucIpAddress.IpSettings = strIP;
                ucSubnet.IpSettings = strNM;
                ucGateway.IpSettings = strGW;
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "UpdateIPSettings", ex);
            }
        }
    }
}
