/*
 * Logs the operator on to Common.Controller, either silently as the built-in default user or
 * through a full-screen dialog that lists the controller's users. Init must run before the dialog
 * is shown, because it stores the form to reveal afterwards and loads the user list. Both paths go
 * through Login, which records the user and raises UserChanged only when the controller accepts
 * the logon. A refusal is passed to ExceptionHelp, and when it comes from the buttons it also
 * opens a message box while the dialog stays up.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Dcl;

namespace DRAVEVIO.Robotics.BootServer
{
	/// <summary>
	/// Logon dialog: logs on as the default user at start, or as a user chosen from the
	/// controller's user list with a password. Raises UserChanged after each successful logon.
	/// </summary>
	public class LoginFrm : Form
	{
		public const string DefaultUser = "Default User";
		public const string DefaultPassword = "robotics";

		private MultiLineButton btnCancel;
		private MultiLineButton btnOK;
		private GroupBox gbContainer;
		private Panel pnlButtons;
		private Label lblUsers;
		private Label lblPassword;
		private ListBox lbUsers;
		private TextBox tbPassword;
		private Form _parent;
		private string _user = string.Empty;

		public event EventHandler UserChanged;

		public string User
		{
			get { return _user; }
		}

		public LoginFrm()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Logs on as the default user without showing the dialog; false when the controller
		/// refuses.
		/// </summary>
		public bool LoginAsDefaultUser()
		{
			return Login(DefaultUser, DefaultPassword);
		}

		/// <summary>
		/// Fills the user list from the controller and clears the password.
		/// </summary>
		public void Init(Form parent)
		{
			try
			{
				_parent = parent;
				tbPassword.Text = string.Empty;
				lbUsers.Items.Clear();
				// An exception from GetUserList keeps any users already added and is passed to
				// ExceptionHelp instead of propagating.
				foreach (string user in Common.Controller.GetUserList())
				{
					lbUsers.Items.Add(user);
				}
				if (lbUsers.Items.Count > 0)
				{
					lbUsers.SelectedIndex = 0;
				}
			}
			catch (Exception ex)
			{
				ExceptionHelp.HandleException(this, "Init", ex);
			}
		}

		private bool Login(string user, string password)
		{
			try
			{
				Common.Controller.Logon(user, password);
			}
			catch (Exception ex)
			{
				ExceptionHelp.HandleException(this, "Login", ex);
				return false;
			}
			// This line is reached only when Logon returns without throwing, so User never names a
			// refused user.
			_user = user;
			if (UserChanged != null)
			{
				UserChanged(this, EventArgs.Empty);
			}
			return true;
		}

		/// <summary>
		/// OK logs on the chosen user; Cancel returns to the default user. A refused logon keeps
		/// the dialog open.
		/// </summary>
		private void OnClick(object sender, EventArgs e)
		{
			// With no user selected, the OK path short-circuits to false without calling Login and
			// so shows the failure message. Any other sender, which is Cancel, logs on as the
			// default user.
			bool loggedOn = (sender == btnOK)
				? lbUsers.SelectedItem != null && Login((string)lbUsers.SelectedItem, tbPassword.Text)
				: LoginAsDefaultUser();
			if (loggedOn)
			{
				Hide();
				if (_parent != null)
				{
					_parent.Show();
				}
			}
			else
			{
				using (MessageFrm msgForm = new MessageFrm())
				{
					msgForm.Title = "Login failed";
					msgForm.Summary = "The user could not be logged on to the controller.";
					msgForm.Description = "Check the user name and the password.";
					msgForm.CancelEnabled = false;
					msgForm.ShowDialog();
				}
				// After a failure the password is emptied so the next try starts blank, while the
				// selected user is kept.
				tbPassword.Text = string.Empty;
			}
		}

		private void InitializeComponent()
		{
			pnlButtons = new Panel();
			btnCancel = new MultiLineButton();
			btnOK = new MultiLineButton();
			gbContainer = new GroupBox();
			lblUsers = new Label();
			lblPassword = new Label();
			lbUsers = new ListBox();
			tbPassword = new TextBox();
			pnlButtons.SuspendLayout();
			gbContainer.SuspendLayout();
			SuspendLayout();
			//
			// pnlButtons
			//
			pnlButtons.BackColor = Color.WhiteSmoke;
			pnlButtons.Controls.Add(btnCancel);
			pnlButtons.Controls.Add(btnOK);
			pnlButtons.Dock = DockStyle.Bottom;
			pnlButtons.Location = new Point(0, 396);
			pnlButtons.Name = "pnlButtons";
			pnlButtons.Size = new Size(640, 84);
			//
			// btnCancel
			//
			btnCancel.Anchor = AnchorStyles.Bottom;
			btnCancel.BackColor = Color.WhiteSmoke;
			btnCancel.Font = new Font("Tahoma", 14F, FontStyle.Regular);
			btnCancel.Location = new Point(495, 12);
			btnCancel.MultiLine = false;
			btnCancel.Name = "btnCancel";
			btnCancel.Size = new Size(118, 56);
			btnCancel.Text = "Cancel";
			btnCancel.Click += new EventHandler(OnClick);
			//
			// btnOK
			//
			btnOK.Anchor = AnchorStyles.Bottom;
			btnOK.BackColor = Color.WhiteSmoke;
			btnOK.Font = new Font("Tahoma", 14F, FontStyle.Regular);
			btnOK.Location = new Point(339, 12);
			btnOK.MultiLine = false;
			btnOK.Name = "btnOK";
			btnOK.Size = new Size(118, 56);
			btnOK.Text = "OK";
			btnOK.Click += new EventHandler(OnClick);
			//
			// gbContainer
			//
			gbContainer.BackColor = Color.WhiteSmoke;
			gbContainer.Controls.Add(lblUsers);
			gbContainer.Controls.Add(lbUsers);
			gbContainer.Controls.Add(lblPassword);
			gbContainer.Controls.Add(tbPassword);
			gbContainer.Location = new Point(25, 12);
			gbContainer.Name = "gbContainer";
			gbContainer.Size = new Size(590, 378);
			gbContainer.Title = "Login";
			//
			// lblUsers
			//
			lblUsers.BackColor = Color.WhiteSmoke;
			lblUsers.Font = new Font("Tahoma", 14F, FontStyle.Regular);
			lblUsers.Location = new Point(61, 40);
			lblUsers.Name = "lblUsers";
			lblUsers.Size = new Size(480, 26);
			lblUsers.Text = "User:";
			//
			// lbUsers
			//
			lbUsers.Font = new Font("Tahoma", 14F, FontStyle.Regular);
			lbUsers.Location = new Point(61, 70);
			lbUsers.Name = "lbUsers";
			lbUsers.Size = new Size(480, 180);
			//
			// lblPassword
			//
			lblPassword.BackColor = Color.WhiteSmoke;
			lblPassword.Font = new Font("Tahoma", 14F, FontStyle.Regular);
			lblPassword.Location = new Point(61, 270);
			lblPassword.Name = "lblPassword";
			lblPassword.Size = new Size(480, 26);
			lblPassword.Text = "Password:";
			//
			// tbPassword
			//
			tbPassword.Font = new Font("Tahoma", 14F, FontStyle.Regular);
			tbPassword.Location = new Point(61, 300);
			tbPassword.Name = "tbPassword";
			tbPassword.PasswordChar = '*';
			tbPassword.Size = new Size(480, 30);
			//
			// LoginFrm
			//
			AutoScaleDimensions = new SizeF(96F, 96F);
			AutoScaleMode = AutoScaleMode.Dpi;
			BackColor = Color.WhiteSmoke;
			ClientSize = new Size(640, 480);
			ControlBox = false;
			Controls.Add(gbContainer);
			Controls.Add(pnlButtons);
			Font = new Font("Tahoma", 14F, FontStyle.Regular);
			FormBorderStyle = FormBorderStyle.None;
			MaximizeBox = false;
			MinimizeBox = false;
			Name = "LoginFrm";
			TopMost = true;
			WindowState = FormWindowState.Maximized;
			pnlButtons.ResumeLayout(false);
			gbContainer.ResumeLayout(false);
			ResumeLayout(false);
		}
	}
}
