/*
 * Gives on-screen keypad code one set of editing operations (caret movement, typing, backspace,
 * selection and focus) that works on either the standard Windows Forms text box or this library's
 * own TextBox, held as a plain Control. Every member tests the held control against the two types
 * and casts to the matching one. With no control, or one of another type, getters return 0 and the
 * other members do nothing. The TextBox setter is the only place that rejects other types, and
 * Delete builds on SendChar to remove a selection.
 */
using System;
using System.Text;
using System.Windows.Forms;

namespace DRAVEVIO.Robotics.Tps.Windows.Forms
{
	/// <summary>
	/// Wrapper for TextBox. Both DRAVEVIO.Robotics.Tps.Windows.Forms.TextBox and
	/// System.Windows.Forms.TextBox inherit from the Control class.  This wrapper
	/// will store controls as Control and allow support for both types.
	/// </summary>
	public class TextBoxWrapper
	{
		/// <summary>
		/// Either of the two text box types, or null, which the constructor sets; being internal,
		/// code in the same assembly can set it without the checks in the TextBox setter.
		/// </summary>
		internal Control _textBox;

		#region Properties

		/// <summary>
		/// Control - the wrapped TextBox, either of the two supported types
		/// </summary>
		public Control TextBox
		{
			get
			{
				return _textBox;
			}
			set
			{
				// Assigning the same control again does nothing, so its selection is not reset.
				if ( _textBox != value )
				{
					// The field is set before the type test, so a value of any other type, null
					// included, stays stored when the exception below is thrown.
					_textBox = value;
					// A selection start or length of -1 is replaced by 0, so the editing methods
					// start from caret position 0 and an empty selection.
					if ( _textBox is System.Windows.Forms.TextBox )
					{
						// If we just got a control with these properties defaulted, go with better values
						if ( ( 	( (System.Windows.Forms.TextBox)_textBox ).SelectionStart == -1 ) )
							( (System.Windows.Forms.TextBox)_textBox ).SelectionStart = 0;
                        if (((System.Windows.Forms.TextBox)_textBox).SelectionLength == -1)
							( (System.Windows.Forms.TextBox)_textBox ).SelectionLength = 0;
					}
					else if ( _textBox is DRAVEVIO.Robotics.Tps.Windows.Forms.TextBox )
					{
						// If we just got a control with these properties defaulted, go with better values
						if ( ( 	( (DRAVEVIO.Robotics.Tps.Windows.Forms.TextBox)_textBox ).SelectionStart == -1 ) )
							( (DRAVEVIO.Robotics.Tps.Windows.Forms.TextBox)_textBox ).SelectionStart = 0;
                        if (((DRAVEVIO.Robotics.Tps.Windows.Forms.TextBox)_textBox).SelectionLength == -1)
							( (DRAVEVIO.Robotics.Tps.Windows.Forms.TextBox)_textBox ).SelectionLength = 0;
					}
					else
						throw new Exception("Not a valid TextBox!");
				}
			}
		}

		/// <summary>
		/// SelectionStart - gets or set after copy
		/// </summary>
		public int SelectionStart
		{
			get
			{
				if ( _textBox is System.Windows.Forms.TextBox )
				{
					System.Windows.Forms.TextBox textBox = (System.Windows.Forms.TextBox)_textBox;
					return textBox.SelectionStart;
				}
				else if ( _textBox is DRAVEVIO.Robotics.Tps.Windows.Forms.TextBox )
				{
					DRAVEVIO.Robotics.Tps.Windows.Forms.TextBox textBox = (DRAVEVIO.Robotics.Tps.Windows.Forms.TextBox)_textBox;
					return textBox.SelectionStart;
				}
				// No control, or one of another type set through the internal field, reads as 0.
				return 0;
			}
			set
			{
				// Ignored when no supported control is held.
				if ( _textBox is System.Windows.Forms.TextBox )
				{
					System.Windows.Forms.TextBox textBox = (System.Windows.Forms.TextBox)_textBox;
					textBox.SelectionStart = value;
				}
				else if ( _textBox is DRAVEVIO.Robotics.Tps.Windows.Forms.TextBox )
				{
					DRAVEVIO.Robotics.Tps.Windows.Forms.TextBox textBox = (DRAVEVIO.Robotics.Tps.Windows.Forms.TextBox)_textBox;
					textBox.SelectionStart = value;
				}
			}
		}

		/// <summary>
		/// SelectionLength - gets or set after copy
		/// </summary>
		public int SelectionLength
		{
			get
			{
				if ( _textBox is System.Windows.Forms.TextBox )
				{
					System.Windows.Forms.TextBox textBox = (System.Windows.Forms.TextBox)_textBox;
					return textBox.SelectionLength;
				}
				else if ( _textBox is DRAVEVIO.Robotics.Tps.Windows.Forms.TextBox )
				{
					DRAVEVIO.Robotics.Tps.Windows.Forms.TextBox textBox = (DRAVEVIO.Robotics.Tps.Windows.Forms.TextBox)_textBox;
					return textBox.SelectionLength;
				}
				return 0;
			}
			set
			{
				if ( _textBox is System.Windows.Forms.TextBox )
				{
					System.Windows.Forms.TextBox textBox = (System.Windows.Forms.TextBox)_textBox;
					textBox.SelectionLength = value;
				}
				else if ( _textBox is DRAVEVIO.Robotics.Tps.Windows.Forms.TextBox )
				{
					DRAVEVIO.Robotics.Tps.Windows.Forms.TextBox textBox = (DRAVEVIO.Robotics.Tps.Windows.Forms.TextBox)_textBox;
					textBox.SelectionLength = value;
				}
			}
		}

		/// <summary>
		/// TextLength - Way to count length of data in TextBox
		/// </summary>
		public int TextLength
		{
			// Both read-only lengths give 0 when no supported control is held, so 0 can mean
			// either an empty box or no box.
			get
			{
				if ( _textBox is System.Windows.Forms.TextBox )
				{
					System.Windows.Forms.TextBox textBox = (System.Windows.Forms.TextBox)_textBox;
					return textBox.TextLength;
				}
				else if ( _textBox is DRAVEVIO.Robotics.Tps.Windows.Forms.TextBox )
				{
					DRAVEVIO.Robotics.Tps.Windows.Forms.TextBox textBox = (DRAVEVIO.Robotics.Tps.Windows.Forms.TextBox)_textBox;
					return textBox.TextLength;
				}
				return 0;
			}
		}
		/// <summary>
		/// MaxLength - Max length from the TextBox
		/// </summary>
		public int MaxLength
		{
			get
			{
				if ( _textBox is System.Windows.Forms.TextBox )
				{
					System.Windows.Forms.TextBox textBox = (System.Windows.Forms.TextBox)_textBox;
					return textBox.MaxLength;
				}
				else if ( _textBox is DRAVEVIO.Robotics.Tps.Windows.Forms.TextBox )
				{
					DRAVEVIO.Robotics.Tps.Windows.Forms.TextBox textBox = (DRAVEVIO.Robotics.Tps.Windows.Forms.TextBox)_textBox;
					return textBox.MaxLength;
				}
				return 0;
			}
		}
		#endregion

		#region Constructors

		/// <summary>
		/// Constructor - Defaults _textBox to no TextBox
		/// </summary>
		public TextBoxWrapper()
		{
			_textBox = null;
		}

		#endregion

		#region Implementation

		/// <summary>
		/// MoveCaret - Move the cursor in the direction provided.
		/// </summary>
		/// <param name="bForward">true = forward</param>
		public void MoveCaret( bool bForward )
		{
			if ( _textBox is System.Windows.Forms.TextBox )
			{
				System.Windows.Forms.TextBox textBox = (System.Windows.Forms.TextBox)_textBox;

				textBox.Focus();
				// Forward: with no selection the caret moves one place right; with a selection the
				// caret collapses to the selection's end, so start 2 and length 3 leave it at 5.
				if( bForward )
				{
					// The length is read before it is cleared, because clearing the selection
					// keeps SelectionStart but loses the length.
					int length = textBox.SelectionLength;
					textBox.SelectionLength = 0;

					if( length == 0 )
						textBox.SelectionStart += length + 1;
					else
						textBox.SelectionStart += length;
				}
				else
				{
					int start = textBox.SelectionStart;
					int length = textBox.SelectionLength;
					textBox.SelectionLength = 0;

					// Backward: at position 0, or when text was selected, the selection is only
					// cleared and the caret stays at the selection start; otherwise the caret
					// moves one place left.
					if( start == 0 )
						return;
					else if( length != 0 )
						return;

					textBox.SelectionStart = start - 1;
				}
			}
			else if ( _textBox is DRAVEVIO.Robotics.Tps.Windows.Forms.TextBox )
			{
				// Same steps as the branch above, for the library's own TextBox.
				DRAVEVIO.Robotics.Tps.Windows.Forms.TextBox textBox = (DRAVEVIO.Robotics.Tps.Windows.Forms.TextBox)_textBox;

				textBox.Focus();
				if( bForward )
				{
					int length = textBox.SelectionLength;
					textBox.SelectionLength = 0;

					if( length == 0 )
						textBox.SelectionStart += length + 1;
					else
						textBox.SelectionStart += length;
				}
				else
				{
					int start = textBox.SelectionStart;
					int length = textBox.SelectionLength;
					textBox.SelectionLength = 0;

					if( start == 0 )
						return;
					else if( length != 0 )
						return;

					textBox.SelectionStart = start - 1;
				}
			}
		}

		/// <summary>
		/// Replaces the current selection with c, or inserts c at the caret when nothing is
		/// selected, then puts the caret at the old start plus one. Example: "abcdef" with start 2,
		/// length 2 and c = "x" becomes "abxef" with the caret at 3.
		/// </summary>
		public void SendChar( string c )
		{
			if ( _textBox is System.Windows.Forms.TextBox )
			{
				System.Windows.Forms.TextBox textBox = (System.Windows.Forms.TextBox)_textBox;

				textBox.Focus();
				int start = textBox.SelectionStart;

                string begin, stop;

				begin = textBox.Text.Substring( 0, textBox.SelectionStart );
				// When the selection runs to the end of the text, the tail is empty: start 4 and
				// length 2 in "abcdef" give 7 > 6, so stop is empty.
				if( textBox.SelectionLength == 0 ||
					textBox.SelectionStart + textBox.SelectionLength + 1 <= textBox.Text.Length )
					stop = textBox.Text.Substring( textBox.SelectionStart + textBox.SelectionLength );
				else
					stop = string.Empty;

				StringBuilder newText = new StringBuilder();
				newText.Append( begin );
				newText.Append( c );
				newText.Append( stop );
				textBox.Text =newText.ToString();
				// The caret moves one place past start whatever the length of c, so a caller
				// passing another length must reposition it, as Delete does.
				textBox.SelectionStart = start + 1;
			}
			else if ( _textBox is DRAVEVIO.Robotics.Tps.Windows.Forms.TextBox )
			{
				DRAVEVIO.Robotics.Tps.Windows.Forms.TextBox textBox = (DRAVEVIO.Robotics.Tps.Windows.Forms.TextBox)_textBox;

				textBox.Focus();
				int start = textBox.SelectionStart;

				string begin, stop;

				begin = textBox.Text.Substring( 0, textBox.SelectionStart );
				if( textBox.SelectionLength == 0 ||
					textBox.SelectionStart + textBox.SelectionLength + 1 <= textBox.Text.Length )
					stop = textBox.Text.Substring( textBox.SelectionStart + textBox.SelectionLength );
				else
					stop = string.Empty;

				StringBuilder newText = new StringBuilder();
				newText.Append( begin );
				newText.Append( c );
				newText.Append( stop );
				textBox.Text =newText.ToString();
				textBox.SelectionStart = start + 1;
				// This branch also clears the selection length after replacing the text; the
				// standard branch does not set it.
				textBox.SelectionLength = 0;
			}
		}

		/// <summary>
		/// Acts as backspace: a selection is removed, otherwise the character before the caret is
		/// removed. At position 0 with no selection nothing changes, and nothing happens when no
		/// supported control is held.
		/// </summary>
		public void Delete()
		{
			if ( _textBox is System.Windows.Forms.TextBox )
			{
				System.Windows.Forms.TextBox textBox = (System.Windows.Forms.TextBox)_textBox;

				int start = textBox.SelectionStart;

				if( textBox.SelectionLength != 0 )
				{
					// SendChar("") cuts the selection but leaves the caret at start + 1, so the
					// next line puts it back at the selection start. Example: "abcdef" with start
					// 1 and length 3 becomes "aef" with the caret at 1.
					SendChar( "" );
					textBox.SelectionStart = start;
				}
				else if( textBox.SelectionStart != 0 )
				{
					// Example: "abc" with the caret at 2 becomes "ac" with the caret at 1.
					StringBuilder text = new StringBuilder();
					text.Append( textBox.Text.Substring( 0, textBox.SelectionStart - 1 ) );
					text.Append( textBox.Text.Substring( textBox.SelectionStart ) );
					textBox.Text = text.ToString();
					textBox.SelectionStart = start - 1;
				}
			}
			else if ( _textBox is DRAVEVIO.Robotics.Tps.Windows.Forms.TextBox )
			{
				DRAVEVIO.Robotics.Tps.Windows.Forms.TextBox textBox = (DRAVEVIO.Robotics.Tps.Windows.Forms.TextBox)_textBox;

				int start = textBox.SelectionStart;

				if( textBox.SelectionLength != 0 )
				{
					SendChar( "" );
					textBox.SelectionStart = start;
					textBox.SelectionLength = 0;
				}
				else if( textBox.SelectionStart != 0 )
				{
					StringBuilder text = new StringBuilder();
					text.Append( textBox.Text.Substring( 0, textBox.SelectionStart - 1 ) );
					text.Append( textBox.Text.Substring( textBox.SelectionStart ) );
					textBox.Text = text.ToString();
					textBox.SelectionStart = start - 1;
				}
			}
		}

		/// <summary>
		/// Forwards to the control's own SelectAll; has no effect without a supported control.
		/// </summary>
		public void SelectAll()
		{
			if ( _textBox is System.Windows.Forms.TextBox )
			{
				System.Windows.Forms.TextBox textBox = (System.Windows.Forms.TextBox)_textBox;

				textBox.SelectAll();
			}
			else if ( _textBox is DRAVEVIO.Robotics.Tps.Windows.Forms.TextBox )
			{
				DRAVEVIO.Robotics.Tps.Windows.Forms.TextBox textBox = (DRAVEVIO.Robotics.Tps.Windows.Forms.TextBox)_textBox;

				textBox.SelectAll();
			}
		}

		/// <summary>
		/// Passes start and length through unchanged, so any range checking is left to the control
		/// itself.
		/// </summary>
		public void Select( int start, int length )
		{
			if ( _textBox is System.Windows.Forms.TextBox )
			{
				System.Windows.Forms.TextBox textBox = (System.Windows.Forms.TextBox)_textBox;

				textBox.Select( start, length );
			}
			else if ( _textBox is DRAVEVIO.Robotics.Tps.Windows.Forms.TextBox )
			{
				DRAVEVIO.Robotics.Tps.Windows.Forms.TextBox textBox = (DRAVEVIO.Robotics.Tps.Windows.Forms.TextBox)_textBox;

				textBox.Select( start, length );
			}
		}

		public void Focus()
		{
			if ( _textBox is System.Windows.Forms.TextBox )
			{
				System.Windows.Forms.TextBox textBox = (System.Windows.Forms.TextBox)_textBox;

				textBox.Focus();
			}
			else if ( _textBox is DRAVEVIO.Robotics.Tps.Windows.Forms.TextBox )
			{
				DRAVEVIO.Robotics.Tps.Windows.Forms.TextBox textBox = (DRAVEVIO.Robotics.Tps.Windows.Forms.TextBox)_textBox;

				textBox.Focus();
			}
		}

		#endregion
	}
}
