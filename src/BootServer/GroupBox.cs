using System;
using System.Drawing;
using Microsoft.Win32;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using DRAVEVIO.Robotics.Dcl;


namespace DRAVEVIO.Robotics.BootServer
{
	#region GroupBox

	/// <summary>
	/// The class <see cref="GroupBox"/> is a panel that draws a border
	/// and a title on a light background.
	/// </summary>
	public class GroupBox : System.Windows.Forms.Panel
	{
		private System.Drawing.Font _font;
		private string _text = "GroupBox";

		public string Title
		{
			get 
			{ 
				return _text; 
			}
			set
			{
				_text = value;
				_dirty = true;
				this.Invalidate();
			}
		}

		#region Control Overrides

		/// <summary>
		/// Gets or sets the font of the title
		/// </summary>
		public override System.Drawing.Font Font
		{
			get { return _font; }
			set 
			{ 
				_font = value;
				_dirty = true;
				Invalidate();
			}
		}

		/// <summary>
		/// Called when the text changes; the control is redrawn.
		/// </summary>
		/// <param name="e"></param>
		protected override void OnTextChanged(System.EventArgs e)
		{
			Invalidate();  // Invalidate so that it will be redrawn later.
			base.OnTextChanged(e);
		}
		#endregion

		// Fields
		private bool _dirty = true;
		/// <summary>
		/// Cached rendering of the frame. It is redrawn only when the control is resized or when
		/// _dirty is set, as Title and Font changes do.
		/// </summary>
		private Bitmap _bitmapDblBuf;

		/// <summary>
		/// Constructs a new instance of the <see cref="GroupBox"/> class.
		/// </summary>
		public GroupBox() : base()
		{
			_font = new System.Drawing.Font("Tahoma", 14f, System.Drawing.FontStyle.Regular);
		}

		/// <summary>
		/// Raises the <see cref="Control.Paint"/> event.
		/// </summary>
		/// <remarks>
		/// Paints the background of the control, the border and the title.
		/// </remarks>
		/// <param name="e">
		/// A <see cref="PaintEventArgs"/> that contains the event data.
		/// </param>
		protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
		{
			// explicit parent disposed check is neccesary because .NET reordered the Disposed event handling.
			if (Parent == null)
				return;

			// check recreate the drawing image
			if( (_bitmapDblBuf == null) || (_bitmapDblBuf.Size != ClientSize) )
			{
				// The old buffer is disposed before replacing it, so each resize does not leak a
				// GDI bitmap.
				if (_bitmapDblBuf != null)
				{
					_bitmapDblBuf.Dispose();
				}
				_bitmapDblBuf = new Bitmap( ClientSize.Width, ClientSize.Height);
				_dirty = true;
			}

			// at this point we are sure that a valid _bitmapDblBuf exist
			if (_dirty)
			{
				Graphics g = Graphics.FromImage(_bitmapDblBuf);
				try
				{
					// Cleared before drawing, so a failed redraw is not retried on every paint.
					_dirty=false;

					// at this point we are sure that a valid '_bitmapDblBuf' exist
					ReCreateImage(g);
				}
				finally
				{
					if (g != null) 
					{
						g.Dispose();
					}
				}
			}
			// The cached buffer is drawn over the background erased by Panel.
			e.Graphics.DrawImage(_bitmapDblBuf, 0, 0);
			
			// Call the base class
			base.OnPaint(e);
		}

		private void ReCreateImage(Graphics g)
		{
			try
			{
				SizeF sizeF = g.MeasureString(_text, _font);

				using (System.Drawing.SolidBrush mySolidBrush = new SolidBrush(Color.WhiteSmoke))
				{
					g.FillRectangle(mySolidBrush, ClientRectangle);
				}

				//draw Boxes

				using (Pen myPen = new Pen(Color.DarkSlateGray,2))
				{
					// The frame's top line is at y=15 so that the title, drawn from y=2, sits
					// across it.
					g.DrawLine(myPen, 1, 15, Width, 15);
					g.DrawLine(myPen, Width - 1, 15, Width - 1, Height);
					g.DrawLine(myPen, Width, Height - 1, 1, Height - 1);
					g.DrawLine(myPen, 1, Height, 1, 15);
				}

				if (_text != null && _text.Length > 0)
				{
					using (SolidBrush mySolidBrush = new SolidBrush(BackColor)) 
					{
						// Parent is not null here because OnPaint returns early without a parent.
						using (SolidBrush textBrush = new SolidBrush(Parent.ForeColor))
						{
							// Blanks the frame line behind the title. The rectangle starts at x=10
							// and is 12 px wider than the text, which is drawn from x=16, leaving
							// 6 px on each side.
							g.FillRectangle(mySolidBrush, 10, 0, (int)(sizeF.Width + 12f), (int)sizeF.Height);
							g.DrawString(_text, _font, textBrush, 16f, 2f);
						}
					}
				}
			}
			catch (GeneralException ex)
			{
				ExceptionHelp.HandleException(this, "ReCreateImage", ex);
			}
			catch (Exception ex)
			{
				ExceptionHelp.GenerateException(this, "ReCreateImage", ex);
			}
		}

		/// <summary>
		/// Required by the designer
		/// </summary>
		private void InitializeComponent()
		{
			this.SuspendLayout();
			// 
			// GroupBox
			// 
			this.BackColor = System.Drawing.Color.WhiteSmoke;
			this.ResumeLayout(false);

		}

		/// <summary>
		/// Releases the title font and the cached image, then the Panel itself.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			try
			{
				if (disposing)
				{
					Common.Dispose(_font);
					Common.Dispose(_bitmapDblBuf);
				}
			}
			catch (Exception ex)
			{
				ExceptionHelp.HandleException(this, "Dispose", ex);
			}
			base.Dispose(disposing);
		}

	}

	#endregion
}
