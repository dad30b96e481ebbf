/*
 * Holds one cell of a list view row: its text, colour and image index, plus a back-reference to
 * the owning ListViewItem that the sub-item collection sets and clears. Changes to text and colour
 * repaint the owner's list view when one can be reached through that reference.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace DRAVEVIO.Robotics.Tps.Windows.Forms
{
	/// <summary>
	/// Summary description for ListViewSubItem.
	/// </summary>
	public class ListViewSubItem : System.ComponentModel.Component
	{
		private string _text;
		private Color _foreColor;
		/// <summary>
		/// Starts true and is cleared by any ForeColor assignment, even one that repeats the
		/// current colour, so an explicit Black still counts as set.
		/// </summary>
		internal bool _defaultColor;
		private int _imageIndex;

		internal ListViewItem _listViewItem;

		public string Text
		{
			get
			{ 
				return _text; 
			}
			set 
			{
				try
				{
					// Repaints only on a real change and only when the item is attached to a list
					// view; a detached sub-item just stores the text.
					if (_text != value)
					{
						_text = value;
						if (_listViewItem != null && _listViewItem.ListView != null)
							_listViewItem.ListView.Invalidate();
					}
				}
				catch (Exception exc)
				{
					ExceptionHandler.GenerateException(this, "set Text", exc);
				}
			}
		}

		public Color ForeColor
		{ 
			get
			{ 
				return _foreColor;
			}
			set
			{
				try
				{
					if (_foreColor != value)
					{
						_foreColor = value;
						if (_listViewItem != null && _listViewItem.ListView != null)
							_listViewItem.ListView.Invalidate();
					}
					_defaultColor = false;
				}
				catch (Exception exc)
				{
					ExceptionHandler.GenerateException(this, "set ForeColor", exc);
				}
			}
		}

		public int ImageIndex 
		{
			get
			{
				return _imageIndex;
			}
			set
			{
				_imageIndex = value;
			}
		}
		
		/// <summary>
		/// Every sub-item in a list view shares the view's SubItemsImageList; null when detached.
		/// </summary>
		public System.Windows.Forms.ImageList ImageList
		{
			get
			{
				if(_listViewItem != null && _listViewItem.ListView != null)
					return _listViewItem.ListView.SubItemsImageList;
				return null;
			}
		}

		public ListViewSubItem()
		{
			_foreColor = Color.Black;
			_defaultColor = true;
			_text = String.Empty;
			_imageIndex = -1;
		}
	}
}
