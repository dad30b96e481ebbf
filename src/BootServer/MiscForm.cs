/*
 * Shows a full-screen, borderless, topmost page of platform and image version values with one OK
 * button that closes it. The constructor builds the labels with design-time default texts. Calling
 * Init afterwards replaces the three value labels with strings read from the local machine
 * registry.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DRAVEVIO.Robotics.BootServer;

namespace DRAVEVIO.Robotics.BootServer
{
	public class MiscForm : System.Windows.Forms.Form
	{
		private MultiLineButton btnOK;
		private GroupBox gbContainer;
		private System.Windows.Forms.Panel pnlButtons;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label lblImageVerText;
		private System.Windows.Forms.Label lblPlatformversionText;
		private System.Windows.Forms.Label lblPlatformText;
		private System.Windows.Forms.Label lblImageVersion;
		private System.Windows.Forms.Label lblPlatformversion;
		private System.Windows.Forms.Label lblPlatform;
	
		public MiscForm()
		{
			InitializeComponent();
		}
	
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>

		protected override void Dispose(bool disposing)
		{
			// Any exception while disposing the controls goes to the shared handler, so
			// base.Dispose below still runs.
			try
			{
				if(disposing)
				{
					Common.Dispose(btnOK);
					Common.Dispose(gbContainer);
					Common.Dispose(pnlButtons);
					Common.Dispose(components);
					Common.Dispose(lblImageVerText);
					Common.Dispose(lblPlatformversionText);
					Common.Dispose(lblPlatformText);
					Common.Dispose(lblImageVersion);
					Common.Dispose(lblPlatformversion);
					Common.Dispose(lblPlatform);
				}
			}
			catch(Exception exception)
			{
				DRAVEVIO.Robotics.Dcl.ExceptionHelp.HandleException(this, "Dispose", exception);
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
			this.gbContainer = new GroupBox();
			this.lblImageVerText = new System.Windows.Forms.Label();
			this.lblPlatformversionText = new System.Windows.Forms.Label();
			this.lblPlatformText = new System.Windows.Forms.Label();
			this.lblImageVersion = new System.Windows.Forms.Label();
			this.lblPlatformversion = new System.Windows.Forms.Label();
			this.lblPlatform = new System.Windows.Forms.Label();
			this.pnlButtons = new System.Windows.Forms.Panel();
			this.btnOK = new MultiLineButton();
			this.gbContainer.SuspendLayout();			
			this.pnlButtons.SuspendLayout();
			this.SuspendLayout();
			// 
			// gbContainer
			// 			
			this.gbContainer.BackColor = System.Drawing.Color.WhiteSmoke;
			this.gbContainer.Controls.Add(this.lblImageVerText);
			this.gbContainer.Controls.Add(this.lblPlatformversionText);
			this.gbContainer.Controls.Add(this.lblPlatformText);
			this.gbContainer.Controls.Add(this.lblImageVersion);
			this.gbContainer.Controls.Add(this.lblPlatformversion);
			this.gbContainer.Controls.Add(this.lblPlatform);
			this.gbContainer.Location = new System.Drawing.Point(25, 12);
			this.gbContainer.Name = "gbContainer";
			this.gbContainer.Size = new System.Drawing.Size(590, 378);
			this.gbContainer.Title = "FlexPendant";
			// 
			// lblImageVerText
			// 
			this.lblImageVerText.BackColor = System.Drawing.Color.WhiteSmoke;
			this.lblImageVerText.Font = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Regular);
			this.lblImageVerText.Location = new System.Drawing.Point(241, 221);
			this.lblImageVerText.Name = "lblImageVerText";
			this.lblImageVerText.Size = new System.Drawing.Size(147, 26);
			this.lblImageVerText.Text = "6.03.104";
			// 
			// lblPlatformversionText
			// 
			this.lblPlatformversionText.BackColor = System.Drawing.Color.WhiteSmoke;
			this.lblPlatformversionText.Font = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Regular);
			this.lblPlatformversionText.Location = new System.Drawing.Point(241, 168);
			this.lblPlatformversionText.Name = "lblPlatformversionText";
			this.lblPlatformversionText.Size = new System.Drawing.Size(147, 26);
			this.lblPlatformversionText.Text = "3.0";
			// 
			// lblPlatformText
			// 
			this.lblPlatformText.BackColor = System.Drawing.Color.WhiteSmoke;
			this.lblPlatformText.Font = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Regular);
			this.lblPlatformText.Location = new System.Drawing.Point(241, 115);
			this.lblPlatformText.Name = "lblPlatformText";
			this.lblPlatformText.Size = new System.Drawing.Size(147, 26);
			this.lblPlatformText.Text = "SxTPU";
			// 
			// lblImageVersion
			// 
			this.lblImageVersion.BackColor = System.Drawing.Color.WhiteSmoke;
			this.lblImageVersion.Font = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Regular);
			this.lblImageVersion.Location = new System.Drawing.Point(61, 221);
			this.lblImageVersion.Name = "lblImageVersion";
			this.lblImageVersion.Size = new System.Drawing.Size(161, 26);
			this.lblImageVersion.Text = "Image version:";
			// 
			// lblPlatformversion
			// 
			this.lblPlatformversion.BackColor = System.Drawing.Color.WhiteSmoke;
			this.lblPlatformversion.Font = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Regular);
			this.lblPlatformversion.Location = new System.Drawing.Point(61, 168);
			this.lblPlatformversion.Name = "lblPlatformversion";
			this.lblPlatformversion.Size = new System.Drawing.Size(161, 26);
			this.lblPlatformversion.Text = "Platform version:";
			// 
			// lblPlatform
			// 
			this.lblPlatform.BackColor = System.Drawing.Color.WhiteSmoke;
			this.lblPlatform.Font = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Regular);
			this.lblPlatform.Location = new System.Drawing.Point(61, 115);
			this.lblPlatform.Name = "lblPlatform";
			this.lblPlatform.Size = new System.Drawing.Size(132, 26);
			this.lblPlatform.Text = "Platform:";
			// 
			// pnlButtons
			// 
			this.pnlButtons.BackColor = System.Drawing.Color.WhiteSmoke;
			this.pnlButtons.Controls.Add(this.btnOK);
			this.pnlButtons.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.pnlButtons.Location = new System.Drawing.Point(0, 396);
			this.pnlButtons.Name = "pnlButtons";
			this.pnlButtons.Size = new System.Drawing.Size(640, 84);
			// 
			// btnOK
			// 
			this.btnOK.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
			this.btnOK.BackColor = System.Drawing.Color.WhiteSmoke;
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.Font = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Regular);
			this.btnOK.Location = new System.Drawing.Point(495, 12);
			this.btnOK.MultiLine = false;
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(118, 56);
			this.btnOK.TabIndex = 7;
			this.btnOK.Text = "OK";
			this.btnOK.Click += new System.EventHandler(this.OnClick);			
			// 
			// MiscForm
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
			this.Name = "MiscForm";
			this.TopMost = true;
			this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
			this.gbContainer.ResumeLayout(false);						
			this.pnlButtons.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion
		#region Properties
		#endregion
		#region Private methods
		/// <summary>
		/// Closes the form, and because btnOK carries DialogResult.OK a modal caller gets OK back.
		/// </summary>
		private void OnClick(object sender, System.EventArgs e)
		{
			this.Close();
		}
		#endregion
		#region Public methods

		public void Init()
		{
			try
			{
				// Must run after the constructor, since it writes to labels that
				// InitializeComponent creates. If a subkey is missing, OpenSubKey returns null and
				// the next GetValue throws. The catch then hands the error on and all later labels
				// keep their design-time texts: a missing image version key leaves all three
				// unchanged.
				Microsoft.Win32.RegistryKey localMachine = Microsoft.Win32.Registry.LocalMachine;
                Microsoft.Win32.RegistryKey registryKey = localMachine.OpenSubKey("SxTPU\\ImageVersion"); 
				lblImageVerText.Text = registryKey.GetValue("Version").ToString();
				registryKey.Close();

                registryKey = localMachine.OpenSubKey("Platform"); 
				lblPlatformText.Text = registryKey.GetValue("Name").ToString(); 
				lblPlatformversionText.Text = registryKey.GetValue("Version").ToString(); 
				registryKey.Close();
			}
			catch(Exception exception)
			{
				DRAVEVIO.Robotics.Dcl.ExceptionHelp.HandleException(this, "Init", exception);
			}
		}
		#endregion
	}
}
