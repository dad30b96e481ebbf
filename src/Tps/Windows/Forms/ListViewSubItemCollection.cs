/*
 * Keeps the sub-items of one ListViewItem, setting each sub-item's back-reference on insert and
 * clearing it on remove or clear. It also keeps the list from staying empty: removing the last
 * entry, or clearing outside design mode, adds a new empty sub-item, which the owner's Text
 * property relies on as entry 0. Add, Insert and Remove all go through CollectionBase's List, so
 * these hooks run for each of them.
 */
using System;
using System.Collections;

namespace DRAVEVIO.Robotics.Tps.Windows.Forms
{
	/// <summary>
	/// Summary description for ListViewSubItemCollection.
	/// </summary>
	public class ListViewSubItemCollection : System.Collections.CollectionBase
	{
		private ListViewItem _owner;
		/// <summary>
		/// Snapshot taken by OnClear, because OnClearComplete is not told which items were removed;
		/// null outside a Clear.
		/// </summary>
		private ListViewSubItem[] _oldItems;

		public ListViewSubItem this[int index]
		{
			get	
			{ 
				return (ListViewSubItem)List[index];
			}
			// Example: [A] with this[0] = B inserts to give [B, A], then removes index 1 to give
			// [B]; with null it removes A, and OnRemoveComplete then adds an empty sub-item.
			set
			{
				try
				{
					object obj = List[index];
					if (obj != value)
					{
						// A new sub-item goes in before the old one comes out, so the list never
						// empties and gets no empty sub-item added back.
						if (value != null)
							List.Insert(index, value);
						List.RemoveAt(value != null ? index + 1 : index);
					}
				}
				catch (Exception exc)
				{
					ExceptionHandler.GenerateException(this, "set this[int index]", exc);
				}
			}
		}

		internal ListViewSubItemCollection(ListViewItem owner)
		{
			_owner = owner;
			_oldItems = null;
		}

		/// <summary>
		/// Runs after every insert, including those made by the indexer, Add and Insert, so each
		/// stored sub-item points back to _owner.
		/// </summary>
		protected override void OnInsertComplete(int index, object value)
		{
			try
			{
				((ListViewSubItem)value)._listViewItem = _owner;
				base.OnInsertComplete(index, value);
			}
			catch (Exception exc)
			{
				ExceptionHandler.GenerateException(this, "OnInsertComplete", exc);
			}
		}

		protected override void OnRemoveComplete(int index, object value)
		{
			try
			{
				((ListViewSubItem)value)._listViewItem = null;
				base.OnRemoveComplete(index, value);
	
				// Adding from inside this hook works because the removal has already finished.
				if (this.List.Count == 0)
					Add(String.Empty); // first item is empty
			}
			catch (Exception exc)
			{
				ExceptionHandler.GenerateException(this, "OnRemoveComplete", exc);
			}
		}

		protected override void OnClear()
		{
			try
			{
				// The copy has to be taken before the base clear empties the list.
				_oldItems = new ListViewSubItem[List.Count];
				List.CopyTo(_oldItems, 0);
				base.OnClear();
			}
			catch (Exception exc)
			{
				ExceptionHandler.GenerateException(this, "OnClear", exc);
			}
		}

		protected override void OnClearComplete()
		{
			try
			{
				if (_oldItems != null)
				{
					foreach (ListViewSubItem lvsi in _oldItems)
						lvsi._listViewItem = null;
				}
				_oldItems = null;
				base.OnClearComplete();

				// In design mode the list stays empty after Clear.
				if (!WINAPIProcess.DesignMode)
					Add(String.Empty); // first item is empty
			}
			catch (Exception exc)
			{
				ExceptionHandler.GenerateException(this, "OnClearComplete", exc);
			}
		}

		public virtual bool Contains(ListViewSubItem item)
		{
			try
			{
				return List.Contains(item);
			}
			catch (Exception exc)
			{
				ExceptionHandler.GenerateException(this, "Contains", exc);
			}
			return false;
		}
		
		public virtual int IndexOf(ListViewSubItem item)
		{
			try
			{
				return List.IndexOf(item);
			}
			catch (Exception exc)
			{
				ExceptionHandler.GenerateException(this, "IndexOf", exc);
			}
			return -1;
		}

		/// <summary>
		/// Returns the item itself rather than its index, or null if the handler returns after an
		/// error.
		/// </summary>
		public virtual ListViewSubItem Add(ListViewSubItem item)
		{
			try
			{
				List.Add(item);
				return item;
			}
			catch (Exception exc)
			{
				ExceptionHandler.GenerateException(this, "Add", exc);
			}
			return null;
		}

		/// <summary>
		/// The new sub-item's Text is set before it joins the collection, so this assignment
		/// triggers no repaint.
		/// </summary>
		public virtual ListViewSubItem Add(String text)
		{
			try
			{
				ListViewSubItem lvsi = new ListViewSubItem();
				lvsi.Text = text;
				return Add(lvsi);
			}
			catch (Exception exc)
			{
				ExceptionHandler.GenerateException(this, "Add", exc);
			}
			return null;
		}

		/// <summary>
		/// The check turns removal of a missing item into a no-op, since CollectionBase's Remove
		/// throws ArgumentException for a value it does not hold.
		/// </summary>
		public virtual void Remove(ListViewSubItem item)
		{
			try
			{
				if(List.Contains(item))
					List.Remove(item);
			}
			catch (Exception exc)
			{
				ExceptionHandler.GenerateException(this, "Remove", exc);
			}
		}

		public virtual ListViewSubItem Insert(int index, ListViewSubItem item)
		{
			try
			{
				List.Insert(index, item);
				return item;
			}
			catch (Exception exc)
			{
				ExceptionHandler.GenerateException(this, "Insert", exc);
			}
			return null;
		}
	}
}
