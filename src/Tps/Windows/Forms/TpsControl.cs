using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using DRAVEVIO.Robotics.Diagnostics;
using System.Threading;

namespace DRAVEVIO.Robotics.Tps.Windows.Forms
{
    /// <summary>
    /// Base for the panel controls: keeps its own Invoke/BeginInvoke/Invalidate so callers on any
    /// thread can use them, and tracks which child controls want activation notices from the
    /// enclosing view.
    /// </summary>
    public class TpsControl : UserControl
    {

        /// <summary>
        /// Color used in the header of a product.
        /// </summary>
        public static readonly Color DRAVEVIO_BG_Head_W = Color.FromArgb(0, 85, 95);

        /// <summary>
        /// Color used in the headers and tables of a screen where the background is white.
        /// </summary>
        public static readonly Color DRAVEVIO_BG_SUB_W = Color.FromArgb(0, 121, 135);

        /// <summary>
        /// Color used in the header of a product where the background is black.
        /// </summary>
        public static readonly Color DRAVEVIO_BG_Head_B = Color.FromArgb(0, 172, 182);

        /// <summary>
        /// Light gray color.
        /// </summary>
        public static readonly Color DRAVEVIO_LightGray = Color.FromArgb(204, 204, 204);

        /// <summary>
        /// Violet color
        /// </summary>
        public static readonly Color DRAVEVIO_OV_Head_W = Color.FromArgb(108, 20, 64);

        /// <summary>
        /// Color used in the header of a product where the background is black.
        /// </summary>
        public static readonly Color DRAVEVIO_GY_Head_B = Color.FromArgb(175, 175, 34);

        /// <summary>
        /// Color used in headers and tables on a screen where the background is white.
        /// </summary>
        public static readonly Color DRAVEVIO_GY_Sub_W = Color.FromArgb(105, 115, 0);

        private Color _colorSelected = DRAVEVIO_BG_Head_B;
        private bool _isEventEnabled = true;
        private bool m_IsDisposed;

        private Color _disabled = SystemColors.GrayText;
        private static Color openColor = Color.FromArgb(109, 21, 165);
        private static Color closedColor = Color.FromArgb(255, 255, 255);
        private static Color transparenceColor = Color.FromArgb(255, 0, 255);

        /// <summary>
        /// For an icon image file containing 16 colors
        /// Colored pixels of the active and non active icon are inverted
        /// </summary>
        public static Bitmap InvertImage(Image originalImage)
        {
            Bitmap result = null;

            if (originalImage == null)
                return null;

            using (Bitmap tmpBmp = new Bitmap(originalImage))
            {

                // The result is only created once the input is known to be non-null, so a null
                // image gives null and allocates nothing.
                result = new Bitmap(tmpBmp.Width, tmpBmp.Height);

                for (int i = 0; i < tmpBmp.Width; i++)
                {
                    for (int j = 0; j < tmpBmp.Height; j++)
                    {
                        Color newColor;
                        Color tmpColor = tmpBmp.GetPixel(i, j);

                        // The open and closed colours swap with each other and magenta becomes the
                        // header colour; every other pixel is inverted per channel. Alpha is
                        // dropped, so a half-transparent pixel comes out opaque.
                        if (tmpColor.Equals(openColor))
                        {
                            newColor = closedColor;
                        }
                        else if (tmpColor.Equals(closedColor))
                        {
                            newColor = openColor;
                        }
                        else if (tmpColor.Equals(transparenceColor))
                        {
                            newColor = DRAVEVIO_BG_Head_B;
                        }
                        else
                        {
                            // Per-channel inversion, e.g. (0, 121, 135) becomes (255, 134, 120).
                            newColor = Color.FromArgb(255 - tmpColor.R, 255 - tmpColor.G, 255 - tmpColor.B);
                        }

                        result.SetPixel(i, j, newColor);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// For an image file containing more than 16 colors this code for inversion is more optimal than the inversion with image.SetPixel
        /// The inversion is there for a colored icon image file with optimized speed invert
        /// </summary>
        public static unsafe Bitmap InvertImageUnSafe(Image originalImage)
        {
            Bitmap bmNew = new Bitmap(originalImage);

            int w = originalImage.Width;
            int h = originalImage.Height;

            Rectangle bmpRect = new Rectangle(0, 0, w, h);
            // Locking as 24bpp gives three bytes per pixel whatever the source format, so the loop
            // below can flip raw bytes without knowing the pixel layout.
            System.Drawing.Imaging.BitmapData bitmapData = bmNew.LockBits(bmpRect, System.Drawing.Imaging.ImageLockMode.ReadWrite,
                                                                      System.Drawing.Imaging.PixelFormat.Format24bppRgb);

            byte* p = (byte*)(void*)bitmapData.Scan0;
            // Walks every byte of every row, padding included: Stride can be wider than 3*w, and
            // Abs covers a bottom-up bitmap whose Stride is negative. E.g. w=10 gives a 30-byte
            // row padded to a 32-byte stride, so h=2 visits 64 bytes.
            for (int i = Math.Abs(bitmapData.Stride) * h - 1; i >= 0; i--)
            {
                // Bitwise NOT of a byte is 255 minus it, so every channel is inverted; unlike
                // InvertImage, no colour is special-cased.
                p[i] = (byte)~p[i];
            }
            bmNew.UnlockBits(bitmapData);

            return bmNew;
        }

        /// <summary>
        /// See description of Control.FontChanged.
        /// </summary>
        public event EventHandler FontChanged;

        /// <summary>
        /// See description of Control.OnFontChanged().
        /// </summary>
        /// <param name="e">An EventArgs that contains the event data.</param>
        protected virtual void OnFontChanged(System.EventArgs e)
        {
            if (FontChanged != null)
            {
                try
                {
                    // Each handler is called on its own, so one that throws is reported and the
                    // rest still run.
                    Delegate[] handlers = FontChanged.GetInvocationList();
                    for (int i = 0; i < handlers.Length; ++i)
                    {
                        try
                        {
                            ((EventHandler)handlers[i])(this, e);
                        }
                        catch (System.Exception oe)
                        {
                            ExceptionHandler.HandleException(this, "OnFontChanged", oe);

                        }

                    }
                }
                catch (System.Exception e1)
                {
                    ExceptionHandler.HandleException(this, "OnFontChanged 2", e1);

                }
            }
        }

        /// <summary>
        /// See description of Control.Font.
        /// </summary>
        public override Font Font
        {
            get
            {
                return base.Font;
            }
            set
            {
                base.Font = value;
                // Raised on every set, even when the font is unchanged.
                OnFontChanged(System.EventArgs.Empty);
            }
        }


        /// <summary>
        /// Constructor.
        /// </summary>
        public TpsControl() : base()
        {
            try
            {
                ObjectTracker.Add(this);
                Name = "TpsControl";
                m_IsDisposed = false;
                BackColor = System.Drawing.Color.White;

                // Only the hash of the creating thread is stored; nothing in this class reads it
                // back.
                _thread = Thread.CurrentThread.GetHashCode();

                Font = DRAVEVIO.Robotics.Tps.Windows.Forms.TpsFont.Font12b;
                if (System.Environment.OSVersion.Platform != PlatformID.WinCE)
                {
                    // Reading Handle forces the window to be created now, so InvokeRequired and
                    // Invoke work from other threads straight away.
                    IntPtr hand = Handle;	// this allocate a system window,  Windows 98 doesn't do it until the target window for a message is specified.
                }
                // The mutex is static and shared by every instance; only the first constructor
                // creates it.
                if (_lock == null)
                {
                    _lock = new Mutex();
                }
            }
            catch (System.Exception ex)
            {
                // Any failure during construction goes to the central handler.
                ExceptionHandler.GenerateException(this, "TpsControl", ex);
            }
        }


        ~TpsControl()
        {
            try
            {
                Trace.WriteInternalDRAVEVIO(string.Format("~TpsControl() : '{0}' [{1}]\n", this.GetType().ToString(), Environment.TickCount));
                // Finalizer path: disposing=false, so child controls are not touched.
                Dispose(false);
            }
            catch (System.Exception ex)
            {
                ExceptionHandler.TraceHandledSystemExceptions(this, "~TpsControl", ex);
            }
        }



        /// <summary>
        /// true if the component is disposed.
        /// </summary>
        protected bool IsDisposed
        {
            get
            {
                return m_IsDisposed;
            }
        }

        private ContextMenu _contextMenu;

        /// <summary>
        /// See description of Control.ContextMenu.
        /// </summary>
        public ContextMenu ContextMenu
        {
            get
            {
                return _contextMenu;
            }
            set
            {
                try
                {
                    if (_contextMenu != value)
                    {
                        if (_contextMenu != null)
                        {
                            // A menu is tied to only one source control, so the old menu is cut
                            // loose before the new one is attached.
                            _contextMenu._sourceControl = null;
                        }
                        _contextMenu = value;
                        if (_contextMenu != null)
                        {
                            _contextMenu._sourceControl = this;
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    ExceptionHandler.GenerateException(this, "set ContextMenu", ex);
                }
            }
        }


        public Color SelectionColor
        {
            get
            {
                return _colorSelected;
            }

            set
            {
                _colorSelected = value;
            }
        }

        /// <summary>
        /// Gets and sets if the events is enabled to fire.
        /// </summary>
        public bool IsEventEnabled
        {
            get
            {
                return _isEventEnabled;
            }

            set
            {
                _isEventEnabled = value;
            }
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                Exception firstThrown = null;

                // Events are switched off on every call, even a repeated one after the control is
                // already disposed.
                _isEventEnabled = false;

                if (!m_IsDisposed)
                {
                    if (disposing)
                    {
                        try
                        {
                            // The children are copied first because disposing a child removes it
                            // from Controls, which would break iteration over the live collection.
                            Control[] ctrlArray = new Control[Controls.Count];
                            Controls.CopyTo(ctrlArray, 0);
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
                                    // Only the first failure is kept; the rest of the children are
                                    // still disposed, and the failure is raised at the end.
                                    if (firstThrown == null)
                                    {
                                        firstThrown = iex;
                                    }
                                }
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
                        System.GC.SuppressFinalize(this);
                    }
                    // Marked disposed before base.Dispose, so if base throws, a later call will
                    // not run this again.
                    m_IsDisposed = true;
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
                if (firstThrown != null)
                {
                    // Rethrown inside the outer try, so it ends up in GenerateException and not
                    // with the caller.
                    throw firstThrown;
                }
            }
            catch (System.Exception ex)
            {
                ExceptionHandler.GenerateException(this, "Dispose", ex);
            }
        }

        /// <summary>
        /// Recursive search for the TpsImplementer.TpsViewActivation control.
        /// </summary>		
        private Control FindView()
        {
            // Falls back to this control itself if no ancestor is a view.
            Control aRet = null;

            try
            {
                bool isFound = false;
                aRet = this;

                Control lastCtrl = this.Parent;

                // Climbs Parent links until an activation view is found or there is no parent
                // left.
                do
                {
                    isFound = false;
                    if (lastCtrl != null)
                    {
                        if (IsView(lastCtrl))
                        {
                            aRet = lastCtrl;
                            break;
                        }


                        lastCtrl = lastCtrl.Parent;
                        isFound = true;
                    }
                } while (isFound);


            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(this, "FindView", e);
            }
            return aRet;
        }

        private bool IsView(Control ctrl)
        {
            bool isView = false;
            Type type = ctrl.GetType();

            // The interface types are loaded by name on first use, so those assemblies are not
            // needed to build; if one cannot be loaded that check is skipped and the control is
            // not a view.
            if (_tacActivationType == null)
            {
                _tacActivationType = Type.GetType("DRAVEVIO.Robotics.Taf.Base.ITacActivation, DRAVEVIO.Robotics.Taf.Base");
            }

            if (_tpsViewActivationType == null)
            {
                _tpsViewActivationType = Type.GetType("DRAVEVIO.Robotics.Tps.Taf.ITpsViewActivation, DRAVEVIO.Robotics.Tps.Taf");
            }

            if (_tacActivationType != null)
            {
                isView = _tacActivationType.IsAssignableFrom(type);
            }

            if ((isView == false) && (_tpsViewActivationType != null))
            {
                isView = _tpsViewActivationType.IsAssignableFrom(type);
            }

            return isView;
        }

        /// <summary>
        /// Get / Set the disabled foreground color.
        /// </summary>
        protected internal Color DisabledForeColor
        {
            get
            {
                return _disabled;
            }
            set
            {
                _disabled = value;
            }
        }

        /// <summary>
        /// Get the foreground color.
        /// </summary>
        /// <param name="enabled">true if enabled, false if disabled.</param>
        /// <returns>the foregroundcolor.</returns>
        protected internal Color GetForeColor(bool enabled)
        {
            Color ret = this.ForeColor;
            if (!enabled)
            {
                ret = DisabledForeColor;
            }
            return ret;
        }

        /// <summary>
        /// Invokes a given EventHandler from the GUI thread.
        /// </summary>
        /// <param name="method">The EventHandler.</param>
        /// <param name="args">One, two or no parameters can be given. The first parameter is the sender; the second the EventArgs.</param>
        /// <returns>Result of the invoke.</returns>
        public object Invoke(EventHandler method, params object[] args)
        {
            // Invoke counters, kept for PendingInvokes only.
            Count++;
            try
            {
                if (IsDisposed == false)
                {
                    object sender = null;
                    EventArgs e = EventArgs.Empty;

                    if (args != null)
                    {
                        if (args.Length >= 1)
                        {
                            sender = args[0];
                        }
                        if (args.Length >= 2)
                        {
                            // The second argument must be an EventArgs, or the cast throws and is
                            // passed to GenerateException.
                            e = (EventArgs)args[1];
                        }
                    }

                    InvokerClass ic = new InvokerClass(method, sender, e);

                    if (InvokeRequired)
                    {
                        try
                        {
                            // The shared mutex allows only one cross-thread Invoke at a time
                            // across all instances. IsDisposed is checked again while the lock is
                            // held because the control may have been disposed while this thread
                            // waited.
                            _lock.WaitOne();

                            if (IsDisposed == false)
                            {
                                // Returns the result of the marshalled call; if the control was
                                // disposed while waiting, control falls through to return null.
                                return base.Invoke(new EventHandler(InvokerMethodInternal), new object[] { ic });
                            }

                        }
                        finally
                        {
                            _lock.ReleaseMutex();
                        }
                    }
                    else
                    {
                        InvokerMethodInternal(ic, EventArgs.Empty);
                        // On the GUI thread the call runs directly and returns the control itself,
                        // not a delegate result.
                        return this;
                    }
                }
            }
            catch (ObjectDisposedException)
            {
                // ignore
            }
            catch (System.Exception e)
            {
                ExceptionHandler.GenerateException(this, "Invoke", e);
            }
            finally
            {
                Completed++;
            }
            return null;
        }

        /// <summary>
        /// Begins to invoke the Delegate in the owning thread of the control containing the method represented by the delegate.
        /// </summary>
        /// <param name="method">A delegate that contains a method to call, in the context of the thread for the control.</param>
        /// <returns>An IAsyncResult. Will always be null!</returns> 
        public System.IAsyncResult BeginInvoke(EventHandler method)
        {
            return BeginInvoke(method, null);
        }
        /// <summary>
        /// Begins to invoke the Delegate in the owning thread of the control containing the method represented by the delegate.
        /// </summary>
        /// <remarks>See MSDN for further info.</remarks>
        /// <param name="method">A delegate that contains a method to call, in the context of the thread for the control.</param>
        /// <param name="args">An array containing the arguments of the method.</param>
        /// <returns>An IAsyncResult. Will always be null!</returns> 
        public System.IAsyncResult BeginInvoke(EventHandler method, params object[] args)
        {
            object sender = null;
            EventArgs e = EventArgs.Empty;

            if (args != null)
            {
                if (args.Length >= 1)
                {
                    sender = args[0];
                }
                if (args.Length >= 2)
                {
                    e = (EventArgs)args[1];
                }
            }

            InvokerClass ic = new InvokerClass(method, sender, e);

            // Unlike Invoke, there is no IsDisposed check and no lock; exceptions from
            // base.BeginInvoke go to the caller.
            return base.BeginInvoke(new EventHandler(BeginInvokerMethodInternal), new object[] { ic });
        }

        /// <summary>
        /// Invoke the given delegate in another thread.
        /// </summary>
        /// <param name="eh">The delegate to invoke.</param>
        /// <param name="args">The given arguments.</param>
        /// <returns>Nothing!</returns>
        [Obsolete("This method is obsolete and will be removed in the next version. Use BeginInvoke instead.")]
        public void BeginInvokeEx(EventHandler eh, params object[] args)
        {
            BeginInvoke(eh, args);
        }

        private void BaseInvalidate(object sender, EventArgs args)
        {
            ((Control)this).Invalidate();
        }

        /// <summary>
        /// See Control.Invalidate. The only difference is that it is thread-safe in this case.
        /// </summary>
        public new void Invalidate()
        {
            if (this.InvokeRequired == false)
            {
                ((Control)this).Invalidate();
            }
            else
            {
                BeginInvoke(new EventHandler(BaseInvalidate), new object[] { this, EventArgs.Empty });
            }
        }


        public new void Invalidate(Rectangle bounds)
        {

            if (this.InvokeRequired == false)
            {
                ((Control)this).Invalidate(bounds);
            }
            else
            {
                object[] args = { bounds };
                // A cross-thread Invalidate goes through a plain delegate, skipping the
                // InvokerClass wrapper, and only queues the repaint.
                BeginInvoke(new InvalidateDelegate(((Control)this).Invalidate), args);
            }

        }

        private delegate void InvalidateDelegate(System.Drawing.Rectangle bound);

        private void BeginInvokerMethodInternal(object sender, EventArgs e)
        {
            try
            {
                InvokerClass ic = (InvokerClass)sender;
                ic._delegat(ic._sender, ic._arg);
            }
            catch (System.Exception ex)
            {
                // Errors in an async call are handled here; there is no caller to receive them.
                ExceptionHandler.HandleException(this, "BeginInvokerMethodInternal", ex);
            }
            finally
            {
                InvokerClass.Completed++;
            }
        }

        internal void InvokerMethodInternal(object sender, EventArgs args)
        {
            try
            {
                InvokerClass ic = (InvokerClass)sender;
                if (ic._delegat != null)
                {
                    ic._delegat(ic._sender, ic._arg);
                }
            }
            catch (System.Exception ex)
            {
                ExceptionHandler.GenerateException(this, "InvokerMethodInternal", ex);
            }
            finally
            {
                InvokerClass.Completed++;
            }
        }


        internal void RegisterNotification()
        {
            Control ctrl = null;
            if (IsDisposed == true)
            {
                throw new ObjectDisposedException(this.GetType().ToString(), "RegisterNotification");
            }

            try
            {
                ctrl = FindView();
            }
            catch (SystemException sysex)
            {
                ExceptionHandler.GenerateException(this, "RegisterNotification", sysex);
            }
            // FindView falls back to this control when no ancestor is a view; that is no view.
            if (ctrl != null && ctrl != this)
            {
                TpsControl tpsView = ctrl as TpsControl;
                if (tpsView != null)
                {
                    // If the view found is not a TpsControl, nothing is registered and no error is
                    // raised.
                    tpsView.AddNotification(this);
                }
            }
            else
            {
                // Reached when no ancestor is an activation view.
                throw new InvalidOperationException("The control is not associated with a view that supports activation.");
            }
        }

        internal void AddNotification(TpsControl item)
        {
            // Weak references whose targets are gone are pruned from this view's list before a
            // new registration.
            RemoveNotifications();
            bool doAdd = true;
            // A weak reference, so registering does not keep a child control alive.
            WeakReference wr = new WeakReference(item);

            if (ActivationList.Count > 0)
            {
                foreach (WeakReference reference in ActivationList)
                {
                    // The same control is never added twice.
                    if ((reference.Target != null) && ((TpsControl)reference.Target) == item)
                    {
                        doAdd = false;
                        break;
                    }
                }
            }
            if (doAdd)
            {
                ActivationList.Add(wr);
            }
        }

        private void RemoveNotifications()
        {
            if (_actList != null)
            {
                int count = _actList.Count;
                if (count > 0)
                {
                    // Copied first because entries are removed while the items are walked.
                    WeakReference[] items = new WeakReference[count];
                    _actList.CopyTo(items);
                    foreach (WeakReference item in items)
                    {
                        if (item.Target == null)
                        {
                            _actList.Remove(item);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Bundles the delegate and its arguments so they can pass through Control.Invoke as one
        /// object.
        /// </summary>
        private class InvokerClass
        {
            public EventHandler _delegat;
            public object _sender;
            public EventArgs _arg;
            public static long Count = 0;
            public static long Completed = 0;
            public InvokerClass(EventHandler delegat, object sender, EventArgs arg)
            {
                _delegat = delegat;
                _sender = sender;
                _arg = arg;
                Count++;
            }
            /// <remarks>Only for debugging pupose.</remarks>
            public static long PendingCount
            {
                get
                {
                    return Count - Completed;
                }
            }
        }

        private static Mutex _lock;
        private int _thread;

        private static long Count = 0;
        private static long Completed = 0;

        /// <remarks>Only for debugging pupose.</remarks>
        private static long PendingInvokes
        {
            get
            {
                return Count - Completed;
            }
        }

        private List<WeakReference> _actList;

        private List<WeakReference> ActivationList
        {
            get
            {
                if (_actList == null)
                {
                    _actList = new List<WeakReference>();
                }
                return _actList;
            }
        }

        private static Type _tacActivationType = null;
        private static Type _tpsViewActivationType = null;

    }

}
