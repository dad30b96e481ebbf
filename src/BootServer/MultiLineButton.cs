using System;
using System.Runtime.InteropServices;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace DRAVEVIO.Robotics.BootServer
{
	/// <summary>
	/// A button whose text can wrap over several lines.
	/// </summary>
	public class MultiLineButton : System.Windows.Forms.Button
	{
		#region DLLImports
		/// <summary>
		/// BS_MULTILINE is the button style bit for wrapping captions, and GWL_STYLE is the index
		/// of the window style for GetWindowLong and SetWindowLong.
		/// </summary>
		const int BS_MULTILINE = 0x2000;
		const int GWL_STYLE    = -16;
		
		[DllImport("coredll",EntryPoint="GetWindowLong")]
		private static extern int GetWindowLong(IntPtr hWnd, int nIndex);
		[DllImport("coredll",EntryPoint="SetWindowLong")]
		private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);
		#endregion

		#region " Member Variables "
		private bool _isMultiLine;
		private System.ComponentModel.IContainer components;
		#endregion

		#region " Properties "
		public bool MultiLine
		{
			get
			{
				return _isMultiLine;
			}
			set
			{
				if(value)
				{
					_isMultiLine = true;
					MakeButtonMultiline(this);
				}
				else if(_isMultiLine)
				{
					// Only a button made multiline has the style bit to clear.
					_isMultiLine = false;
					SetWindowLong(Handle, GWL_STYLE, GetWindowLong(Handle, GWL_STYLE) & ~BS_MULTILINE);
				}
			}
		}
		#endregion

		#region " Constructor / Destructor "
		public MultiLineButton()
		{
			InitializeComponent();
		}
		protected override void Dispose( bool disposing )
		{
			try
			{
				if( disposing )
				{
					Common.Dispose(components);
				}
			}
			catch (System.Exception ex)
			{
				Dcl.ExceptionHelp.HandleException(this, "Dispose", ex);
			}
			base.Dispose(disposing);
		}
		#endregion

		#region " Private Methods "
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.SuspendLayout();
			this.BackColor = System.Drawing.Color.WhiteSmoke;
			this.ResumeLayout(false);
		}
		/// <summary>
		/// Sets the multiline style in a button
		/// </summary>
		/// <param name="b">The button for which the multiline style has to be set.</param>
		private static void MakeButtonMultiline(System.Windows.Forms.Button b)
		{
			// Reading Handle creates the native window if it does not exist yet. The style is
			// read, then written back with the flag OR-ed in, so the other style bits are kept.
			IntPtr hWnd = b.Handle;
			int nStyle = GetWindowLong(hWnd, GWL_STYLE);
			SetWindowLong(hWnd,GWL_STYLE, nStyle | BS_MULTILINE);
		}
		#endregion
	}
}
