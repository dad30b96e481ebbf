/*
 * Implements a control that acts as a dialog. It is shown by parenting it into another control and
 * closed by removing it from that parent. It has a title panel at the top, a content panel below
 * it and an optional command bar at the bottom. Assigning Menu creates the CommandBar on first
 * need and subscribes to the menu's item Change event. ResizeControls then lays out the bar and
 * content panel and keeps the action and cancel items at the right end of the menu. ShowMe raises
 * Load; CloseMe lets Closing handlers veto through CanClose, then detaches the control and raises
 * Closed.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;

using DRAVEVIO.Robotics.Tps.Resources;

namespace DRAVEVIO.Robotics.Tps.Windows.Forms
{
    public class GTPUMasterDialog : TpsControl
    {
        #region Event's and Event's handled

        public event CancelEventHandler Closing;

        public event EventHandler Closed;

        public event EventHandler Load;

        #endregion

        #region Fields
        /// <summary>
        /// Holds the displayed title; Text and Icon read from and write to this panel, and its
        /// Bottom and BorderPen drive the border painting.
        /// </summary>
        internal TpsCtrlTitlePanel _pnlTitle;
        protected System.Windows.Forms.Panel MainPanel;
        private BorderStyle _controlBorderStyle;
        private CommandBar _cmdBar;
        private MainMenu _menu;
        /// <summary>
        /// True while this class itself edits the menu items, so MenuItems_Change does not start
        /// another layout pass in the middle of one.
        /// </summary>
        private bool _internalChange;
        private MenuItem _miAction;
        private MenuItem _miCancel;
        /// <summary>
        /// Enabled flags for the two docked items; ResizeControls reads them to decide whether each
        /// item must be present in the menu.
        /// </summary>
        private bool _actionEnabled;
        private bool _cancelEnabled;
        /// <summary>
        /// Set by MenuItems_Change when outside code changed the menu items; ResizeControls clears
        /// it after re-checking item order.
        /// </summary>
        private bool _checkOrder;
        /// <summary>
        /// Reentrancy guard for CanClose; it is true only while Closing handlers are running.
        /// </summary>
        private bool _closing;
        #endregion

        #region Properties
        /// <summary>
        /// Starts as Cancel, so a dialog closed without either docked item being clicked reports
        /// Cancel; ShowMe with a null parent sets it to None.
        /// </summary>
        private DialogResult _dialogResult = DialogResult.Cancel;

        public DialogResult DialogResult
        {
            get { return _dialogResult; }
            set { _dialogResult = value; }
        }

        public override string Text
        {
            get
            {
                // Reads the title panel rather than base.Text; the setter updates both so they
                // stay equal.
                return _pnlTitle.Text;
            }
            set
            {
                base.Text = value;
                _pnlTitle.Text = value;
            }
        }

        public Image Icon
        {
            get { return _pnlTitle.Icon; }
            set
            {
                _pnlTitle.Icon = value;
            }
        }

        public BorderStyle ControlBorderStyle
        {
            set
            {
                if (value != _controlBorderStyle)
                {
                    _controlBorderStyle = value;
                    // Border style changes the content panel's left, width and height, so layout
                    // is redone before repainting.
                    ResizeControls();
                    Invalidate();
                }
            }

            get
            {
                return _controlBorderStyle;
            }
        }

        public bool FormAppearance
        {
            get { return _pnlTitle.FormAppearance; }
            set
            {
                _pnlTitle.FormAppearance = value;
                // A form appearance always pairs with a FixedSingle border and a plain appearance
                // with no border.
                if (value) ControlBorderStyle = BorderStyle.FixedSingle;
                else ControlBorderStyle = BorderStyle.None;
            }
        }
        public MainMenu Menu
        {
            get
            {
                return _menu;
            }

            set
            {
                if (_menu != value)
                {
                    // Unsubscribes from the old menu so its later item changes no longer trigger
                    // layout here.
                    if (_menu != null)
                    {
                        _menu.MenuItems.Change -= new EventHandler(MenuItems_Change);
                    }

                    _menu = value;

                    if (_menu != null)
                    {
                        _menu.MenuItems.Change += new EventHandler(MenuItems_Change);

                        // The command bar is created only once and is kept when the menu is later
                        // set to null; ResizeControls then detaches it from this control instead
                        // of disposing it.
                        if (_cmdBar == null)
                        {
                            _cmdBar = new CommandBar();
                        }
                    }

                    if (_cmdBar != null)
                    {
                        _cmdBar.Menu = _menu;
                    }

                    ResizeControls();
                    Invalidate();
                }
            }
        }

        protected bool ActionItemEnabled
        {
            get
            {
                return _actionEnabled;
            }
            set
            {
                if (value != _actionEnabled)
                {
                    // Enabling only creates the item once, with its text taken from resource key
                    // COMMON_TXT_OK; it is put into the menu later by ResizeControls, and only
                    // when a menu exists.
                    if (value == true)
                    {
                        if (_miAction == null)
                        {
                            XResourceManager res = new XResourceManager();

                            _miAction = new MenuItem(res.GetString("COMMON_TXT_OK"));
                            _miAction.DockToRight = true;
                            _miAction.Click += new EventHandler(ActionItem_Click);

                        }
                    }
                    else
                    {
                        // Disabling removes the item from the menu but keeps the MenuItem object,
                        // so enabling it again reuses the same item and Click handler.
                        if (_menu != null)
                        {
                            int index = _menu.MenuItems.IndexOf(_miAction);

                            if (index != -1)
                            {
                                // Guards the removal so the resulting Change event only repaints
                                // instead of re-running layout.
                                _internalChange = true;
                                _menu.MenuItems.RemoveAt(index);
                                _internalChange = false;
                            }
                        }
                    }

                    _actionEnabled = value;

                    if (_menu != null)
                    {
                        ResizeControls();
                        Invalidate();
                    }
                }
            }
        }

        protected bool CancelItemEnabled
        {
            get
            {
                return _cancelEnabled;
            }
            set
            {
                if (value != _cancelEnabled)
                {
                    if (value == true)
                    {
                        // Same lazy creation as the action item, using resource key
                        // COMMON_TXT_CANCEL; the item keeps its Click subscription for the life of
                        // the dialog.
                        if (_miCancel == null)
                        {
                            XResourceManager res = new XResourceManager();

                            _miCancel = new MenuItem(res.GetString("COMMON_TXT_CANCEL"));
                            _miCancel.DockToRight = true;
                            _miCancel.Click += new EventHandler(CancelItem_Click);
                        }
                    }
                    else
                    {
                        if (_menu != null)
                        {
                            int index = _menu.MenuItems.IndexOf(_miCancel);

                            if (index != -1)
                            {
                                _internalChange = true;
                                _menu.MenuItems.RemoveAt(index);
                                _internalChange = false;
                            }
                        }
                    }

                    _cancelEnabled = value;

                    if (_menu != null)
                    {
                        ResizeControls();
                        Invalidate();
                    }
                }
            }
        }

        protected MenuItem ActionItem
        {
            get
            {
                return _miAction;
            }
        }

        protected MenuItem CancelItem
        {
            get
            {
                return _miCancel;
            }
        }
        #endregion

        /// <summary>
        /// Sets fixed design bounds: a 639x390 control with a 25-pixel title strip and a 365-pixel
        /// content panel under it; ResizeControls later adjusts the panel for border and command
        /// bar.
        /// </summary>
        private void InitializeComponent()
        {
            this._pnlTitle = new TpsCtrlTitlePanel();
            this.MainPanel = new System.Windows.Forms.Panel();
            // 
            // _pnlTitle
            // 
            this._pnlTitle.Text = "Title";
            this._pnlTitle.Bounds = new System.Drawing.Rectangle(0, 0, 639, 25);
                        
            // 
            // MainPanel
            // 
            this.MainPanel.Bounds = new System.Drawing.Rectangle(0, 25, 639, 365);
            this.MainPanel.BackColor = System.Drawing.Color.White;            
                        
            // 
            // GTPUMasterDialog
            // 
            this._pnlTitle.Parent = this;
            this.MainPanel.Parent = this;
            this.Size = new System.Drawing.Size(639, 390);
        }

        public GTPUMasterDialog()
        {
            this.InitializeComponent();

            _cmdBar = null;
            _internalChange = false;

            _actionEnabled = false;
            _cancelEnabled = false;
            _checkOrder = false;
            _controlBorderStyle = BorderStyle.None;

            _closing = false;
        }

        /// <summary>
        /// Positions the command bar along the bottom edge, enforces the docked item order, then
        /// fits the content panel between the title and the bar.
        /// </summary>
        private void ResizeControls()
        {
            int tmpTop;
            int tmpLeft;
            int tmpWidth;
            int tmpHeight;

            bool borderStyle = (_controlBorderStyle != BorderStyle.None);
            if ((_menu != null) || ((_menu != null) && _checkOrder))
            {

                tmpLeft = 0;
                tmpTop = (this.ClientSize.Height - _cmdBar.Height);
                tmpWidth = this.ClientRectangle.Width;
                tmpHeight = _cmdBar.Height;

                // Without a border the bar is moved one pixel left and made two pixels wider,
                // which pushes its side edges just outside the client area.
                if (borderStyle == false)
                {
                    tmpLeft = -1;
                    tmpWidth += 2;
                }

                // Bounds are assigned only when they differ, which avoids setting the bar's bounds
                // again when nothing moved.
                if (tmpLeft != _cmdBar.Left ||
                    tmpTop != _cmdBar.Top ||
                    tmpWidth != _cmdBar.Width ||
                    tmpHeight != _cmdBar.Height)
                {
                    _cmdBar.Bounds = new Rectangle(tmpLeft, tmpTop, tmpWidth, tmpHeight);
                }

                _internalChange = true;

                int actItemIndex = -1;
                int canItemIndex = -1;

                if (_actionEnabled == true)
                {
                    if ((actItemIndex = _cmdBar.Menu.MenuItems.IndexOf(_miAction)) == -1)
                    {
                        actItemIndex = _cmdBar.Menu.MenuItems.Add(_miAction);
                    }
                }
                // delta reserves the last slot for the cancel item, so the action item must sit at
                // Count - 1 - delta.
                int delta = 0;
                if (_cancelEnabled == true)
                {
                    delta = 1;
                }
                if (_cancelEnabled == true)
                {
                    if ((canItemIndex = _cmdBar.Menu.MenuItems.IndexOf(_miCancel)) == -1)
                    {
                        canItemIndex = _cmdBar.Menu.MenuItems.Add(_miCancel);
                    }
                }

                // Example: items [A, B, act, can] after an outside add of C become [A, B, act,
                // can, C]. The action index 2 differs from 5 - 1 - 1 = 3, so the action item is
                // moved to the end: [A, B, can, C, act].
                if (actItemIndex != -1)
                {
                    if (actItemIndex != (_cmdBar.Menu.MenuItems.Count - 1 - delta))
                    {
                        _cmdBar.Menu.MenuItems.RemoveAt(actItemIndex);
                        actItemIndex = _cmdBar.Menu.MenuItems.Add(_miAction);
                    }
                }
                if (canItemIndex != -1)
                {
                    // The index is looked up again because moving the action item can shift the
                    // cancel item. In the example it is now 2, not 4, so it is moved to give [A,
                    // B, C, act, can].
                    canItemIndex = _cmdBar.Menu.MenuItems.IndexOf(_miCancel);
                    if (canItemIndex != (_cmdBar.Menu.MenuItems.Count - 1))
                    {
                        _cmdBar.Menu.MenuItems.RemoveAt(canItemIndex);
                        canItemIndex = _cmdBar.Menu.MenuItems.Add(_miCancel);
                    }
                }

                _checkOrder = false;
                _internalChange = false;

                // The bar is parented on first layout with a menu and brought to the front so it
                // draws over the content panel.
                if ((this.Controls.Contains(_cmdBar)) == false)
                {
                    _cmdBar.Parent = this;
                    _cmdBar.BringToFront();
                }
            }
            else if (_cmdBar != null)
            {
                _cmdBar.Parent = null;
            }
            // Content panel starts just below the title and at first fills the rest of the
            // control's outer size.
            tmpLeft = 0;
            tmpTop = MainPanel.Top;
            tmpWidth = this.Width;
            tmpHeight = (this.Height - tmpTop);

            // With a border the panel is inset one pixel on each side, so a width of 639 gives
            // 637. Without a menu it also loses one pixel of height so the bottom border line
            // stays visible: 390 - 25 - 1 = 364.
            if (borderStyle == true)
            {
                tmpWidth = this.Width - 2;
                tmpLeft = 1;
                if (_menu == null)
                {
                    tmpHeight -= 1;
                }
            }

            // With a menu, the bar's height is taken off the panel: a 40-pixel bar gives 365 - 40
            // = 325 without a border.
            if (Menu != null)
            {
                tmpHeight -= _cmdBar.Height;
            }

            if ((tmpLeft != MainPanel.Left) ||
                (tmpTop != MainPanel.Top) ||
                (tmpWidth != MainPanel.Width) ||
                (tmpHeight != MainPanel.Height))
            {
                MainPanel.Bounds = new Rectangle(tmpLeft, tmpTop, tmpWidth, tmpHeight);
            }
        }

        /// <summary>
        /// Only changes made outside this class trigger a re-layout and order check; every change
        /// still causes a repaint.
        /// </summary>
        private void MenuItems_Change(object sender, EventArgs e)
        {
            if (_internalChange == false)
            {
                _checkOrder = true;
                ResizeControls();
            }

            Invalidate();
        }

        /// <summary>
        /// Returns true only when no Closing handler sets Cancel. A call made while handlers are
        /// already running, such as a handler calling CloseMe, finds _closing set and returns
        /// false. An exception inside the handlers also leads to false.
        /// </summary>
        private bool CanClose()
        {
            bool res = false;
            try
            {
                lock (_pnlTitle)
                {
                    if (_closing == false)
                    {
                        _closing = true;

                        CancelEventArgs e = new CancelEventArgs(false);
                        OnClosing(e);


                        if (e.Cancel == false)
                        {

                            res = true;
                        }
                        _closing = false;
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.GenerateException(this, "CanClose", ex);
            }
            return res;
        }


        /// <summary>
        /// Disposes the content panel's children, then the command bar, then the base control. It
        /// keeps going after a failure and rethrows the first non-disposed exception to the outer
        /// catch, which passes it to ExceptionHandler.GenerateException.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                Exception firstThrown = null;

                if (IsDisposed == false)
                {
                    if (disposing)
                    {
                        try
                        {
                            if (MainPanel != null)
                            {
                                // The children are copied into an array first because disposing a
                                // child can remove it from MainPanel.Controls while the loop runs.
                                Control[] ctrlArray = new Control[MainPanel.Controls.Count];
                                MainPanel.Controls.CopyTo(ctrlArray, 0);
                                foreach (Control ctrl in ctrlArray)
                                {
                                    try
                                    {
                                        ctrl.Dispose();
                                    }
                                    catch (ObjectDisposedException dex)
                                    {
                                        ExceptionHandler.TraceHandledSystemExceptions(this, "Dispose", dex);
                                    }
                                    catch (Exception iex)
                                    {
                                        if (firstThrown == null)
                                        {
                                            firstThrown = iex;
                                        }
                                    }
                                }
                                MainPanel = null;
                            }
                        }
                        catch (ObjectDisposedException dex)
                        {
                            ExceptionHandler.TraceHandledSystemExceptions(this, "Dispose", dex);
                        }
                        catch (Exception iex)
                        {
                            if (firstThrown == null)
                            {
                                firstThrown = iex;
                            }
                        }
                        try
                        {
                            if (_cmdBar != null)
                            {
                                _cmdBar.Dispose();
                                _cmdBar = null;
                            }
                        }
                        catch (ObjectDisposedException dex)
                        {
                            ExceptionHandler.TraceHandledSystemExceptions(this, "Dispose", dex);
                        }
                        catch (Exception iex)
                        {
                            if (firstThrown == null)
                            {
                                firstThrown = iex;
                            }
                        }
                        try
                        {
                            base.Dispose(disposing);
                        }
                        catch (Exception iex)
                        {
                            if (firstThrown == null)
                            {
                                firstThrown = iex;
                            }
                        }
                    }
                }
                if (firstThrown != null)
                {
                    throw firstThrown;
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.GenerateException(this, "Dispose", ex);
            }
        }

        protected virtual void OnClosing(CancelEventArgs e)
        {
            if (Closing != null)
            {
                Closing(this, e);
            }
        }

        protected virtual void OnClosed(EventArgs e)
        {
            if (Closed != null)
            {
                Closed(this, e);
            }
        }

        protected virtual void OnLoad(EventArgs e)
        {
            if (Load != null)
            {
                Load(this, e);
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            if (_controlBorderStyle != BorderStyle.None)
            {
                // Draws the border only below the title panel: with the default 639x390 client and
                // a 25-pixel title it covers x 0 to 638 and y 25 to 389.
                e.Graphics.DrawRectangle(_pnlTitle.BorderPen, 0, _pnlTitle.Bottom, ClientRectangle.Width - 1, ClientRectangle.Height - _pnlTitle.Bottom - 1);
            }

            base.OnPaint(e);
        }

        protected virtual void CancelItem_Click(object sender, EventArgs e)
        {
            // Clicking cancel always sets Cancel before closing; if a Closing handler vetoes, the
            // dialog stays open with Cancel as its result.
            _dialogResult = DialogResult.Cancel;
            CloseMe();
        }

        protected virtual void ActionItem_Click(object sender, EventArgs e)
        {
            // The action item sets OK before closing, so a vetoed close leaves DialogResult at OK.
            _dialogResult = DialogResult.OK;
            CloseMe();
        }

        protected override void OnResize(EventArgs e)
        {
            ResizeControls();
            base.OnResize(e);
        }

        public void ShowMe(Control newParent)
        {
            // A null parent is treated as a failed show: DialogResult becomes None and Closed is
            // raised without Load.
            this.Parent = newParent;

            if (this.Parent == null)
            {
                _dialogResult = DialogResult.None;
                OnClosed(EventArgs.Empty);
            }
            else
            {
                this.BringToFront();
                OnLoad(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Closes only if CanClose allows it. The control is removed from its parent's Controls but
        /// not disposed, so it can be shown again with ShowMe.
        /// </summary>
        public void CloseMe()
        {
            bool doClose = CanClose();

            if (doClose == true)
            {
                try
                {
                    if (this.Parent != null)
                    {
                        int index = this.Parent.Controls.IndexOf(this);
                        if (index != -1)
                        {
                            this.Parent.Controls.RemoveAt(index);
                        }
                    }
                }
                catch (ObjectDisposedException ode)
                {
                    ExceptionHandler.HandleException(this, "CloseMe", ode);
                }
                // Closed is raised even when the removal threw ObjectDisposedException, so
                // listeners always learn the dialog has closed after an approved close.
                OnClosed(EventArgs.Empty);
            }
        }
    }
}
