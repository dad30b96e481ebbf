/*
 * Implements an on-screen numeric keypad that edits a separate text box given through Target, with
 * digit, clear, caret-left, caret-right and backspace keys. The NumPad constructor builds fourteen
 * PadButton children in a fixed grid, labels them, and gives each a white normal bitmap and a
 * dark-gray pressed bitmap. Each click handler reads and rewrites Target's Text and
 * SelectionStart, and CLR is passed to the host through ClearAllClicked. PadButton draws itself
 * into a cached bitmap that is rebuilt on resize or on a press change, then raises Paint so the
 * arrow and delete glyphs are drawn on top.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Security.Permissions;

namespace DRAVEVIO.Robotics.BootServer
{
    /// <summary>
    /// Numeric pad.
    /// </summary>
    public class NumPad : UserControl
    {
        #region Variables

        /// <summary>
        /// The fourteen keys are created, placed and wired to their click handlers in
        /// InitializeComponent, and each is disposed again in Dispose.
        /// </summary>
        private PadButton lblLeft;
        private PadButton lblRight;
        private PadButton lblDelete;
        private PadButton lbl9;
        private PadButton lbl8;
        private PadButton lbl7;
        private PadButton lbl3;
        private PadButton lbl2;
        private PadButton lbl1;
        private PadButton lbl6;
        private PadButton lbl5;
        private PadButton lbl4;
        private PadButton lbl0;
        private PadButton lblClr;

        private System.ComponentModel.IContainer components;

        #endregion

        #region Events

        /// <summary> Occurs when the CLR key is clicked.</summary>
        public event EventHandler ClearAllClicked;

        #endregion

        #region Properties

        /// <summary>
        /// The text box that every key edits; the handlers do not check it for null, so a key
        /// tapped before Target is set throws inside the try block and the exception goes to
        /// HandleException.
        /// </summary>
        private TextBox _target;

        /// <summary>
        /// Gets or sets the target text box.
        /// </summary>
        public TextBox Target
        {
            get { return _target; }
            set { _target = value; }
        }
        #endregion

        #region Construction/Destruction
     
        /// <summary>
        /// Create a numpad.
        /// </summary>
        public NumPad()
        {
             // The order matters: the buttons exist only after InitializeComponent, and
             // InitializeImages sizes its bitmaps from the Width and Height set there.
             InitializeComponent();
             InitializeText();
             InitializeImages();
        }

        #endregion

        #region Initialization

        /// <summary>
        /// Initialize text.
        /// </summary>
        private void InitializeText()
        {
            try
            {
                // The digit keys put their own Text into the target, so each label here is also
                // the character that gets inserted.
                lbl0.Text = "0";
                lbl1.Text = "1";
                lbl2.Text = "2";
                lbl3.Text = "3";
                lbl4.Text = "4";
                lbl5.Text = "5";
                lbl6.Text = "6";
                lbl7.Text = "7";
                lbl8.Text = "8";
                lbl9.Text = "9";
                // OnNumbersClick checks for exactly "CLR" to tell the clear key apart, so this
                // label and that check must stay the same.
                lblClr.Text = "CLR";
                // Moves the label further left when PadButton draws it, so a three-letter caption
                // stays centred where a single digit would not.
                lblClr.MoreLetters = true;
            }
            catch (Exception ex)
            {
                Dcl.ExceptionHelp.HandleException(this, "InitializeText", ex);
            }
        }

        /// <summary>
        /// Make a Bitmap out of a color.
        /// </summary>
        /// <param name="color">Color to use.</param>
        /// <param name="width">Width of bitmap to use.</param>
        /// <param name="height">Height of bitmap to use.</param>
        /// <returns>Bitmap</returns>
        private Bitmap MakeBitmap(Color color, int width, int height)
        {
            // Makes a bitmap the same size as the button, filled with one colour; the Graphics is
            // disposed before the bitmap is returned, and the caller owns the bitmap.
            Bitmap bitmap = new Bitmap(width, height);
            Graphics graphics = Graphics.FromImage(bitmap);
            graphics.FillRectangle(new SolidBrush(color), 0, 0, bitmap.Width, bitmap.Height);
            graphics.Dispose();
            return bitmap;
        }

        /// <summary>
        /// Initialize images.
        /// </summary>
        private void InitializeImages()
        {
            try
            {
                // Every child is a PadButton added in InitializeComponent, so the cast always
                // succeeds.
                foreach (var child in Controls)
                {
                    PadButton pb = child as PadButton;
                    // White is the resting face and DarkGray is the face while pressed;
                    // ReCreateImage picks between them from the button's _pressed flag.
                    pb.BackgroundImage = MakeBitmap(Color.White, pb.Width, pb.Height);
                    pb.PressedImage = MakeBitmap(Color.DarkGray, pb.Width, pb.Height);
                    // Invalidate makes each button repaint with its new bitmaps.
                    pb.Invalidate();
                }
            }
            catch (Exception ex)
            {
                Dcl.ExceptionHelp.HandleException(this, "InitializeImages", ex);
            }
        }

        /// <summary>
        /// Set background color.
        /// </summary>
        /// <param name="g">Graphics object to use.</param>
        private void SetBackgroundColor(Graphics g)
        {
            // Fills the whole client area with the control's BackColor, and the brush is disposed
            // after use.
            using (SolidBrush brush = new SolidBrush(BackColor))
            {
                g.FillRectangle(brush, ClientRectangle);
            }
        }
        #endregion

        #region Component Designer generated code
        
        /// <summary>
        /// Performs cleanup of any used resources.
        /// </summary>
        /// <param name="disposing">Flag</param>
        protected override void Dispose(bool disposing)
        {
            try
            {
                // Child controls and the event are released only on an explicit Dispose, not when
                // called from a finalizer.
                if (disposing)
                {
                    Common.Dispose(lblLeft);
                    Common.Dispose(lblRight);
                    Common.Dispose(lblDelete);
                    Common.Dispose(lbl9);
                    Common.Dispose(lbl8);
                    Common.Dispose(lbl7);
                    Common.Dispose(lbl3);
                    Common.Dispose(lbl2);
                    Common.Dispose(lbl1);
                    Common.Dispose(lbl6);
                    Common.Dispose(lbl5);
                    Common.Dispose(lbl4);
                    Common.Dispose(lbl0);
                    Common.Dispose(lblClr);
                    Common.Dispose(components);
                    // Common.Dispose also receives the event delegate. The target text box belongs
                    // to the form that hosts it, so the pad only lets go of it.
                    Common.Dispose(ClearAllClicked);
                    _target = null;
                }
            }
            catch (Exception ex)
            {
                Dcl.ExceptionHelp.HandleException(this, "Dispose", ex);
            }
            // Sits outside the try block, so base cleanup still runs when releasing a child
            // throws.
            base.Dispose(disposing);
        }

        /// <summary>
        /// Component Designer generated code
        /// </summary>
        private void InitializeComponent()
        {
            this.lblClr = new DRAVEVIO.Robotics.BootServer.PadButton();
            this.lbl0 = new DRAVEVIO.Robotics.BootServer.PadButton();
            this.lbl3 = new DRAVEVIO.Robotics.BootServer.PadButton();
            this.lbl2 = new DRAVEVIO.Robotics.BootServer.PadButton();
            this.lbl1 = new DRAVEVIO.Robotics.BootServer.PadButton();
            this.lbl6 = new DRAVEVIO.Robotics.BootServer.PadButton();
            this.lbl5 = new DRAVEVIO.Robotics.BootServer.PadButton();
            this.lbl4 = new DRAVEVIO.Robotics.BootServer.PadButton();
            this.lbl9 = new DRAVEVIO.Robotics.BootServer.PadButton();
            this.lbl8 = new DRAVEVIO.Robotics.BootServer.PadButton();
            this.lbl7 = new DRAVEVIO.Robotics.BootServer.PadButton();
            this.lblDelete = new DRAVEVIO.Robotics.BootServer.PadButton();
            this.lblRight = new DRAVEVIO.Robotics.BootServer.PadButton();
            this.lblLeft = new DRAVEVIO.Robotics.BootServer.PadButton();
            this.SuspendLayout();

            //
            //  lblClr
            //
            this.lblClr.BackColor = System.Drawing.Color.WhiteSmoke;
            this.lblClr.BackgroundImage = null;
            this.lblClr.Location = new System.Drawing.Point( 131, 215 );
            this.lblClr.Name = "lblClr";
            this.lblClr.Size = new System.Drawing.Size( 52, 44 );
            this.lblClr.TabIndex = 0;
            this.lblClr.Click += new System.EventHandler(this.OnNumbersClick);


            //
            //  lbl0
            //
            this.lbl0.BackColor = System.Drawing.Color.WhiteSmoke;
            this.lbl0.BackgroundImage = null;
            this.lbl0.Location = new System.Drawing.Point( 9, 215 );
            this.lbl0.Name = "lbl0";
            this.lbl0.Size = new System.Drawing.Size( 113, 44 );
            this.lbl0.TabIndex = 1;
            this.lbl0.Click += new System.EventHandler(this.OnNumbersClick);
            //
            //  lbl3
            //
            this.lbl3.BackColor = System.Drawing.Color.WhiteSmoke;
            this.lbl3.BackgroundImage = null;
            this.lbl3.Location = new System.Drawing.Point( 131, 163 );
            this.lbl3.Name = "lbl3";
            this.lbl3.Size = new System.Drawing.Size( 52, 44 );
            this.lbl3.TabIndex = 2;
            this.lbl3.Click += new System.EventHandler(this.OnNumbersClick);
            //
            //  lbl2
            //
            this.lbl2.BackColor = System.Drawing.Color.WhiteSmoke;
            this.lbl2.BackgroundImage = null;
            this.lbl2.Location = new System.Drawing.Point( 70, 163 );
            this.lbl2.Name = "lbl2";
            this.lbl2.Size = new System.Drawing.Size( 52, 44 );
            this.lbl2.TabIndex = 3;
            this.lbl2.Click += new System.EventHandler(this.OnNumbersClick);
            //
            //  lbl1
            //
            this.lbl1.BackColor = System.Drawing.Color.WhiteSmoke;
            this.lbl1.BackgroundImage = null;
            this.lbl1.Location = new System.Drawing.Point( 9, 163 );
            this.lbl1.Name = "lbl1";
            this.lbl1.Size = new System.Drawing.Size( 52, 44 );
            this.lbl1.TabIndex = 4;
            this.lbl1.Click += new System.EventHandler(this.OnNumbersClick);
            //
            //  lbl6
            //
            this.lbl6.BackColor = System.Drawing.Color.WhiteSmoke;
            this.lbl6.BackgroundImage = null;
            this.lbl6.Location = new System.Drawing.Point( 131, 111 );
            this.lbl6.Name = "lbl6";
            this.lbl6.Size = new System.Drawing.Size( 52, 44 );
            this.lbl6.TabIndex = 5;
            this.lbl6.Click += new System.EventHandler(this.OnNumbersClick);
            //
            //  lbl5
            //
            this.lbl5.BackColor = System.Drawing.Color.WhiteSmoke;
            this.lbl5.BackgroundImage = null;
            this.lbl5.Location = new System.Drawing.Point( 70, 111 );
            this.lbl5.Name = "lbl5";
            this.lbl5.Size = new System.Drawing.Size( 52, 44 );
            this.lbl5.TabIndex = 6;
            this.lbl5.Click += new System.EventHandler(this.OnNumbersClick);
            //
            //  lbl4
            //
            this.lbl4.BackColor = System.Drawing.Color.WhiteSmoke;
            this.lbl4.BackgroundImage = null;
            this.lbl4.Location = new System.Drawing.Point( 9, 111 );
            this.lbl4.Name = "lbl4";
            this.lbl4.Size = new System.Drawing.Size( 52, 44 );
            this.lbl4.TabIndex = 7;
            this.lbl4.Click += new System.EventHandler(this.OnNumbersClick);
            //
            //  lbl9
            //
            this.lbl9.BackColor = System.Drawing.Color.WhiteSmoke;
            this.lbl9.BackgroundImage = null;
            this.lbl9.Location = new System.Drawing.Point( 131, 59 );
            this.lbl9.Name = "lbl9";
            this.lbl9.Size = new System.Drawing.Size( 52, 44 );
            this.lbl9.TabIndex = 8;
            this.lbl9.Click += new System.EventHandler(this.OnNumbersClick);
            //
            //  lbl8
            //
            this.lbl8.BackColor = System.Drawing.Color.WhiteSmoke;
            this.lbl8.BackgroundImage = null;
            this.lbl8.Location = new System.Drawing.Point( 70, 59 );
            this.lbl8.Name = "lbl8";
            this.lbl8.Size = new System.Drawing.Size( 52, 44 );
            this.lbl8.TabIndex = 9;
            this.lbl8.Click += new System.EventHandler(this.OnNumbersClick);
            //
            // lbl7
            //
            this.lbl7.BackColor = System.Drawing.Color.WhiteSmoke;
            this.lbl7.BackgroundImage = null;
            this.lbl7.Location = new System.Drawing.Point( 9, 59 );
            this.lbl7.Name = "lbl7";
            this.lbl7.Size = new System.Drawing.Size( 52, 44 );
            this.lbl7.TabIndex = 10;
            this.lbl7.Click += new System.EventHandler(this.OnNumbersClick);
            //
            //  lblDelete
            //
            this.lblDelete.BackColor = System.Drawing.Color.WhiteSmoke;
            this.lblDelete.BackgroundImage = null;
            this.lblDelete.Location = new System.Drawing.Point( 131, 7 );
            this.lblDelete.Name = "lblDelete";
            this.lblDelete.Size = new System.Drawing.Size( 52, 44 );
            this.lblDelete.TabIndex = 11;
            this.lblDelete.Tag = "DELETE";
            this.lblDelete.Click += new System.EventHandler(this.OnDeleteCharClick);
            this.lblDelete.Paint += new System.Windows.Forms.PaintEventHandler(this.lblDelete_Paint);
            //
            //  lblRight
            //
            this.lblRight.BackColor = System.Drawing.Color.WhiteSmoke;
            this.lblRight.BackgroundImage = null;
            this.lblRight.Location = new System.Drawing.Point( 70, 7 );
            this.lblRight.Name = "lblRight";
            this.lblRight.Size = new System.Drawing.Size( 52, 44 );
            this.lblRight.TabIndex = 12;
            this.lblRight.Tag = "RIGHT";
            this.lblRight.Click += new System.EventHandler(this.OnRightArrowClick);
            this.lblRight.Paint += new System.Windows.Forms.PaintEventHandler(this.lblRight_Paint);
            //
            //  lblLeft
            //
            this.lblLeft.BackColor = System.Drawing.Color.WhiteSmoke;
            this.lblLeft.BackgroundImage = null;
            this.lblLeft.Location = new System.Drawing.Point( 9, 7 );
            this.lblLeft.Name = "lblLeft";
            this.lblLeft.Size = new System.Drawing.Size( 52, 44 );
            this.lblLeft.TabIndex = 13;
            this.lblLeft.Tag = "LEFT";
            this.lblLeft.Click += new System.EventHandler(this.OnLeftArrowClick);
            this.lblLeft.Paint += new System.Windows.Forms.PaintEventHandler(this.lblLeft_Paint);
            //
            //  NumPad
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF( 96F, 96F );
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.Color.WhiteSmoke;
            this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.Controls.Add( this.lblClr );
            this.Controls.Add( this.lbl0 );
            this.Controls.Add( this.lbl3 );
            this.Controls.Add( this.lbl2 );
            this.Controls.Add( this.lbl1 );
            this.Controls.Add( this.lbl6 );
            this.Controls.Add( this.lbl5 );
            this.Controls.Add( this.lbl4 );
            this.Controls.Add( this.lbl9 );
            this.Controls.Add( this.lbl8 );
            this.Controls.Add( this.lbl7 );
            this.Controls.Add( this.lblDelete );
            this.Controls.Add( this.lblRight );
            this.Controls.Add( this.lblLeft );
            this.Name = "NumPad";
            this.Size = new System.Drawing.Size( 192, 265 );
            this.ResumeLayout( false );
        }
    
        #endregion Component Designer generated code

        #region Paint

        /// <summary>
        /// Right arrow button paint method.
        /// </summary>
        /// <param name="sender">Not used.</param>
        /// <param name="pe">Paint arguments.</param>
        private void lblRight_Paint( object sender, System.Windows.Forms.PaintEventArgs pe )
        {
            try
            {
                using (Pen pen = new Pen(Color.Black, 2))
                {
                    // Draws an arrow pointing right in the fixed 52 by 44 button area: a small
                    // triangle head near x=39 and a shaft along y=22 back to x=13. The same points
                    // are used for both the outline and the fill.
                    List<Point> points = new List<Point>() {
                                          new Point(39, 21),
                                          new Point(32, 17),
                                          new Point(32, 27),
                                          new Point(39, 22),
                                          new Point(13, 22),
                                          new Point(39, 22) };
                    pe.Graphics.DrawLines(pen, points.ToArray());
                    pe.Graphics.FillPolygon(new SolidBrush(Color.Black), points.ToArray());
                }
                base.OnPaint( pe );
            }
            catch (Exception ex)
            {
                Dcl.ExceptionHelp.HandleException(this, "lblRight_Paint", ex);
            }
        }

        /// <summary>
        /// Left arrow button paint method.
        /// </summary>
        /// <param name="sender">Not used.</param>
        /// <param name="pe">Paint arguments.</param>
        private void lblLeft_Paint(object sender, System.Windows.Forms.PaintEventArgs pe)
        {
            try
            {
                using (Pen pen = new Pen(Color.Black, 2))
                {
                    // Draws the mirror image of the right arrow: the head near x=13 and the shaft
                    // along y=22 out to x=39.
                    List<Point> points = new List<Point>() {
                                          new Point(13, 22),
                                          new Point(20, 17),
                                          new Point(20, 27),
                                          new Point(13, 22),
                                          new Point(12, 22),
                                          new Point(39, 22) };
                    pe.Graphics.DrawLines(pen, points.ToArray());
                    pe.Graphics.FillPolygon(new SolidBrush(Color.Black), points.ToArray());
                }
                base.OnPaint( pe );
            }
            catch (Exception ex)
            {
                Dcl.ExceptionHelp.HandleException(this, "lblLeft_Paint", ex);
            }
        }

        /// <summary>
        /// Clear button paint method.
        /// </summary>
        /// <param name="sender">Not used.</param>
        /// <param name="pe">Paint arguments.</param>
        private void lblDelete_Paint(object sender, System.Windows.Forms.PaintEventArgs pe)
        {
            try
            {
                using (Pen pen = new Pen(Color.Black, 2))
                {
                    // The open outline draws a backspace-key shape with a point on the left at
                    // x=8, and the two diagonal lines that follow draw a cross inside it.
                    List<Point> points = new List<Point>() {
                                          new Point(8, 22),
                                          new Point(20, 11),
                                          new Point(42, 11),
                                          new Point(42, 33),
                                          new Point(20, 33),
                                          new Point(8, 21) };
                    pe.Graphics.DrawLines(pen, points.ToArray());
                    pe.Graphics.DrawLine(pen, 21, 18, 36, 26);
                    pe.Graphics.DrawLine(pen, 36, 18, 21, 26);
                }
                base.OnPaint( pe );
            }
            catch (Exception ex)
            {
                Dcl.ExceptionHelp.HandleException(this, "lblDelete_Paint", ex);
            }
        }        

        #endregion

        #region Event Callbacks

        /// <summary>
        /// Event handler for number pad click event.
        /// </summary>
        /// <param name="sender">Pad Button clicked.</param>
        /// <param name="e">EventArgs associated with the click event.</param>
        private void OnNumbersClick(object sender, EventArgs e)
        {
            try
            {
                // All keys that use this handler are PadButtons, so the cast holds.
                PadButton pb = ((PadButton)sender);
                string number = pb.Text;
                // CLR does not change the target text itself; it only raises ClearAllClicked, and
                // the host decides what to clear.
                if (number == "CLR")
                {
                    // No call is made when nothing has subscribed; subscribers receive null for
                    // both the sender and the arguments.
                    if (ClearAllClicked != null)
                        ClearAllClicked(null, null);
                }
                else
                {
                    // The caret is saved before Text is assigned, because assigning Text resets
                    // SelectionStart. Example: text "12" with the caret at 1 and key 5 gives "152"
                    // with the caret at 2, just after the new digit.
                    int start = Target.SelectionStart;
                    string text = Target.Text;
                    Target.Text = text.Insert(start, number);
                    Target.SelectionStart = start + 1;
                }
            }
            catch (Exception ex)
            {
                Dcl.ExceptionHelp.HandleException(this, "OnNumbersClick", ex);
            }
        }

        /// <summary>
        /// Event handler for left key press event.
        /// </summary>
        /// <param name="sender">Left Key Button clicked.</param>
        /// <param name="e">EventArgs associated with the left key press event.</param>
        private void OnLeftArrowClick(object sender, EventArgs e)
        {
            try
            {
                // Stops at position 0, so the caret never goes below the start of the text.
                if (Target.SelectionStart > 0)
                    Target.SelectionStart = Target.SelectionStart - 1;
            }
            catch (Exception ex)
            {
                Dcl.ExceptionHelp.HandleException(this, "OnLeftArrowClick", ex);
            }
        }
        
        /// <summary>
        /// Event handler for right key press event.
        /// </summary>
        /// <param name="sender">Right Key Button clicked.</param>
        /// <param name="e">EventArgs associated with the right key press event.</param>
        private void OnRightArrowClick(object sender, EventArgs e)
        {
            try
            {
                // The caret can move right until it reaches the end of the text.
                if (Target.SelectionStart < Target.Text.Length)
                    Target.SelectionStart = Target.SelectionStart + 1;
            }
            catch (Exception ex)
            {
                Dcl.ExceptionHelp.HandleException(this, "OnRightArrowClick", ex);
            }
        }
        
        /// <summary>
        /// Event handler for delete key press event.
        /// </summary>
        /// <param name="sender">Delete Key Button clicked.</param>
        /// <param name="e">EventArgs associated with the delete key press event.</param>
        private void OnDeleteCharClick(object sender, EventArgs e)
        {
            try
            {
                // Acts as a backspace, removing the character just before the caret. Example:
                // "123" with the caret at 2 removes index 1, giving "13" with the caret at 1. With
                // the caret at 0 nothing is removed.
                if (Target.SelectionStart > 0 && Target.SelectionStart <= Target.Text.Length)
                {
                    // The position is saved first because assigning Text resets SelectionStart.
                    int position = Target.SelectionStart;
                    Target.Text = Target.Text.Remove(Target.SelectionStart - 1, 1);
                    Target.SelectionStart = position - 1;
                    // Focus goes back to the text box so its caret stays visible after the edit.
                    Target.Focus();
                }
                // Any remaining selection is removed as the selected range alone.
                if (Target.SelectedText != String.Empty)
                {
                    Target.Text = Target.Text.Remove(Target.SelectionStart, Target.SelectionLength);
                }
            }
            catch (Exception ex)
            {
                Dcl.ExceptionHelp.HandleException(this, "OnDeleteCharClick", ex);
            }
        }
        #endregion Event Callbacks
    }

    /// <summary>
    /// Custom Pad Button control.
    /// </summary>
    public class PadButton : Control
    {
        /// <summary>
        /// Starts true so the first paint draws the button face into the buffer.
        /// </summary>
        private bool _dirty = true;

        private Image _backgroundImage;
        /// <summary> BackGround Image.</summary>
        public Image BackgroundImage
        {
            get 
            { 
                return _backgroundImage; 
            }
            set
            {
                _backgroundImage = value;
            }
        }

        /// <summary>
        /// True from mouse down until mouse up; it chooses the PressedImage face in ReCreateImage.
        /// </summary>
        private bool _pressed;

        private bool _moreletters;
        /// <summary> More Letters.</summary>
        public bool MoreLetters
        {
            get 
            { 
                return _moreletters; 
            }
            set 
            {
                _moreletters = value;
            }
        }

        /// <summary>
        /// An off-screen copy of the finished button face, reused on each paint until the size
        /// changes or an update is requested.
        /// </summary>
        private Bitmap _bitmapDblBuf;
        private Image _pressedImage;

        /// <summary> Pressed Image.</summary>
        public Image PressedImage
        {
            get 
            { 
                return _pressedImage; 
            }
            set 
            { 
                _pressedImage = value; 
            }
        }

        /// <summary>
        /// Set by mouse down and mouse up so the next OnPaint rebuilds the buffer, and cleared once
        /// ReCreateImage has run.
        /// </summary>
        private bool _isUpdateRequired;
        /// <summary>
        /// Create a custom Pad Button.
        /// </summary>
        public PadButton()
        {
            // A tap must leave the focus, and so the pad's target, in the text box.
            SetStyle(ControlStyles.Selectable, false);
        }

        /// <summary>
        /// Create the default image for the button.
        /// </summary>
        /// <param name="g">Graphics object.</param>
        private void ReCreateImage(Graphics g)
        {
            try
            {
                // While pressed, the button falls back to the background image if no PressedImage
                // is set. If _backgroundImage is null, DrawImage throws and the general catch
                // below handles it.
                if (_pressed)
                {
                    if (PressedImage != null)
                        g.DrawImage(PressedImage, 0, 0);
                    else
                        g.DrawImage(_backgroundImage, 0, 0);
                }
                else
                    g.DrawImage(_backgroundImage, 0, 0);

                // The arrow and delete keys have empty Text, so they draw no label; their glyphs
                // come from their Paint handlers.
                if (Text.Length > 0) 
                { 
                    using (Font font = new Font( "Tahoma", 12, FontStyle.Bold))
                    using (SolidBrush brush = new SolidBrush(Color.Black))
                    {
                        SizeF stringsize = g.MeasureString(Text, font);
                        // The horizontal offset is fixed rather than measured. For a 52-pixel-wide
                        // key, x is 52/2-6=20 for a digit and 52/2-15=11 when MoreLetters is set.
                        // Vertically the text is centred using its measured height.
                        g.DrawString(Text, font, brush, 
                            (_moreletters ? (Width / 2 - 15) : (Width / 2 - 6)),
                            Height/2 - stringsize.Height / 2);
                    }
                }
                
                using (Pen pen = new Pen(Color.DarkSlateGray, 2))
                {
                    // The border is inset by one pixel so the two-pixel pen stays inside the
                    // client area.
                    g.DrawRectangle(pen, 0, 0, this.ClientSize.Width - 1, this.ClientSize.Height - 1);
                }
            }
            catch (GeneralException ex)
            {
                // A GeneralException is handled here, while any other exception is passed to
                // GenerateException instead.
                Dcl.ExceptionHelp.HandleException(this, "ReCreateImage", ex);
            }
            catch (Exception ex)
            {
                Dcl.ExceptionHelp.GenerateException(this, "ReCreateImage", ex);
            }
        }

        /// <summary>
        /// Mouse down event override.
        /// </summary>
        /// <param name="e">Mouse event args.</param>
        protected override void OnMouseDown( System.Windows.Forms.MouseEventArgs e )
        {
            // The button marks itself pressed and forces a rebuild, so the next paint shows the
            // dark-gray face.
            _pressed = true;
            _isUpdateRequired = true;
            this.Invalidate();
            base.OnMouseDown ( e );
        }

        /// <summary>
        /// Mouse up event override.
        /// </summary>
        /// <param name="e">Mouse event args.</param>
        protected override void OnMouseUp( System.Windows.Forms.MouseEventArgs e )
        {
            // Releasing the button returns it to the resting face on the next paint.
            _pressed = false;
            _isUpdateRequired = true;
            this.Invalidate();
            base.OnMouseUp ( e );
        }

        /// <summary>
        /// Paint event override.
        /// </summary>
        /// <param name="e">Paint event args.</param>
        protected override void OnPaint( System.Windows.Forms.PaintEventArgs e )
        {        
            // The buffer is rebuilt when it does not exist yet, when the client size no longer
            // matches it, or when a press change has asked for an update.
            if ( _bitmapDblBuf == null || _bitmapDblBuf.Size != this.ClientSize || _isUpdateRequired )
            {
                if ( _bitmapDblBuf != null )
                {
                    // The old bitmap is released before it is replaced, so resizes and presses do
                    // not pile up images.
                    _bitmapDblBuf.Dispose();
                }
                _bitmapDblBuf = new Bitmap( this.ClientSize.Width, this.ClientSize.Height );
                _dirty = true;
            }
            
            if ( _dirty )
            {
                using (Graphics graphicsBmp = Graphics.FromImage(_bitmapDblBuf))
                {
                    // The dirty flag is cleared before drawing, so an exception in ReCreateImage
                    // does not cause a redraw on every later paint.
                    _dirty = false;
                    this.ReCreateImage( graphicsBmp );
                    _isUpdateRequired = false;
                }
            }
            
            // Each paint only copies the cached face to the screen; the cost of drawing text and
            // images comes only after one of the changes above.
            e.Graphics.DrawImage( _bitmapDblBuf, 0, 0 );
            // Base OnPaint raises the Paint event after the face is copied, so handlers such as
            // the NumPad arrow and delete painters draw on top of it.
            base.OnPaint ( e );
        }
    }
}
