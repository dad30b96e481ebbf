using System;
using System.Collections;
using DRAVEVIO.Robotics.Diagnostics;
using System.Reflection;


namespace DRAVEVIO.Robotics.Dcl
{
    /// <summary>
    /// Abstract base for Dcl objects. The static members are process-wide settings shared by every
    /// instance. Each instance copies ControllerUrl in its constructor, so changing ControllerUrl
    /// later leaves existing objects on their old Url.
    /// </summary>
    public abstract class DclBase: FPBase, IPendingEventHandlerObjects
    {
        static string _controllerUrl = "/192.168.126.1";
        static uint _clientID = 0;
        static bool _autoLogin = true;
        static bool _warmStart = false;
        static bool _isStarting = true;
        static bool _shutDown = false;
        static bool _sysFailStartMode = false;
        static bool _sysFailState = false;
        /// <summary>
        /// Defines the execution context, i.e. SDK or in PU.
        /// </summary>
        static DevicePlatform _platform = DevicePlatform.SXTPU3;
        static ControllerType _controllerType;

        string _url;
        CallbackHandler _cbHandler;

        /// <summary>
        /// Pairs a DclBase with a reference count that starts at 1 for the creating holder. AddRef
        /// and Release return the new count. Nothing here acts when the count reaches zero, so the
        /// caller that sees Release return 0 decides what happens next.
        /// </summary>
        protected class DclBaseCounter
        {
            DclBase _class;
            int _refCount;

            public DclBaseCounter(DclBase dclClass)
            {
                _class = dclClass;
                _refCount = 1;
            }

            public DclBase Class
            {
                get { return _class; }
            }

            public int AddRef()
            {
                return ++_refCount;
            }

            public int Release()
            {
                return --_refCount;
            }
        }	
        /// <summary>
        /// The finalizer calls Dispose(false), so work meant only for explicit disposal is skipped.
        /// Exceptions go to ExceptionHelp because an exception escaping a finalizer ends the
        /// process.
        /// </summary>
        ~DclBase()
        {
            try
            {
                NetTrace.Write("~DclBase() called for {0} [{1}]\n", this.GetType().ToString(), Environment.TickCount);
                this.Dispose(false);
            }
            catch(Exception ex)
                {
                ExceptionHelp.HandleException(this, "~DclBase", ex);
                }
        }

        public static bool IsStarting
        {
            get { return _isStarting; }
            set { _isStarting = value; }
        }

        public static bool WarmStart
        {
            get { return _warmStart; }
            set { _warmStart = value; }
        }

        public static bool ShutDown
        {
            get { return _shutDown; }
            set { _shutDown = value; }
        }

        public static bool SysFailStartMode
        {
            get { return _sysFailStartMode; }
            set { _sysFailStartMode = value; }
        }

        public static bool SysFailState
        {
            get { return _sysFailState; }
            set { _sysFailState = value; }
        }

        public static bool AutoLogin
        {
            get { return _autoLogin; }
            set { _autoLogin = value; }
        }

        public static uint ClientID
        {
            get { return _clientID; }
            set { _clientID = value; }
        }

        public static string ControllerUrl
        {
            get { return _controllerUrl; }
            set { _controllerUrl = value; }
        }

        public static ControllerType ControllerType
        {
            get { return _controllerType; }
            set { _controllerType = value; }
        }

        protected string Url
        {
            get { return _url; }
            set { _url = value; }
        }

        private DclCallType _calltype;

        public virtual DclCallType CallType
        {
            get { return _calltype; }
            set { _calltype = value; }
        }

        private int _delay = 2000;
        public virtual int Delay
        {
            get { return _delay; }
            set { _delay = value; }
        }

        /// <summary>
        /// Defines the execution context, i.e. SDK or in PU.
        /// </summary>
        public static DevicePlatform Platform
        {
            get { return _platform; }
            set { _platform = value; }
        }

        public virtual CallbackHandler Callback
        {
            get { return _cbHandler; }
            set { _cbHandler = value; }
        }

        /// <summary>
        /// Overrides of Dispose(bool) that throw are reported here and not propagated, so callers
        /// never see Dispose fail.
        /// </summary>
        public void Dispose()
        {
            try
            {
                this.Dispose(true);
            }
            catch(Exception ex)
                {
                ExceptionHelp.HandleException(this, "Dispose", ex);
                }
        }

        bool m_IsDisposed = false;

        /// <summary>
        /// DelegateContainer finds this property by name through reflection, including non-public
        /// members. Renaming it or changing its type from bool stops the automatic dropping of
        /// subscriptions held by disposed subscribers.
        /// </summary>
        protected bool IsDisposed
        {
            get
            {
                return m_IsDisposed;
            }
        }

        /// <summary>
        /// Only the first call does anything. Overrides should release their own resources and then
        /// call base, so that IsDisposed becomes true and subscriptions are cleaned up.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            try
            {
                if (!m_IsDisposed)
                {
                    if (disposing)
                    {
                        // Finalization is suppressed only on explicit disposal. When called from
                        // the finalizer, the object is already being finalized.
                        GC.SuppressFinalize(this);
                    }
                    m_IsDisposed = true;
                }
            }

            catch(Exception ex)
                {
                ExceptionHelp.HandleException(this, "Dispose", ex);
                }
        }

        #region IPendingEventHandlerObjects Members

        object _lockPendingObjects;
        ArrayList _pendingObjects;

        /// <summary>
        /// StaticDelegateBase.Add calls this while holding the source's lock. The source holds the
        /// delegate only through a WeakReference, so this list is what keeps the delegate reachable
        /// for as long as this object lives. The list is created on first use.
        /// </summary>
        void IPendingEventHandlerObjects.AddPendingObject(object obj)
        {
            lock (_lockPendingObjects)
            {
                if (_pendingObjects == null)
                {
                    _pendingObjects = new ArrayList();
                }
                _pendingObjects.Add(obj);
               
            }
        }

        /// <summary>
        /// Releases the strong hold taken in AddPendingObject, after which the delegate can be
        /// collected. ArrayList.Remove drops only the first equal entry, so a delegate added twice
        /// needs two removals. An unknown object, or a list that was never created, is a no-op.
        /// </summary>
        void IPendingEventHandlerObjects.RemovePendingObject(object obj)
        {
            lock (_lockPendingObjects)
            {
                if (_pendingObjects != null)
                {
                    _pendingObjects.Remove(obj);
                }
            }
        }

        #endregion
        /// <summary>
        /// The lock object is created here, before any subscription can reach AddPendingObject.
        /// </summary>
        public DclBase() {
            _url = _controllerUrl;
            _lockPendingObjects = new object();
        }

    }

    /// <summary>
    /// Only the parameterless constructor registers the instance with ObjectTracker. Without a time
    /// argument, Time stays default(DateTime).
    /// </summary>
    public class DclEventArgs: System.EventArgs
    {
        protected DateTime _time;

        public DclEventArgs() {
            DRAVEVIO.Robotics.Diagnostics.ObjectTracker.Add(this);
        }

        public DclEventArgs(DateTime time) {
            _time = time;
        }

        public DateTime Time
        {
            get
            {
                return _time;
            }
        }
    }

    /// <summary>
    /// Container class for delegate.
    /// </summary>
    /// <remarks>
    /// This is straightforward and small but the value here is that
    /// it is localized in the PU and also used in the SDK.
    /// </remarks>
    internal class DelegateContainer
    {
        /// <summary>
        /// Holds one subscription: the delegate itself, or a WeakReference to it when m_isWeak is
        /// set. It also keeps a weak reference to the delegate's target when the target's type has
        /// an IsDisposed property, so a disposed subscriber is dropped even while it is still
        /// reachable.
        /// </summary>
        object m_delegateObj;
        WeakReference m_destinationObjectSupportingIsDisposed;
        string m_objectTypeString;
        bool m_isWeak;
        static PropertyInfo s_delegatePropertyInfoForTargetProperty;
        PropertyInfo m_targetTypePropertyInfoForIsDisposedProperty;

        /// <remarks>
        /// GC can make the destination object disappear. To avoid this from happening the destination must
        /// exist when the subscriber adds a delegate.
        /// This problem happens iff the Dcl object is removed from a client.
        /// What happens in this method is:
        /// 1) We need to get a WeakReference to the destination object that has the delegate in the invocation list.
        /// 2) The WeakReference target (object) type has a property "IsDisposed", which the code checks during DelegateObject get. 
        /// 
        /// </remarks>
        private void StoreWeakReferenceToDelegate(Delegate delegateObj)
        {
            // Target is null for a delegate to a static method. In that case no IsDisposed check
            // is set up, and only the delegate reference decides the entry's lifetime. For a
            // combined delegate, Target gives only the last method's target.
            object subscriberObject = s_delegatePropertyInfoForTargetProperty.GetValue(delegateObj, null);
            if(null != subscriberObject)
            {
                m_objectTypeString = subscriberObject.GetType().ToString();
                // NonPublic is included, so a protected IsDisposed such as the one on DclBase
                // qualifies. The property must be a bool, because DelegateObject casts its value
                // to bool.
                m_targetTypePropertyInfoForIsDisposedProperty = subscriberObject.GetType().GetProperty("IsDisposed", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty);
                if(null != m_targetTypePropertyInfoForIsDisposedProperty)
                {
                    // The target is held weakly so that this check never keeps the subscriber
                    // alive.
                    m_destinationObjectSupportingIsDisposed = new WeakReference(subscriberObject);
                }
            }
        }

        /// <summary>
        /// With isWeak set, the delegate survives only while something else holds it, such as the
        /// owner's pending-object list.
        /// </summary>
        public DelegateContainer(Delegate delegateObj, bool isWeak)
        {
            m_isWeak = isWeak;

            // Not sure any more why this cannot be static in all cases
            // but once I figured out it did not work to set the static value
            // in the static constructor for DelegateContainer so it is set here for now.
            // The static constructor seems to have an extra context as a dependency.
            // Unfortunate but, well, that's how it is!

            if(null == s_delegatePropertyInfoForTargetProperty)
            {
                // Looked up by the first instance and cached for all later ones.
                s_delegatePropertyInfoForTargetProperty = typeof(Delegate).GetProperty("Target");            
            }

            if(isWeak)
            {
                m_delegateObj = new WeakReference(delegateObj);
            }
            else
            {
                m_delegateObj = delegateObj;
            }

            // If Target could not be found, the container still holds the delegate but has no
            // IsDisposed check.
            if(null == s_delegatePropertyInfoForTargetProperty)
            {
                NetTrace.Write("Failed to get Target for System.Delegate!!!\n");
                return;
            }

            StoreWeakReferenceToDelegate(delegateObj);
        }

        /// <summary>
        /// Returns null once the subscription is gone. That happens when the target reports
        /// IsDisposed as true, or when a weakly held delegate has been collected. Callers treat
        /// null as a signal to remove the entry.
        /// </summary>
        public Delegate DelegateObject
        {
            get
            {
                // Check that the destination object has not been disposed. This is a fallback to handle subscriptions in
                // an StaticDelegate after the subscriber is disposed.
                //
                if(null != m_targetTypePropertyInfoForIsDisposedProperty)
                {
                    object destinationObject = m_destinationObjectSupportingIsDisposed.Target;
                    // If the target has already been collected, the IsDisposed check is skipped
                    // and the delegate reference alone decides.
                    if(null != destinationObject)
                    {
                        bool destinationObjectDisposed = (bool)m_targetTypePropertyInfoForIsDisposedProperty.GetValue(destinationObject, null);
                        if(destinationObjectDisposed)
                        {
                            NetTrace.Write("{0} object disposed but not all subscriptions removed. Cleaning up here is a workaround. In weak table: {1}\n", m_objectTypeString, m_isWeak.ToString());
                            // Clearing all three fields makes the null result permanent. Later
                            // reads skip the reflection call.
                            m_targetTypePropertyInfoForIsDisposedProperty = null;
                            m_destinationObjectSupportingIsDisposed = null;
                            m_delegateObj = null;
                        }
                    }
                }

                if( null != m_delegateObj )
                {
                    if(m_isWeak)
                    {
                        Delegate retObject = (Delegate)((WeakReference)m_delegateObj).Target;
                        if (null == retObject)
                        {
                            NetTrace.Write("{0} object removed by GC but subscriptions remain. Cleaning up here is a workaround. \n", m_objectTypeString);
                        }
                        return retObject;
                    }
                    else
                    {
                        return (Delegate)m_delegateObj;
                    }
                }
                return null;
            }
        }
    }

    /// <summary>
    /// Event source with two lists of DelegateContainer entries. Weak entries are used when the
    /// owner implements IPendingEventHandlerObjects; strong entries are used otherwise. Reading
    /// through GetInvocationList or Size also prunes entries whose DelegateObject is null. Each
    /// instance registers weakly in a static list used by LogCurrentSubscriptions.
    /// </summary>
    public abstract class StaticDelegateBase
    {
        // m_delegates_weak is for subscriptions derived from DclBase and other base classes that implement IPendingEventHandlerObjects
        ArrayList m_delegates_weak;
        // m_delegates_static is for notification classes that do not need to implement IPendingEventHandlerObjects.
        ArrayList m_delegates_static;

        protected object _lockObj;

        /// <summary>
        /// DLL wide static object list used to print subscriptions to StaticDelegate
        /// </summary>
        static ArrayList s_allStaticDelegateBaseObjects = new ArrayList();
        
        /// <summary>
        /// lock object for the shared s_allStaticDelegateBaseObjects
        /// </summary>
        static object s_lockObj = new object();

        /// <summary>
        /// Logs one line with the number of live sources and their total live subscriptions. Dead
        /// sources are removed while counting, and Size prunes each source. Each source's _lockObj
        /// is taken while s_lockObj is held, so nothing may take s_lockObj while holding a source's
        /// _lockObj.
        /// </summary>
        public static void LogCurrentSubscriptions()
        {
            if(null != s_allStaticDelegateBaseObjects && null != s_lockObj)
            {
                int objCount;
                int i;
                int subscriptionsCount;
                StaticDelegateBase staticDelegateBase;
                lock(s_lockObj)
                {
                    objCount = s_allStaticDelegateBaseObjects.Count;
                    i = 0;
                    subscriptionsCount = 0;
                    // The index advances only when an entry is kept, because RemoveAt shifts the
                    // next entry into position i. For example, with [A, dead, B], removing index 1
                    // moves B to index 1, and B is examined next.
                    while(i < objCount)
                    {
                        staticDelegateBase = (StaticDelegateBase)((WeakReference)s_allStaticDelegateBaseObjects[i]).Target;
                        if(null == staticDelegateBase)
                        {
                            // object has been removed by GC but the weak reference still remains!
                            s_allStaticDelegateBaseObjects.RemoveAt(i);
                            --objCount;
                        }
                        else
                        {
                            subscriptionsCount += staticDelegateBase.Size;
                            ++i;
                        }
                    }
                    NetTrace.Write("StaticDelegate Subscription count. Sources: {0}. Targets: {1}\n", objCount.ToString(), subscriptionsCount.ToString());
                }
            }
        }

        /// <summary>
        /// The source registers through a WeakReference, so the static list never keeps it alive.
        /// The list and its lock are created with the class, so sources made on several threads
        /// at once all register in the same list.
        /// </summary>
        protected StaticDelegateBase()
        {
            lock(s_lockObj)
            {
                s_allStaticDelegateBaseObjects.Add(new WeakReference(this));
            }

            _lockObj = new object();
            m_delegates_weak = new ArrayList();
            m_delegates_static = new ArrayList();
        }


        /// <summary>
        /// Return the subscriptions in an array.
        /// </summary>
        /// <remarks>
        /// Used in the InvokeXXXEvent methods.
        /// Removes subscriptions if a weak reference object returns null.
        /// </remarks>
        public Delegate[] GetInvocationList()
        {
            // Returns a snapshot: weak subscriptions first, then strong ones, each in subscription
            // order. The result is never null; with no subscriptions it is an empty array. Later
            // Add or Remove calls do not change an array already returned.
            Delegate[] returnInvocationList = null;
            lock (_lockObj)
            {
                int nOfSubscribersWeak = m_delegates_weak.Count;
                Delegate[] weaklyBoundInvocationList = null;
                // The temporary array is sized to the count before pruning, so only its first j
                // slots are filled. With no subscribers it stays null, and the copy loop never
                // reads it.
                if(nOfSubscribersWeak > 0)
                {
                    weaklyBoundInvocationList = new Delegate[nOfSubscribersWeak];
                }
                int i = 0;
                while (i < nOfSubscribersWeak)
                {
                    Delegate subscriber = ((DelegateContainer)m_delegates_weak[i]).DelegateObject;
                    if(null == subscriber)
                    {
                        m_delegates_weak.RemoveAt(i);
                        --nOfSubscribersWeak;
                    }
                    else
                    {
                        // Writing at i keeps the array compact, because i advances only for kept
                        // entries.
                        weaklyBoundInvocationList[i] = subscriber;
                        ++i;
                    }
                }
                int j = nOfSubscribersWeak;

                int nOfSubscribersStatic = m_delegates_static.Count;
                Delegate[] strongInvocationList = null;
                if(nOfSubscribersStatic > 0)
                {
                    strongInvocationList = new Delegate[nOfSubscribersStatic];
                }
                i = 0;
                while (i < nOfSubscribersStatic)
                {
                    Delegate subscriber = ((DelegateContainer)m_delegates_static[i]).DelegateObject;
                    if(null == subscriber)
                    {
                        m_delegates_static.RemoveAt(i);
                        --nOfSubscribersStatic;
                    }
                    else
                    {
                        strongInvocationList[i] = subscriber;
                        ++i;
                    }
                }
                int k = nOfSubscribersStatic;

                // For example, three weak entries with one dead, plus two live strong entries,
                // give j = 2, k = 2 and a 4-element result.
                returnInvocationList = new Delegate[j + k];
                i = 0;
                for (; i < j; ++i)
                {
                    returnInvocationList[i] = weaklyBoundInvocationList[i];
                }
                for(int x = 0; x < k; ++x)
                {
                    returnInvocationList[i] = strongInvocationList[x];
                    ++i;
                }
            }

            return returnInvocationList;
        }

        /// <summary>
        /// Reading Size prunes dead entries in both lists, the same side effect as
        /// GetInvocationList.
        /// </summary>
        public int Size
        {
            get
            {
                int size = 0;
                lock (_lockObj)
                {
                    int weakCountOfDelegates = m_delegates_weak.Count;
                    int staticCountOfDelegates = m_delegates_static.Count;
                    int i = 0;
                    // Weed out all subscribers from weakly referenced subscribers
                    while (i < weakCountOfDelegates)
                    {
                        Delegate subscriber = ((DelegateContainer)m_delegates_weak[i]).DelegateObject;
                        if(null == subscriber)
                        {
                            m_delegates_weak.RemoveAt(i);
                            --weakCountOfDelegates;
                        }
                        else
                        {
                            ++i;
                        }
                    }

                    // Weed out all subscribers from statically referenced subscribers
                    i = 0;
                    while (i < staticCountOfDelegates)
                    {
                        Delegate subscriber = ((DelegateContainer)m_delegates_static[i]).DelegateObject;
                        if(null == subscriber)
                        {
                            m_delegates_static.RemoveAt(i);
                            --staticCountOfDelegates;
                        }
                        else
                        {
                            ++i;
                        }
                    }
                    size = weakCountOfDelegates + staticCountOfDelegates;
                }
                return size;
            }
        }

        /// <summary>
        /// Add a subscription of an object "delegat" representing one or several delegates.
        /// </summary>
        /// <remarks>
        /// The subscriber is either an instance of a class derived from DclBase, which then is expected to 
        /// call close on a dispose, or from a dedicated DLL class like Dcl.Aui.Notification.HandLeadthrough.
        /// The method is called from the 2 parameter Add below where the parameter is checked
        /// </remarks>
        /// <param name="ownerObj">Instance of the class that implements one of our delegates or events.</param>
        /// <param name="delegat">A Delegate or an object containing one or several delegates</param>
        protected void Add(object ownerObj, object delegat)
        {
            // Adding the same delegate twice creates two entries, so it is invoked twice. The cast
            // to Delegate throws InvalidCastException if delegat is not a delegate.
            IPendingEventHandlerObjects iPendingObj;

            lock (_lockObj)
            {
                iPendingObj = ownerObj as IPendingEventHandlerObjects;
                if(null == iPendingObj)
                {
                    // The subscriber cannot destroy the object iff all event subscriptions are removed before
                    // the subscriber is destroyed. The default should be to remove all subscriptions on destruction, but
                    // if deemed persistent the user can override the default behaviour and remove the subscription on close
                    m_delegates_static.Add(new DelegateContainer((Delegate)delegat, false/*not weak reference*/));
                    if(null != ownerObj)
                    {
                        NetTrace.Write("Dcl.Base/StaticDelegateBase warning iPendingObj == null. Type: {0}\n", ownerObj.ToString());
                    }
                }
                else
                {
                    // the subscriber subscribes to events that the target owns. The target object gets a 
                    // weakly typed id so that the target object can be disposed by the GC. The connection is closed automatically
                    // when the subscriber is destroyed in any way.
                    m_delegates_weak.Add(new DelegateContainer((Delegate)delegat, true/*weak reference*/)); // objects bound by weak references can be disposed
                    // This runs while _lockObj is held, so the owner's lock is always taken inside
                    // this source's lock.
                    iPendingObj.AddPendingObject(delegat);
                }
            }
        }

        /// <summary>
        /// The delegate always goes into the strong list. The entry stays until Remove(object)
        /// finds it, or until its target reports IsDisposed.
        /// </summary>
        protected void Add(object delegat)
        {
            lock (_lockObj)
            {
                // The subscriber cannot destroy the object iff all event subscriptions are removed before
                // the subscriber is destroyed. The default should be to remove all subscriptions on destruction, but
                // if deemed persistent the user can override the default behaviour and remove the subscription on close

                m_delegates_static.Add(new DelegateContainer((Delegate)delegat,false/*not weak reference*/));
            }
        }

        /// <summary>
        /// The owner's type chooses which list is searched, so the owner passed here must match the
        /// owner passed to Add. Matching uses delegate equality, which compares method and target,
        /// so a new delegate built from the same method on the same object matches. Dead entries
        /// found before the match are pruned.
        /// </summary>
        protected void Remove(object ownerObj, object delegat)
        {
            IPendingEventHandlerObjects iPendingObj;
            lock (_lockObj)
            {
                iPendingObj = ownerObj as IPendingEventHandlerObjects;
                if(null == iPendingObj)
                {
                    // Delegate method without an object reference, i.e. having delegat = Obj.xxxEvent
                    Remove(delegat);
                }
                else
                {
                    int nOfSubscribers = m_delegates_weak.Count;
                    int i = 0;
                    while (i < nOfSubscribers)
                    {
                        Delegate subscriber = ((DelegateContainer)m_delegates_weak[i]).DelegateObject;
                        if (subscriber == null)
                        {
                            // This has already been removed - for some reason
                            m_delegates_weak.RemoveAt(i);
                            --nOfSubscribers;
                        }
                        else if (subscriber == (Delegate)delegat)
                        {
                            m_delegates_weak.RemoveAt(i);
                            iPendingObj.RemovePendingObject(delegat);
                            // Setting i to the count ends the loop after the first match. Any
                            // later duplicates stay in the list.
                            i = nOfSubscribers;
                        }
                        else
                        {
                            ++i;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only the strong list is searched. A delegate that was added with an
        /// IPendingEventHandlerObjects owner is not found here.
        /// </summary>
        protected void Remove(object delegat)
        {
            lock (_lockObj)
            {
                int nOfSubscribers = m_delegates_static.Count;
                int i = 0;
                while (i < nOfSubscribers)
                {
                    Delegate subscriber = ((DelegateContainer)m_delegates_static[i]).DelegateObject;
                    if (subscriber == null)
                    {
                        // This has already been removed - for some reason
                        m_delegates_static.RemoveAt(i);
                        --nOfSubscribers;
                    }
                    else if (subscriber == (Delegate)delegat)
                    {
                        m_delegates_static.RemoveAt(i);
                        i = nOfSubscribers;
                    }
                    else
                    {
                        ++i;
                    }
                }

            }
        }
    }

    /// <summary>
    /// Typed front end. A null owner selects the strong list. A non-null owner is passed to the
    /// base, which still uses the strong list if the owner does not implement
    /// IPendingEventHandlerObjects. D must be a delegate type, or the base cast fails.
    /// </summary>
    public class StaticDelegate<D> : StaticDelegateBase
    {
        public void Add(object ownerObj, D delegat)
        {
            if(null == delegat)
            {
                throw new ArgumentException(String.Format("Inparameter delegat == null"));
            }
            if(null != ownerObj)
            {
                base.Add(ownerObj, delegat);
            }
            else
            {
                // This resolves to the one-argument base Add, which always uses the strong list.
                Add(delegat);
            }
        }

        public void Remove(object ownerObj, D delegat)
        {
            if(null == delegat)
            {
                throw new ArgumentException(String.Format("Inparameter delegat == null"));
            }
            if(null != ownerObj)
            {
                base.Remove(ownerObj, delegat);
            }
            else
            {
                Remove(delegat);
            }
        }
    }

    /// <summary>
    /// Class to help experts disable view subscriptions that they don't want.
    /// </summary>
    public abstract class BannedViews
    {
        /// <summary>
        /// Entries are the lower-cased text from the first "TpsView" onward.
        /// </summary>
        static ArrayList _bannedViews = new ArrayList();

        /// <summary>
        /// The search for "TpsView" is case-sensitive. The compared text runs from there to the
        /// end, lower-cased, so "Ns.TpsViewJog" is compared as "tpsviewjog". A name without
        /// "TpsView" is never banned. A null view throws NullReferenceException.
        /// </summary>
        public static bool IsBanned(string view)
        {
            bool isBanned = false;
            int pos = view.IndexOf("TpsView");
            if (pos >= 0)
            {
                string tpsView = view.Substring(pos).ToLower();

                foreach (string s in _bannedViews)
                {
                    if (s == tpsView)
                    {
                        isBanned = true;
                        break;
                    }
                }
            }
            return isBanned;
        }

        /// <summary>
        /// Names that do not contain "TpsView" are ignored.
        /// </summary>
        public static void Add(string view)
        {
            int pos = view.IndexOf("TpsView");
            if (pos >= 0)
            {
                string tpsView = view.Substring(pos).ToLower();

                if (!IsBanned(view))
                {
                    _bannedViews.Add(tpsView);
                }
            }
        }
    }

}
