using System;
using System.ComponentModel;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics;
using DRAVEVIO.Robotics.Tps;

namespace DRAVEVIO.Robotics.Tps.Windows.Forms
{
	/// <summary>
	///   A Windows-style list control.
	/// </summary>
	public class ListView : DRAVEVIO.Robotics.Tps.Windows.Forms.TpsControl, INotifyPropertyChanged
	{
		private XResourceManager _tpsRM;

		#region Data members
		private ListViewItemCollection _items;
		private ColumnHeaderCollection _columnHeaders;
		private View _view;
		private Image _imgWaterMarkScrollUp;
		private Image _imgWaterMarkScrollDown;
		private Image _imgWaterMarkPageUp;
		private Image _imgWaterMarkPageDown;
		private Image _imgWaterMarkZoomIn;
		private Image _imgWaterMarkZoomOut;
		private Image _imgCheckBoxChecked;
		private Image _imgCheckBoxUnChecked;
		private Image _imgLVHLeft;
		private Image _imgLVHMid;
		private Image _imgLVHRight;
		private Image _imgLVHSortUp;
		private Image _imgLVHSortDown;
		private Image _imgLVHLeftPressed;
		private Image _imgLVHMidPressed;
		private Image _imgLVHRightPressed;
		private Image _imgLVHSortUpPressed;
		private Image _imgLVHSortDownPressed;
		private bool _scrollable = true;
		private ImageList _smallImageList;
		private ImageList _largeImageList;
		private ImageList _subItemsImageList;
		private ImageAttributes _imageAttribute;
		private ImageAttributes _imageAttributeTransparent;
		private ScrollButtonState _scrollBarState;
		private Color _colorBorder;
		private Color _colorDisabled;
		private Color _colorText;
		private Color _colorColumnHeader;
		private Color _colorInfo;
		private SolidBrush _solidBrush;
		private Pen _pen;
		private Font _fontColumnHeader;
		private Rectangle _destRectScrollUp;
		private Rectangle _destRectScrollDown;
		private Rectangle _destRectPageUp;
		private Rectangle _destRectPageDown;
		private Rectangle _destRectZoomIn;
		private Rectangle _destRectZoomOut;
		private Rectangle _tapAndHoldRect;
		private Point _tapAndHoldPoint;
		private ScrollImageSize _waterMarkSize = ScrollImageSize.Large;
		private int _selectionWidth;
		private int _paddingTop;
		private int _paddingLeft;
		private int _imageSpace;
		private int _borderSize;
		private int _columnSpace;
		private int _rowHeight;
		private int _itemHeight;
		private int _colHeaderHeight;
		private int _selectedIndex;
		private int _zoomStep;
		private int _previousSelectedIndex;
		private int _currentScrollIndex;
		private int _nofItemsInPage;
		private int _tapAndHoldCounter;
		private int _paddingNumberItems;
		private int _nFontStep = 2;
		private bool _showNofItems;
		private bool _selectionEnabledOverScrollButtons;
		private bool _mouseUpEnabled;
		private bool _columnMouseUpEnabled;
		private bool _suspendLayOut;
		private bool _sorting;
		private bool _alwaysShowLatestAddedItem;
		private bool _showSelection;
		private bool _tapAndHoldActivated;
		private bool _menuFormClosing;
		private bool _multiSelect;
		private bool _checkBoxes;
		private bool _zoomable;

		private Timer _timer;
		private string _listCounter = string.Empty;
		private string _listCounterFrm;

		private IComparer _listViewItemSorter;
		private SortOrder _sortOrder;
		private ColumnHeader _sortColumn;
		private bool _contextMenuOpen;

		#region ListViewHeader support
		[DllImport("coredll.dll", EntryPoint = "StretchBlt")]
		static extern bool StretchBltCE(IntPtr hdcDest, int nXOriginDest, int nYOriginDest, int nWidthDest, int nHeightDest, IntPtr hdcSrc, int nXOriginSrc, int nYOriginSrc, int nWidthSrc, int nHeightSrc, uint dwRop);
		[DllImport("gdi32.dll", EntryPoint = "StretchBlt")]
		static extern bool StretchBlt(IntPtr hdcDest, int nXOriginDest, int nYOriginDest, int nWidthDest, int nHeightDest, IntPtr hdcSrc, int nXOriginSrc, int nYOriginSrc, int nWidthSrc, int nHeightSrc, uint dwRop);
		[DllImport("gdi32.dll", SetLastError=true)]
		static extern IntPtr CreateCompatibleDC(IntPtr hdc);
		[DllImport("gdi32.dll", SetLastError=true)]
		static extern bool DeleteDC(IntPtr hdc);
		[DllImport("gdi32.dll", SetLastError=true)]
		static extern IntPtr SelectObject(IntPtr hdc, IntPtr hgdiobj);
		[DllImport("gdi32.dll", SetLastError=true)]
		static extern bool DeleteObject(IntPtr hObject);
		private const int ZOOM_MAXSTEPS = 3;
		private const uint SRCCOPY = 0x00CC0020;

		// Render constants
		private ColumnHeaderStyle _columnHeaderStyle;
		#endregion
		#endregion

		#region SpS Specific

		// Width of list view region.
		private int _listviewLocationWidth;

		#endregion


		#region ListView events
		/// <summary>
		/// Occurs when an item has been activated.
		/// </summary>
		public event EventHandler ItemActivate;

		/// <summary>
		///  Occurs when the listview current scroll index has changed.
		/// </summary>
		public event EventHandler ScopeChange;

		/// <summary>
		/// Occurs when the user taps and holds over the list.
		/// </summary>
		public event EventHandler TapAndHold;

		/// <summary>
		/// Occurs when the listview selected index has been changed.
		/// </summary>
		public event EventHandler SelectedIndexChanged;

		/// <summary>
		/// Occurs when the checkbox is checked for an item.
		/// </summary>
		public event ItemCheckEventHandler ItemCheck;

		/// <summary>
		/// Occurs when a column is clicked.
		/// </summary>
		public event ColumnClickEventHandler ColumnClick;
		#endregion

		#region Properties

		/// <summary>
		/// Indicates whether text is truncated or not.
		/// </summary>
		private bool _isTruncated = false;

		/// <summary>
		/// Gets the collection of items in the ListView control.
		/// </summary>
		public ListViewItemCollection Items
		{
			get { return _items; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether an Item is going to style to look like a checkbox.
		/// </summary>
		public bool CheckBoxes
		{
			get { return _checkBoxes; }
			set
			{
				try
				{
					if (value != CheckBoxes)
					{
						_checkBoxes = value;
						Invalidate();
					}
				}
				catch (Exception e)
				{
					DRAVEVIO.Robotics.Tps.Windows.Forms.ExceptionHandler.GenerateException(this, "set CheckBoxes", e);
				}
			}
		}

		/// <summary>
		/// Gets the collection of ColumnHeaders in the ListView control.
		/// </summary>
		public ColumnHeaderCollection Columns
		{
			get { return _columnHeaders; }
		}

		/// <summary>
		/// Gets or sets the ListView view.
		/// </summary>
		public View View
		{
			get { return _view; }

			set
			{
				try
				{
					if (_view != value)
					{
						_view = value;
						// Puts the top back to item 0. TopItemIndex ignores this when all items
						// fit on a page.
						if (_items.Count > 0)
						{
							EnsureVisible(0);
						}
						Invalidate();
					}
				}
				catch (Exception e)
				{
					DRAVEVIO.Robotics.Tps.Windows.Forms.ExceptionHandler.GenerateException(this, "set View", e);
				}
			}
		}

		/// <summary>
		/// Gets or sets item sorter.
		/// </summary>
		public IComparer ListViewItemSorter
		{
			get { return _listViewItemSorter; }

			set
			{
				try
				{
					// Setting a sorter sorts at once. A null sorter is stored but nothing is
					// sorted.
					_listViewItemSorter = value;
					Sort(_listViewItemSorter);
				}
				catch (Exception e)
				{
					ExceptionHandler.GenerateException(this, "set ListViewItemSorter", e);
				}
			}
		}

		/// <summary>
		/// Gets or sets sorting in ascending or descending order.
		/// </summary>
		public SortOrder Sorting
		{
			get { return _sortOrder; }

			set
			{
				try
				{
					// Only stored. It takes effect on the next Sort or header click.
					_sortOrder = value;
				}
				catch (Exception e)
				{
					ExceptionHandler.GenerateException(this, "set Sorting", e);
				}
			}
		}

		/// <summary>
		/// Gets or sets the ImageList that contains images larger than list items.
		/// </summary>
		public ImageList LargeImageList
		{
			get
			{
				return _largeImageList;
			}
			set
			{
				try
				{
					if (_largeImageList != value)
					{
						_largeImageList = value;
						Invalidate();
					}
				}
				catch (Exception e)
				{
					DRAVEVIO.Robotics.Tps.Windows.Forms.ExceptionHandler.GenerateException(this, "set LargeImageList", e);
				}
			}
		}

		/// <summary>
		/// Gets or sets the ImageList that contains icon images.
		/// </summary>
		public ImageList SmallImageList
		{
			get
			{
				return _smallImageList;
			}
			set
			{
				try
				{
					if (_smallImageList != value)
					{
						_smallImageList = value;
						Invalidate();
					}
				}
				catch (Exception e)
				{
					DRAVEVIO.Robotics.Tps.Windows.Forms.ExceptionHandler.GenerateException(this, "set SmallImageList", e);
				}
			}
		}

		/// <summary>
		/// Gets or sets the ImageList icons used for sub items.
		/// </summary>
		public ImageList SubItemsImageList
		{
			get
			{
				return _subItemsImageList;
			}
			set
			{
				try
				{
					if (_subItemsImageList != value)
					{
						_subItemsImageList = value;
						Invalidate();
					}
				}
				catch (Exception e)
				{
					DRAVEVIO.Robotics.Tps.Windows.Forms.ExceptionHandler.GenerateException(this, "set SubItemsImageList", e);
				}
			}
		}

		/// <summary>
		/// Gets or sets a value indicating wheather the ItemCounter is shown or not.
		/// </summary>
		public bool ShowNumberOfItems
		{
			get
			{
				return _showNofItems;
			}
			set
			{
				try
				{
					if (_showNofItems != value)
					{
						_showNofItems = value;
						Invalidate();
					}
				}
				catch (Exception e)
				{
					DRAVEVIO.Robotics.Tps.Windows.Forms.ExceptionHandler.GenerateException(this, "set ShowNumberOfItems", e);
				}
			}
		}

		/// <summary>
		/// Gets or sets the listview width
		/// </summary>
		public int listviewLoactionWidth
		{
			set
			{
				_listviewLocationWidth = value;
			}

			get
			{
				return _listviewLocationWidth;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether the listview should be scrollable.
		/// </summary>
		public bool Scrollable
		{
			get { return _scrollable; }

			set
			{
				try
				{
					if (_scrollable != value)
					{
						_scrollable = value;
						Invalidate();
					}
				}
				catch (Exception e)
				{
					DRAVEVIO.Robotics.Tps.Windows.Forms.ExceptionHandler.GenerateException(this, "set Scrollable", e);
				}
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether the listview should support
		/// multiselect.
		/// </summary>
		public bool MultiSelect
		{
			get { return _multiSelect; }

			set
			{
				try
				{
					if (_multiSelect != value)
					{
						_multiSelect = value;
						// Leaving multi-select clears all checks and selections. The current index
						// is marked again only when ShowSelection is on.
						if (!_multiSelect)
						{
							// deslect all items
							foreach (ListViewItem lvItem in _items)
							{
								lvItem.Checked = false;
								lvItem.Selected = false;
							}
							if (_selectedIndex > -1 &&
								_selectedIndex < _items.Count)
							{
								_items[_selectedIndex].Selected = _showSelection;
							}
						}
						Invalidate();
					}
				}
				catch (Exception e)
				{
					DRAVEVIO.Robotics.Tps.Windows.Forms.ExceptionHandler.GenerateException(this, "set MultiSelect", e);
				}
			}
		}

		/// <summary>
		/// Gets or sets the selected item in the control.
		/// </summary>
		public ListViewItem SelectedItem
		{
			get
			{
				if (_selectedIndex != -1)
				{
					if (_selectedIndex < _items.Count)
						return _items[_selectedIndex];
				}

				return null;
			}
		}

		/// <summary>
		/// Gets or sets the index of the item that is selected.
		/// </summary>
		public int SelectedIndex
		{
			get	{return _selectedIndex;}

			set
			{
				try
				{
					// "Changed" compares with the requested value, not the resulting one. A
					// rejected index that differs still raises SelectedIndexChanged.
					bool selectedIndexChanged = !(_selectedIndex == value);
					bool repaint = selectedIndexChanged;
					int oldScrollIndex = _currentScrollIndex;

					// In single-select mode a change clears every item's Selected flag first.
					if (selectedIndexChanged &&
						!_multiSelect)
					{
						// deselect all items
						foreach (ListViewItem ltvItem in _items)
						{
							ltvItem.Selected = false;
						}
					}

					// check index and check if the item is enabled.
					if ((value < _items.Count) &&
						(value >= 0) &&
						(_items[value].Enabled))
					{
						_selectedIndex = value;

						// in multiselect mode, toggle
						if (_multiSelect)
						{
							repaint = true;
							// In multi-select, setting an index toggles that item, even when it is
							// already the selected index.
							_items[_selectedIndex].Selected = !_items[_selectedIndex].Selected;
						}
						else
						{
							_items[_selectedIndex].Selected = true;
						}
					}
					else
					{
						// An out-of-range index or a disabled item leaves nothing selected.
						_selectedIndex = -1;
					}
					if (oldScrollIndex != _currentScrollIndex)
					{
						OnScopeChange(EventArgs.Empty);
					}

					if (repaint)
					{
						Invalidate();
					}

					if (selectedIndexChanged)
					{
						OnSelectedIndexChanged(EventArgs.Empty);
					}
				}
				catch (Exception e)
				{
					DRAVEVIO.Robotics.Tps.Windows.Forms.ExceptionHandler.GenerateException(this, "set SelectedIndex", e);
				}
			}
		}

		/// <summary>
		/// Get the scroll index for the ListView.
		/// </summary>
		public int CurrentScrollIndex
		{
			get { return _currentScrollIndex; }
		}

		/// <summary>
		/// Gets or sets a value indicating wether the selection bar should be visible when 
		/// the list is not focused.
		/// </summary>
		public bool ShowSelection
		{
			get { return _showSelection; }

			set
			{
				try
				{
					if (_showSelection != value)
					{
						_showSelection = value;
						// Deselect all items
						foreach (ListViewItem lvItem in _items)
						{
							lvItem.Selected = false;
						}
						if (_selectedIndex > -1 &&
							_selectedIndex < _items.Count)
						{
							// The current item's Selected flag follows ShowSelection.
							_items[_selectedIndex].Selected = _showSelection;
						}
						Invalidate();
					}
				}
				catch (Exception e)
				{
					DRAVEVIO.Robotics.Tps.Windows.Forms.ExceptionHandler.GenerateException(this, "set ShowSelection", e);
				}
			}
		}
		
		/// <summary>
		/// Gets the first visible item in the list view control.
		/// </summary>
		public ListViewItem TopItem 
		{
			get 
			{
				try
				{
					if (_items.Count > 0)
					{
						return _items[_currentScrollIndex];
					}
					return null;
				}
				catch (Exception e)
				{
					DRAVEVIO.Robotics.Tps.Windows.Forms.ExceptionHandler.GenerateException(this, "get TopItem", e);
				}
				return null;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating if selection should be enabled when pressing the
		/// select buttons.
		/// </summary>
		public bool SelectionEnabledOverScrollbuttons 
		{
			get {return _selectionEnabledOverScrollButtons;}
			set {_selectionEnabledOverScrollButtons = value;}
		}

		/// <summary>
		/// Gets/sets the list views foreground color.
		/// </summary>
		public override Color ForeColor
		{
			// Maps onto the list's own text color rather than the base ForeColor.
			get {return TextColor;}
			set 
			{
				try
				{
					if (TextColor != value)
					{
						TextColor = value;
						Invalidate();
					}
				}
				catch (Exception e)
				{
					DRAVEVIO.Robotics.Tps.Windows.Forms.ExceptionHandler.GenerateException(this,"set ForeColor", e);
				}
			}
		}
		/// <summary>
		/// Get Header Style of ListView
		/// </summary>
		public ColumnHeaderStyle HeaderStyle
		{
			get {return _columnHeaderStyle;}
			set {_columnHeaderStyle = value;}
		}
		/// <summary>
		/// It enable that zoom in zoom out icon appears or hide.
		/// </summary>
		public bool Zoomable
		{
			get {return _zoomable;} 
			set
			{
				if (_zoomable != value)
				{
					_zoomable = value;
					Invalidate();
				}
			}
		}

		/// <summary>
		/// get/set font of list view.
		/// </summary>
		public float ListViewItemFont
		{
			get {return _font;}
			set {_font = value;}
		}

		/// <summary>
		/// Gets/sets size of scroll Images
		/// </summary>
		public ScrollImageSize ScrollButtonSize
		{
			get {return _waterMarkSize;}
			set {_waterMarkSize = value;}
		}

		#endregion

		#region Private Properties
		private string ListCounter
		{
			get {return _listCounter;}
		}

		private Color BorderColor
		{
			get {return _colorBorder;}
			set {_colorBorder = value;}
		}

		private Color DisabledColor
		{
			get {return _colorDisabled;}
			set {_colorDisabled = value;}
		}

		private Color TextColor
		{
			get {return _colorText;}
			set {_colorText = value;}
		}
		private Color ColumnHeaderColor
		{
			get {return _colorColumnHeader;}
			set {_colorColumnHeader = value;}
		}
		private Color InfoColor
		{
			get {return _colorInfo;}
			set {_colorInfo = value;}
		}
		[DefaultValue(10)]
		private int PaddingTop
		{
			get {return _paddingTop;}
			set {_paddingTop = value;}
		}
		[DefaultValue(10)]
		private int PaddingLeft
		{
			get {return _paddingLeft;}
			set {_paddingLeft = value;}
		}
		[DefaultValue(10)]
		private int ImagesSpace
		{
			get {return _imageSpace;}
			set {_imageSpace = value;}
		}
		[DefaultValue(1)]
		public int BorderSize
		{
			get {return _borderSize;}
			set {_borderSize = value;}
		}
		public int ItemHeigth
		{
			get {return _itemHeight;}
			set 
			{
				try
				{
					// Accepts -1, which returns to the derived height, and any value from 0 up.
					if ((value != _itemHeight) && (value > -2))
					{
						_itemHeight = value;
						Invalidate();
					}
				}
				catch (Exception e)
				{
					DRAVEVIO.Robotics.Tps.Windows.Forms.ExceptionHandler.GenerateException(this, "set ItemHeigth", e);
				}
			}
		}
		[DefaultValue(25)]
		private int ColumnHeaderHeigth
		{
			get {return _colHeaderHeight;}
			set {_colHeaderHeight = value;}
		}
		[DefaultValue(10)]
		private int ColumnSpace
		{
			get {return _columnSpace;}
			set {_columnSpace = value;}
		}
		private bool ColumnHeaderEnabled
		{
			get
			{
				try
				{
				// Headers are drawn and given space only in Details view, with at least one column
				// and a style other than None. Every vertical offset depends on this.
				return (View == View.Details) && (_columnHeaders.Count > 0) && !(_columnHeaderStyle== ColumnHeaderStyle.None);
				}
				catch(Exception e)
				{
					DRAVEVIO.Robotics.Tps.Windows.Forms.ExceptionHandler.GenerateException(this, "get ColumnHeaderEnabled", e);
				}
				return false;
			}
		}
		private bool AlwaysShowLatestAddedItem
		{
			get {return _alwaysShowLatestAddedItem;}
			set {_alwaysShowLatestAddedItem = value;}
		}
		private bool SortingEnabled
		{
			get {return _sorting;}
			set {_sorting = value;}
		}

		private Font FontColumnHeader
		{
			get {return _fontColumnHeader;}
			set {_fontColumnHeader = value;}
		}
		
		/// <summary>
		/// Gets or sets the index of the first visible item.
		/// </summary>
		public int TopItemIndex
		{
			get {return _currentScrollIndex;}
			set 
			{
				try
				{
					// Check if the value is inside bounds
					if (value < _items.Count	&&
						value >= 0				&& 
						_items.Count > _nofItemsInPage)
					{
						// Requests outside the list, or made while everything fits on one page,
						// are ignored.
						_currentScrollIndex = value;

						// In SmallIcon the top is rounded down to its row start: with 3 columns,
						// 14 becomes 12.
						if (_view == View.SmallIcon && _columnHeaders.Count > 1)
						{
							int m = _currentScrollIndex % _columnHeaders.Count;
							if (_currentScrollIndex >= m)
							{
								_currentScrollIndex = _currentScrollIndex -m;
							}
						}
						Invalidate();
						OnScopeChange(EventArgs.Empty);
					}
				}
				catch (Exception e)
				{
					DRAVEVIO.Robotics.Tps.Windows.Forms.ExceptionHandler.GenerateException(this, "set _currentScrollIndex", e);
				}
			}
		}

		/// <summary>
		/// Private variable for SelectionWidth
		/// </summary>
		private int SelectionWidth
		{
			get {return _selectionWidth;}
			set 
			{
				// Check if the value is valid
				if (value > 0)
				{
					_selectionWidth = value;
				}
			}
		}
		#endregion

		#region constructor
		/// <summary>
		/// Initializes a new instance of the ListView class.
		/// </summary>
		public ListView()
		{
			try
			{
				_tpsRM = new XResourceManager();

				#region Data init
				// Initialize data members
				Font = TpsFont.Font12b;
				// Base size for zoom. Each zoom step adds or removes _nFontStep points.
				ListViewItemFont = Font.Size;
				_fontColumnHeader = TpsFont.Font10b;
				// _view and _rowHeight must be set before Size below. A resize runs
				// CalcItemsPerPage, which divides by _rowHeight. With LargeIcon,
				// ColumnHeaderEnabled is false without reading _columnHeaders, which is created
				// only afterwards.
				_view = View.LargeIcon;
				_colorBorder = Color.Black;
				_colorDisabled = Color.Gray;
				_colorText = Color.Black;
				_colorColumnHeader = Color.Silver;
				_colorInfo = Color.BlueViolet;
				_solidBrush = new SolidBrush(Color.Black);
				_pen = new Pen(Color.Black);
				// Taps at x of 640 or more don't select an item.
				_selectionWidth = 640;
				_paddingTop = 1;
				_paddingLeft = 3;
				_imageSpace = 0;
				_borderSize = 1;
				_columnSpace = 5;
				_rowHeight = 32;
				// -1 means CalcRowHeightAndScrolls derives the row height.
				_itemHeight = -1;
				_colHeaderHeight = 25;
				_selectedIndex = -1;
				_previousSelectedIndex = -1;
				_currentScrollIndex = 0;
				_tapAndHoldCounter = 0;
				_paddingNumberItems = 10;
				_zoomStep = 0;
				_showNofItems = false;
				_scrollable = true;
				_selectionEnabledOverScrollButtons = false;
				_mouseUpEnabled = false;	
				_columnMouseUpEnabled = false;	
				_suspendLayOut = false;
				_sorting = false;
				_alwaysShowLatestAddedItem = false;
				_showSelection = false;
				_tapAndHoldActivated = false;
				_menuFormClosing = false;
				_multiSelect = false;
				_checkBoxes = false;
				_zoomable = false;
				_sortColumn = null;
				_sortOrder = SortOrder.Ascending;

				// Initialize listview control
				this.Size = new Size(200,100);
				_columnHeaders = new ColumnHeaderCollection(this);
				_items = new ListViewItemCollection(this);
				#endregion

				// Load the bitmaps...
				InitImages();
				// Builds "{0} to {1} of {2}" for DrawItemCounter: first shown, last shown, total.
				StringBuilder sb = new StringBuilder();
				sb.Append("{0} ");
				sb.Append("to");
				sb.Append(" {1} ");
				sb.Append("of");
				sb.Append(" {2}");
				_listCounterFrm = sb.ToString();

				_contextMenuOpen = false;

				//
				// Set up column header fields.
				//

				_columnHeaderStyle = ColumnHeaderStyle.Clickable;
			}
			catch (Exception e)
			{
				DRAVEVIO.Robotics.Tps.Windows.Forms.ExceptionHandler.GenerateException(this, "ListView", e);
			}
		}
		#endregion

		#region Dispose
		protected override void Dispose(bool disposing)
		{
			try
			{
				// A second Dispose does nothing.
				if (!IsDisposed)
				{
					if (disposing)
					{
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

						if (_timer != null)
						{
							_timer.Enabled = false;
							_timer.Dispose();
							_timer = null;
						}
				    
						if(_toolTipForm != null)
						{
							_toolTipForm.LostFocus -= new EventHandler(_toolTipForm_LostFocus);
							_toolTipForm.Dispose();
							_toolTipForm = null;
						}

						if(_toolTipTextBox != null)
						{
							_toolTipTextBox.Dispose();
							_toolTipTextBox = null;
						}
					}

					// Dispose base object
					base.Dispose(disposing);
				}
			} 
			catch (Exception e)
			{
				DRAVEVIO.Robotics.Tps.Windows.Forms.ExceptionHandler.HandleException(this,"Dispose", e);
			}
		}
		#endregion

		#region RenderMethods
		private ScrollButtonState EnableScrollButtons()
		{
			try
			{
				// Scrolling enabled?
				if (!Scrollable)
				{
					return ScrollButtonState.None;
				}

				// What about the list items?
				if (_nofItemsInPage >= _items.Count)		// All items fit in one page.
				{
					// Just show Up
					if (_currentScrollIndex > 0)
					{
						return ScrollButtonState.ScrollUp;
					}
					else
					{
						return ScrollButtonState.None;
					}
				}
				else // There are more items than fit in one page
				{
					if (_currentScrollIndex == 0)
					{
						// at the top of the container
						return ScrollButtonState.ScrollDown;
					}

					// The list counts as at the bottom once the items from the top index on fit on
					// one page.
					if (_items.Count - _currentScrollIndex <= _nofItemsInPage)
					{
						// at the bottom of the container
						return ScrollButtonState.ScrollUp; 
					}
					else
					{
						// Somewhere in the middle.
						return ScrollButtonState.ScrollUpAndDown;
					}
				}
			}
			catch (Exception e)
			{
				DRAVEVIO.Robotics.Tps.Windows.Forms.ExceptionHandler.GenerateException(this,"EnableScrollButtons", e);
			}
			return ScrollButtonState.None;
		}
		
		private void InitImages()
		{
			try
			{
				_imgWaterMarkScrollUp = _tpsRM.GetImage("ScrollUp.bmp");	// Move window over the container.
				_imgWaterMarkScrollDown = _tpsRM.GetImage("ScrollDown.bmp");
				_imgWaterMarkPageUp = _tpsRM.GetImage("PageUp.bmp");		// Page through the items.
				_imgWaterMarkPageDown = _tpsRM.GetImage("PageDown.bmp");
				_imgWaterMarkZoomIn = _tpsRM.GetImage("ZoomIn.bmp");			// Make font bigger.
				_imgWaterMarkZoomOut = _tpsRM.GetImage("ZoomOut.bmp");		// Make font smaller.
				_imgCheckBoxChecked = _tpsRM.GetImage("CheckBoxChecked.png");
				_imgCheckBoxUnChecked = _tpsRM.GetImage("CheckBoxUnChecked.png");
				_imageAttribute = new ImageAttributes();
				_imageAttributeTransparent = new ImageAttributes();
				// White is transparent for the button bitmaps, magenta for checkboxes, icons and
				// sort arrows.
				_imageAttribute.SetColorKey(Color.White,Color.White);
				this._imageAttributeTransparent.SetColorKey(Color.Magenta, Color.Magenta);
				_imgLVHLeft        = _tpsRM.GetImage("LVHLeft.gif");
				_imgLVHMid         = _tpsRM.GetImage("LVHMid.gif");
				_imgLVHRight       = _tpsRM.GetImage("LVHRight.gif");
				_imgLVHSortUp      = _tpsRM.GetImage("LVHSortUp.gif");
				_imgLVHSortDown    = _tpsRM.GetImage("LVHSortDown.gif");
				_imgLVHLeftPressed = _tpsRM.GetImage("LVHLeftPressed.gif");
				_imgLVHMidPressed  = _tpsRM.GetImage("LVHMidPressed.gif");
				_imgLVHRightPressed= _tpsRM.GetImage("LVHRightPressed.gif");
				_imgLVHSortUpPressed  = _tpsRM.GetImage("LVHSortUpPressed.gif");
				_imgLVHSortDownPressed= _tpsRM.GetImage("LVHSortDownPressed.gif");
			}
			catch (Exception e)
			{
				DRAVEVIO.Robotics.Tps.Windows.Forms.ExceptionHandler.GenerateException(this, "InitImages", e);
			}
		}

		private void DrawItemCounter(Graphics g)
		{
			try
			{
				if (_showNofItems)
				{
					int stopIndex = 0;
					// With 30 items and a page of 8, top 10 shows "11 to 18 of 30" and top 25
					// shows "26 to 30 of 30".
					if (_items.Count - _nofItemsInPage >= _currentScrollIndex)
					{
						stopIndex = _currentScrollIndex + _nofItemsInPage;
					}
					else
					{
						stopIndex = _items.Count;
					}

					if (_items.Count > 0)
					{
						_listCounter = String.Format(_listCounterFrm,
							_currentScrollIndex + 1, stopIndex, _items.Count);

						SizeF textSize = g.MeasureString(_listCounter, TpsFont.Font8);
						int y = 0;

						// Drawn right-aligned, and only when the control is wider than the text.
						// With a header it is centered vertically in the header row.
						if (this.ClientRectangle.Width > textSize.Width + 2 * _borderSize)
						{
							y = 0;
							if (ColumnHeaderEnabled)
							{
								y = (_colHeaderHeight - (int)textSize.Height)/2;
							}
							_solidBrush.Color = _colorInfo;
							g.DrawString(_listCounter, TpsFont.Font8, _solidBrush,
								this.ClientRectangle.Width - textSize.Width - 2*_borderSize, y);
						}
					}
				}
			}
			catch (Exception e)
			{
				ExceptionHandler.GenerateException(this, "DrawItemCounter", e);
			}
		}

		private void DrawListBackground(Graphics g)
		{
			try
			{
				// Draw background for entire list
				_solidBrush.Color = this.BackColor;
				g.FillRectangle(_solidBrush, this.ClientRectangle);
			}
			catch (Exception e)
			{
				ExceptionHandler.GenerateException(this, "DrawListBackground", e);
			}
		}
		private void DrawListViewBorder(Graphics g, Rectangle rect)
		{
			try
			{
				// Draw the border
				_pen.Color = _colorBorder;
				// Any positive border size draws the same one-pixel frame.
				if (_borderSize > 0)
				{
					g.DrawLine(_pen, 0, 0, rect.Width-1, 0);
					g.DrawLine(_pen, rect.Width-1, 0, rect.Width-1, rect.Height-1);
					g.DrawLine(_pen, rect.Width-1, rect.Height-1, 0, rect.Height-1);
					g.DrawLine(_pen, 0, rect.Height-1, 0, 0);
				}
			}
			catch (Exception e)
			{
				ExceptionHandler.GenerateException(this, "DrawListViewBorder", e);
			}
		}

		private void DrawWatermarks(Graphics g)
		{
			try
			{
				// Calc the state for the scroll buttons
				_scrollBarState = EnableScrollButtons();

				// Draw watermarks for scrollig
				switch (_scrollBarState)
				{
					// The top-left 125 x 50 px of each button bitmap is scaled into its target
					// rectangle. White is keyed out by _imageAttribute.
					case ScrollButtonState.ScrollUp:
						g.DrawImage(_imgWaterMarkPageUp, _destRectPageUp, 
							0, 0, 125, 50, GraphicsUnit.Pixel, _imageAttribute);
						g.DrawImage(_imgWaterMarkScrollUp, _destRectScrollUp, 
							0, 0, 125, 50, GraphicsUnit.Pixel, _imageAttribute);
						break;
					case ScrollButtonState.ScrollDown:
						g.DrawImage(_imgWaterMarkPageDown, _destRectPageDown, 
							0, 0, 125, 50, GraphicsUnit.Pixel, _imageAttribute);
						g.DrawImage(_imgWaterMarkScrollDown, _destRectScrollDown, 
							0, 0, 125, 50, GraphicsUnit.Pixel, _imageAttribute);
						break;
					case ScrollButtonState.ScrollUpAndDown:
						g.DrawImage(_imgWaterMarkPageUp, _destRectPageUp, 
							0, 0, 125, 50, GraphicsUnit.Pixel, _imageAttribute);
						g.DrawImage(_imgWaterMarkScrollUp, _destRectScrollUp, 
							0, 0, 125, 50, GraphicsUnit.Pixel, _imageAttribute);
						g.DrawImage(_imgWaterMarkPageDown, _destRectPageDown, 
							0, 0, 125, 50, GraphicsUnit.Pixel, _imageAttribute);
						g.DrawImage(_imgWaterMarkScrollDown, _destRectScrollDown, 
							0, 0, 125, 50, GraphicsUnit.Pixel, _imageAttribute);
						break;
					case ScrollButtonState.None:
						// No buttons to draw..
						break;
					default:
						break;
				}

				if (_zoomable)
				{
					// Draw zoom bottons
					if (_zoomStep > -ZOOM_MAXSTEPS)
					{
						g.DrawImage(_imgWaterMarkZoomIn, _destRectZoomIn, 
							0, 0, 55, 50, GraphicsUnit.Pixel, _imageAttribute);
					}
					if (_zoomStep < ZOOM_MAXSTEPS)
					{
						g.DrawImage(_imgWaterMarkZoomOut, _destRectZoomOut, 
							0, 0, 55, 50, GraphicsUnit.Pixel, _imageAttribute);
					}
				}
			}
			catch (Exception e)
			{
				ExceptionHandler.GenerateException(this, "DrawWatermarks", e);
			}
		}
		private void DrawScrollIndicator(Graphics g, Rectangle rect)
		{
			try
			{
				int scrollIndicatorHeigth = 0;

				if (ColumnHeaderEnabled)
				{
					rect.Y = _colHeaderHeight;
					rect.Height -= _colHeaderHeight;
				}
			
				// Reads _scrollBarState, which DrawWatermarks set earlier in the same paint.
				if (_scrollBarState != ScrollButtonState.None)
				{
					int itemsCount = _items.Count;
					
					if ((_nofItemsInPage > 0) && (itemsCount > _nofItemsInPage))
					{
						// Thumb position and length are proportional. Track 250 px, 100 items,
						// page 10, top 30 gives yStart = 76 and height = 24.
						int yStart = _currentScrollIndex * rect.Height / itemsCount + 1;
						scrollIndicatorHeigth = _nofItemsInPage * rect.Height / itemsCount - 1;
						_solidBrush.Color = Color.LightGray;
						g.FillRectangle(_solidBrush, new Rectangle(rect.Width - 6, 1+rect.Y, 5, rect.Height-2));
						_solidBrush.Color = _colorInfo;
						g.FillRectangle(_solidBrush, new Rectangle(rect.Width-5, rect.Y + yStart, 3, scrollIndicatorHeigth));
					}
				}
			}
			catch (Exception e)
			{
				ExceptionHandler.GenerateException(this, "DrawScrollIndicator", e);
			}
		}

		private void DrawListItems(Graphics g)
		{
			try
			{
				// Add items to their pages and count page
				// items.
				
				int x = 0;
				int y = 0;
				int nColSize = 0;
				SizeF sz = new SizeF(0,0);
				RectangleF rf = new RectangleF(0,0,0,0);
				Rectangle imgRect = new Rectangle(0,0,0,0);
				ListViewItem lvItem;
				Image image;
				string text;

				if ((View == View.Details) || (View == View.SmallIcon))
				{
					nColSize = _columnHeaders.Count;
				}
				else
				{
					nColSize = 1;
				}

				// Draw column headers
				DrawColumnHeaders(g);

				// Draw items
				if (_items.Count > 0)
				{
					// Get y offset.
					y = GetYOffset();

					// Get item text height
					sz = g.MeasureString(_items[0].Text, this.Font);

					// clear the bounds
					foreach (ListViewItem lvi in Items)
					{
						// Every item's bounds are cleared first, so after a paint only the visible
						// items carry a non-empty rectangle.
						lvi._bounds = Rectangle.Empty;
					}

					for (int i = _currentScrollIndex;
						i < _currentScrollIndex + _nofItemsInPage && i < _items.Count;
						i++)		// Only draw what is needed
					{
						lvItem = (ListViewItem)_items[i];

						x = _paddingLeft;

						// Get image height
						int imgHeight = 0;
                        // An item is highlighted only if its Selected flag is set and one of three
                        // holds: ShowSelection is on, a press is in progress (_mouseUpEnabled), or
                        // it is the selected item while its context menu is open and not closing.
                        // With ShowSelection off, the highlight lasts only for the press and the
                        // menu.
                        bool drawSelected = lvItem.Selected && (_showSelection || _mouseUpEnabled || _contextMenuOpen && !_menuFormClosing && lvItem.Index == _selectedIndex);

						if ((View == View.SmallIcon) && (_columnHeaders.Count > 0))
						{
							// Calculate item bounds
							int index = 0;
							// SmallIcon lays items out row by row across the columns. The cell is
							// (i - top) % columns, and x sums the widths of the cells to its left.
							// With widths 100, 80, 60 and left padding 3, the item at offset 5
							// lands in cell 2 at x = 183.
							for (; index < (i - _currentScrollIndex) % nColSize; index++)
							{
								x += _columnHeaders[index].Width;
							}
							lvItem._bounds = new Rectangle(x, y, _columnHeaders[index].Width, _rowHeight);

							// Highlight the selected items.
							if (drawSelected)
							{
								_solidBrush.Color = SelectionColor;
								g.FillRectangle(_solidBrush,
									x, y, _columnHeaders[(i - _currentScrollIndex) % nColSize].Width, _rowHeight);
							}
						}
						else
						{
							// With checkboxes the row is not filled. The checkbox image shows the
							// state, and selected text still gets the shifted black style below.
							if (drawSelected && !CheckBoxes)
							{
								_solidBrush.Color = SelectionColor;
								g.FillRectangle(_solidBrush, 0, y, this.ClientRectangle.Width, _rowHeight);
							}	

							// Calculate item bounds
							lvItem._bounds = new Rectangle(x, y, this.ClientRectangle.Width-(_paddingLeft*2), _rowHeight);
						}

						// Draw check box
						if (CheckBoxes)
						{
							imgRect.X = x;
							imgRect.Y = y;
							imgRect.Width = _rowHeight;
							imgRect.Height = _rowHeight;

							if (lvItem.Checked)
							{
								image = _imgCheckBoxChecked;
							}
							else
							{
								image = _imgCheckBoxUnChecked;
							}

							if (lvItem.CheckBoxVisible)
							{
								g.DrawImage(image, imgRect, 0, 0, image.Width, image.Height,
									GraphicsUnit.Pixel, _imageAttributeTransparent);
							}

							// imgHeight is the horizontal room reserved in front of the text: row
							// height plus image spacing. It is kept even when the checkbox itself
							// is hidden, so text stays aligned.
							imgHeight = _rowHeight + _imageSpace;
							
						}
						else
						{
							if (((View == View.SmallIcon) ||
								(View == View.Details) || 
								(View == View.List)) &&
								(_smallImageList != null))
							{
								// Is there an image for the item?
								if ((lvItem.ImageIndex != -1) && 
									(lvItem.ImageIndex < _smallImageList.Images.Count))
								{
                                    /**                                   
                                     * Start Calculate image height and adjust it to row height.
                                     */
                                    imgRect.X = x;
                                    // The icon is drawn at most one row height square and never
                                    // scaled up. A 16 px icon in a 32 px row stays 16 px and is
                                    // centered with Y = y + 8.
                                    imgRect.Width = _rowHeight;
                                    imgRect.Height = _rowHeight;
                                    image = _smallImageList.Images[lvItem.ImageIndex];
                                    if (imgRect.Width > image.Width)
                                    {
                                        imgRect.Width = image.Width;
                                    }
                                    if (imgRect.Height > image.Height)
                                    {
                                        imgRect.Height = image.Height;
                                    }

                                    if (image != null)
                                    {
                                        image.Dispose();
                                        image = null;
                                    }

                                    /**                                   
                                     * End Calculate image height and adjust it to row height.
                                     */
						
                                    // Calc the position for the image
									imgRect.Y = y + (_rowHeight - imgRect.Height)/2;
									image = _smallImageList.Images[lvItem.ImageIndex];
									if (image != null)
									{
                                        g.DrawImage(image, imgRect, 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, _imageAttributeTransparent);
										image.Dispose();
										image = null;
									}
								}

								// Calc text width
								imgHeight = _rowHeight + _imageSpace;	
							}
							else if (View == View.LargeIcon && _largeImageList != null && lvItem.ImageIndex != -1)
							{
								// is there an image for the item?
								if (lvItem.ImageIndex < _largeImageList.Images.Count)
								{
									imgRect.X = x;
									imgRect.Width = _rowHeight;
									imgRect.Height = _rowHeight;

                                    /*
                                     * Start Calculate image height and adjust it to row height.
                                     */
                                    image = _largeImageList.Images[lvItem.ImageIndex];
                                    if (imgRect.Width > image.Width)
                                    {
                                        imgRect.Width = image.Width;
                                    }
                                    if (imgRect.Height > image.Height)
                                    {
                                        imgRect.Height = image.Height;
                                    }

                                    // Calc the position for the image
                                    imgRect.Y = y + (_rowHeight - imgRect.Height) / 2;

									if (image != null)
									{
										g.DrawImage(image, imgRect, 
											0, 0, image.Width, image.Height, GraphicsUnit.Pixel, _imageAttributeTransparent);
										image.Dispose();
										image = null;
									}

                                   /*
                                     * End Calculate image height and adjust it to row height.
                                     */
                                }

								// Calc text width
								imgHeight = _rowHeight + _imageSpace;	
								
							}
						}

						// Draw text
						for (int col = 0; col < nColSize; col++)
						{
							// Does the item have any sub items?
							if (lvItem.SubItems.Count > col)
							{
								// Get max length for the text
								text = lvItem.SubItems[col].Text;
								if (text != null)
								{
									int textWidth;
									if ((View == View.SmallIcon)  ||
										(View == View.Details))
									{
										// In column 0 the reserved icon or checkbox room comes out
										// of the column width.
										textWidth = _columnHeaders[col].Width;
										if (col == 0)
										{
											textWidth-=imgHeight;
										}
									}
									else
									{
										// Outside Details and SmallIcon the text may run to the
										// right border. It loses one row height when an image list
										// for that view supplies icons.
										textWidth = this.Width - x - _borderSize;
										if (View == View.LargeIcon && _largeImageList != null)
										{
											textWidth -= _rowHeight;
										}
										else if (View == View.List && _smallImageList != null)
										{
											textWidth -= _rowHeight;
										}
									}

                                    /*
                                     * Start Draw image height and adjust it to row height.
                                     */
                                    if (lvItem.SubItems[col].ImageIndex != -1 && _subItemsImageList != null && lvItem.SubItems[col].ImageIndex < _subItemsImageList.Images.Count)
                                    {
                                        imgRect.X = x;
                                        imgRect.Width = _rowHeight;
                                        imgRect.Height = _rowHeight;
                                        image = _subItemsImageList.Images[lvItem.SubItems[col].ImageIndex];
                                        if (imgRect.Width > image.Width)
                                        {
                                            imgRect.Width = image.Width;
                                        }
                                        if (imgRect.Height > image.Height)
                                        {
                                            imgRect.Height = image.Height;
                                        }
                                        
                                        if (View == View.Details)
                                        {
                                            // Only Details gives up column width for a sub item
                                            // icon.
                                            textWidth -= _rowHeight;
                                        }
                                        imgRect.Y = y + (_rowHeight - imgRect.Height) / 2;
                                        if (image != null)
                                        {
                                            g.DrawImage(_subItemsImageList.Images[lvItem.SubItems[col].ImageIndex], imgRect, 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, _imageAttributeTransparent);
                                            
                                            image.Dispose();
                                            image = null;
                                        }
                                    }
                                    // Truncate the text
                                    string fittedText = FitTextIntoColumn(text, textWidth, g, out sz);
									// Once any cell is truncated, _isTruncated gates the tooltip
									// timer in OnMouseDown and OnMouseUp, and DrawToolTip.
									if (fittedText != text)
									{
										_isTruncated = true;
									}
									text = fittedText;
								}
								else
								{
									text = string.Empty;
								}

                                /*
                                 * End Draw image height and adjust it to row height.
                                 */
					
								// calc top and left corner
								rf.X = x;
                                // A sub item with an icon index has its text moved right by the
                                // reserved width.
                                if (lvItem.SubItems[col].ImageIndex > -1)
                                {
                                    rf.X += imgHeight;
                                    sz.Width -= imgHeight;
                                }
								rf.Y = y + (_rowHeight - (int)(sz.Height))/2;
								rf.Height = _rowHeight;


								float textX = rf.X;
								if (col == 0)
								{
									textX += imgHeight;
								}

								// Alignment applies only in Details and only when the text is
								// narrower than its column. Text that fills the column starts at
								// the left.
								if ((View == View.Details) && 
									(col < _columnHeaders.Count) &&
									((int)sz.Width < _columnHeaders[col].Width))
								{
									switch (_columnHeaders[col].TextAlign)
									{
										case HorizontalAlignment.Center:
											textX = x + (_columnHeaders[col].Width -(int)(sz.Width))/2;
											if (col == 0) // also consider the sub item image
											{
												textX += imgHeight/2;
											}
											break;
										case HorizontalAlignment.Right:
											textX = x + (_columnHeaders[col].Width - (int)(sz.Width));
											break;
										default:
											break;
									}
								}

								// Draw the text
								if (drawSelected) // Draw selection
								{
									// Selected text is drawn black, one pixel right and down of
									// the normal position.
									_solidBrush.Color = Color.Black;
									g.DrawString(text, this.Font, _solidBrush, textX+1, rf.Y+1);
								}
								else if (!lvItem.Enabled)// Draw disabled
								{
									_solidBrush.Color = _colorDisabled;
									g.DrawString(text, this.Font, _solidBrush, textX, rf.Y);
								}
								else if (!(lvItem.SubItems[col]._defaultColor)) // Draw text in Subitem color
								{
									_solidBrush.Color = lvItem.SubItems[col].ForeColor;
									g.DrawString(text, this.Font, _solidBrush, textX, rf.Y);
								}
								else  // draw text in listviews normal text color
								{
									_solidBrush.Color = _colorText;
									g.DrawString(text, this.Font, _solidBrush, textX, rf.Y);
								}
							}
							x += _columnSpace;
							if (_columnHeaders.Count > 0)
							{
								x += _columnHeaders[col].Width;
							}
							
							if (View == View.SmallIcon)
							{
								// In SmallIcon only the first sub item is drawn. Pushing col to
								// the end stops the loop after one cell.
								col = nColSize;
							}
						}
						if (View == View.SmallIcon && _columnHeaders.Count > 0)
						{
							// Rows advance on the absolute index i, so the grid stays aligned only
							// while _currentScrollIndex is a multiple of the column count.
							// TopItemIndex, Scroll and ScrollDown move it in whole rows.
							if ((i+1) % nColSize == 0)
							{
								y += _rowHeight;
							}
						}
						else
						{
							y += _rowHeight;
						}
					}
				}
			}
			catch (Exception e)
			{
				ExceptionHandler.GenerateException(this, "DrawListItems", e);
			}
		}

		private void DrawColumnHeaders(Graphics g)
		{
			try
			{
				SizeF sz;
				int textX = 0;
				int textY = 0;
				Rectangle imageRct = new Rectangle(0, 0, 0, 0);

				// Draw Column headers
				if (ColumnHeaderEnabled)
				{
					int nColumns = _columnHeaders.Count;

					int cW = this.ClientRectangle.Width;
					int cH = _colHeaderHeight;

					imageRct.Y = _borderSize;
					imageRct.Height = _colHeaderHeight;

					_solidBrush.Color = _colorColumnHeader;
					g.FillRectangle(_solidBrush, _borderSize, _borderSize, cW-(2*_borderSize), cH-(2*_borderSize)+1);

					// Left edge of the current column
					int columnLeft = _paddingLeft;
					ColumnHeader column;

					// Draw column headers 
					for (int k = 0 ; k < nColumns ; k++)
					{
						column = _columnHeaders[k];

						if (k == 0)	// First element (draw left coloumn header)
						{
							imageRct.X = _borderSize;
							// The first button starts at the border and also covers the left
							// padding. The last one loses the border width. With padding 3, widths
							// 100 and 80, spacing 5 and border 1, the first button is at x = 1
							// with width 107 and the second at x = 108 with width 84.
							imageRct.Width = columnLeft + column.Width + _columnSpace - _borderSize;
						}
						else if (k == nColumns - 1) // Last button ColumnHeader
						{
							imageRct.X = columnLeft;
							imageRct.Width = column.Width + _columnSpace - _borderSize;
						}
						else // middle column elements
						{
							imageRct.X = columnLeft;
							imageRct.Width = column.Width + _columnSpace;
						}

						//Correct the last item so that its corresponding column header reach the border of the list item.
						if ((imageRct.X + imageRct.Width + _borderSize) >= this.Width)
						{
							// A button that reaches the right border is clipped to it. If nothing
							// remains, it keeps _columnSpace pixels.
							imageRct.Width = this.Width - _borderSize - imageRct.X;
							if (imageRct.Width <= 0) // Fail safe to get at least _columnSpace amount of the items column
							{
								imageRct.Width = _columnSpace;
							}
						}

						sz = g.MeasureString(column.Text, _fontColumnHeader);
						// DrawColumnHeaderButton draws the text with this brush, so its color must
						// be set here.
						_solidBrush.Color  = Color.Black;
						textY = (cH - (int)sz.Height)/2;

						// Column text align.
						switch (column.TextAlign)
						{
							case HorizontalAlignment.Center:
								textX = columnLeft + (column.Width - (int)(sz.Width))/2;
								break;
							case HorizontalAlignment.Right:
								textX = columnLeft + (column.Width - (int)(sz.Width));
								break;
							case HorizontalAlignment.Left:
							default:
								textX = columnLeft + _columnSpace;
								break;
						}

						// Draw buttons
						DrawColumnHeaderButton(g, imageRct, column.Text, textX, textY,
							(int)(sz.Width), column);

						columnLeft = columnLeft + column.Width + _columnSpace;
					} // End draw column headers
				}
			}
			catch (Exception e)
			{
				ExceptionHandler.GenerateException(this, "DrawColumnHeaders", e);
			}
		}

		private void StretchImage(Graphics g, Image image, Rectangle rect)
		{
			// Off Windows CE, System.Drawing stretches the image into the rectangle itself.
			if (Environment.OSVersion.Platform != PlatformID.WinCE)
			{
				g.DrawImage(image, rect, 0, 0, image.Width, image.Height, GraphicsUnit.Pixel);
				return;
			}
			using (Graphics gSrc = Graphics.FromImage(image))
			{
				IntPtr hdcDest = g.GetHdc();
				IntPtr hdcSrc = gSrc.GetHdc();

				try
				{
					// When running on top of .NET CE use the coredll StretchBlt function (GDI.dll is not available)
					StretchBltCE(hdcDest, rect.X, rect.Y, rect.Width, rect.Height, hdcSrc, 0, 0, image.Width, image.Height, (uint)SRCCOPY);
				}
				finally
				{
					// Both HDCs are released in finally. A Graphics object can't draw while its
					// HDC is held.
					gSrc.ReleaseHdc(hdcSrc);
					g.ReleaseHdc(hdcDest);
				}
			}
		}

		private void DrawColumnHeaderButton(Graphics g, Rectangle colHeaderButtonRect, string text, int x, int y, int textWidth, ColumnHeader col)
		{
			try
			{
				Image imageMid = null;
				Image imageLeft = null;
				Image imageRight = null;
			
				//
				// Load the pressed images if the button is pressed, otherwise
				// load the normal images.
				//

				if( col.Pressed )
				{
					imageMid   = _imgLVHMidPressed;
					imageLeft  = _imgLVHLeftPressed;
					imageRight = _imgLVHRightPressed;
				}
				else
				{
					imageMid   = _imgLVHMid;
					imageLeft  = _imgLVHLeft;
					imageRight = _imgLVHRight;
				}

				//
				// Draw the button.
				//

				if( imageMid != null )
				{
                    StretchImage(g, imageMid, colHeaderButtonRect);
				}

				// Left and right caps are drawn at natural size over the stretched middle.
				if( imageLeft != null )
				{
					g.DrawImage( imageLeft, colHeaderButtonRect.X, colHeaderButtonRect.Y );

				}

				if( imageRight != null )
				{
					g.DrawImage( imageRight, colHeaderButtonRect.X + colHeaderButtonRect.Width - imageRight.Width, colHeaderButtonRect.Y );
				}

				//
				// Load the sorting image.
				//

				Image sortImage = null;

				// The sort arrow appears only on the current sort column when it has a sorter. It
				// sits one column spacing right of the text, 2 px from the top.
				if( col == _sortColumn && col.HeaderSorter != null )
				{
					switch( col.Sorting )
					{
						case SortOrder.Descending:
							if( col.Pressed ) sortImage = _imgLVHSortDownPressed;
							else              sortImage = _imgLVHSortDown;
							break;

						case SortOrder.Ascending:
							if( col.Pressed ) sortImage = _imgLVHSortUpPressed;
							else              sortImage = _imgLVHSortUp;
							break;

						default:        // None
							break;
					}
				}
		
				//
				// Offset the text by a pixel if the button is pressed.
				//

				if( col.Pressed )
				{
					// A pressed button shifts its text and arrow by one pixel.
					x++;
					y++;
				}

				//
				// Draw the sort image if there is one.
				//

				if( sortImage != null )
				{
					Rectangle destRect = new Rectangle();
					destRect.X = _columnSpace + x + textWidth;
					destRect.Y = 2;
					destRect.Width   = sortImage.Width;
					destRect.Height  = sortImage.Height;
					g.DrawImage(sortImage, destRect,
						0,0,sortImage.Width, sortImage.Height,
						GraphicsUnit.Pixel, _imageAttributeTransparent);
				}

				//
				// Draw the column text.
				//

				g.DrawString( text, _fontColumnHeader, _solidBrush, x, y);
			}
			catch (Exception e)
			{
				ExceptionHandler.GenerateException(this, "DrawColumnHeaderButton", e);
			}
		}

		/// <summary>
		/// Truncate the specified text so it fits into a column with the specified width.
		/// </summary>
		private string FitTextIntoColumn(string text, int columnWidth, Graphics graphics, out SizeF textSize)
		{
			textSize = new SizeF(0, 0);
			try
			{
				int textWidth = 0;
				int ellipsesWidth = 0;

				string kTruncatedText = "...";

				//
				// Find the size of the truncation text.
				//

				textSize = graphics.MeasureString( kTruncatedText, this.Font );
				ellipsesWidth = (int)(textSize.Width);

				//
				// Get the size of the new text.
				//

				textSize = graphics.MeasureString( text, this.Font );
				textWidth = (int)(textSize.Width);

				//
				// Check if it fits.
				//

				if( textWidth > columnWidth && columnWidth > 0 )
				{
					//
					// Iterate through all characters until we have a string
					// that fits.
					//

					int cur = 1;
					// Reached only when the text is wider than a positive column, so the text has
					// at least one character. A column width of zero or less leaves the text
					// untouched.
					StringBuilder temp = new StringBuilder( text[0].ToString() );

					textSize = graphics.MeasureString( temp.ToString(), this.Font );
					textWidth = (int)(textSize.Width);

					// Characters are added until prefix plus "..." reaches the column width, and
					// the character that crosses it is kept. The result can therefore be up to one
					// character wider than the column. With a 60 px column and a 12 px ellipsis,
					// the loop ends at the first prefix at least 48 px wide. At least one
					// character always remains.
					while( textWidth + ellipsesWidth < columnWidth && cur < text.Length )
					{
						temp.Append( text[cur++].ToString() );
						textSize = graphics.MeasureString( temp.ToString(), this.Font );
						textWidth = (int)(textSize.Width);
					}

					text = temp.ToString() + kTruncatedText;
					// The returned size describes the final, possibly truncated string.
					// DrawListItems uses it for alignment.
					textSize = graphics.MeasureString( text, this.Font );
				}
			} 
			catch (Exception e)
			{
				ExceptionHandler.GenerateException(this,"FitTextIntoColumn", e);
			}
			return text;
		}

		#endregion

		#region Render helpers
		private void ColumnHeaderClicked( MouseEventArgs e )
		{
			try
			{
				//
				// Store the width of all columns that precedes the clicked one.
				//

				if( _columnHeaders.Count > 0 )
				{
					int cursor = this._paddingLeft;
					ColumnHeader column;

					for( int i = 0; i < _columnHeaders.Count; ++i )
					{
						column = _columnHeaders[i];

						// The hit test sums column widths from the left padding. The last column
						// also takes any click right of all columns.
						cursor += column.Width;

						//
						// Check if it is this column that has been clicked.
						//
					

						if( cursor > e.X || i == _columnHeaders.Count - 1 )
						{
							//
							// Check which sorting order.
							//

							if( column.HeaderSorter != null &&
								column.Sorting != SortOrder.None &&
								this.HeaderStyle == ColumnHeaderStyle.Clickable )
							{
								// A new sort column starts ascending, and clicking the same column
								// again flips the order. Only columns with a HeaderSorter, a
								// Sorting other than None and a Clickable header style react.
								if( column != _sortColumn )
								{
									_sortColumn = column;
									this.Sorting = SortOrder.Ascending;
								}
								else if( this.Sorting == SortOrder.Ascending )
								{
									this.Sorting = SortOrder.Descending;
								}
								else
								{
									this.Sorting = SortOrder.Ascending;
								}

								// 
								// Show that the column is being pressed.
								//

								column.Pressed = true;
								// OnMouseUp clears the pressed state again through this flag.
								_columnMouseUpEnabled = true;

								if( column.HeaderSorter != null )
								{
									column.Sort();
									// The event carries the column index and is raised after the
									// sort.
									OnColumnClick(new ColumnClickEventArgs( i ));
								}
							}

							break;
						}

						// Columns left of the clicked one are marked not pressed. Those after it
						// are untouched.
						column.Pressed = false;
					}
				}
			}
			catch (Exception ex)
			{
				ExceptionHandler.GenerateException(this,"ColumnHeaderClicked", ex);
			}
		}

		private void Scroll(ScrollType type)
		{
			try
			{
				switch (type)
				{
					case ScrollType.ScrollUp:
						if (_currentScrollIndex > 0)
						{
							if (_view == View.SmallIcon)
							{
								// In SmallIcon one step is a whole row, that is, the column count.
								if (_currentScrollIndex - _columnHeaders.Count > 0)
								{
									_currentScrollIndex -= _columnHeaders.Count;
								}
								else
								{
									_currentScrollIndex = 0;
								}
							}
							else
							{
								_currentScrollIndex--;
							}
							OnScopeChange(EventArgs.Empty);
						}
						break;
					case ScrollType.ScrollDown:
						if (_currentScrollIndex < _items.Count-1)
						{
							if (_view == View.SmallIcon)
							{
								_currentScrollIndex += _columnHeaders.Count;
							}
							else
							{
								_currentScrollIndex++;
							}
							OnScopeChange(EventArgs.Empty);
						}
						break;
					case ScrollType.PageUp:
						// Page up keeps one row of overlap: with a page of 8 and top 20, the new
						// top is 13. Within the first page it goes to 0.
						if (_currentScrollIndex > _nofItemsInPage)
						{
							if (_view == View.SmallIcon)
							{
								_currentScrollIndex = _currentScrollIndex - _nofItemsInPage + _columnHeaders.Count;
							}
							else
							{
								_currentScrollIndex = _currentScrollIndex - _nofItemsInPage + 1;
							}
						}
						else
						{
							_currentScrollIndex = 0;
						}
						// ScopeChange is raised for page moves even when the top index did not
						// change.
						OnScopeChange(EventArgs.Empty);
						break;
					case ScrollType.PageDown:
						// Page down also keeps one row: 50 items, page 10, top 20 gives 29. Near
						// the end it jumps to the last full page (top 35 gives 40). In SmallIcon
						// it then rounds up to a row start: 50 items, page 12 over 3 columns gives
						// 38, then 39.
						if (_currentScrollIndex < _items.Count-2*_nofItemsInPage)
						{
							if (_view == View.SmallIcon)
							{
								_currentScrollIndex = _currentScrollIndex + _nofItemsInPage - _columnHeaders.Count;
							}
							else
							{
								_currentScrollIndex = _currentScrollIndex + _nofItemsInPage - 1;
							}
						}
						else if (_currentScrollIndex < _items.Count-1 && _items.Count > _nofItemsInPage)
						{
							_currentScrollIndex = _items.Count - _nofItemsInPage;
							if (_view == View.SmallIcon && _currentScrollIndex % _columnHeaders.Count > 0)
							{
								_currentScrollIndex = _currentScrollIndex +_columnHeaders.Count - _currentScrollIndex % _columnHeaders.Count;
							}
						}
						OnScopeChange(EventArgs.Empty);
						break;
					default:
						break;
				}
			
				// Update view
				Invalidate();
				}
			catch (Exception e)
			{
				ExceptionHandler.GenerateException(this, "Scroll", e);
			}
		}

		internal void ItemAdded(int index)
		{
			try
			{
				// Keeps _selectedIndex on the same item: inserting at or before it shifts it by
				// one. With no selection (-1) nothing changes.
				if (index <= SelectedIndex)
				{
					_selectedIndex++;
				}
				Invalidate();
			}
			catch (Exception e)
			{
				ExceptionHandler.GenerateException(this, "ItemAdded", e);
			}
		}

		internal void ItemRemoved(int index)
		{
			try
			{
				// Removing the selected item clears the selection through the property, which
				// raises SelectedIndexChanged. Removing an item before it shifts the index down.
				if (index == SelectedIndex)
				{
					SelectedIndex = -1;
				}
				else if (index < SelectedIndex)
				{
					_selectedIndex--;
				}
				Invalidate();
			}
			catch (Exception e)
			{
				ExceptionHandler.GenerateException(this, "ItemRemoved", e);
			}
		}

		internal void ItemsClear()
		{
			try
			{
				// Scroll and selection are reset directly, so Clear raises no
				// SelectedIndexChanged.
				_currentScrollIndex = 0;
				_selectedIndex = -1;
				Invalidate();
			}
			catch (Exception e)
			{
				ExceptionHandler.GenerateException(this, "ItemsClear", e);
			}
		}

		/// <summary>
		/// Calculate an area to repaint
		/// </summary>
		/// <param name="Index">The Index to repaint.</param>
		internal void Invalidate(int Index)
		{
			try
			{
				// Is the item visible
				if ((Index >= _currentScrollIndex) && 
					(Index < _currentScrollIndex + _nofItemsInPage))
				{
					// Calc the area to repaint
					int yPos = 0;
					if (ColumnHeaderEnabled)
					{
						// Assumes one item per row. Example: header 25, row 32, top 2, index 5
						// gives y = 121.
						yPos = _colHeaderHeight + _rowHeight * (Index - _currentScrollIndex);
					}
					else
					{
						yPos = _rowHeight * (Index - _currentScrollIndex);
					}

					Rectangle rectDraw = new Rectangle(0, yPos, Width, _rowHeight);
					base.Invalidate(rectDraw);
				}
			}
			catch (Exception e)
			{
				ExceptionHandler.GenerateException(this, "Invalidate", e);
			}		
		}

		private void StartToolTipTimer()
		{
			try
			{
				if (_toolTipTimer == null)
				{
					_toolTipTimer = new Timer();
					_toolTipTimer.Interval = 500;
					_toolTipTimer.Tick += new EventHandler(ToolTipTimer);
				}
				_toolTipTimer.Enabled = true;
			}
			catch (Exception e)
			{
				ExceptionHandler.GenerateException(this, "StartToolTipTimer", e);
			}
		}

		private void StopToolTipTimer()
		{
			try
			{
				if (_toolTipTimer != null)
				{
					_toolTipTimer.Enabled = false;
				}
			}
			catch (Exception e)
			{
				ExceptionHandler.GenerateException(this, "StopToolTipTimer", e);
			}
		}

		private void ToolTipTimer(object sender, EventArgs e)
		{
			// The first tick shows the tooltip and stops the timer. _toolTipActive then makes
			// OnMouseUp skip activation.
			if (!_toolTipActive)
			{
				DrawToolTip(_toolTipItem, _toolTipPoint.X, _toolTipPoint.Y);
				StopToolTipTimer();
			}
			_toolTipActive = true;
		}

		/// <summary>
		/// Static: one tooltip form and text box are shared by every ListView. Dispose of any
		/// instance disposes them, and DrawToolTip creates new ones when they are null.
		/// </summary>
		private static Form _toolTipForm;
		private static TextBox _toolTipTextBox;
		private bool _toolTipActive = false;
		private Timer _toolTipTimer;
		private ListViewItem _toolTipItem;
		private Point _toolTipPoint;

		private void _toolTipForm_LostFocus(object o, EventArgs e)
		{
			_toolTipForm.Hide();
			_toolTipActive = false;
		}

		private void StartTapAndHoldTimer()
		{
			try
			{
				if (_timer == null)
				{
					// Init selection timer.
					_timer = new Timer();
					_timer.Interval = 40;
					_timer.Tick +=new EventHandler(TapAndHoldTimer);
				}
				// Start timer
				_timer.Enabled = true;
				_tapAndHoldCounter = 0;
			}
			catch (Exception e)
			{
				ExceptionHandler.GenerateException(this, "StartTapAndHoldTimer", e);
			}
		}

		private void StopTapAndHoldTimer()
		{
			try
			{
				if (_timer != null)
				{
					_timer.Enabled = false;
					_tapAndHoldActivated = false;
					_tapAndHoldCounter = 0;
				}
			}
			catch (Exception e)
			{
				ExceptionHandler.GenerateException(this, "StopTapAndHoldTimer", e);
			}
		}

		private void TapAndHoldTimer(Object sender, EventArgs e)
		{
			try
			{
				// Count ticks
				_tapAndHoldCounter++;

				// Ticks are 40 ms apart, so the menu opens on the eleventh tick, about 440 ms
				// after the press. Ticks 3 to 10 draw eight dots, one full turn.
				if ((_tapAndHoldCounter > 10) && (this.ContextMenu != null))
				{
					// Order matters. StopTapAndHoldTimer clears the counter and the activated
					// flag, so no more dots are painted. TapAndHold subscribers run before the
					// menu appears. _menuFormClosing is cleared so the pressed item keeps its
					// highlight while the menu is open.
					_tapAndHoldActivated = false;
					_contextMenuOpen = true;
					StopTapAndHoldTimer();
					OnTapAndHold( EventArgs.Empty );
					_menuFormClosing = false;
					// Subscribed once however often the menu opens.
					this.ContextMenu.LostFocus -= new EventHandler(ContextMenu_MenuLostFocus);
					this.ContextMenu.LostFocus += new EventHandler(ContextMenu_MenuLostFocus);
					this.ContextMenu.Show(this, _tapAndHoldPoint);
				}
				else if((_tapAndHoldActivated) && (_tapAndHoldCounter > 2) )
				{
					_tapAndHoldRect = CalcTapAndHoldRect(_tapAndHoldCounter);
					// Only the dot's rectangle is invalidated. OnPaint sees _tapAndHoldActivated
					// and draws just the ellipse instead of rebuilding the list.
					base.Invalidate(_tapAndHoldRect);
				}
			}
			catch (Exception ex)
			{
				ExceptionHandler.GenerateException(this,"TapAndHoldTimer", ex);
			}
		}
		
		/// <summary>
		/// Calc tapAndHold rect
		/// </summary>
		/// <param name="counter">Timer Counter.</param>
		/// <returns>Tap and hold rect.</returns>
		private Rectangle CalcTapAndHoldRect(int counter)
		{
			// The dot walks a circle of radius 40 around the press point, 45 degrees clockwise per
			// tick, starting straight above at counter 3. Counter 3 gives 90 degrees, so X = px -
			// 4 and Y = py - 44. Counter 4 gives 45 degrees, up and to the right. Each dot rect is
			// 13 px square (40/5 + 5).
			double radianCounter = (5 - counter) * 45 * Math.PI / 180.0;
			double rectSize = 40.0;
			double temp = 0.0;
			Rectangle rectTemp = new Rectangle(0, 0, (int)rectSize/5 + 5, (int)rectSize/5 + 5);
		
			try
			{
				temp = _tapAndHoldPoint.X + rectSize * Math.Cos(radianCounter) - rectSize/10.0;
				rectTemp.X = (int)temp;

				temp = _tapAndHoldPoint.Y - (int)rectSize * Math.Sin(radianCounter) - (int)(rectSize/10);
				rectTemp.Y = (int)temp;

				// Above counter 11 the rect encloses the whole ring instead: 90 px square from (px
				// - 45, py - 45).
				if (counter > 11)
				{
					rectTemp.X = _tapAndHoldPoint.X - (int)rectSize - 5;
					rectTemp.Y = _tapAndHoldPoint.Y - (int)rectSize - 5;
					rectTemp.Width = (int)rectSize * 2 + 10;
					rectTemp.Height = (int)rectSize * 2 + 10;
				}

				return rectTemp;
			}
			catch (Exception e)
			{
				ExceptionHandler.GenerateException(this, "CalcTapAndHoldRect", e);
			}
			return rectTemp;
		}

		private void ReCreateImage(Graphics g)
		{
			try
			{
				// Calc data
				CalcRowHeightAndScrolls();
				CalcItemsPerPage();
				
				// Draw list background
				DrawListBackground(g);

				// Draw border
				DrawListViewBorder(g, this.ClientRectangle);

				// Draw watermarks
				DrawWatermarks(g);

				// Draw items
				DrawListItems(g);
					
				// Draw scroll indicator
				DrawScrollIndicator(g, this.ClientRectangle);

				// Draw item counter
				DrawItemCounter(g);
			}
			catch (Exception e)
			{
				ExceptionHandler.GenerateException(this,"ReCreateImage", e);
			}
		}

		private void ContextMenu_MenuLostFocus(object sender, System.EventArgs e)
		{
			try
			{
				// Deselect the selected index?
				if (!_showSelection && _selectedIndex != -1)
				{
					// Deselect index
					_items[_selectedIndex].Selected = false;
				}
			
				_menuFormClosing = true;
				_contextMenuOpen = false;
				Invalidate();
			}
			catch (Exception ex)
			{
				ExceptionHandler.GenerateException(this,"ContextMenu_MenuLostFocus", ex);
			}
		}

		/// <summary>
		/// Derives _rowHeight and the on-screen button rectangles. An explicit ItemHeigth is used
		/// as is. Otherwise the height comes from the checkbox image or the current view's image
		/// list, never below 32 px. The zoom step is applied last: each zoom-in step adds 2 px, so
		/// step -3 adds 6.
		/// </summary>
		private void CalcRowHeightAndScrolls()
		{
			try
			{
				// Check if the itemHeight has been set.
				if (_itemHeight != -1)
				{
					// Set row heigth.
					_rowHeight = _itemHeight;
				}
				else
				{
					if (this.CheckBoxes)
					{
						_rowHeight = _imgCheckBoxChecked.Height;
					}
					else
					{
						// Set rowheigth..
						if (((View == View.SmallIcon) ||
							(View == View.Details) ||
							(View == View.List)) &&
							(_smallImageList != null))
						{
							_rowHeight = _smallImageList.ImageSize.Height;
						}
						else if (View == View.LargeIcon &&
							_largeImageList != null)
						{
							_rowHeight = _largeImageList.ImageSize.Height;
						}
						else
						{
							_rowHeight = 32;		
						}
					}

					// Check if rowheigt is lower than default.
					if (_rowHeight < 32)	// Min heigth
					{
						_rowHeight = 32;
					}
				}

				// Sroll indicator heigth...
				int yOffset = GetYOffset();
				// Change the size of scroll bars when the size of watermark has been changed.
				switch (_waterMarkSize)
				{
					// Small and Medium use the same layout with 30 x 27 and 40 x 37 buttons.
					case ScrollImageSize.Small:
						_destRectScrollUp = new Rectangle(Width - 36, 1 + yOffset, 30, 27);
						_destRectScrollDown = new Rectangle(Width - 36, Height - 28, 30, 27);
						_destRectPageUp = new Rectangle(Width - 60 - 4, 1 + yOffset, 30, 27);
						_destRectPageDown = new Rectangle(Width - 60 - 4, Height - 28, 30, 27);
						_destRectZoomIn = new Rectangle(Width - 30 - 60 - 8, 1 + yOffset, 30, 27);
						_destRectZoomOut = new Rectangle(Width - 30 - 60 - 8, Height - 28, 30, 27);
						break;
					case ScrollImageSize.Medium:
						_destRectScrollUp = new Rectangle(Width - 46, 1 + yOffset, 40, 37);
						_destRectScrollDown = new Rectangle(Width - 46, Height - 38, 40, 37);
						_destRectPageUp = new Rectangle(Width - 40 - 40 - 4, 1 + yOffset, 40, 37);
						_destRectPageDown = new Rectangle(Width - 40 - 40 - 4, Height - 38, 40, 37);
						_destRectZoomIn = new Rectangle(Width - 80 - 40 - 8, 1 + yOffset, 40, 37);
						_destRectZoomOut = new Rectangle(Width - 80 - 40 - 8, Height - 38, 40, 37);
						break;
					case ScrollImageSize.Large:
					default:
						// Large buttons are 55 x 50, right-aligned in three columns: scroll at
						// Width - 60, page at Width - 114, zoom at Width - 173. With Width 640
						// that is x = 580, 526 and 467. Top buttons start at the header or counter
						// offset, bottom ones 51 px above the bottom edge.
						_destRectScrollUp = new Rectangle(Width - 60, 1 + yOffset, 55, 50);
						_destRectScrollDown = new Rectangle(Width - 60, Height - 51, 55, 50);
						_destRectPageUp = new Rectangle(Width - 55 - 55 - 4, 1 + yOffset, 55, 50);
						_destRectPageDown = new Rectangle(Width - 55 - 55 - 4, Height - 51, 55, 50);
						_destRectZoomIn = new Rectangle(Width - 55 - 55 - 55 - 8, 1 + yOffset, 55, 50);
						_destRectZoomOut = new Rectangle(Width - 55 - 55 - 55 - 8, Height - 51, 55, 50);
						break;
				}

				// Zoom font...
				_rowHeight += -_zoomStep * 2;
			}
			catch (Exception e)
			{
				ExceptionHandler.GenerateException(this, "CalcRowHeightAndScrolls", e);
			}
		}

		private void CalcItemsPerPage()
		{
			try
			{
				// Calc vertical positions offset
				if (ColumnHeaderEnabled)
				{
					// Example: client height 300, header 25, row 32 gives 8 rows.
					_nofItemsInPage = (ClientRectangle.Height - _colHeaderHeight) / _rowHeight;
				}
				else if (_view == View.SmallIcon)
				{
					if (_columnHeaders.Count > 0)
					{
						// ColumnHeaderEnabled requires Details, so SmallIcon always lands here,
						// and a page counts cells. With 300 px, 32 px rows and 3 columns that is 9
						// rows x 3 = 27. With no columns the previous value is kept.
						_nofItemsInPage = (ClientRectangle.Height / _rowHeight) * _columnHeaders.Count;
					}
				}
				else
				{
					_nofItemsInPage = this.ClientRectangle.Height / _rowHeight;
				}
			}
			catch (Exception e)
			{
				ExceptionHandler.GenerateException(this, "CalcItemsPerPage", e);
			}
		}

		private int GetYOffset()
		{
			int yOffset = 0;
			try
			{
				// Check what kind of list, do the offset math...
				if (ColumnHeaderEnabled)
				{
					// Only header control...
					yOffset = _colHeaderHeight + _paddingTop;
				}
				else if (_showNofItems)
				{
					// The counter gets its own 10 px band only when there is no header. With a
					// header it is drawn inside the header row.
					yOffset = _paddingTop + _paddingNumberItems; 
				}
				else
				{
					yOffset = _paddingTop;
				}
			}
			catch (Exception e)
			{
				ExceptionHandler.GenerateException(this,"GetYOffset", e);
			}
			return yOffset;
		}

		private int GetColumnPressed(MouseEventArgs e, out int leftOffset)
		{
			int x = _paddingLeft;
			// leftOffset returns the left edge of the hit column. A return of -1 means the tap was
			// right of every column.
			leftOffset = _paddingLeft;

			try
			{
				// Get selected column header.
				for (int i = 0; i < _columnHeaders.Count; i++)
				{ 
					x += _columnHeaders[i].Width;
					// Is the pressed point in the column
					if (e.X < x)
					{
						return i;
					}

					leftOffset = leftOffset + _columnHeaders[i].Width;
				}
			}
			catch (Exception ex)
			{
				ExceptionHandler.GenerateException(this,"GetColumnPressed", ex);
			}
			return -1;
		}

		/// <summary>
		/// Calc the index of the item that was pressed.
		/// </summary>
		/// <param name="e">MouseEventArgs.</param>
		/// <returns>Index of item pressed, -1 if no item.</returns>
		private int GetIndexPressed(MouseEventArgs e)
		{
			try
			{
				// Calc index to the first visiable element
				int yOffset = GetYOffset();

				// Sanyty check
				Size size = Size;
				if (e.X < 0) // less than zero
				{	
					return -1;
				}
				if (e.X > size.Width) // more than width
				{
					return -1;
				}
				// Taps on or above the header or top offset never hit an item.
				if (e.Y <= yOffset) // Above the topmost item
				{
					return -1;
				}

				// Row under the pointer, measured from the first item's top. With yOffset 1 and
				// row 32, y = 70 is row 2.
				int col = _currentScrollIndex + (e.Y-yOffset)/_rowHeight;
				int dummy;

				if (View == View.SmallIcon)
				{
					// In SmallIcon the row becomes a cell index. With top 6, 3 columns and row 2
					// this gives 12, plus the column under the pointer.
					col = _currentScrollIndex + (col - _currentScrollIndex) * _columnHeaders.Count;
					col = col + GetColumnPressed(e, out dummy);
				}

				// Out of the bounds
				if (col >= _items.Count)
				{
					return -1;
				}

				return col;
			}
			catch (Exception e1)
			{
				ExceptionHandler.GenerateException(this,"GetIndexPressed", e1);
			}
			return -1;
		}

		/// <summary>
		/// Get the scrlool that was pressed.
		/// </summary>
		/// <param name="e">The mouseeventargs</param>
		/// <param name="scrollRegionClicked">Whether the click was inside any scoll region</param>
		/// <returns>The scroll area pressed</returns>
		private ScrollType GetScrollPressed(MouseEventArgs e, out bool scrollRegionClicked)
		{
			try
			{

				// Calc state
				if ((scrollRegionClicked = this._destRectPageDown.Contains( e.X, e.Y) )
					&& (_scrollBarState == ScrollButtonState.ScrollDown ||
					_scrollBarState == ScrollButtonState.ScrollUpAndDown))
				{
					return ScrollType.PageDown;
				}
				
				// Checks stop at the first button area containing the point. scrollRegionClicked
				// reports that hit even when the button there is inactive and None is returned.
				// Button states come from the last paint, so hit tests match what is drawn.
				if ((!scrollRegionClicked) && (scrollRegionClicked = this._destRectScrollDown.Contains( e.X, e.Y) )
					&& (_scrollBarState == ScrollButtonState.ScrollDown ||
					_scrollBarState == ScrollButtonState.ScrollUpAndDown))
				{
					return ScrollType.ScrollDown;
				}

				if ((!scrollRegionClicked) && (scrollRegionClicked = this._destRectPageUp.Contains( e.X, e.Y) )
					&& (_scrollBarState == ScrollButtonState.ScrollUp ||
					_scrollBarState == ScrollButtonState.ScrollUpAndDown))
				{
					return ScrollType.PageUp;
				}

				if ((!scrollRegionClicked) && (scrollRegionClicked = this._destRectScrollUp.Contains( e.X, e.Y) )
					&& (_scrollBarState == ScrollButtonState.ScrollUp ||
					_scrollBarState == ScrollButtonState.ScrollUpAndDown))
				{
					return ScrollType.ScrollUp;
				}

				return ScrollType.None;
			}
			catch (Exception e1)
			{
				ExceptionHandler.GenerateException(this,"GetScrollPressed", e1);
			}
			scrollRegionClicked = false;
			return ScrollType.None;
		}

		/// <summary>
		/// Get the zoom direction selected.
		/// </summary>
		/// <param name="e">The mouse event.</param>
		/// <param name="zoomRegionClicked">True if in zoom region.</param>
		/// <returns>1 if zoom out, -1 if zoom in, 0 if no zoom.</returns>
		private int GetZoomPressed(MouseEventArgs e, ref bool zoomRegionClicked)
		{
			//
			// Check if the either the left corner or the right one has
			// been clicked
			//

			try
			{
				if (this._zoomable)
				{
					// Returns 1 for the zoom-out area and -1 for zoom-in, only while that step is
					// still allowed. This matches which buttons DrawWatermarks draws. The flag is
					// only ever set here, so a scroll region hit passed in is kept.
					if (this._destRectZoomOut.Contains( e.X, e.Y) && 
						_zoomStep < ZOOM_MAXSTEPS)
					{
						zoomRegionClicked = true;
						return 1;
					}
					if (this._destRectZoomIn.Contains( e.X, e.Y) && 
						_zoomStep > -ZOOM_MAXSTEPS)
					{
						zoomRegionClicked = true;
						return -1;
					}
				}
			}
			catch (Exception e1)
			{
				ExceptionHandler.GenerateException(this,"GetZoomPressed", e1);
			}
			return 0;
		}

		/// <summary>
		/// Zoom in, larger and larger text.
		/// </summary>
		private void ZoomIn()
		{
			// Zoom steps range from -3 to 3. Zooming in lowers the step and enlarges the font by 2
			// pt, so three steps from 12 pt give 18 pt and rows 6 px taller.
			if (_zoomStep > -ZOOM_MAXSTEPS)
			{
				_zoomStep--;

				increaseFont();
			}
		}
		private float _font;

		private void increaseFont()
		{
			try
			{
				_font = _font + _nFontStep;
				Font = new Font("TpsFont.Font10b", _font, FontStyle.Bold);
			}
			catch (Exception e)
			{
				ExceptionHandler.GenerateException(this,"increaseFont", e);
			}
		}

		/// <summary>
		/// Zoom out, smaller and smaller texts.
		/// </summary>
		private void ZoomOut()
		{
			if (_zoomStep < ZOOM_MAXSTEPS)
			{
				_zoomStep++;

				decreaseFont();
			}
		}

		private void decreaseFont()
		{
			try
			{
				_font = _font - _nFontStep;
				Font = new Font("TpsFont.Font10b", _font, FontStyle.Bold);
			}
			catch (Exception e)
			{
				ExceptionHandler.GenerateException(this,"decreaseFont", e);
			}
		}

		#endregion

		#region Generate Events
		/// <summary>
		/// Raises the <see cref="ItemCheck"/> event.
		/// </summary>
		/// <param name="e">An <see cref="ItemCheckEventArgs"/> containing the event data.</param>
		protected virtual void OnItemCheck(ItemCheckEventArgs e) 
		{
			if (ItemCheck != null) 
			{
				try 
				{
					Cursor.Current = Cursors.WaitCursor;
					ItemCheck(this, e);
				}
				catch (Exception ex) 
				{
					ExceptionHandler.GenerateException(this, "OnItemCheck", ex);
				}
				finally
				{
					Cursor.Current = Cursors.Default;
				}
			}
		}

		/// <summary>
		/// Raises the <see cref="ItemActivate"/> event.
		/// </summary>
		/// <param name="e">An <see cref="EventArgs"/> containing the event data.</param>
		protected virtual void OnItemActivate(EventArgs e) 
		{
			if (ItemActivate != null) 
			{
				try 
				{
					Cursor.Current = Cursors.WaitCursor;
					ItemActivate(this, e);
				}
				catch (Exception ex) 
				{
					ExceptionHandler.GenerateException(this, "OnItemActivate", ex);
				}
				finally
				{
					Cursor.Current = Cursors.Default;
				}
			}
		}

		/// <summary> 
		/// Raises the ScopeChange event.
		/// </summary>
		/// <param name="e">An EventArgs object containing the data associated with the event.</param>
		protected void OnScopeChange(EventArgs e) 
		{
			try
			{
				if (ScopeChange != null)
				{
					// Invoke any subscribers
					ScopeChange(this, e);
				}
			}
			catch (Exception ex) 
			{
				ExceptionHandler.GenerateException(this,"OnScopeChange", ex);
			}
		}

		/// <summary>
		/// Raises the ColumnClick event.
		/// </summary>
		/// <param name="args">The arguments for the event.</param>
		protected void OnColumnClick(ColumnClickEventArgs args)
		{
			try
			{
				if (ColumnClick != null)
				{
					// Invoke any subscribers.
					ColumnClick(this, args);
				}
			}
			catch( Exception ex )
			{
				ExceptionHandler.HandleException(this,"OnColumnClick", ex );
			}
		}

		/// <summary> 
		/// Raises the TapAndHold event.
		/// </summary>
		/// <param name="e">An EventArgs object containing the data associated with the event.</param>
		protected void OnTapAndHold(EventArgs e) 
		{
			try
			{
				if (TapAndHold != null)
				{
					// Invoke any subscribers
					TapAndHold(this, e);
				}
			}
			catch (Exception ex) 
			{
				ExceptionHandler.GenerateException(this,"OnTapAndHold", ex);
			}
		}

		#endregion

		#region Overrides
		/// <summary>
		/// Raises the resize event.
		/// </summary>
		/// <param name="e">The event argument</param>
		protected override void OnResize(EventArgs e)
		{
			try
			{
				int yOff = 0;
				if (ColumnHeaderEnabled)
				{
					yOff += _colHeaderHeight;
				}

				// Items per page depend on the client height, so they are recomputed on every
				// resize.
				CalcItemsPerPage();
				base.OnResize( e );
				Invalidate();
			}
			catch(Exception ex)
			{
				ExceptionHandler.GenerateException(this,"OnResize", ex);
			}
		}

		/// <summary>
		/// OnPaint covers the whole client area, so skipping the default erase avoids a flash
		/// between erase and paint.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs e)
		{
			// Ignore erasing background.
		}

		/// <summary>
		/// Raises the paint event.
		/// </summary>
		/// <param name="e">contains the event data.</param>
		protected override void OnPaint(PaintEventArgs e)
		{
			// Everything is drawn to an off-screen bitmap the size of the client area and copied
			// in one DrawImage. A zero-size client gets a 1 x 1 bitmap because Bitmap rejects zero
			// dimensions.
			Bitmap bmp = null;
			Graphics g = null;
			try
			{
				// Cleared on every paint. This limits the window in which OnMouseDown swallows a
				// press after the menu closed to the time before the next repaint.
				_menuFormClosing = false;
				// Do lay outs of listview
				if(!_suspendLayOut)
				{
					// create database image
					if (ClientSize.Width == 0 || ClientSize.Height == 0)
					{
						// Create an empty bmp
						bmp = new Bitmap(1, 1);
					}
					else
					{
						// Create a bmp the size of the controls client area
						bmp = new Bitmap(ClientSize.Width, ClientSize.Height);
					}

					// Background off screen image.
					g = Graphics.FromImage( bmp ); 
					
					// Render on background image
					if (_tapAndHoldActivated)
					{
						// During tap-and-hold the fresh off-screen bitmap gets only the red dot,
						// not the list. The repaint is confined to the invalidated dot rect, so
						// dots drawn on earlier ticks stay on screen.
						_solidBrush.Color = Color.Red;
						g.FillEllipse(_solidBrush, _tapAndHoldRect);

						// Recomputed from the current counter so the rect matches the tick that
						// invalidated it.
						_tapAndHoldRect = CalcTapAndHoldRect(_tapAndHoldCounter);
					}
					else
					{
						ReCreateImage(g);
					}

					// Draw Image
					e.Graphics.DrawImage(bmp,0,0);
				}

				base.OnPaint(e);
			}
			catch (Exception ex)
			{
				ExceptionHandler.GenerateException(this,"OnPaint", ex);
			}
			finally
			{
				if (bmp != null)
				{
					bmp.Dispose();
					bmp = null;
				}
				if (g != null)
				{
					g.Dispose();
					g = null;
				}
			}
		}

		/// <summary> 
		/// Raises the SelectedIndexChanged event.
		/// </summary>
		/// <param name="e">An EventArgs object containing the data associated with the event.</param>
		protected virtual void OnSelectedIndexChanged(EventArgs e) 
		{
			if (SelectedIndexChanged != null) 
			{
				SelectedIndexChanged(this, e);
			}
		}

		private void DrawToolTip(ListViewItem item, int x, int y)
		{
			try
			{
				// Nothing is shown without an item, when nothing was truncated, or when the
				// top-level control's type has the name tested here.
				if (item != null && (this.TopLevelControl.GetType().Name != "TpsDRAVEVIOMenu") && _isTruncated)
				{
					string str = string.Empty;
					int toolTipWidth = 0;
					int toolTipHeight = 19;
					Graphics g = this.CreateGraphics();
					bool parameterDisplay = false;
					bool multiLine = false;

					// Trim away spaces from name
					str = item.Text.TrimStart(new Char[]{' '});

					// Get subitem to override name
					int currentWidth = 0;
					for (int i = 0; i < _columnHeaders.Count; i++)
					{
						// The column under x is found from the control's left edge, without
						// padding. Its sub item text replaces the item text.
						if (currentWidth + _columnHeaders[i].Width > x)
						{
							// This item should be the subitem
							str = item.SubItems[i].Text;
							toolTipWidth = (int)(g.MeasureString(str,TpsFont.CaptionFont)).Width+5;

							// The form is shown only when that text is wider than its column less
							// one row height of icon space.
							if (g.MeasureString(str,Font).Width > _columnHeaders[i].Width - _rowHeight)
							{
								parameterDisplay = true;
							}

							// Check if it fits.
							if (toolTipWidth <= this.Width)
							{
								// No multiline
								break;
							}
							else // Use multiline...
							{
								multiLine = true;
								break;
							}
						}
					
						currentWidth += _columnHeaders[i].Width;
					}
					g.Dispose();

					// Init tooltip.
					if (_toolTipForm == null)
					{
						// Create the form
						_toolTipForm = new Form();
						_toolTipForm.FormBorderStyle = FormBorderStyle.None;
						_toolTipForm.LostFocus += new EventHandler(_toolTipForm_LostFocus);

						// Create the textox
						_toolTipTextBox = new TextBox();
						_toolTipTextBox.Location = new Point(-1,-1);
						_toolTipTextBox.BorderStyle = BorderStyle.FixedSingle;
						_toolTipTextBox.Font = TpsFont.CaptionFont;
						_toolTipTextBox.Multiline = false;
						_toolTipTextBox.WordWrap = false;
						_toolTipTextBox.BackColor = Color.FromArgb(255, 255, 216);
						_toolTipTextBox.Enabled = false;
						_toolTipForm.Controls.Add(_toolTipTextBox);
					}

					Point newPoint = new Point();
					if (!multiLine)
					{
						// Standard tooltips.
						_toolTipTextBox.Multiline = false;
						_toolTipTextBox.WordWrap = false;
						// A single-line tooltip is centered on the tap and 39 px above it. It is
						// then kept 10 px inside the top-level control's width.
						newPoint = new Point(x - toolTipWidth/2, y-toolTipHeight-20);
						newPoint = this.PointToScreen(newPoint);

						// Check if the it fits the form
						// Adjust x position there is not space between yellow box and border...
						if ((newPoint.X + (toolTipWidth + 10)) > this.TopLevelControl.Width)
						{
							newPoint.X = this.TopLevelControl.Width - toolTipWidth - 10;
						}
						else if (newPoint.X < 10)
						{
							newPoint.X = 10;
						}
	
						// Adjust position of textbox
						_toolTipTextBox.Size = new Size(toolTipWidth + 2, toolTipHeight + 2);
					}
					else
					{
						// Multilined tooltips.
						_toolTipTextBox.Multiline = true;
						_toolTipTextBox.WordWrap = true;
						newPoint = new Point(5, y - toolTipHeight - 40);
						newPoint = this.PointToScreen(newPoint);

						// Extend height..
						toolTipHeight = toolTipHeight * (toolTipWidth/this.Width + 1);
						toolTipWidth = this.Width - 10;

						// Adjust position of textbox
						_toolTipTextBox.Size = new Size(toolTipWidth + 2, toolTipHeight + 2);
					}

					// Populate the tooltip
					// Quick fix for " in names
					_toolTipTextBox.Text = str.Replace("\"","");

					// Check if we are in desktop environment
					if (Environment.OSVersion.Platform != PlatformID.WinCE)
					{
						// Hide from taskbar when not in .NetCF
						// Not available in CF, therefore using reflection to set the property 
						PropertyInfo p = _toolTipForm.GetType().GetProperty("ShowInTaskbar");
						if (p != null)
						{
							p.SetValue(_toolTipForm, false, null);
						}
					}

					//
					// Show the form if there was truncation.
					//

					if( parameterDisplay )
					{
						_toolTipForm.Show();
					}

					_toolTipForm.Size = new Size(toolTipWidth, toolTipHeight);
					_toolTipForm.Location = newPoint;
				}
			}
			catch (Exception e)
			{
				ExceptionHandler.HandleException(this, "DrawToolTip", e);
			}
		}

		/// <summary>
		/// Raises the MouseDown event.
		/// </summary>
		/// <param name="e">The arguments object</param>
		protected override void OnMouseDown(MouseEventArgs e)
		{
			try
			{
				// A press that arrives after the context menu lost focus, and before the next
				// paint clears the flag, only ends that state. It neither selects nor scrolls, and
				// with _mouseUpEnabled false the following release fires no item events.
				if (_menuFormClosing) // Needs to be first..
				{
					_menuFormClosing = false;
					_mouseUpEnabled = false;
				}
				else
				{
					ListViewItem lvItem = null;
					// Captured so OnMouseUp arrives even if the release happens outside the
					// control.
					this.Capture = true;
					Point p = new Point(e.X, e.Y);
							
					// Coordinates for the top item.
					int yOffset = GetYOffset();
					int index = -1;

					// Nothing reacts when the list is empty, not even the scroll or zoom buttons.
					// Taps are tested in order: header row, scroll buttons, zoom buttons, items.
					if (_items.Count > 0)
					{
						// Get index from position
						index = GetIndexPressed(e);

						// Header, only if the column header is actived.
						if (e.Y < _colHeaderHeight &&
						ColumnHeaderEnabled)
						{
							//
							// Call the handler for clicking in the column header.
							//
							this.ColumnHeaderClicked( e );
						}
						else
						{
							bool scroll;
							ScrollType sType = GetScrollPressed(e, out scroll);

							// Is it scroll up or down
							if (sType != ScrollType.None)
							{
								Scroll(sType);
							}
							else
							{
								//
								// Get zoom direction.
								//

								int zoomDir;
								if( ( zoomDir = GetZoomPressed( e,ref scroll) ) != 0 )
								{
									if( zoomDir > 0 ) ZoomOut();
									else              ZoomIn();
								}
								else
								{
								// scroll is true when the tap fell inside a scroll button area,
								// even an inactive one. The tap then selects only when
								// SelectionEnabledOverScrollbuttons is set.
								if (this.SelectionEnabledOverScrollbuttons ||
									!scroll)
								{
									// Check that the click is within the selection area
									if ((e.X < _selectionWidth) &&
										(index >= 0) &&
										(index <= _items.Count -1 ))
									{
										// get item
										lvItem = (ListViewItem)_items[index];
										if (lvItem.Enabled)
										{			
											// Draw selection
											_mouseUpEnabled = true;
											// The earlier index is kept so OnMouseUp can restore
											// it if the release lands elsewhere.
											_previousSelectedIndex = SelectedIndex;
											SelectedIndex = index;
										}

										// Force painting 
										_solidBrush.Color = SelectionColor;

										// Need to display selected status
										if (lvItem != null && lvItem.Enabled && !_multiSelect)
										{
											// Refresh paints synchronously with the item
											// highlighted, then its Selected flag is put back. The
											// press shows at once without changing the stored
											// state.
											bool selected =lvItem.Selected;
											lvItem.Selected =true;
											this.Refresh();
											lvItem.Selected = selected;
										}
										else
										{
											this.Refresh();
										}

										if (this.ContextMenu != null &&
											lvItem != null &&
											lvItem.Enabled)
										{
											// Tap-and-hold runs only with a context menu and on an
											// enabled item. The dots circle this point and the
											// menu opens here.
											_tapAndHoldPoint = p;
											_tapAndHoldActivated = true;
											// Activate timer to display rectangle circulations
											StartTapAndHoldTimer();
										}
									}
								} // If selection enabled over scroll buttons or if they havon´t been pressed
								} // If not zooming
							} // If not scrolling
						} // If not pressing a column header
					}
				}

				// start tooltip timer.
				if (_isTruncated)
				{
					// The tooltip remembers where and on which item the press happened. It appears
					// after 500 ms if the press lasts.
					_toolTipPoint = new Point(e.X, e.Y);
					_toolTipItem = this.SelectedItem;
					StartToolTipTimer();
				}

				if (e.Button == MouseButtons.Left)
				{
					// Only left-button presses raise MouseDown to subscribers.
					base.OnMouseDown (e);
				}
			}
			catch (Exception ex)
			{
				ExceptionHandler.GenerateException(this,"OnMouseDown", ex);
			}
		}

		/// <summary>
		/// Raises the MouseUp event.
		/// </summary>
		/// <param name="e">The arguments object</param>
		protected override void OnMouseUp(MouseEventArgs e)
		{
			try
			{
				// Release capture.
				this.Capture = false;
			
				// Default no action events are fired.
				CheckState checkState = CheckState.Unchecked;
			
				// Check if the tapAndHold is activated. If so, stop timer and return.
				if (_tapAndHoldActivated)
				{
					_tapAndHoldActivated = false;
					StopTapAndHoldTimer();
					this.Invalidate();
				}

				// Check if mouseup is enabled
				if (_mouseUpEnabled)
				{
					int yOffset = GetYOffset();
					int index = -1;

					if (_items.Count > 0)
					{
						// Get index
						index = GetIndexPressed(e);

						// Deselect the selected index?
						if (!_showSelection && 
							!_contextMenuOpen &&
							_selectedIndex != -1)
						{
							// Deselect index
							this.SelectedItem.Selected = false;
						}

						// If mouseup occurs on the same item as mousedown, fire events
						if ((index >= 0) && (index <= _items.Count - 1 ))
						{
							// Check if the item is the one that was previously
							// selected
							if (index == _selectedIndex)
							{
								// Check if we are in checkbox mode
								if (_checkBoxes)
								{
									// Get item
									ListViewItem lvItem = (ListViewItem)_items[index];
									// Draw a selected checkbox
									if (lvItem.Checked)
									{
										lvItem.Checked = false;
										checkState = CheckState.Checked;
									}
									else
									{
										// In single selection mode, unchecked all items
										if (!_multiSelect)
										{
											foreach (ListViewItem listItem in this.Items)
											{
												listItem.Checked = false;
											}
										}
										lvItem.Checked = true;
									}
								}

								// A tooltip shown during the hold suppresses activation and check
								// events for this release.
								if (!_toolTipActive)
								{
									OnItemActivate( EventArgs.Empty );
									// ItemCheck gets the new state as the opposite of the old one.
									CheckState check = (checkState == CheckState.Checked) ? CheckState.Unchecked : CheckState.Checked;
									ItemCheckEventArgs e1 = new ItemCheckEventArgs(index, check, checkState);
									OnItemCheck(e1);
								}
							} // End item index match
							_toolTipActive = false;
						}
						else
						{
							// Deselect current item
							if (SelectedIndex >= 0 && SelectedIndex <= _items.Count - 1)
							{
								_items[SelectedIndex].Selected = false;
							}
							// Restore previous selection
							SelectedIndex = _previousSelectedIndex;

							if (!_contextMenuOpen && 
								_selectedIndex != -1)
							{
								_items[SelectedIndex].Selected = _showSelection;
							}
						}
					}
					else
					{
						// Deselect current item
						if (SelectedIndex >= 0 && SelectedIndex <= _items.Count - 1)
						{
							_items[SelectedIndex].Selected = false;
						}
						// Restore previous selection
						SelectedIndex = _previousSelectedIndex;

						if (!_contextMenuOpen && _selectedIndex != -1)
						{
							_items[SelectedIndex].Selected = _showSelection;
						}
					}
					_mouseUpEnabled = false;
				}
				else if (_columnMouseUpEnabled)
				{
					// Releases the header button pressed in ColumnHeaderClicked.
					foreach (ColumnHeader col in _columnHeaders)
					{
						col.Pressed = false;
						_columnMouseUpEnabled = false;
					}
				}

				if (_isTruncated)
				{
					if (_toolTipForm != null)
					{
						_toolTipForm.Hide();
					}
					StopToolTipTimer();
					_toolTipActive = false;
				}

				// Base MouseUp event.
				base.OnMouseUp (e);
			
				// Refresh list
				this.Refresh();
			}
			catch (Exception ex)
			{
				ExceptionHandler.GenerateException(this,"OnMouseUp", ex);
			}
		}

		#endregion

		#region public methods

		/// <summary>
		/// Update selected item. If index does not exist, deselect item.
		/// </summary>
		/// <param name="item">The item to select.</param>
		internal void UpdateSelectedItem(ListViewItem item)
		{
			if (item != null && item != SelectedItem)
			{
				SelectedIndex = Items.IndexOf(item);
			}
		}

		/// <summary>
		/// Sorts the specified column with the specified list sorter.
		/// </summary>
		internal void Sort( IComparer comparer )
		{
			try
			{
				if (comparer != null)
				{
					// Across the reorder the selection follows the item, not the position.
					ListViewItem lvItem = SelectedItem;
					_items.Sort(comparer);
					UpdateSelectedItem(lvItem);
					this.Invalidate();
				}
			}
			catch( Exception e )
			{
				ExceptionHandler.GenerateException(this,"Sort", e);
			}
		}

		/// <summary>
		/// Sorts the items using the current sorting order.
		/// </summary>
		public void Sort()
		{
			try
			{
				switch( Sorting )
				{
					case SortOrder.Ascending:
					case SortOrder.Descending:
						if( _columnHeaders != null && _columnHeaders.Count > 0 )
						{
							// With columns, sorting goes through column 0, which gets a
							// case-insensitive comparer if it has none.
							ColumnHeader col = _columnHeaders[0];
							_sortColumn = col;

							if( col.HeaderSorter == null )
							{
								col.HeaderSorter = new CaseInsensitiveComparer();
							}
				
							col.Sort();
						}
						else
						{
							Sort(new ColumnHeaderComparer( 0, new CaseInsensitiveComparer(), Sorting ));
						}
						break;

					case SortOrder.None:
						break;
				}

			}
			catch( Exception ex )
			{
				ExceptionHandler.GenerateException(this, "Sort", ex );
			}
		}

		/// <summary>
		/// Ensures that the item with the specified index is visible.
		/// </summary>
		public void EnsureVisible(int index)
		{
			try
			{
				// The page size is recomputed first so the call works before the first paint.
				CalcItemsPerPage();

				// Range check.
				if (index >=0 && index < _items.Count)
				{
					if (index < TopItemIndex)
					{
						TopItemIndex = index;
					}
					else if (index >= TopItemIndex + _nofItemsInPage)
					{
						if (_view == View.SmallIcon &&
							_columnHeaders.Count > 1) // Must support two items...
						{
							// SmallIcon example: page 12 over 3 columns, index 20 gives 20 - 12 +
							// 1 + 3 = 12, which the setter keeps on a row start.
							TopItemIndex = index - _nofItemsInPage + 1 + _columnHeaders.Count;
						}
						else
						{
							// Scrolls so the item becomes the last row: with a page of 8 and index
							// 20, the top becomes 13.
							TopItemIndex = index - _nofItemsInPage + 1;
						}
					}
				}
			}
			catch (Exception ex)
			{
				ExceptionHandler.GenerateException(this,"EnsureVisible", ex);
			}
		}
				
		/// <summary>
		/// Scroll down.
		/// </summary>
		/// <param name="steps">Number of steps.</param>
		public void ScrollDown(int steps)
		{
			try
			{
				if (_currentScrollIndex < _items.Count-1)
				{
					// In SmallIcon, steps is ignored and the list moves one row. Scrolling happens
					// only while the top is before the last item.
					if (_view == View.SmallIcon)
					{
						_currentScrollIndex += _columnHeaders.Count;
					}
					else
					{
						_currentScrollIndex += steps;
					}
					OnScopeChange(EventArgs.Empty);
				}
			}
			catch (Exception e)
			{
				ExceptionHandler.GenerateException(this,"ScrollDown", e);
			}
		}
		#endregion

		#region ListView classes

		/// <summary>
		/// Represents a collection of <see cref="ListViewItem"/> objects.
		/// </summary>
		public class ListViewItemCollection : System.Collections.CollectionBase
		{
			#region items
			private ListView _owner;
			private ListViewItem[] _oldItems;
			#endregion

			#region Constructor

			/// <summary>
			/// Creates a new instance of <see cref="ListViewItemCollection"/>.
			/// </summary>
			/// <param name="owner">The owner.</param>
			internal ListViewItemCollection( ListView owner )
			{
				_owner = owner;
				_oldItems = null;
			}

			#endregion

			#region ListViewCollection methods

			/// <summary>
			/// Gets or sets the item with the specified index.
			/// </summary>
			public ListViewItem this[int index]
			{
				get { return (ListViewItem) List[ index ]; }
				set
				{
					try
					{
						object obj = List[ index ];
						if( obj != value )
						{
							// Replacement is a remove followed by an insert, so ItemRemoved and
							// ItemAdded both run. Replacing the selected item clears the
							// selection. Null just removes the entry and shifts later items down.
							List.RemoveAt( index );
							if( value != null ) List.Insert( index, value );
						}
					}
					catch( Exception ex )
					{
						ExceptionHandler.GenerateException(this, "set this[int index]", ex );
					}
				}
			}

			/// <summary>
			/// Called after an item is inserted to the collection.
			/// </summary>
			/// <param name="index">The index of the item.</param>
			/// <param name="value">The item.</param>
			protected override void OnInsertComplete( int index, object value )
			{
				try
				{
					// store reference to list
					((ListViewItem)value )._listView = _owner;

					base.OnInsertComplete( index, value );
					_owner.ItemAdded( index );
				}
				catch( Exception e )
				{
					ExceptionHandler.GenerateException(this,"OnInsertComplete", e );
				}
			}

			/// <summary>
			/// Called after an item has been removed from the collection.
			/// </summary>
			/// <param name="index">The index of the item.</param>
			/// <param name="value">The item.</param>
			protected override void OnRemoveComplete( int index, object value )
			{
				try
				{
					// remove reference to list
					((ListViewItem)value)._listView = null;

					base.OnRemoveComplete( index, value );
					_owner.ItemRemoved( index );
				}
				catch(Exception e )
				{
					ExceptionHandler.GenerateException(this,"OnRemoveComplete", e );
				}
			}

			/// <summary>
			/// Called before all items are removed.
			/// </summary>
			protected override void OnClear()
			{
				try
				{
					// copy the item references to a list
					_oldItems = new ListViewItem[ List.Count ];
					List.CopyTo( _oldItems, 0 );
					base.OnClear();
				}
				catch (Exception ex)
				{
					ExceptionHandler.GenerateException(this, "OnClear", ex );
				}
			}

			/// <summary>
			/// Called after all items are removed.
			/// </summary>
			protected override void OnClearComplete()
			{
				try
				{
					// remove reference to owner
					if( _oldItems != null )
					{
						foreach( ListViewItem item in _oldItems )
						{
							// disconnect listview item from ListView
							item._listView = null;
						}
					}
					_oldItems = null;

					base.OnClearComplete();
					_owner.ItemsClear();
				}
				catch (Exception ex)
				{
					ExceptionHandler.GenerateException(this, "OnClearComplete", ex );
				}
			}
			#endregion

			/// <summary>
			/// Sorts the items in the collection with the specifed comparer.
			/// </summary>
			internal void Sort( IComparer comparer )
			{
				try
				{
					// ArrayList.Sort is not stable. Rows the comparer treats as equal are
					// therefore sorted again by column 0 ascending to get a fixed order. This is
					// skipped when column 0 is itself the sort column.
					InnerList.Sort( comparer );

					// Secondary sort on the first column for rows that are
					// equal according to the comparer.
					if( _owner._columnHeaders != null &&
						_owner._columnHeaders.Count > 0 &&
						_owner._sortColumn != _owner._columnHeaders[ 0 ] )
					{
						IComparer sorter = new ColumnHeaderComparer( 0, _owner._columnHeaders[0].HeaderSorter, SortOrder.Ascending );

						int j;
						for( int i = 0; i < InnerList.Count; i = j )
						{
							//
							// As long as they are equal according to the previous
							// sorter (the one specified as an argument to Sort), we
							// find blocks of rows and secondary-sort them.
							//

							j = i + 1;
							// A run holds the rows equal to its first row. Keys [A, A, B] give a
							// run of two that is re-sorted, then a run of one that is left alone.
							while( j < InnerList.Count && 
								comparer.Compare( InnerList[ i ], InnerList[ j ] ) == 0 )
							{
								j++;
							}

							if( i + 1 != j ) InnerList.Sort( i, j - i, sorter );
						}

					}
				}
				catch( Exception e )
				{
					ExceptionHandler.GenerateException(this,"Sort", e );
				}
			}

			/// <summary>
			/// Reverses the rows in the collection.
			/// </summary>
			internal void Reverse()
			{
				try
				{
					InnerList.Reverse();
				}
				catch( Exception e )
				{
					ExceptionHandler.GenerateException(this,"Reverse", e );
				}
			}

			/// <summary>
			/// Determines whether the collection contains the specified item.
			/// </summary>
			/// <param name="item">The item to look for.</param>
			public virtual bool Contains( ListViewItem item )
			{
				try
				{
					return List.Contains( item );
				}
				catch( Exception e )
				{
					ExceptionHandler.GenerateException(this,"Contains", e );
				}
				return false;
			}

			/// <summary>
			/// Gets the index of the specified item.
			/// </summary>
			/// <param name="item">The specified item.</param>
			/// <returns>The index</returns>
			public virtual int IndexOf( ListViewItem item )
			{
				try
				{
					return List.IndexOf( item );
				}
				catch( Exception e )
				{
					ExceptionHandler.GenerateException(this,"IndexOf", e );
				}
				return -1;
			}
			/// <summary>
			/// Adds the specified item.
			/// </summary>
			/// <param name="item">The item.</param>
			public virtual int Add( ListViewItem item )
			{
				try
				{
					return List.Add( item );
				}
				catch( Exception e )
				{
					ExceptionHandler.GenerateException(this,"Add", e );
				}
				return -1;
			}
			/// <summary>
			/// Removes the specified item.
			/// </summary>
			/// <param name="item">The item.</param>
			public virtual void Remove( ListViewItem item )
			{
				try
				{
					// CollectionBase's Remove throws when the item is missing. Checking first
					// makes removing an unknown item a no-op.
					if( List.Contains( item ) )
					{
						List.Remove( item );
					}
				}
				catch( Exception e )
				{
					ExceptionHandler.GenerateException(this,"Remove", e );
				}
			}

			/// <summary>
			/// Inserts an item into the collection.
			/// </summary>
			/// <param name="index">The index at which to insert.</param>
			/// <param name="item">The item.</param>
			
			public virtual ListViewItem Insert( int index, ListViewItem item )
			{
				try
				{
					List.Insert( index, item );
					return item;
				}
				catch( Exception e )
				{
					ExceptionHandler.GenerateException(this,"Insert", e );
				}
				return null;
			}
		}
		
		/// <summary>
		/// Represents a collection of <see cref="ColumnHeader"/> objects.
		/// </summary>
		public class ColumnHeaderCollection : System.Collections.CollectionBase
		{
			#region data members
			private ListView _owner;
			private ColumnHeader[] _oldItems;
			#endregion

			#region constructor
			/// <summary>
			/// Creates a new instance of <see cref="ColumnHeaderCollection"/>.
			/// </summary>
			/// <param name="owner">The owner.</param>
			internal ColumnHeaderCollection( ListView owner )
			{
				_owner = owner;
				_oldItems = null;
			}
			#endregion

			#region columnHeader collection methods
			/// <summary>
			/// Gets or sets the item with the specified index.
			/// </summary>
			public ColumnHeader this[int index]
			{
				get { return (ColumnHeader)List[index]; }
				set
				{
					try
					{
						object obj = List[index];
						if( obj != value )
						{
							List.RemoveAt( index );
							if( value != null ) List.Insert( index, value );
						}
					}
					catch( Exception ex )
					{
						ExceptionHandler.GenerateException(this, "set this[int index]", ex );
					}
				}
			}

			/// <summary>
			/// Called after an item is inserted to the collection.
			/// </summary>
			/// <param name="index">The index of the item.</param>
			/// <param name="value">The item.</param>
			protected override void OnInsertComplete( int index, object value )
			{
				try
				{
					((ColumnHeader)value)._listView= _owner;
					base.OnInsertComplete( index, value );
					// Column changes only repaint. Items, selection and scroll are left as they
					// are.
					_owner.Invalidate();
				}
				catch( Exception e )
				{
					ExceptionHandler.GenerateException(this,"OnInsertComplete", e );
				}
			}

			/// <summary>
			/// Called after an item has been removed from the collection.
			/// </summary>
			/// <param name="index">The index of the item.</param>
			/// <param name="value">The item.</param>
			protected override void OnRemoveComplete( int index, object value )
			{
				try
				{
					((ColumnHeader)value)._listView = null;
					base.OnRemoveComplete( index, value );
					_owner.Invalidate();
				}
				catch(Exception e )
				{
					ExceptionHandler.GenerateException(this,"OnRemoveComplete", e );
				}
			}

			/// <summary>
			/// Called before all items are removed.
			/// </summary>
			protected override void OnClear()
			{
				try
				{
					// copy the column references to a list
					_oldItems = new ColumnHeader[ List.Count ];
					List.CopyTo( _oldItems, 0 );
					base.OnClear();
				}
				catch (Exception ex)
				{
					ExceptionHandler.GenerateException(this, "OnClear", ex );
				}
			}

			/// <summary>
			/// Called after all items are removed.
			/// </summary>
			protected override void OnClearComplete()
			{
				try
				{
					// remove reference to owner
					if( _oldItems != null )
					{
						foreach( ColumnHeader item in _oldItems )
						{
							// disconnect column header from ListView
							item._listView = null;
						}
					}
					_oldItems = null;

					base.OnClearComplete();
					_owner.Invalidate();
				}
				catch (Exception ex)
				{
					ExceptionHandler.GenerateException(this, "OnClearComplete", ex );
				}
			}

			/// <summary>
			/// Determines whether the collection contains the specified item.
			/// </summary>
			/// <param name="item">The item to look for.</param>
			public virtual bool Contains( ColumnHeader item )
			{
				try
				{
					return List.Contains( item );
				}
				catch( Exception e )
				{
					ExceptionHandler.GenerateException(this,"Contains", e );
				}
				return false;
			}

			/// <summary>
			/// Gets the index of the specified item.
			/// </summary>
			/// <param name="item">The specified item.</param>
			/// <returns>The index</returns>
			public virtual int IndexOf( ColumnHeader item )
			{	
				try
				{
					return List.IndexOf( item );
				}
				catch( Exception e )
				{
					ExceptionHandler.GenerateException(this,"IndexOf", e );
				}
				return -1;
			}

			/// <summary>
			/// Adds the specified item.
			/// </summary>
			/// <param name="item">The item.</param>
			public virtual int Add( ColumnHeader item )
			{
				try
				{
					return List.Add( item );
				}
				catch( Exception e )
				{
					ExceptionHandler.GenerateException(this,"Add", e );
				}

				return -1;
			}
			
			/// <summary>
			/// Creates a new <see cref="ColumnHeader"/> and adds it to the collection.
			/// </summary>
			/// <param name="str">The header text.</param>
			/// <param name="width">The width in pixels.</param>
			/// <param name="textAlign">The alignment</param>
			/// <returns>The newly created <see cref="ColumnHeader"/>.</returns>
			public virtual ColumnHeader Add( string str, int width, HorizontalAlignment textAlign )
			{
				try
				{
					ColumnHeader col = new ColumnHeader();
					col.Text = str;
					col.Width = width;
					col.TextAlign = textAlign;
					List.Add( col );
					return col;
				}
				catch( Exception e )
				{
					ExceptionHandler.GenerateException(this,"Add", e );
				}
				return null;
			}		

			/// <summary>
			/// Removes the specified item.
			/// </summary>
			/// <param name="item">The item.</param>
			public virtual void Remove( ColumnHeader item )
			{
				try
				{
					if( List.Contains( item ) )
					{
						List.Remove( item );
					}
				}
				catch( Exception e )
				{
					ExceptionHandler.GenerateException(this,"Remove", e );
				}
			}

			/// <summary>
			/// Inserts an item into the collection.
			/// </summary>
			/// <param name="index">The index at which to insert.</param>
			/// <param name="item">The item.</param>
			public virtual ColumnHeader Insert( int index, ColumnHeader item )
			{
				try
				{
					List.Insert( index, item );
					return item;
				}
				catch( Exception e )
				{
					ExceptionHandler.GenerateException(this,"Insert", e );
				}
				return null;
			}
			#endregion
		}
		#endregion

		#region ListView structs
		private enum ScrollButtonState
		{
			None = 0,
			ScrollUp,
			ScrollDown,
			ScrollUpAndDown,
		}
		
		private enum ScrollType
		{
			ScrollUp,
			ScrollDown,
			PageUp,
			PageDown,
			None,
		}
		#endregion

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Raises the <see cref="PropertyChanged"/> event.
		/// </summary>
		/// <param name="e">An <see cref="PropertyChangedEventArgs"/> containing the event data.</param>
		protected virtual void OnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, e);
			}
		}
	}
}
