/*
 * Shows an IP address as four borderless text boxes with dot labels between them, over a bordered
 * background that the control paints itself. Assigning IpSettings stores the string and splits it
 * into the boxes, while ToString rebuilds a dotted string from what the boxes hold now, so the two
 * can differ after the user types. Typing three characters into a box moves focus to the next box
 * in tab order. OnPaint draws the background into a cached bitmap and rebuilds it after a resize,
 * or when a change of Enabled sets _update, so the background and dot-label colours stay in step.
 */
using DRAVEVIO.Robotics.Dcl;

namespace DRAVEVIO.Robotics.BootServer
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// Control for entering an IP address.
    /// </summary>
    public class IpAddress : UserControl
    {
        #region Designer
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
                // Returns only the last value assigned here; edits typed into the boxes are not
                // copied back, so read ToString to get those.
                return _ip;
            }

            set
            {
                _ip = value;

                // _ip must be stored first, because UpdateTextBox reads it rather than taking the
                // value as an argument.
                UpdateTextBox();
            }
        }

        #endregion


        //Bitmap
        private Bitmap _bitmapDblBuf;

        /// <summary>
        /// OnTextChanged picks the next box by TabIndex, so the values 0 to 3 set in
        /// InitializeComponent must stay in left-to-right order.
        /// </summary>
        private TextBox ipfield3;

        private Label lbldot3;

        private TextBox ipfield2;

        private Label lbldot1;

        private TextBox ipfield1;

        private Label lbldot0;

        private TextBox ipfield0;

        /// <summary>
        /// Set by IpAddress_EnabledChanged and cleared by OnPaint after a redraw; while it is true,
        /// the next paint discards the buffer bitmap and creates a new one.
        /// </summary>
        private bool _update;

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
        /// Set this to true to force redraw of the control.
        /// </summary>
        bool _dirty = true;

        /// <summary>
        /// Default constructor.
        /// </summary>
        public IpAddress()
        {
            //
            // Required for Windows Forms Designer support
            //
            this.InitializeComponent();
            // Clears the "192" text that InitializeComponent puts in each box, so a new control
            // starts blank.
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
            // Blank boxes produce "...", and nothing here checks that each part is a number.
            return string.Format("{0}.{1}.{2}.{3}", ipfield0.Text, ipfield1.Text, ipfield2.Text, ipfield3.Text);
        }


        #region Dispose
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">to dispose or not to dispose.</param>
		protected override void Dispose(bool disposing)
		{
		    try
		    {
			    if (disposing)
			    {
                    // This branch runs only for an explicit Dispose. Any exception goes to
                    // HandleException, and base.Dispose still runs because it sits outside the
                    // try.
                    Common.Dispose(this.components);
				    Common.Dispose(_bitmapDblBuf);
				    Common.Dispose(ipfield3);
				    Common.Dispose(lbldot3);
				    Common.Dispose(ipfield2);
				    Common.Dispose(lbldot1);
				    Common.Dispose(ipfield1);
				    Common.Dispose(lbldot0);
				    Common.Dispose(ipfield0);
			    }
		    }
		    catch (Exception ex)
		    {
		        this.HandleException("Dispose", ex);
		    }
		    base.Dispose(disposing);
		}
        #endregion



        #region Component Designer generated code
		private void InitializeComponent()
		{
			this.ipfield3 = new System.Windows.Forms.TextBox();
			this.lbldot3 = new System.Windows.Forms.Label();
			this.ipfield2 = new System.Windows.Forms.TextBox();
			this.lbldot1 = new System.Windows.Forms.Label();
			this.ipfield1 = new System.Windows.Forms.TextBox();
			this.lbldot0 = new System.Windows.Forms.Label();
			this.ipfield0 = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// ipfield3
			// 
			this.ipfield3.Anchor = System.Windows.Forms.AnchorStyles.Top;
			this.ipfield3.BackColor = System.Drawing.Color.White;
			this.ipfield3.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.ipfield3.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Bold);
			this.ipfield3.Location = new System.Drawing.Point(135, 8);
			this.ipfield3.Multiline = true;
			this.ipfield3.Name = "ipfield3";
			this.ipfield3.Size = new System.Drawing.Size(35, 22);
			this.ipfield3.TabIndex = 3;
			this.ipfield3.Text = "192";
			this.ipfield3.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.ipfield3.TextChanged += new System.EventHandler(this.OnTextChanged);
			// 
			// lbldot3
			// 
			this.lbldot3.Anchor = System.Windows.Forms.AnchorStyles.Top;
			this.lbldot3.BackColor = System.Drawing.Color.White;
			this.lbldot3.Font = new System.Drawing.Font("Tahoma", 18F, System.Drawing.FontStyle.Bold);
			this.lbldot3.Location = new System.Drawing.Point(126, 1);
			this.lbldot3.Name = "lbldot3";
			this.lbldot3.Size = new System.Drawing.Size(9, 24);
			this.lbldot3.Text = ".";
			this.lbldot3.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// ipfield2
			// 
			this.ipfield2.Anchor = System.Windows.Forms.AnchorStyles.Top;
			this.ipfield2.BackColor = System.Drawing.Color.White;
			this.ipfield2.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.ipfield2.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Bold);
			this.ipfield2.Location = new System.Drawing.Point(92, 8);
			this.ipfield2.Multiline = true;
			this.ipfield2.Name = "ipfield2";
			this.ipfield2.Size = new System.Drawing.Size(35, 22);
			this.ipfield2.TabIndex = 2;
			this.ipfield2.Text = "192";
			this.ipfield2.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.ipfield2.TextChanged += new System.EventHandler(this.OnTextChanged);
			// 
			// lbldot1
			// 
			this.lbldot1.Anchor = System.Windows.Forms.AnchorStyles.Top;
			this.lbldot1.BackColor = System.Drawing.Color.White;
			this.lbldot1.Font = new System.Drawing.Font("Tahoma", 18F, System.Drawing.FontStyle.Bold);
			this.lbldot1.Location = new System.Drawing.Point(83, 1);
			this.lbldot1.Name = "lbldot1";
			this.lbldot1.Size = new System.Drawing.Size(9, 24);
			this.lbldot1.Text = ".";
			this.lbldot1.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// ipfield1
			// 
			this.ipfield1.Anchor = System.Windows.Forms.AnchorStyles.Top;
			this.ipfield1.BackColor = System.Drawing.Color.White;
			this.ipfield1.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.ipfield1.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Bold);
			this.ipfield1.Location = new System.Drawing.Point(49, 8);
			this.ipfield1.Multiline = true;
			this.ipfield1.Name = "ipfield1";
			this.ipfield1.Size = new System.Drawing.Size(35, 22);
			this.ipfield1.TabIndex = 1;
			this.ipfield1.Text = "192";
			this.ipfield1.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.ipfield1.TextChanged += new System.EventHandler(this.OnTextChanged);
			// 
			// lbldot0
			// 
			this.lbldot0.Anchor = System.Windows.Forms.AnchorStyles.Top;
			this.lbldot0.BackColor = System.Drawing.Color.White;
			this.lbldot0.Font = new System.Drawing.Font("Tahoma", 18F, System.Drawing.FontStyle.Bold);
			this.lbldot0.Location = new System.Drawing.Point(40, 1);
			this.lbldot0.Name = "lbldot0";
			this.lbldot0.Size = new System.Drawing.Size(9, 24);
			this.lbldot0.Text = ".";
			this.lbldot0.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// ipfield0
			// 
			this.ipfield0.Anchor = System.Windows.Forms.AnchorStyles.Top;
			this.ipfield0.BackColor = System.Drawing.Color.White;
			this.ipfield0.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.ipfield0.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Bold);
			this.ipfield0.Location = new System.Drawing.Point(6, 8);
			this.ipfield0.Multiline = true;
			this.ipfield0.Name = "ipfield0";
			this.ipfield0.Size = new System.Drawing.Size(35, 22);
			this.ipfield0.TabIndex = 0;
			this.ipfield0.Text = "192";
			this.ipfield0.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.ipfield0.TextChanged += new System.EventHandler(this.OnTextChanged);
			// 
			// IpAddress
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.ipfield3);
			this.Controls.Add(this.lbldot3);
			this.Controls.Add(this.ipfield2);
			this.Controls.Add(this.lbldot1);
			this.Controls.Add(this.ipfield1);
			this.Controls.Add(this.lbldot0);
			this.Controls.Add(this.ipfield0);
			this.Font = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Regular);
			this.Name = "IpAddress";
			this.Size = new System.Drawing.Size(175, 33);
			this.EnabledChanged += new System.EventHandler(this.IpAddress_EnabledChanged);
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

                // Exactly three characters triggers the move, and these boxes have no MaxLength,
                // so a fourth character stays in the same box. Setting Text from UpdateTextBox
                // also raises this event, so a three-character part can move focus as well.
                if (tb.Text.Length == 3)
                {
                    // TabIndex 3 is the last box and has no case, so it keeps focus.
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


        #region Overrides
        /// <summary>
        /// Overrides System.Windows.Forms.Control.OnPaint(PaintEventArgs). "Draw" the control.
        /// </summary>
        /// <param name="e">PaintEventArgs.</param>
        protected override void OnPaint(PaintEventArgs e)
        {
            // A new buffer is needed on the first paint, after a resize, or when _update marks a
            // change of the enabled colours.
            if (this._bitmapDblBuf == null || this._bitmapDblBuf.Size != this.ClientSize || _update)
            {
                if (this._bitmapDblBuf != null)
                {
                    this._bitmapDblBuf.Dispose();
                }

                this._bitmapDblBuf = new Bitmap(this.ClientSize.Width, this.ClientSize.Height);
                this._dirty = true;
            }

            if (_dirty)
            {
                using (Graphics newGraphic = Graphics.FromImage(this._bitmapDblBuf))
                {
                    // Later paints reuse the bitmap without redrawing until the size changes or
                    // _update is set again.
                    _dirty = false;
                    ReCreateImage(newGraphic);

                    _update = false;
                }
            }

            // The bitmap covers the whole client area, and the child text boxes and labels paint
            // themselves on top of it.
            e.Graphics.DrawImage(this._bitmapDblBuf, 0, 0);

            base.OnPaint(e);
        }
        #endregion

        /// <summary>
        /// Updates the colors when the enabled state changes.
        /// </summary>
        private void IpAddress_EnabledChanged(object sender, EventArgs e)
        {
            if (!this.Enabled)
            {
                // Only the dot labels are recoloured here; the background follows Enabled inside
                // ReCreateImage, and the text boxes are not touched.
                lbldot0.BackColor = SystemColors.Control;
                lbldot1.BackColor = SystemColors.Control;
                lbldot3.BackColor = SystemColors.Control;
            }
            else
            {
                lbldot0.BackColor = Color.White;
                lbldot1.BackColor = Color.White;
                lbldot3.BackColor = Color.White;
            }

            // The size has not changed, so _update is what makes OnPaint rebuild the buffer in the
            // new colours.
            _update = true;
            this.Invalidate();
        }

        /// <summary>
        /// Draws the background and border.
        /// </summary>
        private void ReCreateImage(Graphics g)
        {
            try
            {
                // Uses the same colour rule as IpAddress_EnabledChanged, so the background matches
                // the dot labels.
                using (SolidBrush sb = new SolidBrush(this.Enabled ? Color.White : SystemColors.Control))
                {
                    g.FillRectangle(sb, this.ClientRectangle);
                }

                using (Pen pen = new Pen(Color.DarkSlateGray, 2))
                {
                    // Width and height minus one keep the right and bottom edges of the border
                    // inside the bitmap.
                    g.DrawRectangle(pen, 0, 0, this.ClientSize.Width - 1, this.ClientSize.Height - 1);
                }
            }
            catch (GeneralException ex)
            {
                // A GeneralException goes to HandleException, and any other exception goes to
                // GenerateException.
                this.HandleException("ReCreateImage", ex);
            }
            catch (Exception ex)
            {
                this.GenerateException("ReCreateImage", ex);
            }
        }
    }
}
