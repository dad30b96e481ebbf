/*
 * A borderless, maximised, topmost dialog whose Title, Summary, Description and ActionText
 * properties forward straight to a titled group box and three labels, with OK and Cancel buttons
 * that close it as DialogResult.OK or DialogResult.Cancel. The constructor builds the controls and
 * then blanks the label placeholders, so callers set the texts they need before showing it.
 * Derived forms such as DetailsMessageFrm place extra controls inside the group box through the
 * Panel accessor, and ActionEnabled and CancelEnabled hide buttons instead of disabling them.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.BootServer.Properties;

namespace DRAVEVIO.Robotics.BootServer
{
	/// <summary>
	/// Summary description for MessageFrm.
	/// </summary>
	public class MessageFrm : Form
	{
        #region Designer Variables
        private MultiLineButton btnCancel;
        private MultiLineButton btnOK;
        private GroupBox gbContainer;
        private Panel pnlButtons;
        private System.ComponentModel.IContainer components;
        private Label lblDesc;
        private Label lblSummary;
        private Label lblAction;
        #endregion
        #region Private Variables

        private string _title = string.Empty;
        private string _summary = string.Empty;
        private string _description = string.Empty;
        private string _action = string.Empty;
        /// <summary>
        /// Both flags start true to match the buttons, which are visible after InitializeComponent.
        /// </summary>
        private bool _actionEnabled = true;
        private bool _cancelEnabled = true;
        /// <summary>
        /// Caches the button text so the property still answers when the button does not exist yet;
        /// the getter refreshes the cache from the button when it does.
        /// </summary>
        private string _okText;
        private string _cancelText;

        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        /// <value>The title.</value>
        public string Title
        {
            get
            {
                return gbContainer.Title;
            }
            set
            {
                gbContainer.Title = value;
            }
        }

        /// <summary>
        /// Gets or sets the summary.
        /// </summary>
        /// <value>The summary.</value>
        public string Summary
        {
            get
            {
                return lblSummary.Text;
            }

            set
            {
                lblSummary.Text = value;
            }
        }
        
        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>The description.</value>
        public string Description
        {
            get
            {
                return lblDesc.Text;
            }
            set
            {
                lblDesc.Text = value;
            }
        }

        /// <summary>
        /// Gets or sets the action text.
        /// </summary>
        /// <value>The action text.</value>
        public string ActionText
        {
            get
            {
                return lblAction.Text;
            }
            set
            {
                lblAction.Text = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [action enabled].
        /// </summary>
        /// <value><c>true</c> if [action enabled]; otherwise, <c>false</c>.</value>
        public bool ActionEnabled
        {
            get
            {
                return _actionEnabled;
            }
            set
            {
                _actionEnabled = value;
                btnOK.Visible = _actionEnabled;
            }
        }
        /// <summary>
        /// Gets or sets a value indicating whether [cancel enabled].
        /// </summary>
        /// <value><c>true</c> if [cancel enabled]; otherwise, <c>false</c>.</value>
        public bool CancelEnabled
        {
            get
            {
                return _cancelEnabled;
            }
            set
            {
                _cancelEnabled = value;
                btnCancel.Visible = _cancelEnabled;
                // With Cancel hidden, OK moves to Cancel's place at (495, 12) so the lone button
                // sits on the right; setting the flag back to true does not return OK to (339,
                // 12).
                if(!_cancelEnabled)
                {
                    btnOK.Location = btnCancel.Location;
                }
            }
        }
        /// <summary>
        /// Gets or sets the action button text.
        /// </summary>
        /// <value>The ok text.</value>
        public string OKText
        {
            get
            {
                if(btnOK != null)
                {
                    _okText = btnOK.Text;
                }
                return _okText;
            }

            set
            {
                _okText = value;
                if(btnOK != null)
                {
                    btnOK.Text = value;
                }
            }
        }
        /// <summary>
        /// Gets or sets the cancel button text.
        /// </summary>
        /// <value>The cancel text.</value>
        public string CancelText
        {
            get
            {
                if(btnCancel != null)
                {
                    _cancelText = btnCancel.Text;
                }
                return _cancelText;
            }

            set
            {
                _cancelText = value;
                if(btnCancel != null)
                {
                    btnCancel.Text = value;
                }
            }
        }
        #endregion
        #region Methods

        public MessageFrm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
            // Has to run after InitializeComponent because these setters write into the labels
            // created there; it replaces placeholder texts such as "Summary." with empty strings,
            // while the title keeps "Title".
            DRAVEVIOInit();
		}

        /// <summary>
        /// Resets the fields
        /// </summary>
        private void DRAVEVIOInit()
        {
            ActionText = string.Empty;
            Description = string.Empty;
            Summary = string.Empty;
        }
        #endregion
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
            try
            {
                // Each control is disposed only on an explicit Dispose; an exception is logged and
                // base.Dispose still runs.
                if (disposing)
                {
                    Common.Dispose(pnlButtons);
                    Common.Dispose(btnCancel);
                    Common.Dispose(gbContainer);
                    Common.Dispose(btnOK);
                    Common.Dispose(components);
                    Common.Dispose(lblDesc);
                    Common.Dispose(lblSummary);
                    Common.Dispose(lblAction);
                }
            }
            catch (System.Exception ex)
            {
                ExceptionHelp.HandleException(this, "Dispose", ex);
            }
            base.Dispose(disposing);
		}

        #region Accessors

        /// <summary>
        /// Exposes the OK button so callers can change it beyond its text and visibility.
        /// </summary>
        public MultiLineButton ActionButton
        {
            get
            {
                return btnOK;
            }
        }

        /// <summary>
        /// Returns the group box typed as a Panel; DetailsMessageFrm adds its details text box to
        /// it.
        /// </summary>
        public Panel Panel
        {
            get
            {
                return gbContainer;
            }
        }
        #endregion
		#region Windows Form Designer generated code

		/// <summary>
		/// Layout is suspended on the panel, group box and form while controls are created, then
		/// resumed without an immediate layout pass; the button panel is docked to the bottom and
		/// the buttons are anchored to its bottom edge.
		/// </summary>
		private void InitializeComponent()
		{
			this.pnlButtons = new Panel();
			this.btnCancel = new MultiLineButton();
			this.btnOK = new MultiLineButton();
			this.gbContainer  = new GroupBox();
			this.lblDesc = new Label();
			this.lblSummary = new Label();
			this.lblAction = new Label();

            this.pnlButtons.SuspendLayout();
            this.gbContainer.SuspendLayout();
            this.SuspendLayout();
            //
			// pnlButtons
			//
			this.pnlButtons.BackColor = System.Drawing.Color.WhiteSmoke;
			this.pnlButtons.Controls.Add(btnCancel);
			this.pnlButtons.Controls.Add(btnOK);
			this.pnlButtons.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.pnlButtons.Location = new System.Drawing.Point(0, 396);
			this.pnlButtons.Name = "pnlButtons";
            this.pnlButtons.Size = new System.Drawing.Size(640,84);
			//
			// btnCancel
			//
            this.btnCancel.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.btnCancel.BackColor = System.Drawing.Color.WhiteSmoke;
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Font = new Font("Tahoma", 14F, FontStyle.Regular);
			this.btnCancel.Location = new System.Drawing.Point(495, 12);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.TabIndex = 7;
			this.btnCancel.Text = "Cancel";
            //
            // multiline  button
            //
            this.btnCancel.MultiLine = false;
            this.btnCancel.Size = new System.Drawing.Size(118, 56);

			//
			// btnOK
			//
            this.btnOK.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.btnOK.BackColor = System.Drawing.Color.WhiteSmoke;
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.Font = new Font("Tahoma", 14F, FontStyle.Regular);
			this.btnOK.Location = new System.Drawing.Point(339, 12);
			this.btnOK.Name = "btnOK";
			this.btnOK.TabIndex = 8;
			this.btnOK.Text = "OK";

            //
            // multiline  button
            //
            this.btnOK.MultiLine = false;
            this.btnOK.Size = new System.Drawing.Size(118, 56);                        

			//
			// gbContainer
			//
			this.gbContainer.BackColor = System.Drawing.Color.WhiteSmoke;
			this.gbContainer.Controls.Add(lblDesc);
			this.gbContainer.Controls.Add(lblSummary);
			this.gbContainer.Controls.Add(lblAction);
			this.gbContainer.Location = new System.Drawing.Point(25, 12);
			this.gbContainer.Name = "gbContainer";
			this.gbContainer.Size = new System.Drawing.Size(590, 378);
			this.gbContainer.Title = "Title";
			//
			// lblDesc
			//
			this.lblDesc.BackColor = System.Drawing.Color.WhiteSmoke;
			this.lblDesc.Font = new Font("Tahoma", 14F, FontStyle.Regular);
			this.lblDesc.Location = new System.Drawing.Point(61, 145);
			this.lblDesc.Name = "lblDesc";
			this.lblDesc.Size = new System.Drawing.Size(480, 85);
			this.lblDesc.Text = "Description.";
			//
			// Display Summary
			//
			this.lblSummary.BackColor = System.Drawing.Color.WhiteSmoke;
			this.lblSummary.Font = new Font("Tahoma", 14F, FontStyle.Regular);
			this.lblSummary.Location = new System.Drawing.Point(61, 60);
			this.lblSummary.Name = "lblSummary";
			this.lblSummary.Size = new System.Drawing.Size(480, 85);
			this.lblSummary.Text = "Summary.";
			//
			// lblAction
			//
			this.lblAction.BackColor = System.Drawing.Color.WhiteSmoke;
			this.lblAction.Font = new Font("Tahoma", 14F, FontStyle.Regular);
			this.lblAction.Location = new System.Drawing.Point(61, 230);
			this.lblAction.Name = "lblAction";
			this.lblAction.Size = new System.Drawing.Size(480, 85);
			this.lblAction.Text = "Action.";
            this.ControlBox = false;
            this.Font = new Font("Tahoma", 14F, FontStyle.Regular);
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);         
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;

			//
			// Form
			//
			this.BackColor = System.Drawing.Color.WhiteSmoke;
			this.ClientSize = new System.Drawing.Size(640, 480);
			this.Controls.Add(gbContainer);
			this.Controls.Add(pnlButtons);
			this.FormBorderStyle = FormBorderStyle.None;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "MessageFrm";
            this.TopMost = true;
			this.WindowState = FormWindowState.Maximized;
            this.pnlButtons.ResumeLayout(false);
            this.gbContainer.ResumeLayout(false);
            
            this.ResumeLayout(false);
		}
		#endregion
	}
}
