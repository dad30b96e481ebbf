using System;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using DRAVEVIO.Robotics.Tps.Windows.Forms;

namespace DRAVEVIO.Robotics.Tps.Windows.Forms
{
	/// <summary>
	/// BaseFrm is the base class borderless form used by Menu and Select file.
	/// This implementation is borrowed from the TapPlus and wrapped in a class.
	/// (TapPlus has ported this code to .NET from native code.)
	/// </summary>
	internal abstract class BaseFrm : System.Windows.Forms.Form
	{
		#region " Native method members "
		[DllImport("AdaptBase.dll")]
		private static extern uint AdaptGetActiveWindow();
		[DllImport("AdaptBase.dll")]
		private static extern int AdaptSetWindowPos( uint hWnd, uint hWndInsertAfter, int X, int Y, int cx, int cy, int uFlags );
		[DllImport("AdaptBase.dll")]
		private static extern int AdaptGetLastError();
		#endregion " Native method members "

		#region " Members "
		private Bitmap		_bmpOffscreen;
		private Graphics	_gxOffScreen;

		/// <summary>
		/// Brush for filling menu
		/// </summary>
		protected SolidBrush _solidBrush;
		/// <summary>
		/// Pen for drawing menu
		/// </summary>
		protected Pen		 _pen;

		/// <summary>
		/// The control that "is responsible" for this form
		/// </summary>
		protected Control _caller;

		/// <summary>
		/// Where to start drawing the menu.
		/// </summary>
		protected Point _menuStartPoint;

		private uint _parentHandle;
		private bool _specialCase;
		#endregion " Members "

		#region " ctor/dtor "
		/// <summary>
		/// Creates a new instance.
		/// </summary>
		/// <param name="caller">The control that is the context for the menu.</param>
		protected BaseFrm( Control caller )
		{
			try
			{
				_solidBrush = new SolidBrush( Color.Black );
				_pen = new Pen( Color.Black );

				// Required for Windows Form Designer support
				InitializeComponent();

				_caller = caller;
				_parentHandle = 0;
				_specialCase = false;
			}
				
			catch(System.Exception ex)
			{
				ExceptionHandler.GenerateException(this, "BaseFrm", ex);
			}
		}
		protected override void Dispose( bool disposing )
		{
			try
			{
				if(disposing)
				{	
					if(_gxOffScreen != null) _gxOffScreen.Dispose();
					if(_bmpOffscreen != null) _bmpOffscreen.Dispose();
					_solidBrush.Dispose();
					_pen.Dispose();
				}
				base.Dispose(disposing);
			}
			catch (System.Exception ex)
			{
				ExceptionHandler.GenerateException(this, "Dispose", ex);
			}
		}
		#endregion " ctor/dtor "

		#region " Methods "
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor
		/// </summary>
		private void InitializeComponent()
		{
			try
			{
				// BaseFrm
				this.BackColor = System.Drawing.Color.White;
				this.ClientSize = new System.Drawing.Size(0, 0);
				this.Enabled = false;
				this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
				this.ControlBox = false;
				this.Location = new System.Drawing.Point(0, 0);
				this.Text = "Menu";

			}
			catch(System.Exception ex)
			{
				ExceptionHandler.GenerateException(this, "InitializeComponent", ex);
			}
		}
		/// <summary>
		/// Show the menu or the select file dialog.
		/// </summary>
		public new void Show()
		{
			try
			{
				// Everything in this block is skipped on Windows CE; there only the base Show, the
				// focus and the topmost placement below run.
				if ( Environment.OSVersion.Platform != PlatformID.WinCE )
				{
					// Is the parent a statusbar...
					if ( _caller.TopLevelControl.ToString() == "DRAVEVIO.Robotics.Tps.Controls.StatusBarForm, Text: TafFormBase")
					{
						// _specialCase makes OnDeactivate use the delayed timer check, and
						// _parentHandle records the window that is active after the status bar
						// form has been focused.
						_specialCase = true;
						((Form)_caller.TopLevelControl).Show();
						((Form)_caller.TopLevelControl).Focus();
						_parentHandle = AdaptGetActiveWindow();
					}
									
					// If BaseFrm has a ShowInTaskbar property (app in W2K) ...
					System.Reflection.PropertyInfo pi = this.GetType().GetProperty("ShowInTaskbar");
					// The property is looked up by reflection and set only if the runtime form
					// type exposes it; otherwise this step is skipped.
					if( pi != null )
					{
						pi.SetValue(this, false, null );
					}
				}

				base.Show();
				
				this.Focus();
				// The handle is read right after Focus, so it is taken to be this form's window.
				uint baseFrmActiveWindow = AdaptGetActiveWindow();
				// -1 is HWND_TOPMOST, and the flags 0x0002 | 0x0001 are SWP_NOMOVE | SWP_NOSIZE,
				// so the four zero position and size arguments are ignored.
				int showPos = -1; // HWND_TOPMOST
				AdaptSetWindowPos( baseFrmActiveWindow,
					(uint)showPos,
					0,
					0,
					0,
					0,
					0x0002 | 0x0001 );
				// The form is created disabled and is enabled only after it has been shown and
				// placed topmost; if an earlier step throws, it stays disabled.
				this.Enabled = true;
			}
			catch(System.Exception ex)
			{
				ExceptionHandler.GenerateException(this, "Show", ex);
			}
		}
		/// <summary>
		/// A timer control event handler for simulating OnDeactivated in case we need to use this on special cases.
		/// </summary>
		private void Timer_Tick(object sender, System.EventArgs e)
		{
			// Each timer is one-shot: it is stopped and disposed in its first tick, and every
			// special-case deactivation creates a new one.
			Timer timer = (Timer)sender;
			timer.Enabled = false;
			timer.Dispose();
			uint currentActiveWindow = AdaptGetActiveWindow();
			// If the active window is no longer the recorded parent, the status bar form's
			// non-public OnDeactivate is invoked by reflection; if no such method is found,
			// nothing happens.
			if( currentActiveWindow != _parentHandle )
			{
				System.Reflection.MethodInfo mi = _caller.TopLevelControl.GetType().GetMethod("OnDeactivate", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance );
				if ( mi != null )
				{
					mi.Invoke( _caller.TopLevelControl, new object[] { System.EventArgs.Empty } );
				}
			}
		}

		/// <summary>
		/// Used to recreate the image that is beeing drawn on in the OnPaint method
		/// </summary>
		/// <param name="g"></param>
		protected virtual void RecreateImage(Graphics g)
		{
		}
		#endregion " Methods "

		#region " Eventhandlers "
		/// <summary>
		/// Intentionally left empty (to avoid flickering).
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs e)
		{
		}

		/// <summary>
		/// Paint the menu.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			try
			{
				// Bounds follow CalcMenuRect on every paint, and changing them can change
				// ClientSize, so the bitmap check must come after this.
				Rectangle menuRect = CalcMenuRect(e.Graphics);
							
				// redefine the Form Bounds if these differ from calculated Menu Rectangle
				if ( ! this.Bounds.Equals( menuRect ))
				{
					this.Bounds = new Rectangle( menuRect.X, menuRect.Y, menuRect.Width, menuRect.Height );
				} //if ( ! ... )

				// The bitmap and its Graphics are replaced together when the size changes, and the
				// old ones are disposed first. A zero width or height makes the Bitmap constructor
				// throw, which goes to HandleException.
				if (_bmpOffscreen == null || _bmpOffscreen.Size != ClientSize)
				{
					if(_bmpOffscreen != null) _bmpOffscreen.Dispose();
					_bmpOffscreen = new Bitmap(ClientSize.Width, ClientSize.Height);

					if(_gxOffScreen != null ) _gxOffScreen.Dispose();
					_gxOffScreen = Graphics.FromImage(_bmpOffscreen);
				}
				// The screen Graphics is passed here, not _gxOffScreen.
				RecreateImage(e.Graphics);				
			}
			catch ( System.Exception ex )
			{
				ExceptionHandler.HandleException( this, "OnPaint", ex );
			}
		
		}

		/// <summary>
		/// Close the form when it looses focus.
		/// </summary>
		protected override void OnDeactivate(System.EventArgs e)
		{
			// In the status bar case the check runs 50 ms later through Timer_Tick, and
			// base.OnDeactivate is not called, so this form's Deactivate event is not raised.
			if ( Environment.OSVersion.Platform != PlatformID.WinCE && _specialCase )
			{
				System.Windows.Forms.Timer t = new Timer();
				t.Tick += new System.EventHandler(this.Timer_Tick);
				t.Interval = 50;
				t.Enabled = true;
			}
			else
			{
				base.OnDeactivate(e);
			}
		}
		#endregion "Eventhandlers "
		#region " Abstract methods "
		/// <summary>
		/// Calculate the rectangle containing the number of necessary buttons.
		/// </summary>
		/// <returns>The rectangle.</returns>
		protected abstract Rectangle CalcMenuRect( Graphics g );
		#endregion " Abstract methods "
	} //class BaseFrm
}
