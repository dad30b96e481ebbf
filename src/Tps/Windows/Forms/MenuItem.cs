using System;
using System.ComponentModel.Design.Serialization;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Security;
using System.Security.Permissions;
using System.Resources;

namespace DRAVEVIO.Robotics.Tps.Windows.Forms
{
    /// <summary>
    /// Represents an individual item that is displayed within a MainMenu or a ContextMenu.
    /// </summary>
    /// <remarks>
    /// <para>
    /// The MenuItem class represents an individual item that is displayed within a MainMenu or a ContextMenu. 
    /// The items that make up the actual menu structure. Menu items are exactly what their name describes. 
    /// They are the individual items that are displayed within a MainMenu or a ContextMenu.
    /// </para>
    /// <para>
    /// A MenuItem represents a menu item in a Menu. Menu items are displayed in the menu. 
    /// Selecting a menu item invokes the method in the Click event. 
    /// Menu item can also open a submenu, by assigning a Menu object to DropDownMenu property.
    /// </para>
    /// </remarks>
    public class MenuItem : Menu
    {
        private int _width;
        internal int _height;
        internal int _left;
        internal int _top;
        private Image _image; //	image to display command
        private Image _imageSelected; //	image to display command if toggle who's selected
        private bool _pressed;
        private bool _enabled;
        private bool _toggle;
        private bool _checked;
        private bool _dockRight;
        internal bool _break;
        internal Menu _parent;
        internal int _offsetLeft; //always 0
        private string _text = string.Empty;

        /// <summary>
        /// Occurs when menu select by user.
        /// Use it when an action should be performed to respond to a menu item being selected by the user.
        /// </summary>
        public event EventHandler Click;

        /// <summary>
        /// Occurs before this menu's Popup is displayed.
        /// </summary>
        public event EventHandler PopUp;

        /// <summary>
        /// Location
        /// </summary>
        Point Location
        {
            get
            {
                // Location takes its X from Left but its Y from _top, while Bounds always uses 0
                // for Y, so the two can disagree once _top is nonzero.
                return new Point(Left, _top);
            }
        }

        /// <summary>
        /// Height
        /// </summary>
        int Height
        {
            get
            {
                // A top-level item in a MainMenu takes its height from the command bar and caches
                // it in _height; items in submenus keep their own _height, which starts at 14.
                if (Parent is MainMenu)
                {
                    MainMenu mm = TopMainMenu;
                    _height = mm.CommandBar.Height;
                }
                return _height;
            }
        }

        /// <summary>
        /// Left
        /// </summary>
        int Left
        {
            get
            {
                return _left;
            }
        }

        /// <summary>
        /// Top
        /// </summary>
        int Top
        {
            get
            {
                return _top;
            }
        }

        /// <summary>
        /// Bounds
        /// </summary>
        Rectangle Bounds
        {
            get
            {
                // The rectangle is relative to the command bar row, so Y is fixed at 0 and Height
                // follows the bar for top-level items.
                return new Rectangle(Left, 0, Width, Height);
            }
        }

        /// <summary>
        /// Gets or sets the text of the menu item.
        /// </summary>
        /// <remarks>
        /// If this property is set to a hyphen "-", the menu item will automatically be 
        /// treated as a separator bar and displayed accordingly.
        /// For separators ignore other properties except Width on MenuItem.
        /// </remarks>
        public string Text
        {
            set
            {
                try
                {
                    if (_text != value)
                    {
                        MainMenu mm = TopMainMenu;
                        if (mm != null && mm.CommandBar != null)
                        {
                            // The bar is invalidated before _text changes; this works because
                            // Invalidate only queues a repaint that reads the new text later.
                            mm.CommandBar.Invalidate();
                        }
                        
                        _text = value;
                        // A text of exactly "-" marks the item as a separator; any other text
                        // clears the flag, so setting the text back from "-" turns it into a
                        // normal item again.
                        _break = _text == "-";
                    }
                }
                catch (Exception e)
                {
                    ExceptionHandler.GenerateException(this, "set Text", e);
                }
            }
            get
            {
                return _text;
            }
        }

        /// <summary>
        /// Gets the parent menu of this menu item.
        /// </summary>
        public Menu Parent
        {
            get
            {
                return _parent;
            }
        }

        /// <summary>
        /// Gets or sets the position of the menu within its parent.
        /// </summary>
        /// <remarks>
        /// Will make the menus in parent sorted in a different order.
        /// </remarks>
        public int Index
        {
            get
            {
                try
                {
                    Menu menu = Parent;
                    if (menu != null)
                    {
                        // Returns -1 when the item has no parent, or when lookup fails and the
                        // exception is reported.
                        return menu.MenuItems.IndexOf(this);
                    }
                }
                catch (Exception e)
                {
                    ExceptionHandler.GenerateException(this, "get Index", e);
                }

                return -1;
            }
            set
            {
                try
                {
                    Menu menu = Parent;
                    // Values at or past Count are ignored rather than appended, and negative
                    // values reach Insert and end up in the exception handler after the item was
                    // already removed.
                    if (menu != null && value < menu.MenuItems.Count && value != Index)
                    {
                        // The item is removed first, so value is an index into the list without
                        // this item; moving from 1 to 3 in five items leaves it at position 3 of
                        // the rebuilt list.
                        menu.MenuItems.RemoveAt(Index);
                        ((IList)menu.MenuItems).Insert(value, this);

                        MainMenu mm = TopMainMenu;
                        if (mm != null && mm.CommandBar != null)
                        {
                            // Reordering changes positions, so the bar must recompute item layout,
                            // not just repaint.
                            mm.CommandBar._needCalculateItems = true;
                        }
                    }
                }
                catch (Exception e)
                {
                    ExceptionHandler.GenerateException(this, "set Index", e);
                }
            }
        }

        /// <summary>
        /// Command behaviour.
        /// </summary>
        internal CommandBar.Behaviour Behaviour
        {
            get
            {
                // A child menu takes precedence, so an item with submenu entries always behaves as
                // a menu even when Toggle is set.
                if (IsParent)
                {
                    return CommandBar.Behaviour.Menu;
                }
                else if (_toggle)
                {
                    return CommandBar.Behaviour.Toggle;
                }
                else
                {
                    return CommandBar.Behaviour.Command;
                }
            }
        }

        /// <summary>
        /// Gets Width of MenuItem
        /// </summary>
        public int Width
        {
            set
            {
                try
                {
                    if (_width != value)
                    {
                        MainMenu mm = TopMainMenu;
                        if (mm != null && mm.CommandBar != null)
                        {
                            // Width affects where following items are placed, so layout is flagged
                            // for recalculation rather than only repainted.
                            mm.CommandBar._needCalculateItems = true;
                        }

                        _width = value;
                    }
                }
                catch (Exception e)
                {
                    ExceptionHandler.GenerateException(this, "set Width", e);
                }
            }
            get
            {
                return _width;
            }
        }

        /// <summary>
        /// Gets or set if item is pressed
        /// </summary>
        public bool Pressed
        {
            get
            {
                return _pressed;
            }
            set
            {
                try
                {
                    if (_pressed != value)
                    {
                        MainMenu mm = TopMainMenu;
                        if (mm != null && mm.CommandBar != null)
                        {
                            mm.CommandBar.Invalidate();
                        }

                        _pressed = value;
                    }
                }
                catch (Exception e)
                {
                    ExceptionHandler.GenerateException(this, "set Pressed", e);
                }
            }
        }

        /// <summary>
        /// Gets or set if item is enabled
        /// </summary>
        public bool Enabled
        {
            get
            {
                return _enabled;
            }

            set
            {
                try
                {
                    // Unlike the other setters, the field is assigned even when the value is
                    // unchanged; the repaint happens only on a real change.
                    if (_enabled != value)
                    {
                        MainMenu mm = TopMainMenu;
                        if (mm != null && mm.CommandBar != null)
                        {
                            mm.CommandBar.Invalidate();
                        }
                    }

                    _enabled = value;
                }
                catch (Exception e)
                {
                    ExceptionHandler.GenerateException(this, "set Enabled", e);
                }
            }
        }

        /// <summary>
        /// Gets or sets an image to display.
        /// </summary>
        public Image Image
        {
            get
            {
                return _image;
            }

            set
            {
                // Image, ImageSelected, Checked and Toggle do not invalidate the bar, so a change
                // becomes visible only on the next repaint caused elsewhere.
                _image = value;
            }
        }

        /// <summary>
        /// Gets or sets an image to display while this command is checked. (Same as Image but pressed.)
        /// </summary>
        public Image ImageSelected
        {
            get
            {
                return _imageSelected;
            }

            set
            {
                _imageSelected = value;
            }
        }

        /// <summary>
        /// Gets or sets value indicating whether item is checked.
        /// </summary>
        public bool Checked
        {
            get
            {
                return _checked;
            }

            set
            {
                _checked = value;
            }
        }

        /// <summary>
        /// Gets or sets value indicating if item is a toggle command button that can be checked or not.
        /// </summary>
        public bool Toggle        
        {
            get
            {
                return _toggle;
            }

            set
            {
                _toggle = value;
            }
        }

        /// <summary>
        /// Gets or sets value indicating if this item is docked to the right or not.
        /// </summary>
        public bool DockToRight		
        {
            get
            {
                return _dockRight;
            }

            set
            {
                try
                {
                    if (_dockRight != value)
                    {
                        MainMenu mm = TopMainMenu;
                        if (mm != null && mm.CommandBar != null)
                        {
                            // Docking moves the item to the other end of the bar, so layout is
                            // flagged first, then a repaint is queued after the flag is stored.
                            mm.CommandBar._needCalculateItems = true;
                        }

                        _dockRight = value;

                        if (mm != null && mm.CommandBar != null)
                        {
                            mm.CommandBar.Invalidate();
                        }
                    }
                }
                catch (Exception e)
                {
                    ExceptionHandler.GenerateException(this, "set DockToRight", e);
                }
            }
        }

        /// <summary>
        /// TopMainMenu
        /// </summary>
        internal MainMenu TopMainMenu
        {
            get
            {
                try
                {
                    Menu parent = _parent;
                    // Visited parents are recorded so a cycle in the parent chain returns null
                    // instead of looping forever.
                    ArrayList arrayList = new ArrayList();

                    while (parent != null && !(parent is MainMenu))
                    {
                        // Items under a ContextMenu have no command bar, so the walk stops with
                        // null; callers must treat null as nothing to refresh.
                        if (arrayList.Contains(parent) || parent is ContextMenu)
                        {
                            return null;
                        }

                        arrayList.Add(parent);
                        // Every parent that is not a MainMenu or ContextMenu is assumed to be a
                        // MenuItem; any other Menu type throws here and the getter returns null.
                        parent = ((MenuItem)parent).Parent;
                    }

                    return (MainMenu)parent;
                }
                catch (Exception e)
                {
                    ExceptionHandler.GenerateException(this, "get TopMainMenu", e);
                }
                return null;
            }
        }


        /// <summary>
        /// Initializes a new instance of MenuItem, .
        /// </summary>
        public MenuItem() : base()
        {
            _offsetLeft = 0;
            _checked = false;
            _dockRight = false;
            _toggle = false;
            _pressed = false;
            _enabled = true;
            // Defaults: 128 wide and 14 high, enabled, not toggled, checked, pressed or docked
            // right.
            _width = 128;
            _height = 14;
            _left = _top = 0;
        }
		
        /// <summary>
        /// Creates a MenuItem with the specified caption text.
        /// </summary>
        public MenuItem(string text) : this()
        {
            // Goes through the Text setter so "-" also sets the separator flag.
            Text = text;
        }

        /// <summary>
        /// Raise the Click event. 
        /// Useful for when you want to invoke without firing all the key preceeding it.
        /// </summary>
        /// <param name="e">event args</param>
        protected virtual void OnClick(EventArgs e)
        {
            if (Click != null)
            {
                try
                {
                    // The wait cursor is shown only while handlers run and is restored in finally,
                    // even if a handler throws.
                    Cursor.Current = Cursors.WaitCursor;
                    Click(this, e);
                }
                catch (Exception e1)
                {
                    ExceptionHandler.GenerateException(this, "OnClick", e1);
                }
                finally
                {
                    Cursor.Current = Cursors.Default;
                }
            }
        }

        /// <summary>
        /// Raise the PopUp event
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnPopUp(EventArgs e)
        {
            try
            {
                if (PopUp != null)
                {
                    // Always passes EventArgs.Empty, ignoring the argument given to OnPopUp.
                    PopUp(this, EventArgs.Empty);
                }
            }
            catch (Exception e1)
            {
                ExceptionHandler.GenerateException(this, "OnPopUp", e1);
            }
        }

        /// <summary>
        /// PerformPopUp
        /// </summary>
        internal void PerformPopUp()
        {
            try
            {
                OnPopUp(EventArgs.Empty);
            }
            catch (Exception e)
            {
                ExceptionHandler.GenerateException(this, "PerformPopUp", e);
            }
        }

        /// <summary>
        /// Perform a click even manually.
        /// </summary>
        public void PerformClick()
        {
            try
            {
                OnClick(EventArgs.Empty);
            }
            catch (Exception e)
            {
                ExceptionHandler.GenerateException(this, "PerformClick", e);
            }
        }
    }
}
