/*
 * Shows a full-screen, top-most confirmation screen that restarts the controller through
 * Common.Controller. Init must run before the form is used. It stores the form that Cancel returns
 * to, and it fills the hint through InitializeText. InitializeText reads the selected system's
 * release information and shows the reset check box only when the Major version is 6 or more.
 * Ticking or clearing the box reruns InitializeText so the hint matches it. OK restarts in IStart
 * mode when the box is both visible and checked, otherwise in WarmStart mode, and then resets the
 * device.
 */
namespace DRAVEVIO.Robotics.BootServer
{
  using System;
  using System.Windows.Forms;
  using System.Xml;
  using System.Threading;
  using DRAVEVIO.Robotics.Dcl;

  /// <summary>
  /// The class responsible for handling the restart controller UI.
  /// </summary>
  public class RestartControllerForm : Form
  {
    private MultiLineButton btnCancel;
    private GroupBox gbContainer;
    private System.Windows.Forms.Panel pnlButtons;
    private MultiLineButton btnOK;
    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.CheckBox cbResetSystem;
    private System.Windows.Forms.Label lblDesc;
    private System.Windows.Forms.Label lblHint;
    /// <summary>
    /// Form that Cancel shows again. It stays null until Init assigns it, so a Cancel before Init
    /// reaches the catch with a null reference.
    /// </summary>
    private System.Windows.Forms.Form _parent;

    /// <summary>
    /// Initializes a new instance of the RestartControllerForm class.
    /// </summary>
    public RestartControllerForm()
    {
      InitializeComponent();
    }

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">Whether or not to dispose managed resources</param>
    protected override void Dispose(bool disposing)
    {
      try
      {
        if (disposing)
        {
          // Each designer control is disposed one by one before components. Any exception goes to
          // ExceptionHelp, so base.Dispose below still runs.
          Common.Dispose(this.pnlButtons);
          Common.Dispose(this.btnCancel);
          Common.Dispose(this.gbContainer);
          Common.Dispose(this.btnOK);
          Common.Dispose(this.cbResetSystem);
          Common.Dispose(this.lblDesc);
          Common.Dispose(this.lblHint);
          Common.Dispose(components);
        }
      }
      catch (Exception exp)
      {
        ExceptionHelp.HandleException(this, "Dispose", exp);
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
      this.cbResetSystem = new System.Windows.Forms.CheckBox();
      this.btnCancel = new MultiLineButton();
      this.btnOK = new MultiLineButton();
      this.gbContainer = new GroupBox();
      this.lblDesc = new System.Windows.Forms.Label();
      this.lblHint = new System.Windows.Forms.Label();
      this.pnlButtons.SuspendLayout();
      this.gbContainer.SuspendLayout();
      this.SuspendLayout();
      //
      // pnlButtons
      //
      this.pnlButtons.BackColor = System.Drawing.Color.WhiteSmoke;
      this.pnlButtons.Controls.Add(this.cbResetSystem);
      this.pnlButtons.Controls.Add(this.btnCancel);
      this.pnlButtons.Controls.Add(this.btnOK);
      this.pnlButtons.Dock = System.Windows.Forms.DockStyle.Bottom;
      this.pnlButtons.Location = new System.Drawing.Point(0, 396);
      this.pnlButtons.Name = "pnlButtons";
      this.pnlButtons.Size = new System.Drawing.Size(640, 84);
      //
      // cbResetSystem
      //
      this.cbResetSystem.BackColor = System.Drawing.Color.WhiteSmoke;
      this.cbResetSystem.Font = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Regular);
      this.cbResetSystem.Location = new System.Drawing.Point(25, 23);
      this.cbResetSystem.Name = "cbResetSystem";
      this.cbResetSystem.Size = new System.Drawing.Size(164, 35);
      this.cbResetSystem.TabIndex = 12;
      this.cbResetSystem.Text = "Reset System";
      this.cbResetSystem.CheckStateChanged += new System.EventHandler(this.OnCheckedChanged);
      //
      // btnCancel
      // 
      this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom)));
      this.btnCancel.BackColor = System.Drawing.Color.WhiteSmoke;
      this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.btnCancel.Font = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Regular);
      this.btnCancel.Location = new System.Drawing.Point(495, 12);
      this.btnCancel.MultiLine = false;
      this.btnCancel.Name = "btnCancel";
      this.btnCancel.Size = new System.Drawing.Size(118, 56);
      this.btnCancel.TabIndex = 7;
      this.btnCancel.Text = "Cancel";
      this.btnCancel.Click += new System.EventHandler(this.OnCancelClick);
      // 
      // btnOK
      // 
      this.btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom)));
      this.btnOK.BackColor = System.Drawing.Color.WhiteSmoke;
      this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
      this.btnOK.Font = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Regular);
      this.btnOK.Location = new System.Drawing.Point(339, 12);
      this.btnOK.MultiLine = false;
      this.btnOK.Name = "btnOK";
      this.btnOK.Size = new System.Drawing.Size(118, 56);
      this.btnOK.TabIndex = 8;
      this.btnOK.Text = "OK";
      this.btnOK.Click += new System.EventHandler(this.OnOkClick);
      //
      // gbContainer
      //
      this.gbContainer.BackColor = System.Drawing.Color.WhiteSmoke;
      this.gbContainer.Controls.Add(this.lblDesc);
      this.gbContainer.Controls.Add(this.lblHint);
      this.gbContainer.Location = new System.Drawing.Point(25, 12);
      this.gbContainer.Name = "gbContainer";
      this.gbContainer.Size = new System.Drawing.Size(590, 378);
      this.gbContainer.Title = "Restart Controller";
      //
      // lblDesc
      //
      this.lblDesc.BackColor = System.Drawing.Color.WhiteSmoke;
      this.lblDesc.Font = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Regular);
      this.lblDesc.Location = new System.Drawing.Point(55, 214);
      this.lblDesc.Name = "lblDesc";
      this.lblDesc.Size = new System.Drawing.Size(480, 28);
      this.lblDesc.Text = "Tap OK to proceed, Cancel to abort.";
      //
      // lblHint
      //
      this.lblHint.BackColor = System.Drawing.Color.WhiteSmoke;
      this.lblHint.Font = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Regular);
      this.lblHint.Location = new System.Drawing.Point(55, 112);
      this.lblHint.Name = "lblHint";
      this.lblHint.Size = new System.Drawing.Size(480, 51);
      this.lblHint.Text = "The Controller will be restarted without a selected system.";
      //
      // RestartControllerForm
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
      this.Name = "RestartControllerForm";
      this.TopMost = true;
      this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
      this.pnlButtons.ResumeLayout(false);
      this.gbContainer.ResumeLayout(false);
      this.ResumeLayout(false);
    }
    #endregion

    private void OnCheckedChanged(object sender, EventArgs e)
    {
      try
      {
        // Rebuilds the hint so it mentions a reset only while the box is checked.
        InitializeText();
      }
      catch (Exception exp)
      {
        ExceptionHelp.HandleException(this, "OnCheckedChanged", exp);
      }
    }

    private void OnOkClick(object sender, EventArgs e)
    {
      try
      {
        // Visible is tested as well as Checked because InitializeText hides the box without
        // clearing its tick. A hidden box that is still ticked must fall back to a warm start.
        if (this.cbResetSystem.Visible && this.cbResetSystem.Checked)
        {
          Common.Controller.Restart(RestartModeType.IStart);
          // Both branches pause 200 ms between the restart request and the device reset. They
          // differ only in the restart mode.
          Thread.Sleep(200);
          Common.ResetDevice();
        }
        else
        {
          Common.Controller.Restart(RestartModeType.WarmStart);
          Thread.Sleep(200);
          Common.ResetDevice();
        }
      }
      catch (Exception exp)
      {
        ExceptionHelp.HandleException(this, "OnOkClick", exp);
      }
    }

    private void OnCancelClick(object sender, EventArgs e)
    {
      try 
      {
        // Shows the form given to Init. This handler does not hide or close this form itself.
        _parent.Show();
      }
      catch (Exception exp)
      {
        ExceptionHelp.HandleException(this, "OnCancelClick", exp);
      }
    }

    /// <summary>
    /// Updates the hint text and the reset option for the selected system.
    /// </summary>
    private void InitializeText()
    {
      try
      {
        // A null or empty SelectedSystem means no system is set. The reset option is hidden and
        // the default hint is restored.
        if (string.IsNullOrEmpty(Common.Controller.SelectedSystem))
        {
          this.lblHint.Text = "The Controller will be restarted without a selected system.";
          this.cbResetSystem.Visible = false;
        }
        else
        {
          bool canReset = false;
          // Default hint for a selected system. It is replaced below only when reset is allowed
          // and the box is checked.
          string resetHint = string.Format("The Controller will start the system '{0}'.", Common.Controller.SelectedSystem);

          try 
          {
            // The release information is parsed as XML. The reader jumps to the first Major
            // element, and its text must parse as an integer. For example, "6" or "7" allows reset
            // and "5" does not. A missing element, non-numeric text or a failed call lands in the
            // catch, which leaves reset unavailable.
            string releaseInfo = Common.Controller.GetReleaseInformation(Common.Controller.SelectedSystem);
            XmlReader reader = XmlReader.Create(new System.IO.StringReader(releaseInfo));
            reader.ReadToFollowing("Major");
            string version = reader.ReadElementContentAsString("Major", reader.NamespaceURI);
            if (int.Parse(version) >= 6)
            {
              canReset = true;
            }
          }
          catch (Exception exp)
          {
            canReset = false;
            ExceptionHelp.HandleException(this, "InitializeText 1", exp);
          }

          // Hides the box when reset is unavailable but leaves its checked state as it was.
          this.cbResetSystem.Visible = canReset;
          if (canReset && this.cbResetSystem.Checked)
          {
            resetHint = string.Format("The Controller will Reset and start the system '{0}'.", Common.Controller.SelectedSystem);
          }

          this.lblHint.Text = resetHint;
        }
      }
      catch (Exception exp)
      {
        ExceptionHelp.HandleException(this, "InitializeText 2", exp);
      }
    }

    /// <summary>
    /// Initializes the form with its parent form.
    /// </summary>
    /// <param name="parent">Parent form.</param>
    public void Init(Form parent)
    {
      try
      {
        _parent = null;
        _parent = parent;

        // Each Init reads the controller's current selection again, so the hint and check box
        // match it when the form opens.
        InitializeText();
      }
      catch (Exception exp)
      {
        ExceptionHelp.HandleException(this, "Init", exp);
      }
    }
  }
}
