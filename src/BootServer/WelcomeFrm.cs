/*
 * Runs the boot application's main window: Main blocks in the message loop on a full-screen,
 * borderless, topmost form with four buttons and a user area. The constructor builds the controls,
 * loads the user image, creates the sub-dialogs once and tries a default login, queuing the login
 * dialog when that fails. Each UserChanged event from the login dialog refreshes the user name,
 * the install button's enabled state and the version. It then copies a startup error file from the
 * controller and shows it if present. Button clicks open the matching reused dialog modally and
 * show this form again afterwards.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DRAVEVIO.Robotics;
using DRAVEVIO.Robotics.BootServer;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Tps.Resources;
using System.Text;

namespace DRAVEVIO.Robotics.BootServer
{
	public class WelcomeFrm : Form
	{
		private Panel pnlButtons;
		private MultiLineButton btnRestartController;
		private MultiLineButton btnSelectSystem;
		private MultiLineButton btnSettings;
		private MultiLineButton btnInstallSystem;
		private Label lblDravevioRobotics;
		private Label lblBootAppl;
		private Label lblVersion;
		private IContainer components;
		private GroupBox gbContainer;
		/// <summary>
		/// Sub-dialogs are built once in CreateForms and reused for every click; any created after
		/// a failing constructor stay null.
		/// </summary>
		private RestartControllerForm _restartFrm;
		private SettingsHomeForm _settingsFrm;
		private SelectSystemForm _selectSysFrm;
		private InstallSystemBrowseForm _browseFrm;
		private LoginFrm _loginFrm;
		private Label lblUser;
		private PictureBox pbUser;
        /// <summary>
        /// Path on the controller's file system; when a file exists there, it is reported as a
        /// startup error.
        /// </summary>
        private string errorfilePath = "\\hd0a\\INTERNAL\\BSReason";
        /// <summary>
        /// Local destination that the error file is copied to before ShowErrorMessage reads it line
        /// by line.
        /// </summary>
        private string localErrorFile = "/temp/BSReason";

		/// <summary>
		/// Application.Run blocks until the welcome form closes, so the two trace lines bracket the
		/// form's whole lifetime with tick counts.
		/// </summary>
		[MTAThread]
		private static void Main()
		{
			NetTrace.Write("[Robot Boot Application] Main .... [{0}]\n", Environment.TickCount);

			Application.Run(new WelcomeFrm());

			NetTrace.Write("[Robot Boot Application] Main done [{0}]\n", Environment.TickCount);
		}
		/// <summary>
		/// The order matters: GetResources needs pbUser from InitializeComponent, and Start needs
		/// the _loginFrm that CreateForms creates.
		/// </summary>
		public WelcomeFrm()
		{
			NetTrace.Write("[WelcomeFrm] WelcomeFrm() .... [{0}]\n", Environment.TickCount);

			InitializeComponent();
			GetResources ();
			CreateForms();
			// Disable AutoLogin in Bootappl
			DclBase.AutoLogin = false;
			// Log on
			Start();

			NetTrace.Write("[WelcomeFrm] WelcomeFrm() done [{0}]\n", Environment.TickCount);
		}
		private void GetResources()
		{
			XResourceManager rm = new XResourceManager ();
			pbUser.Image = rm.GetImage ("user.png");
		}
		private void CreateForms ()
		{
			try
			{
				_settingsFrm = new SettingsHomeForm ();
				_selectSysFrm = new SelectSystemForm ();
				_restartFrm = new RestartControllerForm ();
				_browseFrm = new InstallSystemBrowseForm ();

				// Logon dialog
				_loginFrm = new LoginFrm ();
				// Every later user change refreshes this form through UserChanged.
				_loginFrm.UserChanged += new EventHandler (UserChanged);
			}
			catch (Exception x) {
				// A failure is only reported; construction continues with whichever dialogs were
				// created.
				ExceptionHelp.HandleException (this, "CreateForms", x);
			}
		}

		private void ShowVersion()
		{
			try
			{
				// Replaces the design-time placeholder in lblVersion with the controller's release
				// name.
				RobMediaVersion version = Common.Controller.ReleaseInformation;
				lblVersion.Text = version.VersionName;
			}
			catch (Exception x) {
				ExceptionHelp.HandleException (this, "ShowVersion", x);
			}
		}

		private void ShowUser ()
		{
			try {
				lblUser.Text = _loginFrm.User;
			} catch (Exception x) {
				ExceptionHelp.HandleException (this, "ShowUser", x);
			}
		}

        /// <summary>
        /// Copies the error file to the local path only when it exists on the controller, then
        /// displays it; the FileSystem instance is disposed on both paths.
        /// </summary>
        private void CheckIfAnyError()
        {
            try
            {
                using (FileSystem fileSystem = new FileSystem())
                {
                    if (fileSystem.FileExists(errorfilePath))
                    {
                        fileSystem.GetFileUsingPath(errorfilePath, localErrorFile);
                        ShowErrorMessage();
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "CheckIfAnyError", ex);
            }
        }

        /// <summary>
        /// Builds the text as a fixed header, each line of the local copy ending in CRLF, and a
        /// fixed footer. For a file holding lines A and B, the details read "A\r\nB\r\n". Nothing
        /// is shown when the local copy is missing.
        /// </summary>
        private void ShowErrorMessage()
        {
            try
            {
                if (System.IO.File.Exists(localErrorFile))
                {
                    using (System.IO.StreamReader streamReader = System.IO.File.OpenText(localErrorFile))
                    {
                        StringBuilder sb = new StringBuilder();
                        sb.Append("System startup error has been detected \r\n\r\n");
                        sb.Append("Details: \r\n");
                        string read = "";
                        // ReadLine returns null at end of file; an empty file leaves only the
                        // header and footer.
                        while ((read = streamReader.ReadLine()) != null)
                        {
                            sb.Append(read);
                            sb.Append("\r\n");
                        }
                        sb.Append("\r\nIf reported to DRAVEVIO, please attach the following file if it exists in the path,\r\n/hd0a/TEMP/BSDiagnosticsData" +
                            "\r\n\r\nFor more information, see Trouble shooting manual – IRC5.");

                        using (ErrorFrm errorFrm = new ErrorFrm(sb.ToString()))
                        {
                            errorFrm.ShowDialog();
                        }

                        // Brings the welcome form back once the modal error dialog closes.
                        Show();
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "ShowErrorMessage", ex);
            }
        }

		/// <summary>
		/// Returns true only when at least 1000 MB are free, with MB = 1,048,576 bytes. Integer
		/// division truncates, so 1,048,575,999 bytes gives 999 and false. Any exception also
		/// yields false.
		/// </summary>
		private bool IsDiskSpaceAvailable ()
		{
			bool diskSpace = false;
			// The unit is MB: 1048576 = 1024 ^ 2
			long megaByte = 1048576;
			try {
				long diskSpaceAvailable = Common.Controller.GetDiskSpaceAvailable ();
				if (diskSpaceAvailable / megaByte >= 1000) {
					diskSpace = true;
				}
			}
            catch (Exception diskSpaceException) {
				ExceptionHelp.HandleException (this, "IsDiskSpaceAvailable", diskSpaceException);
			}
			return diskSpace;
		}

		/// <summary>
		/// Disposes each control and sub-dialog through Common.Dispose, then the base form. Because
		/// all of it shares one try block, a throwing helper skips base.Dispose and the error is
		/// reported rather than rethrown.
		/// </summary>
		protected override void Dispose (bool disposing)
		{
			try {
				if (disposing) {

					Common.Dispose (pnlButtons);
					Common.Dispose (btnRestartController);
					Common.Dispose (btnSelectSystem);
					Common.Dispose (btnSettings);
					Common.Dispose (btnInstallSystem);
					Common.Dispose (lblDravevioRobotics);
					Common.Dispose (lblBootAppl);
					Common.Dispose (lblVersion);
					Common.Dispose (components);
					Common.Dispose (gbContainer);
					// Sub dialogues
					Common.Dispose (_restartFrm);
					Common.Dispose (_settingsFrm);
					Common.Dispose (_selectSysFrm);
					Common.Dispose (_browseFrm);
					Common.Dispose (_loginFrm);
					Common.Dispose (pbUser);
					Common.Dispose (lblUser);
				}
				base.Dispose (disposing);
			}
			catch (Exception x) {
				ExceptionHelp.HandleException (this, "Dispose", x);
			}
		}

		/// <summary>
		/// Lays out a 640x480 client area. A 590x378 group box holds the user picture, the user
		/// label and three text labels. An 84-pixel panel docked to the bottom holds the four
		/// buttons, all routed to OnClick. Clicking the user picture calls LogOff_Click. The user
		/// and version texts are placeholders replaced at runtime.
		/// </summary>
		private void InitializeComponent()
		{
			pnlButtons = new System.Windows.Forms.Panel();
			gbContainer = new GroupBox();
			lblUser = new Label();
			pbUser = new PictureBox ();
			lblDravevioRobotics = new System.Windows.Forms.Label();
			lblBootAppl = new System.Windows.Forms.Label();
			lblVersion = new System.Windows.Forms.Label();
			btnRestartController = new MultiLineButton();
			btnSelectSystem = new MultiLineButton();
			btnSettings = new MultiLineButton();
			btnInstallSystem = new MultiLineButton();
			pnlButtons.SuspendLayout();
			gbContainer.SuspendLayout();
			SuspendLayout();
			// 
			// pnlButtons
			// 
			pnlButtons.BackColor = System.Drawing.Color.WhiteSmoke;
			pnlButtons.Controls.Add(btnRestartController);
			pnlButtons.Controls.Add(btnSelectSystem);
			pnlButtons.Controls.Add(btnSettings);
			pnlButtons.Controls.Add(btnInstallSystem);
			pnlButtons.Dock = System.Windows.Forms.DockStyle.Bottom;
			pnlButtons.Location = new Point(0, 396);
			pnlButtons.Name = "pnlButtons";
			pnlButtons.Size = new Size(640, 84);
			// 
			// gbContainer
			// 
			gbContainer.BackColor = System.Drawing.Color.WhiteSmoke;
			gbContainer.Controls.Add(lblUser);
			gbContainer.Controls.Add(pbUser);
			gbContainer.Controls.Add(lblDravevioRobotics);
			gbContainer.Controls.Add(lblBootAppl);
			gbContainer.Controls.Add(lblVersion);
			gbContainer.Location = new System.Drawing.Point(25, 12);
			gbContainer.Name = "gbContainer";
			gbContainer.Size = new System.Drawing.Size(590, 378);
			gbContainer.Title = "";
			// 
			// lblUser
			// 
			lblUser.BackColor = System.Drawing.Color.WhiteSmoke;
			lblUser.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Italic);
			lblUser.ForeColor = System.Drawing.Color.FromArgb(64, 64, 64);
			lblUser.Location = new System.Drawing.Point(471, 79);
			lblUser.Name = "lblUser";
			lblUser.Size = new System.Drawing.Size(113, 18);
			lblUser.Text = "<user name>";
			lblUser.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// pbUser
			// 
			pbUser.Location = new System.Drawing.Point(495, 20);
			pbUser.Name = "pbUser";
			pbUser.Size = new System.Drawing.Size(64, 64);
			pbUser.Click += new System.EventHandler(LogOff_Click);
			// 
			// lblDravevioRobotics
			// 
			lblDravevioRobotics.BackColor = System.Drawing.Color.WhiteSmoke;
			lblDravevioRobotics.Font = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Regular);
			lblDravevioRobotics.Location = new System.Drawing.Point(4, 40);
			lblDravevioRobotics.Name = "lblDravevioRobotics";
			lblDravevioRobotics.Size = new System.Drawing.Size(580, 26);
			lblDravevioRobotics.Text = "DRAVEVIO Robotics";
			lblDravevioRobotics.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// lblBootAppl
			// 
			lblBootAppl.BackColor = System.Drawing.Color.WhiteSmoke;
			lblBootAppl.Font = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Regular);
			lblBootAppl.Location = new System.Drawing.Point(4, 78);
			lblBootAppl.Name = "lblBootAppl";
			lblBootAppl.Size = new System.Drawing.Size(580, 26);
			lblBootAppl.Text = "Boot Application";
			lblBootAppl.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// lblVersion
			// 
			lblVersion.BackColor = System.Drawing.Color.WhiteSmoke;
			lblVersion.Font = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Regular);
			lblVersion.Location = new System.Drawing.Point(4, 151);
			lblVersion.Name = "lblVersion";
			lblVersion.Size = new System.Drawing.Size(580, 26);
			lblVersion.Text = "RobotWare Internal Build 6.04.1000";
			lblVersion.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			//  btnRestartController 
			// 
			btnRestartController.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
			btnRestartController.BackColor = System.Drawing.Color.WhiteSmoke;
			btnRestartController.Font = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Regular);
			btnRestartController.Location = new System.Drawing.Point(495, 12);
			btnRestartController.MultiLine = true;
			btnRestartController.Name = "btnRestartController";
			btnRestartController.Size = new System.Drawing.Size(118, 56);
			btnRestartController.TabIndex = 0;
			btnRestartController.Tag = "4";
			btnRestartController.Text = "Restart\r\nController";
			btnRestartController.Click += new System.EventHandler(OnClick);
			// 
			//  btnSelectSystem 
			// 
			btnSelectSystem.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
			btnSelectSystem.BackColor = System.Drawing.Color.WhiteSmoke;
			btnSelectSystem.Font = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Regular);
			btnSelectSystem.Location = new System.Drawing.Point(339, 12);
			btnSelectSystem.MultiLine = true;
			btnSelectSystem.Name = "btnSelectSystem";
			btnSelectSystem.Size = new System.Drawing.Size(118, 56);
			btnSelectSystem.TabIndex = 1;
			btnSelectSystem.Tag = "3";
			btnSelectSystem.Text = "Select\r\nSystem";
			btnSelectSystem.Click += new System.EventHandler(OnClick);
			// 
			//  btnSettings 
			// 
			btnSettings.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
			btnSettings.BackColor = System.Drawing.Color.WhiteSmoke;
			btnSettings.Font = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Regular);
			btnSettings.Location = new System.Drawing.Point(183, 12);
			btnSettings.MultiLine = false;
			btnSettings.Name = "btnSettings";
			btnSettings.Size = new System.Drawing.Size(118, 56);
			btnSettings.TabIndex = 2;
			btnSettings.Tag = "2";
			btnSettings.Text = "Settings";
			btnSettings.Click += new System.EventHandler(OnClick);
			// 
			//  btnInstallSystem 
			// 
			btnInstallSystem.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
			btnInstallSystem.BackColor = System.Drawing.Color.WhiteSmoke;
			btnInstallSystem.Font = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Regular);
			btnInstallSystem.Location = new System.Drawing.Point(27, 12);
			btnInstallSystem.MultiLine = true;
			btnInstallSystem.Name = "btnInstallSystem";
			btnInstallSystem.Size = new System.Drawing.Size(118, 56);
			btnInstallSystem.TabIndex = 3;
			btnInstallSystem.Tag = "1";
			btnInstallSystem.Text = "Install\r\nSystem";
			btnInstallSystem.Click += new System.EventHandler(OnClick);
			// 
			// WelcomeFrm 
			// 
			AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			BackColor = System.Drawing.Color.WhiteSmoke;
			ClientSize = new System.Drawing.Size(640, 480);
			ControlBox = false;
			Controls.Add(gbContainer);
			Controls.Add(pnlButtons);
			Font = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Regular);
			FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			MaximizeBox = false;
			MinimizeBox = false;
			Name = "WelcomeFrm";
			TopMost = true;
			WindowState = System.Windows.Forms.FormWindowState.Maximized;
			pnlButtons.ResumeLayout (false);
			gbContainer.ResumeLayout (false);
			ResumeLayout (false);
		}

		/// <summary>
		/// Dispatches by comparing the sender with each button field; a sender that is not a Button
		/// is ignored. Settings, select-system and restart each call Init(this) on their reused
		/// dialog before showing it modally.
		/// </summary>
		private void OnClick(object sender, EventArgs e)
		{
			try {
				Button b = sender as Button;
                if (b != null)
                {
                    if (b == btnInstallSystem)
                    {
                        MessageFrm MFrm = new MessageFrm();
                        // With less than 1000 MB free, only a notice without Cancel appears and
                        // the browse dialog is never opened.
                        if (!IsDiskSpaceAvailable())
                        {
                            MFrm.CancelEnabled = false;
                            MFrm.Title = "Not enough disk space";
                            MFrm.Summary = "There is not enough free disk space available on the controller to install a system.";
                            MFrm.Description = "Please delete an existing system in order to install a new system.";
                            MFrm.ShowDialog();
                            if (MFrm.DialogResult == DialogResult.OK)
                            {
                                MFrm.Dispose();
                                Show();
                            }
                        }
                        else
                        {
                            MFrm.Title = "Install System";
                            MFrm.Summary = "You need a USB device to install a system.";
                            MFrm.Description = "Prepare an installation package and put it on the USB device.";
                            MFrm.ActionText = "Tap Continue to proceed, Cancel to abort.";
                            MFrm.OKText = "Continue";
                            MFrm.CancelText = "Cancel";
                            MFrm.ShowDialog();
                            if (MFrm.DialogResult == DialogResult.OK)
                            {
                                // The browse dialog instance is reused across clicks, so Init is
                                // called before every ShowDialog.
                                _browseFrm.Init (this, string.Empty, string.Empty, string.Empty);
                                _browseFrm.ShowDialog();
                                // Only a Cancel result hides the browse dialog here; the closing
                                // Show call re-shows this form for every result.
                                if (_browseFrm.DialogResult == DialogResult.Cancel)
                                {
                                    _browseFrm.Hide();
                                    Show();
                                }
                            }
                            else
                            {
                                Show();
                            }
                            MFrm.Dispose();
                        }
                    }
                    else if (b == btnSettings)
                    {
						_settingsFrm.Init (this);
						_settingsFrm.ShowDialog ();
                    }
                    else if (b == btnSelectSystem)
                    {
						_selectSysFrm.Init (this);
						_selectSysFrm.ShowDialog ();
                    }
                    else if (b == btnRestartController)
                    {
						_restartFrm.Init (this);
						_restartFrm.ShowDialog ();
                    }
                    // Runs after every branch, restoring this form once whichever modal dialog was
                    // opened returns.
                    Show();
                }

			} catch (Exception x) {
				ExceptionHelp.HandleException (this, "OnClick", x);
			}
		}

		/// <summary>
		/// Runs from the constructor, before Application.Run starts the loop; when the default
		/// login fails, opening the login dialog is deferred rather than done here.
		/// </summary>
		private void Start ()
		{
			try {
				if (!_loginFrm.LoginAsDefaultUser ()) {
					// BeginInvoke needs the window handle; the queued call runs once the message
					// loop runs.
					CreateHandle ();
					this.BeginInvoke(new EventHandler(OpenLoginForm), new object[]{this, EventArgs.Empty});
				}
			} catch (Exception x) {
				ExceptionHelp.HandleException(this, "Start", x);
			}
		}

		/// <summary>
		/// Shows the login dialog modelessly after Init(this); it is used both at startup and after
		/// log-off.
		/// </summary>
		private void OpenLoginForm (object sender, EventArgs args)
		{
			try {
				_loginFrm.Init (this);
				_loginFrm.Show ();
			} catch (Exception x) {
				ExceptionHelp.HandleException (this, "OpenLoginForm", x);
			}
		}

		/// <summary>
		/// Asks for confirmation; on Yes it logs off on the controller and reopens the login
		/// dialog, while No changes nothing. The using block disposes the message form on every
		/// path.
		/// </summary>
		private void LogOff_Click(object sender, EventArgs e)
		{
			try {
				using( MessageFrm msgForm = new MessageFrm ())
				{
					msgForm.Title = "Log Off";
					msgForm.Summary = "Do you want to sign out and login as another user?";
					msgForm.OKText = "Yes";
					msgForm.CancelText = "No";
					msgForm.ShowDialog();
					if (msgForm.DialogResult == DialogResult.OK)
					{
						Common.Controller.LogOff ();
						OpenLoginForm (this, EventArgs.Empty);
					}
				}
			}
			catch (Exception x) {
				ExceptionHelp.HandleException (this, "LogOff_Click", x);
			}
		}

		/// <summary>
		/// Grants rights when the user holds either UAS_FULL_ACCESS or UAS_SYSTEM_ADMINISTRATION;
		/// the second check runs only if the first fails. Controller exceptions propagate to the
		/// caller.
		/// </summary>
		private bool HasInstallationRights ()
		{
			bool hasRights = Common.Controller.CheckUASRights("UAS_FULL_ACCESS");
			if (!hasRights)
			{
				hasRights = Common.Controller.CheckUASRights("UAS_SYSTEM_ADMINISTRATION");
			}

			return hasRights;
		}

		/// <summary>
		/// Applies the same two-right rule as HasInstallationRights.
		/// </summary>
		private bool HasSelectSystemRights ()
		{
			return HasInstallationRights();
		}

		/// <summary>
		/// Refreshes the form in a fixed order: name, install-button state, version, then the
		/// startup error check. An exception at any step is reported and skips the remaining steps.
		/// </summary>
		private void UserChanged (object sender, EventArgs e) {
			try {
				ShowUser ();
				btnInstallSystem.Enabled = HasInstallationRights();
				ShowVersion();
				CheckIfAnyError();
			}
			catch (Exception x) {
				ExceptionHelp.HandleException (this, "UserChanged", x);
			}
		}
	}
}
