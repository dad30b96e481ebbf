/*
 * Draws a set of rectangular pad buttons itself and raises ButtonClicked when a press and its
 * release land on the same button. Callers fill Buttons with PadButton items whose Bounds are in
 * panel coordinates, and ReCreateImage paints each one with a fill, a border, an optional image
 * and centred text. Mouse down marks the button under the cursor as Checked and keeps it in
 * _btSel; mouse up looks the button up again, fires the event only on a match, then clears _btSel
 * and repaints. Paints whose clip starts at the left edge go through a cached bitmap, and other
 * paints draw straight to the screen.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace DRAVEVIO.Robotics.Tps.Windows.Forms
{
    /// <summary>
    ///PadPanel represents a button star.
    /// </summary>
    internal class PadPanel : TpsControl
    {
        #region Variables
        /// <summary>
        /// PADButtonCollection containing the buttons.
        /// </summary>
        internal PadButtonCollection Buttons;
        /// <summary>
        /// Backcolor of pressed button.
        /// </summary>
        protected SolidBrush _brushBackColorPressed;
        /// <summary>
        /// Backcolor default.
        /// </summary>
        protected SolidBrush _brushBackColor;
        /// <summary>
        /// Pen to draw border.
        /// </summary>
        protected Pen _penBorder;
        /// <summary>
        /// Brush
        /// </summary>
        protected SolidBrush _solidBrush;
        /// <summary>
        /// White Brush
        /// </summary>
        private SolidBrush _solidBrushWhite;
        /// <summary>
        /// Backimage
        /// </summary>
        private Bitmap _bitmapDblBuf;
        /// <summary>
        /// ImageAttributes
        /// </summary>
        private ImageAttributes _imageAttributes;
        /// <summary>
        /// SelButton
        /// </summary>
        private PadButton _btSel;

        /// <summary>
        /// ClickEvent.
        /// </summary>
        public event EventHandler ButtonClicked;
        /// <summary>
        /// Set this to true to force redraw of component.
        /// </summary>
        internal bool Dirty = true;
        #endregion

        #region Constructor

        /// <summary>
        /// Default Constructor.
        /// </summary>
        public PadPanel()
        {
            _penBorder = new Pen(DRAVEVIO_BG_Head_B);
            _solidBrush = new SolidBrush(Color.Black);
            _brushBackColorPressed = new SolidBrush(Color.LightGray);
            _brushBackColor = new SolidBrush(SystemColors.Control);
            _solidBrushWhite = new SolidBrush(Color.White);
            _imageAttributes = new ImageAttributes();
            // Pixels that are exactly magenta in a button image are drawn transparent.
            _imageAttributes.SetColorKey(Color.Magenta, Color.Magenta);
            _btSel = null;
            // Starts empty; buttons are added from outside through this collection.
            Buttons = new PadButtonCollection();
        }
        #endregion

        #region Methods
        /// <summary>
        /// ReCreateImage
        /// </summary>
        /// <param name="g">Graphics</param>
        private void ReCreateImage(Graphics g)
        {
            // Clears the whole client area first, which is why OnPaintBackground can skip its own
            // erase without leaving old pixels behind.
            g.FillRectangle(_solidBrushWhite, ClientRectangle);

            foreach (PadButton bt in this.Buttons)
            {
                // This copy of Bounds is used for the fill, the border, image placement and text
                // centring.
                var r = new Rectangle(bt.Bounds.X, bt.Bounds.Y, bt.Bounds.Width, bt.Bounds.Height);

                #region fillRec
                if (bt.Checked)
                {
                    // A checked (pressed) button gets the light grey fill and, further down, no
                    // text.
                    g.FillRectangle(_brushBackColorPressed, r);
                }
                else
                {
                    g.FillRectangle(_brushBackColor, r);
                }
                #endregion

                #region drawborder
                g.DrawRectangle(_penBorder, r);
                #endregion

                if (bt.BackgroundImage != null)
                {
                    // The X and Y given here are replaced once the centred position is worked out
                    // below; only the size matters at this point.
                    var rNew = new Rectangle(r.Left, r.Right, bt.BackgroundImage.Width, bt.BackgroundImage.Height);

                    // An image larger than the button is squeezed to the button's size on that
                    // axis, because DrawImage stretches the whole source image into rNew.
                    if (bt.BackgroundImage.Width > r.Width)
                    {
                        rNew.Width = r.Width;
                    }

                    if (bt.BackgroundImage.Height > r.Height)
                    {
                        rNew.Height = r.Height;
                    }

                    // The integer division happens before the float conversion. Example: a button
                    // 60 wide at X 100 with a 32-pixel-wide image gives (60 - 32) / 2 = 14, so the
                    // image starts at X 114.
                    float dx = r.Left + ((r.Width - rNew.Width) / 2);
                    float dy = r.Top + ((r.Height - rNew.Height) / 2);
                    rNew.X = (int)dx;
                    rNew.Y = (int)dy;
                    g.DrawImage(bt.BackgroundImage, rNew, 0, 0, bt.BackgroundImage.Width, bt.BackgroundImage.Height, GraphicsUnit.Pixel, _imageAttributes);
                }

                #region DrawString
                // -1 marks a position that has not been computed yet. Once set, the stored
                // position is reused on later paints, so after Bounds, text or font change it must
                // be reset to -1 for the text to be centred again.
                if (bt.Text_X == -1f || bt.Text_Y == -1f)
                {
                    SizeF size = g.MeasureString(bt._text, bt._font);

                    bt.Text_X = r.Left + ((r.Width - size.Width) / 2);
                    bt.Text_Y = r.Top + ((r.Height - size.Height) / 2);
                }

                if (!bt.Checked)
                {
                    // Text is skipped for checked buttons, so a pressed button shows only its
                    // fill, border and image.
                    g.DrawString(bt._text, bt._font, _solidBrush, bt.Text_X, bt.Text_Y);
                }

                #endregion
            }
        }

        /// <summary>
        /// Gets the button the mouse is over.
        /// </summary>
        /// <param name="e">Mouse event.</param>
        /// <param name="uncheckAll">if all buttons should be unchecked or not.</param>
        /// <returns>The button under the mouse, or null.</returns>
        private PadButton GetButton(MouseEventArgs e, bool uncheckAll)
        {
            PadButton bt = null;

            foreach (PadButton button in Buttons)
            {
                // Every button the loop visits is unchecked. With uncheckAll false the loop stops
                // at the first hit, so buttons after it keep their state; with true it visits all
                // of them and returns the last button that contains the point.
                button.Checked = false;

                if (button.Bounds.Contains(e.X, e.Y))
                {
                    bt = button;

                    if (!uncheckAll)
                    {
                        break;
                    }
                }
            }

            return bt;
        }

        /// <summary>
        /// Dispose
        /// </summary>
        /// <param name="disposing">True if to dispose.</param>
        protected override void Dispose(bool disposing)
        {
            // A second Dispose call does nothing, because IsDisposed is then true.
            if (!IsDisposed)
            {
                if (disposing)
                {
                    if (_bitmapDblBuf != null)
                    {
                        _bitmapDblBuf.Dispose();
                    }

                    _imageAttributes.Dispose();
                    _penBorder.Dispose();
                    _solidBrush.Dispose();
                    _brushBackColorPressed.Dispose();
                    _brushBackColor.Dispose();
                    _solidBrushWhite.Dispose();
                }

                base.Dispose(disposing);
            }
        }

        #region Overrides

        /// <summary>
        /// OnPaintBackground
        /// </summary>
        /// <param name="e">PaintEventArgs.</param>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
        }

        /// <summary>
        /// OnPaint
        /// </summary>
        /// <param name="e">PaintEventArgs.</param>
        protected override void OnPaint(PaintEventArgs e)
        {
            // A clip that starts at X 0, as on a full repaint, uses the bitmap. Any other clip,
            // such as the inset rectangle OnMouseDown invalidates, redraws the buttons straight
            // onto the screen graphics and leaves the bitmap as it was.
            if (e.ClipRectangle.X == 0)
            {
                // A resize makes the old buffer the wrong size, so a new bitmap is created and
                // fully redrawn.
                if (_bitmapDblBuf == null || _bitmapDblBuf.Size != ClientSize)
                {
                    if (_bitmapDblBuf != null)
                    {
                        _bitmapDblBuf.Dispose();
                    }

                    _bitmapDblBuf = new Bitmap(ClientSize.Width, ClientSize.Height);

                    Dirty = true;
                }

                if (Dirty)
                {
                    using (Graphics newGraphic = Graphics.FromImage(_bitmapDblBuf))
                    {
                        // After this, full repaints reuse the bitmap until the size changes or
                        // Dirty is set again from outside.
                        Dirty = false;
                        ReCreateImage(newGraphic);
                    }
                }

                e.Graphics.DrawImage(_bitmapDblBuf, 0, 0);
            }
            else
            {
                // Drawing is limited to the clip region, so only the invalidated part of the
                // screen changes even though every button is drawn.
                ReCreateImage(e.Graphics);
            }

            base.OnPaint(e);
        }

        /// <summary>
        /// OnMouseDown
        /// </summary>
        /// <param name="e">MouseEventArgs.</param>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            // Stops at the first button under the cursor, and that button becomes the pressed one.
            PadButton button = GetButton(e, false);

            if (button != null)
            {
                button.Checked = true;
                _btSel = button;
                // Inset by one pixel on the left and top, so the border line at Bounds.X and
                // Bounds.Y is left out. When Bounds.X is 0 this also gives a clip X of 1, which
                // sends OnPaint down the direct-draw path.
                var r = new Rectangle(_btSel.Bounds.X + 1, _btSel.Bounds.Y + 1, _btSel.Bounds.Width - 1, _btSel.Bounds.Height - 1);
                Invalidate(r);
            }

            base.OnMouseDown(e);
        }

        /// <summary>
        /// OnMouseUp
        /// </summary>
        /// <param name="e">MouseEventArgs.</param>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            // uncheckAll true clears Checked on every button, so the pressed look goes away
            // wherever the mouse is released.
            PadButton button = GetButton(e, true);

            // A click counts only when the release lands on the button that was pressed; dragging
            // onto another button or onto empty space fires nothing.
            if (button != null && button == _btSel)
            {
                if (ButtonClicked != null)
                {
                    // The sender is the PadButton, not the panel, so handlers tell which key was
                    // clicked from sender.
                    ButtonClicked(button, EventArgs.Empty);
                }
            }
            // The gesture is over, so a later press on no key cannot click this one.
            _btSel = null;

            base.OnMouseUp(e);
            // Invalidates the whole panel, whose clip normally starts at X 0, so the buffered path
            // is taken.
            Invalidate();
        }
        #endregion
        #endregion
    }

    /// <summary>
    ///	PadButtonCollection Collection represents a collection of PadButton controls.
    /// </summary>
    internal class PadButtonCollection : System.Collections.ArrayList
    {
        #region Constructor
        /// <summary>
        /// Default constructor.
        /// </summary>
        public PadButtonCollection()
        {
        }
        #endregion

        #region Properties	
        /// <summary>
        /// this
        /// </summary>
        public new PadButton this[int index]
        {
            get
            {
                // The cast throws InvalidCastException if a non-PadButton item was stored through
                // base ArrayList methods such as Add.
                return (PadButton)base[index];
            }
            set
            {
                // Writes straight into the existing ArrayList slot, so the index must already
                // exist; use Add to grow the list.
                base[index] = value;
            }
        }
        #endregion
    }
}
