/*
 * Holds one column's text, width, alignment and optional comparer for the custom ListView. When
 * the column is attached through _listView, each property setter repaints that list view, but only
 * when the value actually changes. Sort combines the column's position in the list view, its
 * comparer and the list view's current sort order into a ColumnHeaderComparer and installs it as
 * the list view's item sorter.
 */
using System;
using System.Windows.Forms;
using System.Collections;
using System.ComponentModel;

namespace DRAVEVIO.Robotics.Tps.Windows.Forms
{
	/// <summary>
	/// Represents a column in a <see cref="ListView"/>.
	/// </summary>
	public class ColumnHeader : Component, ICloneable
	{
		private string _text	= "ColumnHeader";
		private int _width;
		/// <summary>
		/// Stays null until a list view takes the column; while null, setters store values without
		/// repainting anything.
		/// </summary>
		internal ListView _listView;		// so we can invalidate when properties change
		private HorizontalAlignment _align;
		private bool _pressed;
		private System.Collections.IComparer _headerSorter;

		/// <include file='doc\ColumnHeader.uex' path='docs/doc[@for="ColumnHeader.Width"]/*' />
		public int Width 
		{
			get { return _width; }

			set
			{
				// Assigning the same width again skips the repaint.
				if (value != _width)
				{
					_width = value;
					if (_listView != null)
					{
						_listView.Invalidate();
					}
				}
			}
		}
		/// <include file='doc\ColumnHeader.uex' path='docs/doc[@for="ColumnHeader.Text"]/*' />
		public string Text
		{
			get { return _text; }
			set
			{
				if(value != _text)
				{
					_text = value;
					if(_listView != null)
					{
						_listView.Invalidate();
					}
				}
			}
		}
		/// <include file='doc\ColumnHeader.uex' path='docs/doc[@for="ColumnHeader.TextAlign"]/*' />
		public HorizontalAlignment TextAlign
		{
			get { return _align; }
			set
			{
				if (value != _align)
				{
					_align = value;
					if (_listView != null)
					{
						_listView.Invalidate();
					}
				}
			}
		}
		/// <include file='doc\ColumnHeader.uex' path='docs/doc[@for="ColumnHeader.HeaderSorter"]/*' />
		public System.Collections.IComparer HeaderSorter
		{
			get { return _headerSorter; }
			set
			{
				if (value != _headerSorter)
				{
					_headerSorter = value;
					if (_listView != null)
					{
						_listView.Invalidate();
					}
				}
			}
		}
		/// <include file='doc\ColumnHeader.uex' path='docs/doc[@for="ColumnHeader.Pressed"]/*' />
		/// <devdoc>
		///     whether this is currently pressed down by the mouse.
		/// </devdoc>
		internal bool Pressed
		{
			get
			{
				return _pressed;
			}
			set
			{
				_pressed = value;
			}
		}

		internal SortOrder Sorting
		{			
			get
			{
				// With no owning list view, reading Sorting throws here. The exception is passed
				// to the handler, and if that handler returns, SortOrder.None is the fallback.
				try
				{
					return _listView.Sorting;
				}
				catch ( System.Exception ex )
				{
					ExceptionHandler.GenerateException(this, "Sorting", ex);
				}
				return SortOrder.None;
			}
		}

		/// <include file='doc\ColumnHeader.uex' path='docs/doc[@for="ColumnHeader.ColumnHeader"]/*' />
		public ColumnHeader()
		{
			_width = 100;
			_listView	= null;
			_align		= HorizontalAlignment.Left;
			_headerSorter = null;
		}
		/// <include file='doc\ColumnHeader.uex' path='docs/doc[@for="ColumnHeader.ColumnHeader1"]/*' />
		public ColumnHeader(string text) : this()
		{
			_text = text;
		}
		/// <include file='doc\ColumnHeader.uex' path='docs/doc[@for="ColumnHeader.Clone"]/*' />
		public virtual object Clone()
		{
			// Only alignment, text and width are copied. The copy has no owning list view and no
			// comparer, so its setters repaint nothing until it is attached.
			ColumnHeader h = new ColumnHeader();
			h._align		= _align;
			h._text			= _text;
			h._width		= _width;
			return h;
		}

		internal void Sort()
		{
			try
			{
				// Does nothing unless the column is both attached and given a comparer.
				if ( _listView != null && _headerSorter != null)
				{
					// The column index comes from the owning list's Columns, so the column must
					// already be in that collection. The direction is read from the list view's
					// Sorting at this moment.
					System.Collections.IComparer comparer = new ColumnHeaderComparer(_listView.Columns.IndexOf(this), _headerSorter, _listView.Sorting);
					_listView.ListViewItemSorter = comparer;
				}
			}
			catch ( System.Exception ex )
			{
				ExceptionHandler.GenerateException(this, "Sort", ex);
			}
		}
	}
}
