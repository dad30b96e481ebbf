using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace  DRAVEVIO.Robotics.Tps.Windows.Forms
{

	/// <summary>	
	/// Component TextBox draws word-wrapped or multi-line text with
	/// scroll buttons, caret and selection support.
	/// </summary>
	
	public class TextBox : TpsControl , INotifyPropertyChanged
    {

        # region Constructors

		/// <summary>	
		/// Constructor creates and initializes the drawing objects that are used repeatedly
		/// in the component.
		/// </summary>
		
		public TextBox()
		{
            try
            {
                _scrollHeight = 50;
                _scrollWidth = 80;
                _tpsRM = new DRAVEVIO.Robotics.Tps.Resources.XResourceManager();
                this.InitImages();
                // Bitmap needs a positive size, and the client area can be empty while the control
                // is being constructed.
                if (ClientSize.Width == 0 || ClientSize.Height == 0)
                    _bmpOffscreen = new Bitmap(1, 1);
                else
                    _bmpOffscreen = new Bitmap(ClientSize.Width, ClientSize.Height);
                _gxOffScreen = Graphics.FromImage(_bmpOffscreen);

                this.TextChanged += new System.EventHandler(TpsCtrlTextBox_TextChanged);
                // This uses the default row height of 12. OnPaint later replaces both with values
                // measured from the font.
                _nofItemsInPage = (ClientRectangle.Height - _paddingTop * 2) / _rowHeight;
                _caret = new Caret(this);
                // This measures the bar in the font present at construction. OnFontChanged
                // measures it again.
                if (_widthOfBar <= 0)

                    this.UpdateWidthOfBar();
            }
            catch (Exception ex)
            {
                ExceptionHandler.GenerateException(this, "TextBox", ex);
            }

        }
        #endregion    ' Constructors        
        #region Events
        /// <summary>
        /// Occurs when the value of a property is changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = null;
        /// <summary>
        /// Raise the PropertyChanged event.
        /// </summary>
        /// <param name="e">A PropertyChangedEventArgs that contains the event data.</param>
        /// <remarks>
        /// The <see cref="OnPropertyChanged"/> raises the PropertyChanged event
        /// to all registered handlers.
        /// </remarks>
        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, e);
            }
        }
        #endregion
        #region Properties
        #region ReadOnly
        /// <summary>
        /// Gets or sets a value indicating whether the control is multiline.
        /// </summary>
        public bool Multiline
        {
            get { return _multiline; }
            set { this._multiline = value; }
        }
        /// <summary>
        /// Gets or sets a value indicating whether the text should be wrapped.
        /// </summary>
        public bool WordWrap
        {
            get { return _wordWrap; }
            set
            {
                try
                {
                    _wordWrap = value;
                    TpsCtrlTextBox_TextChanged(this, EventArgs.Empty);
                    this.Invalidate();
                }
                catch (Exception ex) { ExceptionHandler.GenerateException(this, "WordWrap", ex); }
            }
        }


        #endregion

        #region Scrollbar


        /// <summary>
        /// Gets or sets scrollbars visibility to the control.
        /// </summary>
        public ScrollBars ScrollBars
        {
            get { return _scrollbars; }
            set
            {
                try
                {
                    if (WINAPIProcess.DesignMode)
                    {
                        if (value == ScrollBars.Horizontal || value == ScrollBars.Both)
                        {
                            // Only vertical scrolling is drawn, so in design mode Horizontal and
                            // Both are rejected. At run time any value is stored.
                            throw new ArgumentException("Selected Scroll type is not valid. Select the Vertical or None scroll type.");
                        }
                        else
                        {
                            _scrollbars = value;
                            TpsCtrlTextBox_TextChanged(this, EventArgs.Empty);
                            this.Invalidate();
                        }
                    }
                    else
                    {
                        _scrollbars = value;
                        TpsCtrlTextBox_TextChanged(this, EventArgs.Empty);
                        this.Invalidate();
                    }
                }
                catch (Exception ex) { ExceptionHandler.GenerateException(this, "ScrollBars", ex); }
            }
        }

        #endregion

        #region TextAlign
        /// <summary>
        /// Gets or sets how text is aligned in a <see cref="TextBox"/> control.
        /// </summary>
        public HorizontalAlignment TextAlign
        {
            get { return _alignment; }
            set
            {
                try
                {
                    _alignment = value;
                    TpsCtrlTextBox_TextChanged(this, EventArgs.Empty);
                    this.Invalidate();
                }
                catch (Exception ex)
                {
                    ExceptionHandler.GenerateException(this, "TextAlign", ex);
                }
            }
        }
        #endregion
        #region ForeColor
        public override Color ForeColor
        {
            get { return base.ForeColor; }
            // This keeps _colorText in step with ForeColor, though OnPaint sets it again from
            // GetForeColor.
            set { base.ForeColor = value; _colorText = base.ForeColor; }
        }

        #endregion


        #endregion    ' Event Properties
        #region Events

        /// <summary>
        /// Occurs when the scroll position of the text changes.
        /// </summary>		
        public event EventHandler ScopeChanged;

        /// <summary>
        /// Fires ScopeChanged event of TextBox. 
        /// </summary>
        protected void OnScopeChanged()
        {
            try
            {
                // Exceptions from handlers are caught here and passed to
                // ExceptionHandler.HandleException, so they do not reach the scroll code.
                if (ScopeChanged != null)
                    ScopeChanged(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(this, "OnScopeChanged", ex);
            }
        }
        /// <summary>
        /// Fires EnabledChanged event of the control and invalidates the TextBox control.
        /// </summary>
        /// <param name="e">An System.EventArgs that contains the event data.</param>
        protected override void OnEnabledChanged(EventArgs e)
        {
            base.OnEnabledChanged(e);
            // The text colour depends on Enabled through GetForeColor, so the control must
            // repaint.
            this.Invalidate();
        }
        #endregion
        #region Properties

        #region Selection

        /// <summary>
        /// Gets or sets the starting point of text selected in the control.
        /// </summary>
        public int SelectionStart
        {
            get
            {
                return _selectionStart;
            }
            set
            {
                if (_selectionStart != value)
                {
                    int length = 0;
                    foreach (MeasureStringItem msi in _textBuffer)
                    {
                        length += msi.text.Length;
                    }
                    // Out-of-range values are ignored silently. The bound is the total length of
                    // the row texts, which do not include newlines.
                    if (value < 0 || value > length)
                        return;

                    _selectionStart = value;
                    _caretPos = GetTextPosByTextIndex(_selectionStart);
                    // With a selection, a repaint is needed to redraw it. Otherwise only the caret
                    // moves.
                    if (_selectionLength > 0)
                    {
                        this.Invalidate();
                    }
                    else
                        UpdateCaret();
                }
            }
        }
        /// <summary>
        /// Gets or sets a value indicating the number of characters selected in the control.
        /// </summary>
        public int SelectionLength
        {
            get
            {
                return _selectionLength;
            }
            set
            {
                if (_selectionLength != value)
                {
                    _selectionLength = value;
                    this.Invalidate();
                }
            }
        }
        #endregion

        #region Text
        /// <summary>
        /// Gets the length of the text in the TextBox control.
        /// </summary>
        public int TextLength
        {
            get
            {
                return Text.Length;
            }
        }
        /// <summary>
        /// Gets a value indicating the maximum number of character the control can contain.
        /// </summary>
        public int MaxLength
        {
            get
            {
                if (WordWrap)
                    return (100000);
                else
                    return ((int)((GetTextRect()).Width / _sizeOfOneChar.Width));
            }
        }
        #endregion

        #region Caret

        /// <summary>
        /// Gets or sets a value indicating whether the caret is visible or not in the TextBox control.
        /// </summary>
        public bool CaretVisible
        {
            get
            {
                return _showCaret;
            }
            set
            {
                if (value != _showCaret)
                {
                    _showCaret = value;
                    UpdateCaret();
                }

            }
        }
        /// <summary>
        /// Gets or sets a value indicating whether the selection visible or not in the control.
        /// </summary>
        public bool SelectionVisible
        {
            get { return _showSelection; }
            set
            {
                if (value != _showSelection)
                {
                    _showSelection = value;
                    this.Invalidate();
                }
            }
        }


        #endregion

        #endregion   ' Properties

        #region Members Initialization

        /// <summary>
        /// Appended when measuring, so trailing spaces and the right edge show up in the pixel
        /// scan.
        /// </summary>
        private const string BAR = "U";

		private Color _colorBorder			=TpsControl.DRAVEVIO_BG_Head_B;	// color of the border
		private Color _colorDisabled			=Color.Gray;	// color of disabled text
		private Color _colorText				=Color.Black;		// color of the text
		private Color _colorContextMenuText	=Color.Black;	// color of contextMenu
		private Color _colorColumnHeader		=Color.Silver;	// color of columnheader
		private SolidBrush _solidBrush			=new SolidBrush(Color.Black);	// used for drawing
		private Pen _pen						=new Pen(Color.Black);		// used for drawing border

		private int _paddingTop								=1;		// padding of text within the edit control
		private int _paddingLeft								=3;		// padding of text within the edit control
		private int _borderSize								=1;		// border size of the control
		private int _rowHeight								=12;		// height of a text row
		private bool _multiline								=true;
		private bool _wordWrap								=true;

		//Scrollbar related properties
		private TextBox.ScrollButtonState _scrollBarState			=TextBox.ScrollButtonState.None;	//	Scrollbutton state
		/// <summary>
		/// The default is None, so no scroll buttons show until this is set.
		/// </summary>
		private ScrollBars _scrollbars;			//Visibility of scrollbars

        private Image _imgWaterMarkScrollUp;
        private Image _imgWaterMarkScrollDown;
        private Image _imgWaterMarkScrollLeft;
        private Image _imgWaterMarkScrollRight;
        private Image _imgWaterMarkPageUp;
        private Image _imgWaterMarkPageDown;

        private System.Drawing.Imaging.ImageAttributes _imageAttribute = null;

        private Bitmap _bmpOffscreen;
        private Graphics _gxOffScreen;

        private Rectangle _destRectScrollUp = Rectangle.Empty;
        private Rectangle _destRectScrollDown = Rectangle.Empty;
        private Rectangle _destRectPageUp = Rectangle.Empty;
        private Rectangle _destRectPageDown = Rectangle.Empty;

        private int _scrollHeight = 0;
        private int _scrollWidth = 0;

        /// <summary>
        /// This is the index of the first visible row in _textBuffer. Its pixel offset is the index
        /// times _rowHeight.
        /// </summary>
        private int _currentScrollIndex = 0;
		private int _nofItemsInPage		=0;	//	No of Items in Each Page
        private int _textHeight = 0;


        /// <summary>
        /// Each item is one display row, and its list index is the row number used in caret
        /// positions.
        /// </summary>
        private System.Collections.ArrayList _textBuffer = new System.Collections.ArrayList(); //  Each Visible Line in a wordwrapped textbox
        private bool _multiLineText = false; //   "\n" characters exist in the  _TextBuffer.


		private HorizontalAlignment _alignment = System.Windows.Forms.HorizontalAlignment.Left;
        private DRAVEVIO.Robotics.Tps.Resources.XResourceManager _tpsRM;



		//Field asdeclared of type SizeF 
		private System.Drawing.SizeF _sizeOfOneChar;
        //Field asdeclared of type Cart 
        private Caret _caret;
        //Field asdeclared of type Point 
        private Point _caretPos;

        /// <summary>
        /// This is the anchor of a mouse selection: X is the column and Y is the row in
        /// _textBuffer.
        /// </summary>
        private System.Drawing.Point _selStartPos = new System.Drawing.Point(0, 0); //  selection start position

		private bool _mousePressed=false;

        private int _selectionStart = 0;
        private int _selectionLength;
        /// <summary>
        /// 1 means the selection runs forward from _selectionStart and -1 means backward. Mouse
        /// moves always leave it at 1.
        /// </summary>
        private int _selectionDirection = 1;

		/// <summary>
		/// This is the pixel advance of one BAR, and stays 0 until UpdateWidthOfBar runs.
		/// </summary>
		private float _widthOfBar = 0;
        private bool _showCaret, _showSelection;

        private  Font _font;

        [DllImport("gdi32.dll", EntryPoint = "CreateCompatibleBitmap")]
        private static extern IntPtr CreateCompatibleBitmap(IntPtr hdc, int width, int height);

        [DllImport("gdi32.dll", EntryPoint = "DeleteObject")]
        private static extern int DeleteObject(IntPtr hobj);

        [DllImport("coredll.dll", EntryPoint = "CreateCompatibleBitmap")]
        private static extern IntPtr CreateCompatibleBitmapCE(IntPtr hdc, int width, int height);

        [DllImport("coredll.dll", EntryPoint = "DeleteObject")]
        private static extern int DeleteObjectCE(IntPtr hobj);

        # endregion
        #region Overridden TpsControl Functions

        /// <summary>
		/// The Dispose method releases all resources held by this control.
		/// </summary>
        /// <param name="disposing">
        /// <see langword="true"/> to release both managed and unmanaged resources
        /// <see langword="false"/> to release only unmanaged resources.
        /// </param>
		protected override void Dispose(bool disposing)
		{	
			try 
			{
				if (!IsDisposed)
				{
					if (disposing) 
					{
						if (_gxOffScreen != null)
						{
							_gxOffScreen.Dispose();
							_gxOffScreen = null;
						}
						if (_solidBrush != null)
						{
							_solidBrush.Dispose();
							_solidBrush = null;
						}
						if (_pen != null)
						{
							_pen.Dispose();
							_pen = null;
						}
						// Releases the resources used by the Component
						base.Dispose( disposing );
					}
				}
			}
			catch (System.Exception ex) { ExceptionHandler.GenerateException(this, "Dispose", ex); }
		}  // Dispose

        /// <summary>
        /// Resizes offscreen buffer whenever TpsCTextBox.Resize event occurs.
        /// </summary>
        /// <param name="e">An EventArgs that contains the event data.</param>
		protected override void OnResize(EventArgs e)
		{
			try
			{
                int scrollY = 0;
                // The buffer is rebuilt on every resize, so it always matches the client size that
                // OnPaint fills and copies at 0,0.
                if (_bmpOffscreen != null)
                {
                    _bmpOffscreen.Dispose();
                    _bmpOffscreen = null;
                }

                if (_gxOffScreen != null)
                {
                    _gxOffScreen.Dispose();
                    _gxOffScreen = null;
                }

                // Bitmap rejects a zero width or height, so an empty client area gets a fixed-size
                // buffer instead.
                if (ClientSize.Width == 0 || ClientSize.Height == 0)
                    _bmpOffscreen = new Bitmap(640, 390);
                else
                    _bmpOffscreen = new Bitmap(ClientSize.Width, ClientSize.Height);

                _gxOffScreen = Graphics.FromImage(_bmpOffscreen);

                // The scroll buttons sit in the rightmost column, with the page buttons just left
                // of them, the up buttons at the top and the down buttons at the bottom. For
                // example, Width 400 and Height 200 give ScrollUp (319,1), PageUp (239,1) and both
                // down buttons at y 149.
                _destRectScrollUp = new Rectangle(Width - (_scrollWidth + 1), (1 + scrollY), _scrollWidth, _scrollHeight);

                _destRectScrollDown = new Rectangle(Width - (_scrollWidth + 1), Height - (_scrollHeight + 1), _scrollWidth, _scrollHeight);


                _destRectPageUp = new Rectangle(Width - (_scrollWidth * 2) - 1, (1 + scrollY), _scrollWidth, _scrollHeight);

                _destRectPageDown = new Rectangle(Width - (_scrollWidth * 2) - 1, Height - (_scrollHeight + 1), _scrollWidth, _scrollHeight);

                _nofItemsInPage = (ClientRectangle.Height - _paddingTop * 2) / _rowHeight;


                // Update here re-lays out the text, because the wrap width follows the new size.
                this.Update();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(this, "OnResize", ex);
            }
		}


		/// <summary>
		/// Loads watermarks for scroll bar & page status.
		/// </summary>
        private void InitImages()
        {
            try
            {
                _imgWaterMarkScrollUp = _tpsRM.GetImage("ScrollUp.bmp");
                _imgWaterMarkScrollDown = _tpsRM.GetImage("ScrollDown.bmp");
                _imgWaterMarkScrollLeft = _tpsRM.GetImage("ScrollLeft.bmp");
                _imgWaterMarkScrollRight = _tpsRM.GetImage("ScrollRight.bmp");
                _imgWaterMarkPageUp = _tpsRM.GetImage("PageUp.bmp");
                _imgWaterMarkPageDown = _tpsRM.GetImage("PageDown.bmp");
                _imageAttribute = new System.Drawing.Imaging.ImageAttributes();
                // White pixels in the watermark images become transparent when drawn with this
                // attribute.
                _imageAttribute.SetColorKey(Color.White, Color.White);
            }
            catch (Exception ex) { ExceptionHandler.GenerateException(this, "InitImages", ex); }
        }

        /// <summary>
        /// Function called to set the background of the edit control
        /// </summary>
        /// <param name="e">contains the event data.</param>
        protected override void OnPaintBackground(PaintEventArgs e)
		{
		}
		
		/// <summary>
		/// Function called to paint this control.
		/// Watermarks are drawn to indicate the Scroll State.
		/// </summary>
        /// <param name="e">An PaintEventArgs that contains the event data.</param>
		protected override void OnPaint(PaintEventArgs e)
		{	
			try 
			{
                base.OnPaint(e);

                Rectangle rect = this.ClientRectangle;
				//draw border
				_pen.Color			=_colorBorder;
				_solidBrush.Color	=BackColor;
				_gxOffScreen.FillRectangle(_solidBrush,ClientRectangle);

                
                if (BorderStyle != BorderStyle.None && _borderSize > 0)
                {
                    _gxOffScreen.DrawLine(_pen, 0, 0, rect.Width - 1, 0);
                    _gxOffScreen.DrawLine(_pen, rect.Width - 1, 0, rect.Width - 1, rect.Height - 1);
                    _gxOffScreen.DrawLine(_pen, rect.Width - 1, rect.Height - 1, 0, rect.Height - 1);
                    _gxOffScreen.DrawLine(_pen, 0, rect.Height - 1, 0, 0);
                }

                if (_textHeight < 0)
                    return;


                SizeF strSize = _gxOffScreen.MeasureString(this.Text, this.Font);
                _rowHeight = (int)strSize.Height;

                _sizeOfOneChar = _gxOffScreen.MeasureString("A", this.Font);
                // Row height and page size come from a single "A", so every row is treated as one
                // character high.
                _rowHeight = (int)_sizeOfOneChar.Height;
                if (_rowHeight > 0 && (_wordWrap || _multiLineText))
                {
                    // Pages hold at least one row when wrapping or multi-line. For example, a
                    // height of 100, padding 1 and row 13 give 98 / 13 = 7. In single-line mode
                    // the count is 0.
                    _nofItemsInPage = (this.ClientRectangle.Height - (_paddingTop * 2)) / _rowHeight;
                    if (_nofItemsInPage == 0)
                        _nofItemsInPage = 1;
                }
                else
                {
                    _nofItemsInPage = 0;
                }


                //Drawing Status Indicators
                //calculate and draw scrollbutton state
                this._scrollBarState = this.EnableScrollButtons();

                //Draw watermarks based on button state
                this.DrawWatermarks(this._scrollBarState);


                //Draw Scrollbar
                this.DrawScrollIndicator(ref _gxOffScreen, rect);

                this._colorText = this.GetForeColor(this.Enabled);
                this._solidBrush.Color = this._colorText;

                //calculate painting position
                rect = GetTextRect();

                //	call to draw Text
                this.DrawText(ref _gxOffScreen, rect);

                // The whole frame is drawn offscreen and copied at once. The caret is placed
                // afterwards so it uses the row height measured in this paint.
                e.Graphics.DrawImage(_bmpOffscreen, 0, 0);
                UpdateCaret();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(this, "OnPaint", ex);
            }
		}

		/// <summary>
		/// 	This function is responsible for drawing the text and its selection.
		/// </summary>
        /// <param name="gx">A Graphics object which has to be paint on the control.</param>
        /// <param name="rect">Rectangle to define the text area.</param>
        private void DrawText(ref Graphics gx, Rectangle rect)
        {
            try
            {
                // set txt drawing speading
                float textX = rect.X;
                // Rows above the scroll position are still drawn, at negative y, and are clipped.
                // For example, scroll index 3, row height 13 and rect.Y 1 start at y = -38.
                float textY = rect.Y - _currentScrollIndex * _rowHeight;
                float lineX = 0;
                MeasureStringItem msi;

                int x1 = 0;
                int x2 = 0;


                if (_selectionLength > 0)
                {
                    // Direction 1 selects [start, start + length) and -1 selects [start - length,
                    // start). x1 and x2 are the low and high character indexes summed over
                    // _textBuffer rows.
                    if (_selectionDirection == 1)
                    {
                        x1 = _selectionStart;
                        x2 = _selectionStart + _selectionLength;

                    }
                    else
                    {
                        x2 = _selectionStart;
                        x1 = _selectionStart - _selectionLength;
                    }
                }
                if (this._wordWrap || _multiLineText)
                {
                    bool isNew = true;
                    int txtPos = 0;
                    for (int i = 0; i < _textBuffer.Count; i++)
                    {
                        msi = (MeasureStringItem)this._textBuffer[i];
                        if (isNew)
                        {
                            // With Left alignment, isNew is cleared so lineX is computed once and
                            // reused for every row. Center and Right keep isNew set so each row is
                            // measured and placed separately. For example, a width of 200 and a
                            // row of 80 centre the row at textX + 60.
                            switch (_alignment)
                            {
                                case HorizontalAlignment.Left:

                                    lineX = textX;
                                    isNew = false;
                                    break;
                                case HorizontalAlignment.Center:
                                    lineX = (rect.Width - gx.MeasureString(msi.text, Font).Width) / 2 + textX;
                                    isNew = true;
                                    break;
                                case HorizontalAlignment.Right:
                                    lineX = (rect.Width - gx.MeasureString(msi.text, Font).Width) + textX;
                                    isNew = true;
                                    break;
                            }
                        }
                        if (_selectionLength > 0 && _showSelection)
                        {
                            // A row gets highlight when either selection end falls inside [txtPos,
                            // txtPos + row length], or when the selection spans the whole row.
                            if (((x1 >= txtPos && x1 <= (txtPos + msi.text.Length)) ||
                                    (x2 >= txtPos && x2 <= (txtPos + msi.text.Length))) ||
                                    (x1 < txtPos && x2 >= (txtPos + msi.text.Length)))
                            {
                                // When the selection starts at or before this row, the highlight
                                // runs from the row start to the selection end, capped at the row
                                // length.
                                if (x1 <= txtPos)
                                {
                                    Rectangle sRect = new Rectangle((int)lineX, (int)textY, 0, 0);
                                    sRect.Height = (int)this._sizeOfOneChar.Height;
                                    int lx2 = x2 - txtPos;
                                    if (lx2 > msi.text.Length)
                                        lx2 = msi.text.Length;
                                    sRect.Width = (int)this.MeasureDisplayStringWidth(msi.text.Substring(0, lx2), this.Font);
                                    _solidBrush.Color = SelectionColor;
                                    gx.FillRectangle(_solidBrush, sRect);
                                }
                                else
                                {
                                    // When the selection starts inside this row, the highlight
                                    // covers from x1 to the selection end or the row end,
                                    // whichever comes first.
                                    Rectangle sRect = new Rectangle((int)(lineX + gx.MeasureString(msi.text.Substring(0, x1 - txtPos), Font).Width), (int)textY, 0, 0);
                                    int len = _selectionLength;
                                    if (len > (msi.text.Length + txtPos - x1))
                                        len = msi.text.Length + txtPos - x1;

                                    float w1 = this.MeasureDisplayStringWidth(msi.text.Substring(0, x1 - txtPos), this.Font);
                                    float w2 = this.MeasureDisplayStringWidth(msi.text.Substring(0, len + x1 - txtPos), this.Font);

                                    sRect.Width = (int)(w2 - w1);
                                    sRect.Height = (int)this._sizeOfOneChar.Height;
                                    _solidBrush.Color = SelectionColor;
                                    gx.FillRectangle(_solidBrush, sRect);
                                }
                            }
                        }
                        txtPos += msi.text.Length;
                        _solidBrush.Color = _colorText;
                        gx.DrawString(msi.text, this.Font, _solidBrush, lineX, textY);
                        textY += (_sizeOfOneChar.Height);
                    }
                }
                else
                {
                    if (_selectionLength > 0 && _showSelection)
                    {
                        Rectangle sRect = new Rectangle((int)(lineX + gx.MeasureString(this.Text.Substring(0, x1), Font).Width), (int)textY, 0, 0);
                        sRect.Height = (int)this._sizeOfOneChar.Height;

                        float w1 = this.MeasureDisplayStringWidth(this.Text.Substring(0, x1), this.Font);
                        float w2 = this.MeasureDisplayStringWidth(this.Text.Substring(0, x2), this.Font);
                        sRect.Width = (int)(w2 - w1);
                        _solidBrush.Color = SelectionColor;
                        gx.FillRectangle(_solidBrush, sRect);
                    }
                    _solidBrush.Color = _colorText;
                    gx.DrawString(Text, this.Font, _solidBrush, textX, textY);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.GenerateException(this, "DrawText", ex);
            }

        }

		/// <summary>
		/// 	This function is responsible for drawing the watermarks.
		/// </summary>
		/// <param name="scrollButtonState">
		/// scrollButtonState specifies the scroll bar state.
		/// </param>
        private void DrawWatermarks(ScrollButtonState scrollButtonState)
		{
			try
			{
				ScrollButtonState _enScrollButtonState = scrollButtonState;
				switch (_enScrollButtonState)
				{
					case TextBox.ScrollButtonState.ScrollUp:
						//Draw ScrollButtonUp
                        _gxOffScreen.DrawImage(_imgWaterMarkPageUp, _destRectPageUp, 0, 0, 125, 50, GraphicsUnit.Pixel, _imageAttribute);
                        _gxOffScreen.DrawImage(_imgWaterMarkScrollUp, _destRectScrollUp, 0, 0, 125, 50, GraphicsUnit.Pixel, _imageAttribute);
                        break;

					case TextBox.ScrollButtonState.ScrollDown:
						//Draw ScrollButtonDown
                        _gxOffScreen.DrawImage(_imgWaterMarkPageDown, _destRectPageDown, 0, 0, 125, 50, GraphicsUnit.Pixel, _imageAttribute);
                        _gxOffScreen.DrawImage(_imgWaterMarkScrollDown, _destRectScrollDown, 0, 0, 125, 50, GraphicsUnit.Pixel, _imageAttribute);
                        break;
					case TextBox.ScrollButtonState.ScrollUpAndDown:
						//Draw ScrollButtonUpDown
                        _gxOffScreen.DrawImage(_imgWaterMarkPageUp, _destRectPageUp, 0, 0, 125, 50, GraphicsUnit.Pixel, _imageAttribute);
                        _gxOffScreen.DrawImage(_imgWaterMarkScrollUp, _destRectScrollUp, 0, 0, 125, 50, GraphicsUnit.Pixel, _imageAttribute);
						//Draw ScrollButtonDown
                        _gxOffScreen.DrawImage(_imgWaterMarkPageDown, _destRectPageDown, 0, 0, 125, 50, GraphicsUnit.Pixel, _imageAttribute);
                        _gxOffScreen.DrawImage(_imgWaterMarkScrollDown, _destRectScrollDown, 0, 0, 125, 50, GraphicsUnit.Pixel, _imageAttribute);
                        break;
				}
			}
			catch (Exception ex) { ExceptionHandler.GenerateException(this, "DrawWatermarks", ex); }
		}

		/// <summary>
		/// 	This function draws the scrollbar levers.
		/// </summary>
		/// <param name="gx">
		/// A Graphics object which has to be paint on the control.
		/// </param>
		/// <param name="rect">
		/// Rectangle to define the text area.
		/// </param>
        private void DrawScrollIndicator(ref Graphics gx, Rectangle rect)
		{
			try
			{
				if (this._scrollBarState != ScrollButtonState.None)
				{
					//	Draw Vertical Scroll Indicator
					int iScrollHeight	=(this.Height*rect.Height / this._textHeight)-4;
                    // The thumb offset scales the scrolled pixel offset into the track. For
                    // example, index 5 and row 13 give 65 * 98 / 300 = 21, plus 1 is 22.
                    int x = this._currentScrollIndex * _rowHeight * rect.Height / this._textHeight + 1;
                    _solidBrush.Color = Color.LightGray;
					gx.FillRectangle(_solidBrush,new Rectangle(rect.Width-6, 1, 5, rect.Height-2));
                    _solidBrush.Color			=Color.LightSkyBlue;
                    gx.FillRectangle(_solidBrush, new Rectangle(rect.Width - 5, x,3, iScrollHeight));
				}
			}
			catch (Exception ex) { ExceptionHandler.GenerateException(this, "DrawScrollIndicator", ex); }
		}

		/// <summary>
		///	Enable Scroll Buttons	:
		///
		///	Based on the number of items in the items collection, current scroll index and the visible area,
		///	the scroll bar state is determined.
		///	
		/// </summary>
        /// <returns>ScrollButtonState</returns>
        private TextBox.ScrollButtonState EnableScrollButtons()
        {
            TextBox.ScrollButtonState scrollButtonState = TextBox.ScrollButtonState.None;
            try
            {

                // There are no buttons when all text fits and nothing is scrolled, or when
                // ScrollBars is None. Only WordWrap yields other states, so multi-line text
                // without WordWrap never shows buttons.
                if ((ClientRectangle.Height - this._textHeight > 0 && this._currentScrollIndex == 0) || this._scrollbars == System.Windows.Forms.ScrollBars.None)
                    scrollButtonState = TextBox.ScrollButtonState.None;
                else
                    if (this._currentScrollIndex == 0 && this._wordWrap)
                    scrollButtonState = TextBox.ScrollButtonState.ScrollDown;
                else
                                if ((this._textHeight - this._currentScrollIndex * _rowHeight) <= this.Height && this._wordWrap)
                    scrollButtonState = TextBox.ScrollButtonState.ScrollUp;
                else
                                    if (this._wordWrap)
                    scrollButtonState = TextBox.ScrollButtonState.ScrollUpAndDown;
            }
            catch (Exception ex) { ExceptionHandler.GenerateException(this, "EnableScrollButtons", ex); }
            return scrollButtonState;
        }


        #endregion    ' TpsControl Events

        #region Font
        /// <summary>
        /// Gets or sets the font of the text displayed by the control.
        /// </summary>
        public override Font Font
        {
            get
            {
                // The first base.Font seen is cached. Later font changes are picked up only when
                // they are set through this property.
                if (_font == null)
                {
                    _font = base.Font;
                }
                return _font;
            }
            set
            {
                _font = value;
                base.Font = value;
            }
        }
        #endregion

        #region TXT EditControl Events
        ///<summary>
        /// Eventhandler for TextChanged event of TextBox.
        ///</summary>
        ///<param name="sender">
        /// The sender.
        ///</param>
        ///<param name="e">
        /// The <see cref="System.EventArgs"/> instance containing the event data.
        ///</param>
        private void TpsCtrlTextBox_TextChanged(object sender, EventArgs e)
        {
            try
            {
                // Every re-layout scrolls back to the top. The property setters call this handler
                // for that reason, since wrap width and alignment change the rows.
                _currentScrollIndex = 0; //  No Scroll 
                this._textBuffer.Clear();
                this._textHeight = 0;
                this._multiLineText = false;
                if (this.Text.Length > 0)
                {
                    // The Graphics from CreateGraphics is disposed in the finally below, even when
                    // measuring throws.
                    System.Drawing.Graphics gx = this.CreateGraphics();
                    try
                    {
                        TpsAlgorithms tpsAlgorithms = new TpsAlgorithms();
                        if (this.Text.IndexOf("\n") < 0)			//	Single Line Text
                        {
                            System.Drawing.SizeF strSize = tpsAlgorithms.TpsMeasureString(this.Text, this.Font, GetTextRect(), gx, ref this._textBuffer);
                            this._textHeight = (int)strSize.Height;
                            this._multiLineText = false;
                        }
                        else
                        {
                            this._multiLineText = true;
                            // Lines are split on '\n' and the separators are not part of any row
                            // text. Each line is wrapped into its own list and then appended, so
                            // rows never span a newline.
                            string[] lines = this.Text.Split(new char[] { '\n' });

                            float totalHeight = 0;
                            for (int i = 0; i < lines.Length; i++)
                            {
                                System.Collections.ArrayList textBuffer = new System.Collections.ArrayList();
                                SizeF strSize = tpsAlgorithms.TpsMeasureString(lines[i], this.Font, GetTextRect(), gx, ref textBuffer);
                                // An empty line still takes one row height, so blank lines count
                                // toward _textHeight.
                                if (strSize.Height <= 0)
                                    totalHeight += gx.MeasureString("A", Font).Height;
                                else
                                    totalHeight += strSize.Height;
                                foreach (MeasureStringItem msi in textBuffer)
                                {
                                    _textBuffer.Add(msi);
                                }
                                textBuffer.Clear();
                            }
                            this._textHeight = (int)totalHeight;
                        }

                    }
                    finally
                    {
                        if (gx != null)
                            gx.Dispose();
                    }
                }
                this.Invalidate();
            }
            catch (Exception ex) { ExceptionHandler.HandleException(this, "TpsCtrlTextBox_TextChanged", ex); }
        }
        /// <summary>
        /// Rectangle to define the text line area of a TextBox.
        /// </summary>
        /// <returns>
        /// Rectangle containing the area.
        /// </returns>
        private Rectangle GetTextRect()
        {
            Rectangle r = Rectangle.Empty;
            try
            {
                r = ClientRectangle;
                // adjust rect depending on if we have borders or not
                r.X = _paddingLeft;
                r.Y = _paddingTop;
                r.Width = r.Width - _paddingLeft * 2 - 1;
                r.Height = r.Height - _paddingTop * 2;

            }
            catch (Exception ex) { ExceptionHandler.GenerateException(this, "GetTextRect", ex); }
            return r;
        }
        /// <summary>
        /// The <see cref="OnMouseDown"/> method is called when the
        /// user presses a mouse buttom. It checks if the mouse was
        /// pressed on one of the scroll buttons and scrolls, otherwise
        /// it places the caret and starts a selection.
        /// </summary>
        /// <param name="e">
        /// A <see cref="T:System.Windows.Forms.MouseEventArgs"></see>
        /// that contains the event data.
        /// </param>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            try
            {
                // Capture keeps mouse move and up events coming to this control while a drag
                // leaves its bounds.
                this.Capture = true;
                System.Drawing.Point pt = new System.Drawing.Point(e.X, e.Y);
                if(_textBuffer.Count>0)
                {
                // A button click counts only while the button is shown, checked through the
                // current scroll state. The up and page-up buttons share one check, as do the two
                // down buttons.
                if (MatchPosAginstRectangle(pt, _destRectScrollUp) &&
                    (_scrollBarState == ScrollButtonState.ScrollUp || _scrollBarState == ScrollButtonState.ScrollUpAndDown))
                {
                    Scroll(ScrollType.Up);
                }
                else if (MatchPosAginstRectangle(pt, _destRectScrollDown) &&
                    (_scrollBarState == ScrollButtonState.ScrollDown || _scrollBarState == ScrollButtonState.ScrollUpAndDown))
                {
                    Scroll(ScrollType.Down);
                }
                else if (MatchPosAginstRectangle(pt, _destRectPageUp) &&
                    (_scrollBarState == ScrollButtonState.ScrollUp || _scrollBarState == ScrollButtonState.ScrollUpAndDown))
                {
                    Scroll(ScrollType.PageUp);
                }
                else if (MatchPosAginstRectangle(pt, _destRectPageDown) &&
                    (_scrollBarState == ScrollButtonState.ScrollDown || _scrollBarState == ScrollButtonState.ScrollUpAndDown))
                {
                    Scroll(ScrollType.PageDown);
                }
                else
                {
                    if (_showCaret)
                    {
                        _caret.Size = new System.Drawing.Size(1, (int)_sizeOfOneChar.Height);
                        this.Focus();
                        _caretPos = TextPosOfCharAt(e.X, e.Y);
                        _selStartPos = _caretPos;
                        _mousePressed = true;

                        _selectionStart = this.GetIndexByTextPos(_selStartPos);

                        if (_selectionLength > 0)
                            _selectionLength = 0;
                        this.Invalidate();
                    }
                }
                }
                else
                {
                    // With no text, the caret and selection reset to the origin. UpdateCaret still
                    // hides the caret if CaretVisible is off.
                    _caret.Size = new System.Drawing.Size(1, (int)_sizeOfOneChar.Height);
                    this.Focus();
                    _caretPos = new Point(0, 0);
                    _selStartPos = _caretPos;
                    _mousePressed = true;

                    _selectionStart = 0;
                    _selectionLength = 0;
                    UpdateCaret();
                }
                base.OnMouseDown(e);	// generate event
            }
            catch (Exception ex) { ExceptionHandler.HandleException(this, "OnMouseDown", ex); }
        }
        #endregion
        #region Font Events

        /// <summary>
        /// Recalculates the text layout and updates the control.
        /// </summary>
        public new void Update()
        {
            try
            {
                TpsCtrlTextBox_TextChanged(this, EventArgs.Empty);
                base.Update();
            }
            catch (Exception ex) { ExceptionHandler.GenerateException(this, "Update", ex); }
        }
       
        /// <summary>
        /// Called when font is changed.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnFontChanged(EventArgs e)
        {
            try
            {
                // The layout is rebuilt with the new font first, then the bar width is re-measured
                // in that font.
                this.Update();
                UpdateWidthOfBar();
                base.OnFontChanged(e);
               
            }
            catch (Exception ex) { ExceptionHandler.HandleException(this, "OnFontChanged", ex); }
        }
        #endregion

        #region Scrolling
        /// <summary>
        /// Performs Scroll operation.
        /// </summary>
        /// <param name="type">Contains TpsCTextBox.ScrollType enum value to specify to use the appropriate scroll type.</param>
        private void Scroll(ScrollType type)
        {
            try
            {
                ScrollType _type = type;
                switch (_type)
                {
                    case ScrollType.Up:
                        if (this._currentScrollIndex > 0)
                        {
                            this._currentScrollIndex--;
                            OnScopeChanged();
                        }
                        break;
                    case ScrollType.Down:
                        // Steps one row while the text below the control is at least a row.
                        if ((this._currentScrollIndex + 1) * _rowHeight <= _textHeight - this.Height)
                        {
                            this._currentScrollIndex++;
                            OnScopeChanged();
                        }
                        else
                        {
                            // Jumps to the last scroll index, where the bottom of the text reaches
                            // the bottom of the control. For example, a text height of 300, Height
                            // 100 and row 13 give 200 / 13 + 1 = 16.
                            this._currentScrollIndex = (_textHeight - this.Height) / _rowHeight + 1;
                            OnScopeChanged();
                        }
                        break;
                    case ScrollType.PageUp:
                        // Steps back one page less one row, so one row stays in view, but only if
                        // scrolled more than one control height. Otherwise it goes to the top.
                        if (this._currentScrollIndex * _rowHeight > this.Height)
                        {
                            this._currentScrollIndex = this._currentScrollIndex - this._nofItemsInPage + 1;
                        }
                        else
                            this._currentScrollIndex = 0;
                        // ScopeChanged is raised even when the index did not change, for example
                        // PageUp while already at the top.
                        OnScopeChanged();
                        break;
                    case ScrollType.PageDown:
                        // Advances a full control height of rows while more than two control
                        // heights of text remain below. Nearer the end it snaps to the last index
                        // instead.
                        if ((this._currentScrollIndex * _rowHeight) < (_textHeight - 2 * this.Height))  //second last pageheight
                        {
                            this._currentScrollIndex += this.Height / _rowHeight;
                        }
                        else if (this._currentScrollIndex * _rowHeight < _textHeight && _textHeight > this.Height)
                        {
                            this._currentScrollIndex = (_textHeight - this.Height) / _rowHeight + 1;
                        }
                        OnScopeChanged();
                        break;
                }
                this.Invalidate();
            }
            catch (Exception ex) { ExceptionHandler.GenerateException(this, "Scroll", ex); }
        }
     

		/// <summary>
		/// Checks if a given location is  within a rectangle.
		/// 
		/// </summary>
        /// <param name="pt">A Point object which has to be checked.</param>
        /// <param name="rect">A Rectangle object with which it has to be checked.</param>
        /// <returns>Flag indicates such point is inside a specified range.</returns>
        private bool MatchPosAginstRectangle(Point pt, Rectangle rect)
        {
            bool blnResult = false;
            try
            {
                // The test is strict, so edge pixels are not hits. For example, a rectangle at x
                // 120, width 80 accepts x 121 to 199.
                if (pt.X > rect.X && pt.X < (rect.X + rect.Width) && pt.Y > rect.Y && pt.Y < (rect.Y + rect.Height))
                {
                    blnResult = true;
                }
            }
            catch (Exception ex) { ExceptionHandler.GenerateException(this, "MatchPosAginstRectangle", ex); }
            return blnResult;
        }
        ///<summary>
        /// Initializes the component for usage in design mode.
        ///</summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            //
            // TextBox
            //
            this.AutoScaleMode = AutoScaleMode.Inherit;
           
            this.Name = "TextBox";
            this.ResumeLayout(false);

        }

        #endregion    ' TextBox Events     
        # region Caret


        /// <summary>
        /// Invokes when the mouse is moved on the this control.
        /// </summary>
        /// <param name="e">A MouseEventArgs that contains the event data.</param>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (_mousePressed)
            {
                _caretPos = this.TextPosOfCharAt(e.X, e.Y);
                _selectionLength = this.GetLengthByTextPos(_caretPos, _selStartPos);
                if (_selectionLength > 0)
                {
                    // The direction is backward when the caret is on an earlier row, or on the
                    // same row left of the anchor.
                    if (_caretPos.Y < _selStartPos.Y)
                    {
                        _selectionDirection = -1;
                    }
                    else if (_caretPos.Y == _selStartPos.Y && _caretPos.X < _selStartPos.X)
                        _selectionDirection = -1;
                    else
                        _selectionDirection = 1;
                }

                // A backward drag is stored as a forward selection, with the start moved down to
                // the lower end and the direction reset to 1. For example, an anchor at index 10
                // dragged back 4 characters gives start 6 and length 4. A forward drag starts at
                // the anchor.
                if (_selectionDirection == -1)
                {
                    _selectionStart = this.GetIndexByTextPos(_selStartPos) - _selectionLength;
                    _selectionDirection = 1;
                }
                else
                    _selectionStart = this.GetIndexByTextPos(_selStartPos);
                this.Invalidate();
            }
        }
        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            _mousePressed = false;
        }
        protected override void OnLostFocus(EventArgs e)
        {
            base.OnLostFocus(e);
            // Losing focus clears the selection length but keeps the start.
            this._selectionLength = 0;
            this.Invalidate();
        }
        private System.Drawing.Point TextPosOfCharAt(int x, int y)
        {
            System.Drawing.Point textpos = System.Drawing.Point.Empty;
            try
            {
                if (this.Text.Length <= 0)
                    return textpos;
                System.Drawing.Rectangle rect = this.GetTextRect();
                int top = rect.Top;

                // The row is the offset from the text top divided by the character height, plus
                // the scroll index, clamped to the first and the last row. For example, y 40, top
                // 1, height 13 and scroll 5 give row 8.
                int lineIndex = (int)((y - top) / this._sizeOfOneChar.Height);
                textpos.Y = lineIndex + _currentScrollIndex;
                if (textpos.Y >= this._textBuffer.Count)
                    textpos.Y = this._textBuffer.Count - 1;
                if (textpos.Y < 0)
                    textpos.Y = 0;

                string txt = this.Text;
                if (_wordWrap || this._multiLineText)
                {
                    MeasureStringItem msi = (MeasureStringItem)this._textBuffer[textpos.Y];
                    txt = msi.text;
                }
                Size textSize = Size.Empty;
                textSize.Width = (int)this.MeasureDisplayStringWidth(txt, this.Font);
                if ((x - rect.Left) >= textSize.Width)
                {
                    textpos.X = txt.Length;
                }
                else if (x <= rect.Left)
                    textpos.X = 0;
                else
                {
                    // The column is the number of leading characters whose drawn width still ends
                    // at or left of x.
                    for (int i = 1; i <= txt.Length; i++)
                    {
                        string strTxt = txt.Substring(0, i);
                        textSize.Width = (int)this.MeasureDisplayStringWidth(strTxt, this.Font);
                        if ((textSize.Width + rect.Left) > x)
                            break;
                        else
                            textpos.X = textpos.X + 1;
                    }

                }
            }
            catch (Exception ex) { ExceptionHandler.HandleException(this, "TextPosOfCharAt", ex); }
            return textpos;
        }
        private System.Drawing.Point GetCaretCoordinateByTextPos(System.Drawing.Point textPos)
        {
            System.Drawing.Point pt = System.Drawing.Point.Empty;
            try
            {
                System.Drawing.Rectangle rect = this.GetTextRect();

                System.Drawing.SizeF textSize = System.Drawing.SizeF.Empty;
                if (this._wordWrap || _multiLineText)
                {
                    // Rows outside the visible page return (-1,-1) so the caller can tell the
                    // caret is off screen.
                    if (textPos.Y < this._currentScrollIndex || textPos.Y > this._currentScrollIndex + this._nofItemsInPage)
                    {
                        pt.X = -1;
                        pt.Y = -1;
                        return pt;
                    }

                    if (this._textBuffer.Count > textPos.Y)
                    {
                        MeasureStringItem msi = (MeasureStringItem)this._textBuffer[textPos.Y];
                        textSize.Width = this.MeasureDisplayStringWidth(msi.text.Substring(0, textPos.X), this.Font);
                    }
                    pt.X = rect.Left + (int)textSize.Width;
                    pt.Y = rect.Top + (int)((textPos.Y - this._currentScrollIndex) * this._sizeOfOneChar.Height);
                }
                else
                {
                    textSize.Width = this.MeasureDisplayStringWidth(this.Text.Substring(0, textPos.X), this.Font);
                    pt.X = rect.Left + (int)textSize.Width;
                    pt.Y = rect.Top;
                }
                return pt;
            }
            catch (Exception ex) { ExceptionHandler.HandleException(this, "GetCaretCoordinateByTextPos", ex); }
            return pt;
        }
        private System.Drawing.Point GetTextPosByTextIndex(int index)
        {
            System.Drawing.Point result = new System.Drawing.Point(0, 0);
            try
            {
                if (_wordWrap || this._multiLineText)
                {
                    int idx = 0;
                    for (int i = 0; i < this._textBuffer.Count; i++)
                    {
                        MeasureStringItem msi = (MeasureStringItem)this._textBuffer[i];
                        idx += msi.text.Length;
                        // A boundary index maps to the end of the earlier row, not the start of
                        // the next. With rows "abc" and "de", index 3 gives (3,0) and index 4
                        // gives (1,1). An index past the end leaves (0,0).
                        if (index <= idx)
                        {
                            result.X = index - idx + msi.text.Length;
                            result.Y = i;
                            break;
                        }
                    }
                }
                else
                    result.X = index;
            }
            catch (Exception ex) { ExceptionHandler.HandleException(this, "GetTextPosByTextIndex", ex); }
            return result;
        }
        private void UpdateCaret()
        {
            try
            {
                if (!this._showCaret)
                {
                    _caret.Hide();
                    return;
                }
                if (this.Focused)
                {
                    _caret.Size = new System.Drawing.Size(1, (int)_sizeOfOneChar.Height);
                    _caret.Position = this.GetCaretCoordinateByTextPos(_caretPos);
                    if (_caret.Position != System.Drawing.Point.Empty)
                        _caret.Show();
                }
            }
            catch (Exception ex) { ExceptionHandler.HandleException(this, "UpdateCaret", ex); }
        }
        private int GetIndexByTextPos(System.Drawing.Point pt)
        {
            int result = 0;

            if (_wordWrap || this._multiLineText)
            {
                // This is the inverse of GetTextPosByTextIndex: it sums the lengths of the rows
                // before pt.Y, then adds the column. For example, (1,1) over "abc","de" gives 4.
                for (int i = 0; i < pt.Y; i++)
                {
                    MeasureStringItem msi = (MeasureStringItem)this._textBuffer[i];
                    result += msi.text.Length;
                }
            }

            result += pt.X;
            return result;
        }
        private int GetLengthByTextPos(System.Drawing.Point pt1, System.Drawing.Point pt2)
        {
            int result = 0;
            try
            {
                if (this._textBuffer.Count <= 0)
                    return 0;
                int minY, maxY;
                int minX, maxX;
                if (_wordWrap || this._multiLineText)
                {
                    if (pt1.Y <= pt2.Y)
                    {
                        minY = pt1.Y;
                        maxY = pt2.Y;
                        minX = pt1.X;
                        maxX = pt2.X;
                    }
                    else
                    {
                        maxY = pt1.Y;
                        minY = pt2.Y;
                        maxX = pt1.X;
                        minX = pt2.X;
                    }
                    // Counts the characters between two positions in either order. The first row
                    // gives length - minX, middle rows give their full length and the last row
                    // gives maxX. For example, over "abc","de","fgh", (2,0) to (1,2) gives 1 + 2 +
                    // 1 = 4.
                    for (int i = minY; i <= maxY; i++)
                    {
                        MeasureStringItem msi = (MeasureStringItem)this._textBuffer[i];
                        if (minY == maxY)
                        {
                            result = maxX - minX;
                            if (result < 0)
                                result *= -1;
                        }
                        else if (i == minY)
                        {
                            result = result + msi.text.Length - minX;
                        }
                        else if (i == maxY)
                        {
                            result += maxX;
                        }
                        else
                        {
                            result += msi.text.Length;
                        }
                    }
                }
                else
                {
                    result = pt2.X - pt1.X;
                    if (result < 0)
                        result *= -1;
                }
            }
            catch (Exception ex) { ExceptionHandler.HandleException(this, "GetLengthByTextPos", ex); }
            return result;
        }
        private float MeasureDisplayStringWidth(string text, System.Drawing.Font font)
        {
            try
            {
                float spaceFontHead = 0;
                if (text == string.Empty)
                    return 0;
                // GDI+ MeasureString leaves out trailing spaces by default. A bar character is
                // appended so the spaces sit inside the drawn extent, and its width is taken off
                // again through spaceFontHead.
                if (text.EndsWith(" "))
                {
                    text += BAR;
                    spaceFontHead = this._widthOfBar;
                }
                System.Drawing.Graphics t_gx = this.CreateGraphics();
                System.Drawing.SizeF sizef1 = t_gx.MeasureString(text, font);
                // The scratch bitmap is the measured width plus one "A" width plus 2 pixels, so
                // the appended bar always fits. For example, a measured width of 30.4 and a char
                // width of 9.6 give W = 42.
                int W = (int)(sizef1.Width + this._sizeOfOneChar.Width) + 2;
                System.IntPtr hBmp = System.IntPtr.Zero;
                System.Drawing.Bitmap bmp;
                // Windows CE makes the scratch bitmap with the GDI functions of coredll.dll;
                // elsewhere it is a managed bitmap, so no device context is taken.
                if (System.Environment.OSVersion.Platform == PlatformID.WinCE)
                {
                    hBmp = CreateCompatibleBitmapCE(t_gx.GetHdc(), W, (int)sizef1.Height);
                    // FromHbitmap copies the GDI bitmap, so the handle can be deleted just below while
                    // bmp stays usable.
                    bmp = System.Drawing.Image.FromHbitmap(hBmp);
                }
                else
                    bmp = new System.Drawing.Bitmap(W, (int)sizef1.Height);

                System.Drawing.Graphics gx = System.Drawing.Graphics.FromImage(bmp);
                if (System.Environment.OSVersion.Platform == PlatformID.WinCE)
                    DeleteObjectCE(hBmp);
                float width = W - this._widthOfBar;

                if (gx != null)
                {
                    gx.Clear(Color.White);
                    this._solidBrush.Color = Color.Black;
                    System.Drawing.RectangleF rect = new System.Drawing.RectangleF(0, 0, W, sizef1.Height);
                    // BAR is drawn after the text, so the rightmost dark pixel belongs to the bar
                    // and not to the text. Subtracting _widthOfBar then leaves the text's own
                    // drawn width, including any trailing spaces.
                    gx.DrawString(text + BAR, font, this._solidBrush, rect);

                    // Scans right to left along the middle pixel row for the first non-white
                    // pixel, lowering width by one per column. If that pixel is at column k, width
                    // ends as k - _widthOfBar. For example, k = 37 with a bar width of 8 gives 29,
                    // and the return adds 1, giving 30.
                    for (int i = W - 1; i >= 0; i--)
                    {
                        width--;
                        if (bmp.GetPixel(i, (int)sizef1.Height / 2).R != 255)
                            break;
                    }
                }
                gx.Dispose();
                bmp.Dispose();
                t_gx.Dispose();
                return width + 1.0f - spaceFontHead;
            }
            catch (Exception ex) { ExceptionHandler.HandleException(this, "MeasureDisplayStringWidth", ex); }
            return 0;
        }
        private void UpdateWidthOfBar()
        {
            try
            {
                // The measuring bitmap is one character wider than the text, so that size must
                // be known first; OnPaint measures it only later.
                _sizeOfOneChar = _gxOffScreen.MeasureString("A", this.Font);
                float width1 = this.MeasureDisplayStringWidth(BAR, this.Font);
                float width2 = this.MeasureDisplayStringWidth(BAR + BAR, this.Font);
                // Measuring "U" draws "UU" and measuring "UU" draws "UUU", so the difference is
                // one bar advance. The current _widthOfBar is subtracted from both results and
                // cancels out, which is why this also works while it is still 0.
                this._widthOfBar = width2 - width1;
            }
            catch (Exception ex) { ExceptionHandler.HandleException(this, "UpdateWidthOfBar", ex); }
        }
        #endregion
        #region Nested type: ScrollButtonState

		/// <summary>
		/// Type of scroll Button State.
		/// </summary>
		private enum ScrollButtonState
		{
			/// <summary>
			/// Neither of the scroll buttons is used.
			/// </summary>
			None = 0,

			/// <summary>
			/// Scrolling up is indicated.
			/// </summary>
			ScrollUp = 1,

			/// <summary>
			/// Scrolling down is indicated.
			/// </summary>
			ScrollDown	= 2,

			/// <summary>
			/// Both scroll directions are indicated.
			/// </summary>
			ScrollUpAndDown	= 3
		}

		#endregion

		#region Nested type: ScrollType

		/// <summary>
		/// Type of scroll.
		/// </summary>
		private enum ScrollType
		{
			Up		= 0,
			Down	= 1 ,
			PageUp	= 2,
			PageDown = 3
		}

		#endregion

        #region SelectAll,Select

        /// <summary>
        /// Selects all the content in the textbox control.
        /// </summary>
        public void SelectAll()
        {
            // The length is TextLength, which counts newline characters as well.
            _selectionStart = 0;
            _selectionLength = this.TextLength;
            _selectionDirection = 1;
            this.Invalidate();
        }

       
        /// <summary>
        /// Selects text in the TextBox control starting at the 
        /// start position with the given length.
        /// </summary>
        /// <param name="start"> The beginning of the selection.</param>
        /// <param name="length"> Length of text from the start position selected.</param>
        public void Select(int start, int length)
        {
            // A start or length out of range, or a range past the end, is ignored with no error.
            if (start < 0 || start > this.TextLength)
                return;
            if (length < 0 || start + length > this.TextLength)
                return;
            _selectionStart = start;
            _selectionLength = length;
            _selectionDirection = 1;
            this.Invalidate();
        }
		
		#endregion
    }
}
