/*
 * Shows a list of strings in a list view placed in the master dialog's main panel, sorted
 * ascending, and records the text of the item the user activates. The constructor builds the list
 * view, so InitListView must be called afterwards to fill it. Callers then read SelectedString,
 * which gives null until an item has been activated.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Tps.Windows.Forms;

namespace DRAVEVIO.Robotics.Tps.Windows.Forms
{
	/// <summary>
	/// Dialog for selecting one string from a list.
	/// </summary>
	internal class StringSelectionView : GTPUMasterDialog
	{
		#region " Member "
		private ListView _listView;
		private string _selectedString;
		#endregion " Member "

		#region " Constructor "
		internal StringSelectionView()
		{
			try
			{
				Text = "Select an item";
				_selectedString = String.Empty;
				InitializeComponent();
			}
			catch (System.Exception ex)
			{
				ExceptionHandler.GenerateException(this, "SelectionView", ex);
			}
		}
		#endregion " Constructor "

		/// <summary>
		/// The selected string, or null if nothing has been selected.
		/// </summary>
		public string SelectedString
		{
			get
			{
				// The empty string means "nothing chosen", so an activated item with empty text
				// also reads back as null.
				if (_selectedString != String.Empty)
				{
					return _selectedString;
				}
				return null;
			}
		}

		/// <summary>
		/// Releases the resources used by the Component.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			try
			{
				// The IsDisposed check keeps a second Dispose call from releasing the list view or
				// calling the base class again.
				if(!IsDisposed)
				{				
					if(disposing)
					{
						if(_listView != null) _listView.Dispose(); 
						_listView = null;
					}
					base.Dispose(disposing);
				}
			}
			catch (System.Exception ex)
			{
				ExceptionHandler.GenerateException(this, "Dispose", ex);
			}
		}

		#region " Private "
		/// <summary>
		/// Initalise the listview with the strings in the list string.
		/// </summary>
		/// <param name="list"></param>
		public void InitListView( string[] list )
		{
			try
			{
				_listView.SuspendLayout();
				// Existing items are cleared first, so calling InitListView again replaces the
				// list instead of adding to it.
				_listView.Items.Clear();

				ListViewItem item;
				foreach ( string rowText in list )
				{
					item = new ListViewItem( rowText );
					_listView.Items.Add( item );
				}
				// Applies the ascending order set in InitializeComponent to the newly added rows.
				_listView.Sort();
				_listView.ResumeLayout();
			}
			catch (System.Exception ex)
			{
				ExceptionHandler.GenerateException(this, "InitListView", ex);
			}
		}

		/// <summary>
		/// Initializes the TapPop UI
		/// </summary>
		private void InitializeComponent() 
		{
			try
			{
				_listView = new ListView();
				_listView.Size = new Size( this.MainPanel.Width-20, MainPanel.Height-10 );
				_listView.Location = new Point(10, 10);
				_listView.Sorting = SortOrder.Ascending;
				_listView.ForeColor = Color.Green;
				_listView.ShowSelection = true;
				_listView.Scrollable = true;
				_listView.SelectionEnabledOverScrollbuttons = true;
				_listView.BorderSize = 0;
				_listView.ItemActivate += new System.EventHandler( _listView_ItemActivate );

				Menu = new MainMenu();
				MainPanel.Controls.Add( _listView );

				ActionItemEnabled = true;
				CancelItemEnabled = true;
			}
			catch ( System.Exception exc )
			{
				ExceptionHandler.GenerateException( this, "InitializeComponent", exc );
			}
		}
		#endregion " Private "
		private void _listView_ItemActivate(object sender, System.EventArgs e)
		{
			try
			{
				// If no item is selected, the exception goes to the handler and the earlier
				// selection is kept.
				_selectedString = _listView.SelectedItem.Text;
			}
			catch ( System.Exception ex )
			{
				ExceptionHandler.HandleException(this, "_listView_ItemActivate", ex);
			}
		}
	}
}
