using System;
using System.Drawing;

namespace DRAVEVIO.Robotics.Tps.Windows.Forms
{
	/// <summary>
	/// Represents a button on the TapPop form
	/// </summary>
	internal class PadButton
	{
		internal Font _font;		
		/// <summary>The text on the button</summary>
		internal string _text;
		/// <summary>The button as a rectangle on the screen</summary>		
		internal Rectangle Bounds;
		/// <summary>The button start for the text,X corrd</summary>
		internal float Text_X;
		/// <summary>The button start for the text,Y corrd</summary>
		internal float Text_Y;
		/// <summary>Bitmap behind the button</summary>
		internal Image BackgroundImage;
		/// <summary>Bool whether button is checked</summary>
		internal bool Checked;
	
		/// <summary>
		/// Represents a button on the TapPop UI. This button is also used by the TPSFindDlg, thats
		/// why the Font property is public.
		/// </summary>

		public Font Font
		{
			get
			{
				return _font;
			}
			set
			{
				// A value of -1 in Text_X and Text_Y marks the text start as unset. Changing the
				// font or the text resets both, so an old position is not reused.
				Text_X = -1 ; Text_Y = -1 ;		
				_font = value;
			}
		}

		public string Text
		{
			get
			{
				return _text;
			}
			set
			{
				Text_X = -1 ; Text_Y = -1 ;		
				_text = value;
			}
		}

		public PadButton()
		{
			// The default is a 10 x 10 button at the origin with empty text and TpsFont.Font12.
			Bounds = new Rectangle(0,0,10,10);
			Text = String.Empty;
			Font = TpsFont.Font12;
			Text_X = -1 ; 
			Text_Y = -1 ;	
			BackgroundImage = null;
		}
	}
}
