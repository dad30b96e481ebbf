/*
 * Menu holds a MenuItemCollection created with itself as owner. ContextMenu shows its items in a
 * MenuFrm popup 120 wide at a given point, raising PopUp before the form appears; when the popup
 * loses focus it unsubscribes, disposes and closes it, then raises its own LostFocus. Both events
 * keep their handlers in private delegates, added and removed under a lock on the instance.
 */
using System;
using System.Drawing;
using System.ComponentModel;

namespace DRAVEVIO.Robotics.Tps.Windows.Forms
{
	public abstract class Menu : Component
	{
		MenuItemCollection _menuItems;

		public MenuItemCollection MenuItems
		{
			get { return _menuItems; }
		}
		
		public virtual bool IsParent 
		{
			// True when the menu has at least one item.
			get { return (_menuItems.Count != 0); }
		}

		internal Menu()
		{
			try
			{
				_menuItems = new MenuItemCollection(this);
			}
			catch (Exception ex)
			{
				ExceptionHandler.GenerateException(this, "Menu", ex);
			}
		}
	}

	public class ContextMenu : Menu
	{
		#region Fields
		internal System.Windows.Forms.Control _sourceControl;

		private EventHandler LostFocusDelegate;
		private EventHandler PopUpDelegate;
		#endregion

		internal event EventHandler LostFocus
		{ 
			add
			{
				lock(this)
				{
					LostFocusDelegate += value;
				}
			}
			remove
			{
				lock(this)
				{
					LostFocusDelegate -= value;
				}
			}
		}

		public event EventHandler PopUp
		{
			add
			{
				lock(this)
				{
					PopUpDelegate += value;
				}
			}
			remove
			{
				lock(this)
				{
					PopUpDelegate -= value;
				}
			}
		}

		public ContextMenu()
		{
			_sourceControl = null;
			LostFocusDelegate = null;
		}

		private void MenuLostFocus(object sender, System.EventArgs e)
		{
			try
			{
				MenuFrm obj = (MenuFrm) sender;
				obj.LostFocus -= new EventHandler(MenuLostFocus);

				obj.Dispose();
				obj.Close();
				if (LostFocusDelegate != null)
				{
					// Handlers receive this menu as sender, not the popup.
					LostFocusDelegate(this, e);
				}
			}
			catch (Exception ex)
			{
				ExceptionHandler.GenerateException(this, "MenuLostFocus", ex);
			}
		}

		protected internal virtual void OnPopUp(EventArgs e)
		{
			try
			{
				if (PopUpDelegate != null)
				{
					PopUpDelegate(this, e);
				}
			}
			catch (Exception ex)
			{
				ExceptionHandler.GenerateException(this, "OnPopUp", ex);
			}
		}

		public void Show(TpsControl control, Point pos)
		{
			try
			{
				// The popup takes the control's font, and PopUp handlers run before it becomes
				// visible.
				MenuFrm menuFrm = new MenuFrm(control, this, pos, false, 120);
				menuFrm.Font = control.Font;
				OnPopUp(EventArgs.Empty);
				menuFrm.Show();
				menuFrm.LostFocus += new EventHandler(MenuLostFocus);
			}
			catch (Exception ex)
			{
				ExceptionHandler.GenerateException(this, "Show", ex);
			}
		}
	}
}
