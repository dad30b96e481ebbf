/*
 * Keeps the items of a Menu. On insert it sets each item's _parent to the owning menu, on remove
 * or clear it sets it to null, and after each of these it raises Change. Change is sent with the
 * affected item as sender for an insert or remove, and with the collection itself after a clear.
 * Unlike the list view sub-item collection, this one may be left empty.
 */
using System;
using System.Collections;

namespace DRAVEVIO.Robotics.Tps.Windows.Forms
{
	/// <summary>
	/// Summary description for MenuItemCollection.
	/// </summary>
	public class MenuItemCollection : System.Collections.CollectionBase
	{
        public event EventHandler Change; 
		private Menu _owner;
		private MenuItem[] _oldItems;

		public MenuItem this[int index]
		{
			// Returns null instead of throwing when the handler returns, for example for an
			// out-of-range index.
			get	
			{
				try
				{
					return (MenuItem)List[index];
				}
				catch (Exception exc)
				{
					ExceptionHandler.GenerateException(this, "get this[int index]", exc);
				}
				return null;
			}
			// Removes the old item before inserting the new one, so a replacement raises Change
			// twice, first for the removed item and then for the new one; null only removes.
			set
			{
				try
				{
					object obj = List[index];
					if (obj != value)
					{
						List.RemoveAt(index);
						if (value != null)
							List.Insert(index, value);
					}
				}
				catch (Exception exc)
				{
					ExceptionHandler.GenerateException(this, "set this[int index]", exc);
				}
			}
		}

		internal MenuItemCollection(Menu owner)
		{
			_owner = owner;
			_oldItems = null;
		}

		/// <summary>
		/// Change fires after the base hook, so handlers see the item already in the list with its
		/// parent set.
		/// </summary>
		protected override void OnInsertComplete(int index, object value)
		{
			try
			{
                ((MenuItem)value)._parent = _owner;
				base.OnInsertComplete(index, value);
                if (Change != null)
                    Change(value, EventArgs.Empty);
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
				((MenuItem)value)._parent = null;
				base.OnRemoveComplete(index, value);
                if (Change != null)
                    Change(value, EventArgs.Empty);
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
				// Snapshot taken before the base clear empties the list, so OnClearComplete can
				// detach the removed items.
				_oldItems = new MenuItem[List.Count];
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
					foreach (MenuItem mi in _oldItems)
						mi._parent = null;
				}
				_oldItems = null;
				base.OnClearComplete();
                if (Change != null)
                    Change(this, EventArgs.Empty);
            }
			catch (Exception exc)
			{
				ExceptionHandler.GenerateException(this, "OnClearComplete", exc);
			}
		}

		public virtual bool Contains(MenuItem item)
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

		public virtual int IndexOf(MenuItem item)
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
		/// Returns the new item's index from IList.Add, or -1 if the handler returns after an
		/// error.
		/// </summary>
		public virtual int Add(MenuItem item)
		{
			try
			{
				return List.Add(item);
			}
			catch (Exception exc)
			{
				ExceptionHandler.GenerateException(this, "Add", exc);
			}
			return -1;
		}

		public virtual void Remove(MenuItem item)
		{
			try
			{
				// A missing item is ignored rather than passed to CollectionBase's Remove, which
				// throws for it.
				if(List.Contains(item))
					List.Remove(item);
			}
			catch (Exception exc)
			{
				ExceptionHandler.GenerateException(this, "Remove", exc);
			}
		}
	}
}
