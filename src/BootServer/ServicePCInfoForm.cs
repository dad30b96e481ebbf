/*
 * Shows a full-screen, borderless, topmost page with fixed service port network settings (IP
 * address, subnet mask and gateway), an explanatory hint and an OK button that closes it. All
 * values are fixed at design time, and only the hint text is set in the constructor. Init just
 * records a caller-supplied form.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DRAVEVIO.Robotics.BootServer;

namespace DRAVEVIO.Robotics.BootServer
{
	public class ServicePCInfoForm : System.Windows.Forms.Form
	{
		private MultiLineButton btnOK;
		private GroupBox gbContainer;
		private System.Windows.Forms.Panel pnlButtons;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label lblGateway;
		private System.Windows.Forms.Label lblSubnet;
		private System.Windows.Forms.Label lblIpAddress;
		private System.Windows.Forms.Label lblServPortSubnetText;
		private System.Windows.Forms.Label lblServPortIPText;
		private System.Windows.Forms.Label lblServPortGatewayText;
		private System.Windows.Forms.Label lblHint;
		private System.Windows.Forms.Form _parent;		
		public ServicePCInfoForm()
		{
			InitializeComponent();
			// Set after InitializeComponent, because lblHint is only created there and would still
			// be null before it.
			lblHint.Text = "You should use these network settings on your PC when connecting to the service port. If 'Obtain an IP address automatically' is chosen on your PC the controller DHCP server will provide the settings automatically.";
		}
	
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>

		protected override void Dispose(bool disposing)
		{
			// Exceptions from disposing the controls go to the shared handler, so base.Dispose
			// below still runs.
			try
			{
				if(disposing)
				{
					Common.Dispose(btnOK);					
					Common.Dispose(gbContainer);
					Common.Dispose(pnlButtons);
					Common.Dispose(components);					
					Common.Dispose(lblGateway);
					Common.Dispose(lblSubnet);
					Common.Dispose(lblIpAddress);
					Common.Dispose(lblServPortSubnetText);
					Common.Dispose(lblServPortIPText);					
					Common.Dispose(lblServPortGatewayText);
					Common.Dispose(lblHint);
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
			this.pnlButtons = new System.Windows.Forms.Panel();
			this.btnOK = new MultiLineButton();
			this.gbContainer = new GroupBox();
			this.lblHint = new System.Windows.Forms.Label();
			this.lblServPortGatewayText = new System.Windows.Forms.Label();
			this.lblServPortSubnetText = new System.Windows.Forms.Label();
			this.lblGateway = new System.Windows.Forms.Label();
			this.lblServPortIPText = new System.Windows.Forms.Label();
			this.lblSubnet = new System.Windows.Forms.Label();
			this.lblIpAddress = new System.Windows.Forms.Label();
			this.pnlButtons.SuspendLayout();
			this.gbContainer.SuspendLayout();
			this.SuspendLayout();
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
			// gbContainer
			// 
			this.gbContainer.BackColor = System.Drawing.Color.WhiteSmoke;
			this.gbContainer.Controls.Add(this.lblHint);
			this.gbContainer.Controls.Add(this.lblServPortGatewayText);
			this.gbContainer.Controls.Add(this.lblServPortSubnetText);
			this.gbContainer.Controls.Add(this.lblGateway);
			this.gbContainer.Controls.Add(this.lblServPortIPText);
			this.gbContainer.Controls.Add(this.lblSubnet);
			this.gbContainer.Controls.Add(this.lblIpAddress);
			this.gbContainer.Location = new System.Drawing.Point(25, 12);
			this.gbContainer.Name = "gbContainer";
			this.gbContainer.Size = new System.Drawing.Size(590, 378);
			this.gbContainer.Title = "Service PC Information";
			// lblHint
			// 
			this.lblHint.BackColor = System.Drawing.Color.WhiteSmoke;
			this.lblHint.Font = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Regular);
			this.lblHint.Location = new System.Drawing.Point(61, 60);
			this.lblHint.Name = "lblHint";
			this.lblHint.Size = new System.Drawing.Size(480, 115);
			// 
			// lblServPortGatewayText
			// 
			this.lblServPortGatewayText.BackColor = System.Drawing.Color.WhiteSmoke;
			this.lblServPortGatewayText.Font = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Regular);
			this.lblServPortGatewayText.Location = new System.Drawing.Point(248, 313);
			this.lblServPortGatewayText.Name = "lblServPortGatewayText";
			this.lblServPortGatewayText.Size = new System.Drawing.Size(147, 26);
			this.lblServPortGatewayText.Text = "None";
			// 
			// lblServPortSubnetText
			// 
			this.lblServPortSubnetText.BackColor = System.Drawing.Color.WhiteSmoke;
			this.lblServPortSubnetText.Font = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Regular);
			this.lblServPortSubnetText.Location = new System.Drawing.Point(248, 260);
			this.lblServPortSubnetText.Name = "lblServPortSubnetText";
			this.lblServPortSubnetText.Size = new System.Drawing.Size(147, 26);
			this.lblServPortSubnetText.Text = "255.255.255.0";
			// 
			// lblGateway
			// 
			this.lblGateway.BackColor = System.Drawing.Color.WhiteSmoke;
			this.lblGateway.Font = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Regular);
			this.lblGateway.Location = new System.Drawing.Point(61, 313);
			this.lblGateway.Name = "lblGateway";
			this.lblGateway.Size = new System.Drawing.Size(161, 26);
			this.lblGateway.Text = "Default gateway:";
			// 
			// lblServPortIPText
			// 
			this.lblServPortIPText.BackColor = System.Drawing.Color.WhiteSmoke;
			this.lblServPortIPText.Font = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Regular);
			this.lblServPortIPText.Location = new System.Drawing.Point(248, 207);
			this.lblServPortIPText.Name = "lblServPortIPText";
			this.lblServPortIPText.Size = new System.Drawing.Size(147, 26);
			this.lblServPortIPText.Text = "192.168.125.10";
			// 
			// lblSubnet
			// 
			this.lblSubnet.BackColor = System.Drawing.Color.WhiteSmoke;
			this.lblSubnet.Font = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Regular);
			this.lblSubnet.Location = new System.Drawing.Point(61, 260);
			this.lblSubnet.Name = "lblSubnet";
			this.lblSubnet.Size = new System.Drawing.Size(148, 26);
			this.lblSubnet.Text = "Subnet mask:";
			// 
			// lblIpAddress
			// 
			this.lblIpAddress.BackColor = System.Drawing.Color.WhiteSmoke;
			this.lblIpAddress.Font = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Regular);
			this.lblIpAddress.Location = new System.Drawing.Point(61, 207);
			this.lblIpAddress.Name = "lblIpAddress";
			this.lblIpAddress.Size = new System.Drawing.Size(132, 26);
			this.lblIpAddress.Text = "IP Address:";
			// 
			// ServicePCInfoForm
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
			this.Name = "ServicePCInfoForm";
			this.TopMost = true;
			this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
			this.pnlButtons.ResumeLayout(false);
			this.gbContainer.ResumeLayout(false);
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
		public void Init(Form parent)
		{
			try
			{				
				// Only the reference is kept, so the values shown on the page are the same
				// whatever form is passed.
				_parent = parent;
			}
			catch(Exception exception)
			{
				DRAVEVIO.Robotics.Dcl.ExceptionHelp.HandleException(this, "Init", exception);
			}
		}
		#endregion
	}
}
