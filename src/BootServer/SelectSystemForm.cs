/*
 * Lets the user pick, clear or delete the controller's selected system from a sorted list of
 * installed systems. The choice is written straight to Common.Controller.SelectedSystem. Init
 * stores the form that OK returns to and disables Select, Delete and Deselect. It then fills the
 * list through GenerateSystemList, which highlights the current system. Selection changes and the
 * button handlers keep the three buttons in step: the current system cannot be selected again or
 * deleted, and Deselect is enabled only while a system is set. Delete and Deselect ask for
 * confirmation in a MessageFrm, and OK reminds the user that a restart is needed.
 */
namespace DRAVEVIO.Robotics.BootServer
{
  using System;
  using System.Collections.Generic;
  using System.ComponentModel;
  using System.Windows.Forms;
  using DRAVEVIO.Robotics.Dcl;

  /// <summary>
  /// The class responsible for handling the select system UI.
  /// </summary>
  public class SelectSystemForm : Form
  {
    private MultiLineButton btnOK;
    private GroupBox gbContainer;
    private System.Windows.Forms.Panel pnlButtons;
    private System.ComponentModel.IContainer components;
    private MultiLineButton btnDelete;
    private MultiLineButton btnSelect;
    private System.Windows.Forms.Label lblSelectedSys;
    private System.Windows.Forms.TextBox tbSelectedSystem;
    private System.Windows.Forms.Label lblInstalledSystem;
    private System.Windows.Forms.ListBox lbSystems;
    private MultiLineButton btnDeselect;
    /// <summary>
    /// Form shown again by OK. It is assigned in Init.
    /// </summary>
    private System.Windows.Forms.Form _parent;

    /// <summary>
    /// Initializes a new instance of the SelectSystemForm class.
    /// </summary>
    public SelectSystemForm()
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
          // Disposes the controls one by one. An exception goes to ExceptionHelp, so base.Dispose
          // still runs.
          Common.Dispose(this.btnOK);
          Common.Dispose(this.gbContainer);
          Common.Dispose(this.pnlButtons);
          Common.Dispose(components);
          Common.Dispose(this.btnDelete);
          Common.Dispose(this.btnSelect);
          Common.Dispose(this.lblSelectedSys);
          Common.Dispose(this.tbSelectedSystem);
          Common.Dispose(this.lblInstalledSystem);
          Common.Dispose(this.lbSystems);
          Common.Dispose(this.btnDeselect);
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
      this.gbContainer = new GroupBox();
      this.btnDeselect = new MultiLineButton();
      this.btnDelete = new MultiLineButton();
      this.btnSelect = new MultiLineButton();
      this.lblSelectedSys = new System.Windows.Forms.Label();
      this.tbSelectedSystem = new System.Windows.Forms.TextBox();
      this.lblInstalledSystem = new System.Windows.Forms.Label();
      this.lbSystems = new System.Windows.Forms.ListBox();
      this.pnlButtons = new System.Windows.Forms.Panel();
      this.btnOK = new MultiLineButton();
      this.gbContainer.SuspendLayout();
      this.pnlButtons.SuspendLayout();
      this.SuspendLayout();
      //
      // gbContainer
      // 
      this.gbContainer.BackColor = System.Drawing.Color.WhiteSmoke;
      this.gbContainer.Controls.Add(this.btnDeselect);
      this.gbContainer.Controls.Add(this.btnDelete);
      this.gbContainer.Controls.Add(this.btnSelect);
      this.gbContainer.Controls.Add(this.lblSelectedSys);
      this.gbContainer.Controls.Add(this.tbSelectedSystem);
      this.gbContainer.Controls.Add(this.lblInstalledSystem);
      this.gbContainer.Controls.Add(this.lbSystems);
      this.gbContainer.Location = new System.Drawing.Point(25, 12);
      this.gbContainer.Name = "gbContainer";
      this.gbContainer.Size = new System.Drawing.Size(590, 378);
      this.gbContainer.Title = "Select System";
      //
      // btnDeselect
      // 
      this.btnDeselect.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom)));
      this.btnDeselect.BackColor = System.Drawing.Color.WhiteSmoke;
      this.btnDeselect.Font = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Regular);
      this.btnDeselect.Location = new System.Drawing.Point(400, 299);
      this.btnDeselect.MultiLine = false;
      this.btnDeselect.Name = "btnDeselect";
      this.btnDeselect.Size = new System.Drawing.Size(118, 56);
      this.btnDeselect.TabIndex = 20;
      this.btnDeselect.Tag = "3";
      this.btnDeselect.Text = "Deselect";
      this.btnDeselect.Click += new System.EventHandler(this.OnDeselectSystemClick);
      // 
      // btnDelete
      // 
      this.btnDelete.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom)));
      this.btnDelete.BackColor = System.Drawing.Color.WhiteSmoke;
      this.btnDelete.Font = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Regular);
      this.btnDelete.Location = new System.Drawing.Point(400, 230);
      this.btnDelete.MultiLine = false;
      this.btnDelete.Name = "btnDelete";
      this.btnDelete.Size = new System.Drawing.Size(118, 56);
      this.btnDelete.TabIndex = 19;
      this.btnDelete.Tag = "2";
      this.btnDelete.Text = "Delete";
      this.btnDelete.Click += new System.EventHandler(this.OnDeleteSystemClick);
      // 
      // btnSelect
      // 
      this.btnSelect.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom))) ;
      this.btnSelect.BackColor = System.Drawing.Color.WhiteSmoke;
      this.btnSelect.Font = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Regular);
      this.btnSelect.Location = new System.Drawing.Point(75, 230);
      this.btnSelect.MultiLine = false;
      this.btnSelect.Name = "btnSelect";
      this.btnSelect.Size = new System.Drawing.Size(118, 56);
      this.btnSelect.TabIndex = 8;
      this.btnSelect.Tag = "1";
      this.btnSelect.Text = "Select";
      this.btnSelect.Click += new System.EventHandler(this.OnSelectSystemClick);
      //
      // lblSelectedSys
      // 
      this.lblSelectedSys.BackColor = System.Drawing.Color.WhiteSmoke;
      this.lblSelectedSys.Font = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Regular);
      this.lblSelectedSys.Location = new System.Drawing.Point(73, 295);
      this.lblSelectedSys.Name = "lblSelectedSys";
      this.lblSelectedSys.Size = new System.Drawing.Size(177, 23);
      this.lblSelectedSys.Text = "Selected System";
      // 
      // tbSelectedSystem
      // 
      this.tbSelectedSystem.BackColor = System.Drawing.Color.White;
      this.tbSelectedSystem.Font = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Regular);
      this.tbSelectedSystem.Location = new System.Drawing.Point(75, 326);
      this.tbSelectedSystem.Name = "tbSelectedSystem";
      this.tbSelectedSystem.ReadOnly = true;
      this.tbSelectedSystem.Size = new System.Drawing.Size(285, 29);
      this.tbSelectedSystem.TabIndex = 17;
      this.tbSelectedSystem.Text = "<No System>";
      // 
      // lblInstalledSystem
      // 
      this.lblInstalledSystem.BackColor = System.Drawing.Color.WhiteSmoke;
      this.lblInstalledSystem.Font = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Regular);
      this.lblInstalledSystem.Location = new System.Drawing.Point(73, 32);
      this.lblInstalledSystem.Name = "lblInstalledSystem";
      this.lblInstalledSystem.Size = new System.Drawing.Size(177, 23);
      this.lblInstalledSystem.Text = "Installed Systems";
      // 
      // lbSystems
      // 
      this.lbSystems.BackColor = System.Drawing.Color.White;
      this.lbSystems.Font = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Regular);
      this.lbSystems.Location = new System.Drawing.Point(75, 61);
      this.lbSystems.Name = "lbSystems";
      this.lbSystems.Size = new System.Drawing.Size(443, 163);
      this.lbSystems.TabIndex = 15;
      this.lbSystems.SelectedIndexChanged += new System.EventHandler(this.OnSelectionChanged);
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
      this.btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom)));
      this.btnOK.BackColor = System.Drawing.Color.WhiteSmoke;
      this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
      this.btnOK.Font = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Regular);
      this.btnOK.Location = new System.Drawing.Point(495, 12);
      this.btnOK.MultiLine = false;
      this.btnOK.Name = "btnOK";
      this.btnOK.Size = new System.Drawing.Size(118, 56);
      this.btnOK.TabIndex = 7;
      this.btnOK.Tag = "4";
      this.btnOK.Text = "OK";
      this.btnOK.Click += new System.EventHandler(this.OnOKButtonClick);
      //
      // SelectSystemForm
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
      this.Name = "SelectSystemForm";
      this.TopMost = true;
      this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
      this.gbContainer.ResumeLayout(false);
      this.pnlButtons.ResumeLayout(false);
      this.ResumeLayout(false);
    }
    #endregion

    private void OnSelectionChanged(object sender, EventArgs e)
    {
      try
      {
        // With nothing highlighted, the button states are left as they were.
        if (this.lbSystems.SelectedItem != null)
        {
          string curSystemName = Common.Controller.SelectedSystem;

          // Enable the 'Select' button only if the selected system is different from the current system.
          if (string.Equals(curSystemName, this.lbSystems.SelectedItem.ToString()))
          {
            this.btnSelect.Enabled = false;
          }
          else
          {
            this.btnSelect.Enabled = true;
          }

          // Delete mirrors Select, so the current system cannot be deleted while it is selected.
          // For example, with current system "A", highlighting "A" disables both buttons and
          // highlighting "B" enables both.
          this.btnDelete.Enabled = this.btnSelect.Enabled;

          // Enable the 'Deselect' button only if there is a selected system.
          if (!string.IsNullOrEmpty(curSystemName))
          {
            this.btnDeselect.Enabled = true;
          }
          else
          {
            this.btnDeselect.Enabled = false;
          }
        }
      }
      catch (Exception exp)
      {
        ExceptionHelp.HandleException(this, "OnSelectionChanged", exp);
      }
    }

    private void OnSelectSystemClick(object sender, EventArgs e)
    {
      try
      {
        // Does nothing when no list item is highlighted.
        if (this.lbSystems.SelectedItem != null)
        {
          // The controller property is assigned first. If it raises GeneralException, the text box
          // and buttons below keep their old state and a message names the failed system.
          Common.Controller.SelectedSystem = this.lbSystems.SelectedItem.ToString();
          this.tbSelectedSystem.Text = this.lbSystems.SelectedItem.ToString();
          this.btnDelete.Enabled = false;
          this.btnDeselect.Enabled = true;
          this.btnSelect.Enabled = false;
        }
      }
      catch (GeneralException exp)
      {
        string hint = "Select System - Error";
        string detail = string.Format("Failed to select the system '{0}'.", this.lbSystems.SelectedItem.ToString());
        string action = "Please restart the controller or try to select another system.";
        Common.ShowMessage(exp, hint, detail, action);
      }
      catch (Exception exp)
      {
        ExceptionHelp.HandleException(this, "OnSelectSystemClick", exp);
      }
    }

    private void OnDeleteSystemClick(object sender, EventArgs e)
    {
      try
      {
        using (MessageFrm msgFrm = new MessageFrm())
        {
          // Delete is disabled before the dialog opens. Cancel turns it back on. After a confirmed
          // delete it stays off until the selection changes.
          this.btnDelete.Enabled = false;
          msgFrm.Title = "Delete System";
          // Relies on Delete being enabled only while an item is highlighted. A null SelectedItem
          // here goes to the general catch.
          msgFrm.Summary = string.Format("Do you want to delete the system '{0}'?", this.lbSystems.SelectedItem.ToString());
          msgFrm.Description = "This operation cannot be undone.";
          msgFrm.ShowDialog();
          if (msgFrm.DialogResult == DialogResult.OK)
          {
            // The GeneralException handler also resets the cursor, because a failed delete skips
            // the reset below.
            Cursor.Current = Cursors.WaitCursor;
            Common.Controller.DeleteSystem(this.lbSystems.SelectedItem.ToString());
            Cursor.Current = Cursors.Default;
            // Rebuilds the list so the deleted name disappears, and highlights the current system
            // again if it is still present.
            GenerateSystemList();
          }
          else 
          {
            this.btnDelete.Enabled = true;
          }
        }

        // Shows this form again after the modal dialog, whatever the user chose.
        this.Show();
      }
      catch (GeneralException exp)
      {
        Cursor.Current = Cursors.Default;
        string hint = "Delete System - Error";
        string detail = string.Format("Failed to delete the system '{0}'.", this.lbSystems.SelectedItem.ToString());
        string action = string.Empty;
        Common.ShowMessage(exp, hint, detail, action);
      }
      catch (Exception exp)
      {
        ExceptionHelp.HandleException(this, "OnDeleteSystemClick", exp);
      }
    }

    private void delsys_Closed(object sender, EventArgs e)
    {
      SetInitialState();
      GenerateSystemList();
    }

    private void OnDeselectSystemClick(object sender, EventArgs e)
    {
      try
      {
        using (MessageFrm msgFrm = new MessageFrm())
        {
          msgFrm.Title = "Deselect System";
          msgFrm.Summary = string.Format("Are you really sure want to deselect the system '{0}'?", Common.Controller.SelectedSystem);
          msgFrm.Description = "";
          msgFrm.ShowDialog();
          if (msgFrm.DialogResult == DialogResult.OK)
          {
            // An empty string stands for no selected system, which the other handlers test with
            // IsNullOrEmpty.
            Common.Controller.SelectedSystem = string.Empty;
            this.tbSelectedSystem.Text = "<No System>";
            // The highlighted system is no longer current, so Select and Delete become available
            // and Deselect does not.
            this.btnDelete.Enabled = true;
            this.btnDeselect.Enabled = false;
            this.btnSelect.Enabled = true;
          }
        }

        this.Show();
      }
      catch (GeneralException exp)
      {
        string hint = "Deselect System - Error";
        string detail = string.Format("Failed to deselect the system '{0}'.", this.lbSystems.SelectedItem.ToString());
        string action = string.Empty;
        Common.ShowMessage(exp, hint, detail, action);
      }
      catch (Exception exp)
      {
        ExceptionHelp.HandleException(this, "OnDeselectSystemClick", exp);
      }
    }

    private void OnOKButtonClick(object sender, EventArgs e)
    {
      try
      {
        // The restart reminder appears only when a system is set. The parent is shown in both
        // cases.
        if (!string.IsNullOrEmpty(Common.Controller.SelectedSystem))
        {
          using (MessageFrm msgFrm = new MessageFrm())
          {
            // With Cancel disabled the dialog can only be acknowledged. The result is not checked.
            msgFrm.CancelEnabled = false;
            msgFrm.Title = "Select System";
            msgFrm.Summary = string.Format("In order to use the selected system '{0}', you have to restart the Controller.", Common.Controller.SelectedSystem);
            msgFrm.Description = "Tap OK and then Restart Controller to perform this operation.";
            msgFrm.ShowDialog();
          }
        }

        _parent.Show();
      }
      catch (Exception exp)
      {
        ExceptionHelp.HandleException(this, "OnOKButtonClick", exp);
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
        _parent = parent;

        // All three buttons start disabled. GenerateSystemList enables Deselect only when it finds
        // the current system in the list.
        SetInitialState();

        GenerateSystemList();
      }
      catch (Exception exp)
      {
        ExceptionHelp.HandleException(this, "Init", exp);
      }
    }

    /// <summary>
    /// Disables the select, delete and deselect buttons.
    /// </summary>
    private void SetInitialState()
    {
      this.btnSelect.Enabled = false;
      this.btnDelete.Enabled = false;
      this.btnDeselect.Enabled = false;
    }

    /// <summary>
    /// Fills the list with the installed systems and marks the selected one.
    /// </summary>
    private void GenerateSystemList()
    {
      try
      {
        // The current name is read before the list is rebuilt and is used both for the text box
        // and for the highlight search.
        string curSystemName = Common.Controller.SelectedSystem;
        List<string> systemNames = Common.Controller.GetSystemNames();

        this.tbSelectedSystem.Text = curSystemName;
        // The list is cleared and refilled in the order given by List.Sort with the default string
        // comparer.
        this.lbSystems.Items.Clear();

        if (systemNames.Count > 0)
        {
          systemNames.Sort();
          foreach (string name in systemNames)
          {
            this.lbSystems.Items.Add(name);
          }
        }

        if (!string.IsNullOrEmpty(curSystemName))
        {
          for (int i = 0; i < this.lbSystems.Items.Count; i++)
          {
            // The match is exact and case-sensitive. Setting SelectedIndex raises
            // OnSelectionChanged, whose rules agree with the button states set here. If the name
            // is not found, nothing is highlighted and the buttons keep their earlier state.
            if (this.lbSystems.Items[i].ToString() == curSystemName)
            {
              this.lbSystems.SelectedIndex = i;
              this.btnSelect.Enabled = false;
              this.btnDelete.Enabled = false;
              this.btnDeselect.Enabled = true;
              break;
            }
          }
        }
        else
        {
          // Replaces the null or empty name written above with the placeholder text.
          this.tbSelectedSystem.Text = "<No System>";
        }
      }
      catch (Exception exp)
      {
        ExceptionHelp.HandleException(this, "GenerateSystemList", exp);
      }
    }
  }
}
