/*
 * Provides a simpler IP entry control: four bordered text boxes, each taking up to three typed
 * characters, on a light background with no dot separators and no custom painting. IpSettings
 * stores a dotted string and splits it into the boxes, while ToString joins the current box
 * contents with dots, so ToString reflects typing and IpSettings does not. A box that reaches
 * three characters hands focus to the next box in tab order.
 */
namespace DRAVEVIO.Robotics.BootServer
{
    using System;
    using System.Windows.Forms;
    using DRAVEVIO.Robotics.Dcl;

    /// <summary>
    /// Control for entering an IP address.
    /// </summary>
    public class IpAddressControl : UserControl
    {
        #region fields

        private TextBox ipfield1;

        private TextBox ipfield0;

        private TextBox ipfield3;

        private TextBox ipfield2;


        private System.ComponentModel.IContainer components;
        #endregion


        #region Properties
        /// <summary>
        /// The IP address as a dotted string.
        /// </summary>
        public string IpSettings
        {
            get
            {
                // Holds only what was last assigned; user edits are not copied back here.
                return _ip;
            }

            set
            {
                _ip = value;

                UpdateTextBox();
            }
        }
        #endregion
        /// <summary>
        /// Fills the text boxes from the IP string.
        /// </summary>
        private void UpdateTextBox()
        {
            try
            {
                string[] ipStrings = _ip.Split('.');

                if (ipStrings.Length == 4)
                {
                    ipfield0.Text = ipStrings[0];
                    ipfield1.Text = ipStrings[1];
                    ipfield2.Text = ipStrings[2];
                    ipfield3.Text = ipStrings[3];
                }
                else
                {
                    ipfield0.Text = string.Empty;
                    ipfield1.Text = string.Empty;
                    ipfield2.Text = string.Empty;
                    ipfield3.Text = string.Empty;
                }
            }
            catch (Exception ex)
            {
                this.HandleException("UpdateTextBox", ex);
            }
        }
        /// <summary>
        /// The IP address as a string.
        /// </summary>
        string _ip = string.Empty;

        /// <summary>
        /// Default constructor.
        /// </summary>
        public IpAddressControl()
        {
            // Required for Windows Forms Designer support
            this.InitializeComponent();
            // Starts every box empty, so a blank control's ToString returns "...".
            ipfield0.Text = string.Empty;
            ipfield1.Text = string.Empty;
            ipfield3.Text = string.Empty;
            ipfield2.Text = string.Empty;
        }

        /// <summary>
        /// Returns the IP as a string.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}.{1}.{2}.{3}", ipfield0.Text, ipfield1.Text, ipfield2.Text, ipfield3.Text);
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>

        protected override void Dispose(bool disposing)
        {
            // Only the designer container is released here; the text boxes are child controls and
            // are disposed by base.Dispose.
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }
        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.ipfield1 = new System.Windows.Forms.TextBox();
            this.ipfield0 = new System.Windows.Forms.TextBox();
            this.ipfield3 = new System.Windows.Forms.TextBox();
            this.ipfield2 = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // ipfield1
            // 
            this.ipfield1.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom;
            this.ipfield1.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Bold);
            this.ipfield1.Location = new System.Drawing.Point(43, 0);
            this.ipfield1.MaxLength = 3;
            this.ipfield1.Multiline = true;
            this.ipfield1.Name = "ipfield1";
            this.ipfield1.Size = new System.Drawing.Size(41, 38);
            this.ipfield1.TabIndex = 1;
            this.ipfield1.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.ipfield1.TextChanged += new System.EventHandler(this.OnTextChanged);
            // 
            // ipfield0
            // 
            this.ipfield0.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom;
            this.ipfield0.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Bold);
            this.ipfield0.Location = new System.Drawing.Point(1, 0);
            this.ipfield0.MaxLength = 3;
            this.ipfield0.Multiline = true;
            this.ipfield0.Name = "ipfield0";
            this.ipfield0.Size = new System.Drawing.Size(41, 38);
            this.ipfield0.TabIndex = 0;
            this.ipfield0.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.ipfield0.TextChanged += new System.EventHandler(this.OnTextChanged);
            // 
            // ipfield3
            // 
            this.ipfield3.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom;
            this.ipfield3.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Bold);
            this.ipfield3.Location = new System.Drawing.Point(127, 0);
            this.ipfield3.MaxLength = 3;
            this.ipfield3.Multiline = true;
            this.ipfield3.Name = "ipfield3";
            this.ipfield3.Size = new System.Drawing.Size(41, 38);
            this.ipfield3.TabIndex = 3;
            this.ipfield3.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.ipfield3.TextChanged += new System.EventHandler(this.OnTextChanged);
            // 
            // ipfield2
            // 
            this.ipfield2.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom;
            this.ipfield2.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Bold);
            this.ipfield2.Location = new System.Drawing.Point(85, 0);
            this.ipfield2.MaxLength = 3;
            this.ipfield2.Multiline = true;
            this.ipfield2.Name = "ipfield2";
            this.ipfield2.Size = new System.Drawing.Size(41, 38);
            this.ipfield2.TabIndex = 2;
            this.ipfield2.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.ipfield2.TextChanged += new System.EventHandler(this.OnTextChanged);
            // 
            // IpAddressControl
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackColor = System.Drawing.Color.WhiteSmoke;
            this.Controls.Add(this.ipfield3);
            this.Controls.Add(this.ipfield2);
            this.Controls.Add(this.ipfield1);
            this.Controls.Add(this.ipfield0);
            this.Font = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Regular);
            this.Name = "IpAddressControl";
            this.Size = new System.Drawing.Size(170, 39);
            this.ResumeLayout(false);
        }

        #endregion
        /// <summary>
        /// Moves focus to the next field when three digits are entered.
        /// </summary>
        private void OnTextChanged(object sender, EventArgs e)
        {
            try
            {
                TextBox tb = (TextBox)sender;

                // With MaxLength 3, reaching three characters means the box is full, so focus
                // moves on. The fourth box (TabIndex 3) has no case and keeps focus.
                if (tb.Text.Length == 3)
                {
                    // The next box is chosen by TabIndex, so the tab order 0 to 3 in
                    // InitializeComponent must match the left-to-right placement.
                    switch (tb.TabIndex)
                    {
                        case 0:
                            ipfield1.Focus();
                            break;

                        case 1:
                            ipfield2.Focus();
                            break;

                        case 2:
                            ipfield3.Focus();
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                this.HandleException("OnTextChanged", ex);
            }
        }
    }
}
