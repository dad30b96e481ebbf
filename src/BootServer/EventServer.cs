namespace DRAVEVIO.Robotics.BootServer
{
    #region Namespace Using Directives

    using DRAVEVIO.Robotics.Dcl;

    using System;
    using System.Collections;
    using System.Runtime.InteropServices;
    using System.Threading;
    using System.Windows.Forms;

    #endregion //Namespace Using Directives
    


    /// <summary>
    /// Provides access to event functionality on the server side of the Rapid Programming Interface. 
    /// The methods provide for mechanisms for receiving information about changes to system attributes, 
    /// properties, and important states and events. The RAPID event server passes messages containing information 
    /// to the client at the client's request or when changes happen in the robot system. Both data and information 
    /// about the status of the server can be requested. The clients can be implemented in both native C/C++ and 
    /// COM-enabled development languages.
    /// </summary>
    internal abstract class AdaptEvent 
    {
        
		//---------------------------
        /// <summary>
        /// Connect to the RAPID RobAPI event server. 
        /// </summary>
        /// <param name="Url"> Pointer to a zero terminated Unicode string containing the Url.
        /// Typically this is something like "http://127.0.0.1:80". </param>
        /// <param name="clientID"> Possibility is given to the user of the function to set their own users ID.</param>
        /// <param name="client"> Reference to client ID unique for a single connection. </param>
        /// <returns> - 0 or S_OK if successful or RobAPI return code.</returns>
        [DllImport("AdaptBoot.dll", EntryPoint = "AdaptEventConnect", CharSet = CharSet.Unicode)]
        internal static extern Int32 Connect(string Url, uint clientID, ref Int32 client);

        //---------------------------
        /// <summary>
        /// Logout from the RAPID RobAPI event server. 
        /// </summary>
        /// <param name="client">Client ID obtained from AdaptEventConnect.</param>
        [DllImport("AdaptBoot.dll", EntryPoint = "AdaptEventDisconnect")]
        internal static extern void Disconnect(Int32 client);

        //---------------------------
        /// <summary>
        /// Subscribes to events from the RAPID RobAPI event server.
        /// </summary>
        /// <param name="client">Client ID obtained from AdaptEventConnect.</param>
        /// <param name="url">Pointer to a zero terminated Unicode string containing the Url. </param>
        /// <param name="property">Pointer to a zero terminated Unicode string.</param>
        /// <param name="arg"></param>
        /// <param name="polltime">Time in ms.</param>
        /// <param name="bData"> TRUE if data changes should be sent, else FALSE.</param>
        /// <param name="userdef">A value that identifies the subscription.</param>
        /// <param name="refCookie">Reference to unique subscription ID.</param>
        /// <returns> - 0 or S_OK if successful. </returns>
        [DllImport("AdaptBoot.dll", EntryPoint = "Subscribe", CharSet = CharSet.Unicode)]
        internal static extern 
         Int32 Subscribe(Int32 client, string url, string property, string arg, 
             uint polltime, bool bData, uint userdef, ref uint refCookie);

        //---------------------------
        /// <summary>
        /// Subscribes to events from the RAPID RobAPI event server with filter.
        /// </summary>
        /// <param name="client">Client ID obtained from AdaptEventConnect.</param>
        /// <param name="url">Pointer to a zero terminated Unicode string containing the Url. </param>
        /// <param name="property">Pointer to a zero terminated Unicode string.</param>
        /// <param name="arg"></param>
        /// <param name="polltime">Time in ms.</param>
        /// <param name="bData"> TRUE if data changes should be sent, else FALSE.</param>
        /// <param name="userdef">A value that identifies the subscription.</param>
        /// <param name="filter">Filter for subscription.</param>
        /// <param name="refCookie">Reference to unique subscription ID.</param>
        /// <returns> - 0 or S_OK if successful. </returns>
        [DllImport("AdaptBoot.dll", EntryPoint = "SubscribeEx", CharSet = CharSet.Unicode)]
        internal static extern 
         Int32 Subscribe(Int32 client, string url, string property, string arg, 
             uint polltime, bool bData, uint userdef, EventFilter filter, ref uint refCookie);

        //---------------------------
        /// <summary>
        /// Subscribe to UNIT, TASK or CONTROLLER info.
        /// </summary>
        /// <param name="client">Client ID obtained from AdaptEventConnect.</param>
        /// <param name="polltime">Time in ms.</param>
        /// <param name="userdef">A value that identifies the subscription.</param>
        /// <param name="id">IO_SIGNAL_ID if polling for io state (otherwise 0).</param>
        /// <param name="refCookie">Reference to unique subscription ID.</param>
        /// <returns> - 0 or S_OK if successful. </returns>
        [DllImport("AdaptBoot.dll", EntryPoint = "SubscribeNet")]
        internal static extern 
            Int32 SubscribeNet(Int32 client, uint polltime, uint userdef, uint id, ref uint refCookie);
        //---------------------------
        /// <summary>
        /// Removes specified subscription.
        /// </summary>
        /// <param name="client">Client ID obtained from AdaptEventConnect.</param>
        /// <param name="cookie">Unique subscription ID.</param>
        [DllImport("AdaptBoot.dll", EntryPoint = "Unsubscribe")]
        internal static extern void Unsubscribe(Int32 client, uint cookie);
        //---------------------------
        /// <summary>
        /// Subscribes to UNIT changes (unit status).
        /// </summary>
        /// <param name="client">Client ID obtained from AdaptEventConnect.</param>
        /// <param name="polltime">Time in ms.</param>
        /// <param name="userdef">A value that identifies the subscription.</param>
        /// <param name="refCookie">Reference to unique subscription ID.</param>
        /// <returns> - 0 or S_OK if successful. </returns>
        [DllImport("AdaptBoot.dll", EntryPoint = "SubscribeNetscan")]
        internal static extern Int32 SubscribeNetscan(Int32 client, uint polltime, uint userdef, ref uint refCookie);
        //---------------------------
        /// <summary>
        /// Removes scanner subscription.
        /// </summary>
        /// <param name="client">Client ID obtained from AdaptEventConnect.</param>
        /// <param name="cookie">Unique subscription ID.</param>
        [DllImport("AdaptBoot.dll", EntryPoint = "UnsubscribeNetscan")]
        internal static extern void UnsubscribeNetscan(Int32 client, uint cookie);
        //---------------------------
        /// <summary>
        /// Stops execution and waits for event serer to indicate received event.
        /// </summary>
        /// <param name="client">Client ID obtained from AdaptEventConnect</param>
        /// <param name="timeout">Timeout for command to finish (timeout in ms).</param>
        /// <param name="userdef">User supplied identification code, same code as used for subscriptions</param>
        /// <param name="refData">Pointer to a buffer, the function will copy the subscribed property here</param>
        /// <param name="dataLen">Size of the buffer pointed to by pData</param>
        /// <param name="time"> Point in time when robot sent this event</param>
        /// <param name="status">RobAPI error code, in case status !='S_OK' refData 
        ///                      returns the reason in text form</param>
        /// <param name="tick">Internal integer clock time when event was sent</param>
        /// <returns>- 0 or S_OK if successful</returns>
        [DllImport("AdaptBoot.dll", EntryPoint = "WaitForEvent")]
        internal static extern 
         Int32 WaitForEvent(Int32 client, Int32 timeout, ref uint userdef, out IntPtr refData, 
                            ref Int32 dataLen, ref Int64 time, ref Int32 status, ref uint tick);
        //---------------------------
        /// <summary>
        /// Ends the wait and returns from AdaptEventWaitForEvent if it is active.
        /// </summary>
        /// <param name="client">Client ID obtained from AdaptEventConnect.</param>
        [DllImport("AdaptBoot.dll", EntryPoint = "EndWait")]
        internal static extern void EndWait(Int32 client);
        //---------------------------
        /// <summary>
        /// Frees string buffer.
        /// </summary>
        /// <param name="str">String buffer.</param>
        [DllImport("AdaptBoot.dll", EntryPoint = "FreeString")]
        internal static extern void FreeString(IntPtr str);
        //---------------------------
        /// <summary>
        /// Gets last error info.
        /// </summary>
        /// <param name="client">Client ID obtained from AdaptEventConnect.</param>
        /// <param name="refName">Name.</param>
        /// <returns>- 0 or S_OK if successful.</returns>
        [DllImport("AdaptBoot.dll", EntryPoint = "AdaptEventGetLastErrorInfo")]
        internal static extern Int32 GetLastErrorInfo(Int32 client, ref IntPtr refName);
        //---------------------------
        /// <summary>
        /// Gets last error info general.
        /// </summary>
        /// <param name="refName">Name.</param>
        /// <returns>- 0 or S_OK if successful.</returns>
        [DllImport("AdaptBoot.dll", EntryPoint = "AdaptEventGetLastErrorInfoGeneral")]
        internal static extern Int32 GetLastErrorInfoGeneral(ref IntPtr refName);

        //---------------------------
        /// <summary>
        /// Private constructor to declare this class abstract.
        /// </summary>
        private AdaptEvent()
        {
        }

        //===========================        
        /// <summary>
        /// Returns last log info.
        /// </summary>
        /// <param name="client">Client token.</param>
        /// <param name="hRes">RobAPI return code, reported if no log info is available.</param>
        /// <returns>Log info text.</returns>
        internal static string GetLastError(Int32 client, int hRes)
		{          
            // This code-only text is the fallback returned when no log text can be fetched or the
            // call throws.
            string er = string.Format("RobAPI return code: {0}", hRes.ToString());
            try
		    {
			    IntPtr refName = new IntPtr(0);
                if (GetLastErrorInfo(client, ref refName) >= 0)
			    {
                    // The native string must be released with FreeString after it has been copied,
                    // or the buffer leaks.
                    er = Marshal.PtrToStringUni(refName);
				    FreeString(refName);
			    }
            }
            catch (Exception)
		    {            		
            }
            return er;            			
		} 

        //---------------------------
        /// <summary>
        /// Returns last log info general.
        /// </summary>
        /// <param name="hRes">RobAPI return code, reported if no log info is available.</param>
        /// <returns>Log info text.</returns>
        internal static string GetLastErrorGeneral(int hRes)
		{          
            string er = string.Format("RobAPI return code: {0}", hRes.ToString());
            try
		    {
			    IntPtr refName = new IntPtr(0);
                if (GetLastErrorInfoGeneral(ref refName) >= 0)
			    {
                    // Same contract as GetLastError, but this version needs no client token, so it
                    // can be used before Connect succeeds.
                    er = Marshal.PtrToStringUni(refName);
				    FreeString(refName);
			    }
            }
            catch (Exception)
		    {            		
            }
            return er;            			
		} 

		//---------------------------
    }
    #region Socket server classes

    /********************************************************
     * class EventServerMsg *********************************/
    /// <summary>
    /// Encapsulates event information from robot controller.
    /// </summary>
    public class EventServerMsg : FPBase
    {
        #region Private fields

        //---------------------------
        /// <summary>
        /// Event data.
        /// </summary>
        private string _data;

        //---------------------------
        /// <summary>
        /// Event time.
        /// </summary>
        private DateTime _time;

        //---------------------------
        /// <summary>
        /// Controller Url from which the event originated.
        /// </summary>
        private string _url;

        //---------------------------
        /// <summary>
        /// Event status.
        /// </summary>
        private Int32 _status;

        //---------------------------
        /// <summary>
        /// Event tick.
        /// </summary>
        private uint _tick;

        #endregion

        #region Constructors

        //---------------------------
        /// <summary>
        /// Creates new event server message.
        /// </summary>
        /// <param name="time">Event time.</param>
        /// <param name="tick">Event tick.</param>
        /// <param name="data">Event data.</param>
        /// <param name="status">Event status.</param>
        public EventServerMsg(DateTime time, uint tick, string data, Int32 status)
        {
            _status = status;
            _data = data;
            _time = time;
            _tick = tick;
        }
        //---------------------------
        /// <summary>
        /// Creates new event server message.
        /// </summary>
        /// <param name="time">Event time.</param>
        /// <param name="tick">Event tick.</param>
        /// <param name="data">Event data.</param>
        /// <param name="status">Event status.</param>
        /// <param name="srcUrl">URL is the source for the message.</param>
        public EventServerMsg(DateTime time, uint tick, string data, Int32 status, string srcUrl) 
            : this(time, tick, data, status)
        {
            _url = srcUrl;
        }

        #endregion

        #region Public properties

        //---------------------------
        /// <summary>
        /// Returns the time when the event occured.
        /// </summary>
        public DateTime Time 
        {
            get
            {
                return _time;
            }
        }

        //---------------------------
        /// <summary>
        /// Returns the tick value.
        /// </summary>
        public uint Tick
        {            
            get
            {
                return _tick;
            }
        }

        //---------------------------
        /// <summary>
        /// Gets or sets the URL when the event occured.
        /// </summary>
        public string Url
        {
            get
            {
                return _url;
            }
            set
            {
                _url = value;
            }
        }
        
        //---------------------------
        /// <summary>
        /// Returns a value with the contents set for the event.
        /// </summary>
        public string Data
        {
            get 
            {
                return _data;
            }
        }
        
        //---------------------------
        /// <summary>
        /// Returns the the result for the subscribe request.
        /// </summary>
        public Int32 Status 
        {
            get 
            {
                return _status;
            }
        }

        #endregion

        #region Public methods

        //---------------------------
        /// <summary>
        /// Used for debug purpose.
        /// </summary>
        /// <returns>The state of the objec as a string.</returns>
        public override string ToString()
        {
            string s = null;
            try
            {
                // Status is shown in hex because the RobAPI codes are compared in that form in the
                // traces.
                s = string.Format("Status: 0x{0:x} Url: {1} Data: '{2}'", Status, Url, Data);
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "ToString", e);
            }
            return s;
        }
        #endregion
    }
    #endregion

    /// <summary>
    /// Keeps bookkeeping for one subscription. The Subscription itself is held weakly, so the list
    /// does not keep the caller's object alive. Type and userdef are copied so the entry can still
    /// be unsubscribed after that object is collected.
    /// </summary>
    internal class SubscriptionItem
    {
        private WeakReference _wksub;
        private uint          _cookie;
        private uint          _userDef;
        private bool          _active;
        private SubscriptionType _subscriptionType;


        public SubscriptionItem(Subscription sub)
        {
            _wksub = new WeakReference(sub);
            _subscriptionType = sub.Type;
            _userDef = sub.Userdef;
        }

        public Subscription Subscription 
        {
            get
            {
                return _wksub.Target as Subscription;
            }
        }

        public uint Cookie 
        {
            get
            {
                return _cookie;
            }
            set
            {
                _cookie = value;
                // The item counts as active only once a server cookie has been assigned. Nothing
                // ever clears this flag again.
                _active = true;
            }
        }

        public bool Active
        {
            get
            {
                return _active;
            }
        }
        public uint UserDef
        {
            get
            {
                return _userDef;
            }
        }

        public SubscriptionType Type
        {
            get
            {
                return _subscriptionType;
            }
        }
    }

    #region EventServer
    /// <summary>
    /// EventServer is a wrapper class for the RAPID RobAPI Event Server.
    /// </summary>
    public class EventServer : DclBase, IDisposable
    {
        #region Event Server class data/properties

        //---------------------------
        /// <summary>
        /// Client token as assigned by RobAPI.
        /// </summary>
        private static Int32 _client = -1;

        //---------------------------
        /// <summary>
        /// Lock object for event subscription list access.
        /// </summary>
        private static object _lockSubList = new object();

        //---------------------------
        /// <summary>
        /// Continue reading events from Server.
        /// </summary>
        private static bool _bContinue = true;		

        //---------------------------
        /// <summary>
        /// Connection alive.
        /// </summary>
        private static bool _bConnected = false;        

        //---------------------------
        /// <summary>
        /// Delegate used to invoke a method on a thread pool thread.
        /// </summary>
        private static WaitCallback _notifyDelegate = null;

        //---------------------------
        /// <summary>
        /// Thread pool.
        /// </summary>
        private static ThreadPool _pool = null;

        //---------------------------
        /// <summary>
        /// Event subscriptions enabled.
        /// </summary>
        private static bool _bEnabled = false;

        //---------------------------
        /// <summary>
        /// Number of instances using the connection to the event server
        /// </summary>
        private static int _noOfInstances = 0;

        //---------------------------
        /// <summary>
        /// Monitor used to synchronize multiple instances of the event server.
        /// </summary>
        private static Sync _syncMgr = null;

        //---------------------------
        /// <summary>
        /// Instance an event server as a WeakReference.
        /// </summary>
        private static WeakReference _wr_eventServer = null;

		//---------------------------
		/// <summary>
		/// Generates new id for subscription objects
		/// </summary>
		private static uint _userdef = 1;

        //---------------------------
        /// <summary>
        /// Dictionary of event subscriptions.
        /// </summary>
        private static Hashtable _subscriptions;

        //---------------------------
        /// <summary>
        /// Event listener thread.
        /// </summary>
        private static Thread _wThread;

        private static object _lockObj = new object();

        #endregion

        #region Notification

        //---------------------------
        /// <summary>
        /// Notification data structure.
        /// </summary>
        internal class Notification : FPBase
        {
            private Subscription    _sub;
            private EventServerMsg  _msg;

            //---------------------------
            /// <summary>
            /// Constructor.
            /// </summary>
            /// <param name="sub">Subscription object.</param>
            /// <param name="msg">Event server message.</param>
            public Notification(Subscription sub, EventServerMsg msg)
            {
                _sub  = sub;
                _msg = msg;
            }

            //---------------------------
            /// <summary>
            /// Gets the handler delegate.
            /// </summary>
            public EventServerHandler Handler
            {
                get
                {
                    EventServerHandler del = null;
                    try
                    {
                        del = _sub.Handler;
                    }
                    catch (Exception e)
                    {
                        ExceptionHelp.GenerateException(this, "Get Handler", e);
                    }
                    return del;
                }
            }

            //---------------------------
            /// <summary>
            /// Gets the message.
            /// </summary>
            public EventServerMsg Msg
            {
                get
                {
                    return _msg;
                }
            }

            //---------------------------
            /// <summary>
            /// Gets the subscribtion object.
            /// </summary>
            public Subscription Sub 
            {
                get
                {
                    return _sub;
                }
            }

            //---------------------------
            /// <summary>
            /// Returns the state of the object as a string.
            /// </summary>
            /// <returns></returns>
            public override string ToString()
            {
                string sNot = null;
                try
                {
                    sNot = this.Msg.ToString();
                }
                catch (Exception e)
                {
                    ExceptionHelp.GenerateException(this, "ToString", e);
                }
                return sNot;

            }
        }

        #endregion

        #region EventServer constructors, destructor and static interface methods

        //---------------------------
        /// <summary>
        /// Static interface method used to create instances of EventServer.
        /// </summary>
        /// <returns>A new EventServer object.</returns>
        public static EventServer CreateEventServer()
        {
            EventServer eventServer = null;

            // The lock objects are created with the class, so every thread locks the same ones.
            lock(_lockObj)
            {
                // Only a weak reference is kept. Once no caller holds the server, it can be
                // collected and the next call builds a fresh one.
                if (_wr_eventServer == null)
                {
                    eventServer = new EventServer();
                    _wr_eventServer = new WeakReference(eventServer);
                }
                else
                {
                    // Is _wr_eventServer still alive?
                    eventServer = _wr_eventServer.Target as EventServer;
                    if (eventServer == null)
                    {
                        // No, so its owners are gone too: the count starts again. Create a new
                        // event server.
                        _noOfInstances = 0;
                        eventServer = new EventServer();
                        // Regenerate the weak reference.
                        _wr_eventServer = new WeakReference(eventServer); 
                    }
                    // Else the event server already exists and is returned
                }
                // Every call counts as one owner, even when it gets back the existing server. Each
                // returned reference must be disposed once, or the shared connection is never
                // released. It is counted after the lookup, so a constructor that throws leaves
                // the count as it was.
                _noOfInstances++;
            }
            return eventServer;
        }

        //---------------------------
        /// <summary>
		/// Private constructor.
		/// </summary>
		private EventServer()
		{
		    int hRes = 0;
			try
			{
                // The subscription list is static and shared by all instances. It is created only
                // once and survives a server being collected, until the last Dispose sets it to
                // null.
                lock (_lockSubList)
                {
                    // Create an instance of the Subscription list.
                    if (_subscriptions == null)
                        _subscriptions = new Hashtable();
                }
                // Connect to event server.
				if (!_bConnected)
				{
					// Connect runs only while no connection is open, so every instance shares one
					// static client token. A negative hRes means failure. It is reported after the
					// try block, together with the controller's last error text.
					if ((hRes = AdaptEvent.Connect(DclBase.ControllerUrl, DclBase.ClientID, ref _client)) >= 0)
					{
						_bConnected = true;
                        if (_notifyDelegate == null)
                            _notifyDelegate = new WaitCallback(Notify);
                        // No thread pool in the WindowsCE framework - create one locally:
                        if (_pool == null)
                            _pool = new ThreadPool();
                        // Connect the synchronizing monitor.
                        if (_syncMgr == null)
                        {
                            _syncMgr = new Sync(_client);
                        }
					}
				}
			} 
			catch (Exception e)
			{
			    ExceptionHelp.GenerateException(this, "EventServer", e);
			}
            // A failed instance is not finalized, so it never counts down the connected ones. No
            // client exists yet, so the error text is the general one.
            if (hRes < 0)
            {               
                GC.SuppressFinalize(this);
                ExceptionHelp.GenerateException(this, "EventServer", (ReturnCodeRobAPI)hRes,
                    null, AdaptEvent.GetLastErrorGeneral(hRes));
            }
        }

        //---------------------------
        /// <summary>
        /// Releases unmanaged resources, disposes managed resources.
        /// </summary>
        /// <param name="disposing">Dispose unmanaged resources if TRUE, otherwise only unmanaged resources</param>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (!IsDisposed)
                {
                    // instancesLeft starts from the count read before taking the lock. If the lock
                    // throws, the finally block below still decides from that earlier value.
                    int instancesLeft = _noOfInstances;
                    try
                    {
                        lock(_lockObj)
                        {
                            // A finalized server that a newer live one has replaced leaves the
                            // count and the shared connection to that one.
                            if (!disposing && _wr_eventServer != null && _wr_eventServer.Target != null)
                                return;
                            _noOfInstances--;
                            // On the finalizer path, where disposing is false, the count is forced
                            // to 0. This tears everything down even if other owners remain,
                            // because a finalized server cannot rely on them to release it.
                            if (!disposing && _noOfInstances > 0)
                                _noOfInstances = 0;
                            instancesLeft = _noOfInstances;
                            // Last owner out removes the lights
                            if (_noOfInstances <= 0)
                            {
                                _noOfInstances = 0;
                                _wr_eventServer = null;

                                lock (_lockSubList)
                                {
                                    RemoveAndShowRemainingSubscriptions();
                                    _subscriptions = null;
                                }

                                CloseThread();
                                ClosePool();

                                if (_bConnected)
                                {
                                    AdaptEvent.Disconnect(_client);
                                }
                                _bConnected = false;
                                _client = -1;
                            }
                        }
                        // A negative count means Dispose was called more often than
                        // CreateEventServer. It is traced only, and the count has already been
                        // reset to 0.
                        if (instancesLeft < 0)
                        {
                            NetTrace.Write("[Dcl.EventServer] Too many Dispose()\n");
                        }

                    }
                    finally
                    {
                        // base.Dispose runs only for the last owner. Earlier owners leave the
                        // object undisposed, so a later Dispose call can still decrement the
                        // count.
                        if (instancesLeft <= 0)
                        {
                            // Resources for all instances are released:
                            base.Dispose(disposing);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionHelp.HandleException(this, "Dispose", e);
            }
        }

        //---------------------------
        /// <summary>
        /// Close all subscriptions and exit event server delegation.
        /// </summary>
        public static void DisposeAll()
        {
            try
            {
                // Clearing the flag before EndWait means the listener exits its loop once the
                // aborted wait returns. Subscriptions and the connection are left in place.
                _bContinue = false;
                AdaptEvent.EndWait(_client);
                
            } 
            catch (Exception e)
            {
                ExceptionHelp.GenerateException("EventServer.cs", "DisposeAll", e);
            }
        }

        //---------------------------
        /// <summary>
        /// Report and close remaining subscriptions.
        /// </summary>
        private void RemoveAndShowRemainingSubscriptions()
        {
            try
            {
                lock (_lockSubList)
                {
                    if (_subscriptions != null && _subscriptions.Count > 0)
                    {
                        NetTrace.Write("[Dcl.EventServer] {0} subscription(s) not removed:\n", _subscriptions.Count);
                        SubscriptionItem si;
                        foreach(uint id in _subscriptions.Keys)
                        {
                            si = (SubscriptionItem)_subscriptions[id];
                            NetTrace.Write("[Dcl.EventServer] - {0}\n", id);
                            // The server is told about a subscription only when it was activated
                            // and holds a cookie. Unit subscriptions need their own unsubscribe
                            // call.
                            if (si.Active) 
                            {
                                if (si.Type == SubscriptionType.UNIT)
                                {
                                    AdaptEvent.UnsubscribeNetscan(_client, si.Cookie);
                                }
                                else
                                {
                                    AdaptEvent.Unsubscribe(_client, si.Cookie);
                                }
                            }
                        }
                        _subscriptions.Clear();
                    }
                    else
                    {
                        NetTrace.Write("[Dcl.EventServer] All subscriptions removed\n");
                    }
                }
            }
            catch (Exception e) 
            {
                ExceptionHelp.HandleException(this, "RemoveAndShowRemainingSubscriptions", e);
            }
        }
        #endregion

        #region Properties

        /// <summary>
        /// Each read returns the current value and then increments it, so every subscription gets a
        /// new key. Reading this property twice uses up two ids. Its backing field is static, so
        /// ids are unique across all instances.
        /// </summary>
        private uint Userdef
        {
            get
            {
                // Taken under the lock, so subscribers on two threads never get the same id.
                lock (_lockSubList)
                {
                    return _userdef++;
                }
            }
        }
        #endregion 
        #region Event subscription

        //---------------------------
        /// <summary>
        /// Thread to listen for events from RAPID RobAPI.
        /// </summary>
		private void CreateEventThread()
		{
			try
			{
                //---------------------------
                // Start up event listener.
				if (_wThread == null)
				{
                    NetTrace.Write("[Dcl.EventServer] Creating event listener thread...\n");
					// The flag is set back to true because an earlier CloseThread or DisposeAll
					// may have cleared it.
					_bContinue = true;
					_wThread = new Thread(new ThreadStart(GetEvents));
					_wThread.Name = "EventListener";
					// The thread is a foreground thread, because IsBackground is never set. The
					// process cannot exit until GetEvents leaves its loop.
					_wThread.Start();
				}
			} 
			catch (Exception e)
			{
			    ExceptionHelp.GenerateException(this, "CreateEventThread", e);
			}
		}

        //---------------------------
        /// <summary>
        /// Terminates the event listener thread.
        /// </summary>
        private static void CloseThread()
		{
			try
			{
				if (_wThread != null)
				{
                    NetTrace.Write("[Dcl.EventServer] Closing event listener thread...\n");
                    _bContinue = false;
                    // EndWait breaks the listener out of a pending WaitForEvent, so it sees
                    // _bContinue without waiting out the 10 s timeout. The thread is not joined,
                    // so it may still be running when this method returns; it leaves its loop
                    // even if a new listener has set _bContinue again.
                    AdaptEvent.EndWait(_client);
                    _wThread = null;
				}
			} 
			catch (Exception e)
			{
			    ExceptionHelp.GenerateException("EventServer.cs", "CreateEventThread", e);
			}
		}

        //---------------------------
        /// <summary>
        /// Close down thread pool.
        /// </summary>
        private void ClosePool()
        {
            try
            {
                if (_pool != null)
                {
                    _pool.Close();
                    _pool = null;
                }
            } 
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "ClosePool", e);
            }
        }
               
        //---------------------------
		/// <summary>
		/// Dispatches a received event (message) to the message queue.
		/// </summary>
		/// <param name="eMsg">The event to be dispatched (passed by reference, not a copy).</param>
		/// <param name="userdef">Subscription object user definition.</param>
        private static void Dispatch(ref EventServerMsg eMsg, uint userdef)
		{
			try
			{
                //---------------------------
                // Get the subscription used for this event:
                Subscription sub = GetSubscription(userdef);
                // The event is dropped with only a trace when its subscription is gone or has no
                // handler. Both can happen if an event arrives after Unsubscribe or after the
                // owner was collected.
                if (sub != null)
                {
                    //---------------------------
                    // Dispatch the event notification only if the subscription is still valid:
                    if (sub.Handler != null)
                    {
                        DataSubscription dataSub = sub as DataSubscription;
                        if (dataSub != null)
                        {
                            // Capture which controller sent the event.
                            eMsg.Url = dataSub.Url;
                        }
                        // Pack the notification in an object:
                        NotifyClient(sub, eMsg);
                    }
                    else
                    {
                        NetTrace.Write("[Dcl.EventServer] No event handler for ({0})\n", userdef);
                    }
                }
                else
                {
                    NetTrace.Write("[Dcl.EventServer] No subscription found for ({0})!\n", userdef);
                }
			} 
			catch (Exception e)
			{
			    ExceptionHelp.GenerateException("EventServer.cs", "Dispatch", e);
			}
		}

        //---------------------------
        /// <summary>
		/// Serches for a subscription object matching the userDef value given
		/// </summary>
		/// <param name="userdef"> </param>
		/// <returns> </returns>
        private static Subscription GetSubscription(uint userdef)
		{
			Subscription found = null;
			try
			{
                // Collected subscriptions are purged before the lookup, so a stale userdef
                // resolves to null instead of to a dead item.
                CleanupUnusedSubscriptions();
                lock (_lockSubList)
                {
                    if (_subscriptions != null)
                    {
                        SubscriptionItem si = (SubscriptionItem)_subscriptions[userdef];
                        if (si != null)
                            found = si.Subscription;
                    }
                }
			} 
			catch (Exception e)
			{
			    ExceptionHelp.GenerateException("EventServer.cs", "GetSubscription", e);
			}
			return found;
		}

        //---------------------------
        /// <summary>
        /// Add subscription.
        /// </summary>
        /// <param name="sub">Subscription to add.</param>
        /// <returns>SubscriptionItem representing the added subscription.</returns>
        private static SubscriptionItem AddSubscription(Subscription sub)
        {
            SubscriptionItem found = null;
            try
            {
                CleanupUnusedSubscriptions();
                lock (_lockSubList)
                {
                    if (_subscriptions != null)
                    {
                        found = new SubscriptionItem(sub);
                        // Hashtable.Add throws on a duplicate key. Userdef values come from the
                        // incrementing counter, so a duplicate would only appear after that
                        // counter wraps around.
                        _subscriptions.Add(sub.Userdef, found);
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException("EventServer.cs", "AddSubscription", e);
            }
            return found;
        }
        //---------------------------
        //---------------------------
        /// <summary>
        /// Loops through received subscriptions, and unsubscribe all subscriptions set to collected.
        /// </summary>
        private static void CleanupUnusedSubscriptions()
		{
            try
            {
                lock (_lockSubList)
                {
                    // _subscriptions is dereferenced here without a null check. Callers reach this
                    // method before their own null test, so it relies on the list still existing.
                    // A null list raises an exception, which the catch below handles.
                    if (_subscriptions.Count > 0)
                    {
                        // The keys are copied first because Unsubscribe removes entries, and a
                        // Hashtable cannot be changed while it is being enumerated.
                        uint[] keys = new uint[_subscriptions.Count];
                        uint pos = 0;
                        // Fetch the IDs first since unsubscribe alters the collection.
                        foreach (uint id in _subscriptions.Keys)
                        {
                            keys[pos] = id;
                            pos++;
                        }
                        // Loop through, using the captured IDs
                        foreach (uint id in keys)
                        {
                            SubscriptionItem item = (SubscriptionItem)_subscriptions[id];
                            // A null target means the caller's Subscription object has been
                            // garbage-collected. The item keeps only a weak reference to it. Such
                            // entries are unsubscribed on the server and dropped from the list.
                            if (item.Subscription == null)
                            {
                                NetTrace.Write("[Dcl.EventServer] CleanupUnusedSubscriptions - {0}\n", item.UserDef);
                                // This call takes _lockSubList again through RemoveSubscription.
                                // That works because Monitor locks are re-entrant on the same
                                // thread.
                                Unsubscribe(item.UserDef);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionHelp.HandleException("EventServer.cs", "AddSubscription", e);
            }
        }
        //---------------------------
        /// <summary>
        /// Remove subscription from list.
        /// </summary>
        /// <param name="userDef">User specified identifier of subscription to be removed.</param>
        /// <returns>Remaining number of subscriptions in list.</returns>
        private static
        int RemoveSubscription(uint userDef)
		{
		    int count = 0;
            try
            {
                lock (_lockSubList)
                {
                    if (_subscriptions != null)
                    {
                        _subscriptions.Remove(userDef);
                        count = _subscriptions.Count;
                    }
                }
			}
			catch (Exception e)
			{
			    ExceptionHelp.GenerateException("EventServer.cs", "RemoveSubscription", e);
			}
            return count;
		}

        //---------------------------
        /// <summary>
        /// Activate all subscriptions.
        /// </summary>
        /// <param name="client">Client token as assigned by RobAPI.</param>
        internal static void Activate(Int32 client)
        {
            try
            {
                // Setting _bEnabled first makes later Subscribe and SubscribeNet calls register
                // with the server immediately. Subscriptions added before this point were only
                // listed, and the loop below registers them now.
                _bEnabled = true;
                int cnt = 0;
                int total=0;
                CleanupUnusedSubscriptions();
                lock (_lockSubList)
                {
                    //---------------------------
                    // Count the number of remaining subscriptions.
                    if (_subscriptions != null)
                        total = _subscriptions.Count;
                    if (total > 0)
                    {
                        foreach (uint id in _subscriptions.Keys)
                        {
                            SubscriptionItem item = (SubscriptionItem)_subscriptions[id];
                            // Add subscriptions not already added.
                            Subscription sub = item.Subscription;
                            if (sub != null)
                            {
                                // Subscriptions already active are skipped, so calling Activate
                                // again does not register any of them twice.
                                if (!sub.Active)
                                {
                                    uint cookie = 0;
                                    Int32 hRes = 0;
                                    DataSubscription dataSub = sub as DataSubscription;
                                    if (dataSub != null)
                                    {
                                        // In this path, data subscriptions always request data
                                        // changes by passing true. Subscribe passes sub.Data
                                        // instead.
                                        hRes = AdaptEvent.Subscribe(client, dataSub.Url, dataSub.Property, dataSub.Argument,
                                                        dataSub.Polltime, true, dataSub.Userdef, dataSub.Filter, ref cookie);
                                        if (hRes < 0)
                                        {
                                            NetTrace.Write("[Dcl.EventServer] Failed to activate data subscription - {0} 0x{1:x}\n", dataSub.ToString(), hRes);
                                        }
                                    }
                                    else
                                    {
                                        if (sub.Type == SubscriptionType.UNIT)
                                        {
                                            hRes = AdaptEvent.SubscribeNetscan(client, sub.Polltime, sub.Userdef, ref cookie);
                                        }
                                        else
                                        {
                                            hRes = AdaptEvent.SubscribeNet(client, sub.Polltime, sub.Userdef, sub.Id, ref cookie);
                                        }
                                        if (hRes < 0)
                                        {
                                            NetTrace.Write("[Dcl.EventServer] Failed to activate subscription: '{0}' 0x{1:x}\n", sub.Userdef, hRes);
                                        }
                                    }
                                    // Only a successful call marks the subscription active and
                                    // stores its cookie. A failed one is traced and left inactive,
                                    // so the next Activate retries it.
                                    if (hRes >= 0)
                                    {
                                        cnt++;
                                        sub.Active = true;
                                        sub.Cookie = cookie;
                                        // Setting Cookie on the item also sets the item's Active
                                        // flag. Cleanup and Unsubscribe rely on that flag to
                                        // decide whether the server must be told.
                                        item.Cookie = cookie;
                                    }
                                }
                            }
                        }
                        
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException("EventServer.cs", "Activate", e);
            }
        }

        //---------------------------
        /// <summary>
		/// Notifies a client that an event has occurred.
		/// </summary>
        /// <param name="sub">Subscription with handler.</param>
        /// <param name="msg">Event to notify.</param>
        private static void NotifyClient(Subscription sub, EventServerMsg msg)
		{
			try
			{
                //---------------------------
                // Create the invocation object to be passed to the thread pool:
                Notification not = new Notification(sub, msg);
                //---------------------------
                // Queue the work item from the thread pool and handle events:
                if (_pool != null)
                {
                    // The handler runs on a pool thread, not on the listener thread. A slow
                    // handler therefore does not delay the next WaitForEvent. It also means
                    // handlers may run concurrently and out of order.
                    if (!_pool.QueueUserWorkItem(_notifyDelegate, not))
                    {
                        NetTrace.Write("[Dcl.EventServer] QueueUserWorkItem FAILED\n");
                    }
                }
                else
                {
                    // No local thread pool - use system thread pool:
                    if (!System.Threading.ThreadPool.QueueUserWorkItem(_notifyDelegate, not))
                    {
                        NetTrace.Write("[Dcl.EventServer] QueueUserWorkItem FAILED\n");
                    }
                }
            }
			catch (Exception e)
			{
			    ExceptionHelp.GenerateException("EventServer.cs", "NotifyClient", e);
			}
		}

        //---------------------------
        /// <summary>
        /// Notifies a client that an event has occurred.
        /// </summary>
        /// <param name="state">State containing a <see cref="Notification"/> object.</param>
        private static void Notify(Object state)
        {
            try
            {
                Notification not = state as EventServer.Notification;
                if (not != null)
                {
                    //---------------------------
                    // Invoke the subscriber's handler:
                    not.Handler.Invoke(not.Msg);
                }
                else
                {
                    NetTrace.Write("[Dcl.EventServer] Notify() INVALID Notification\n");
                }
            }
            catch (Exception e)
            {
                // Exceptions thrown by a subscriber's handler are caught here, so they do not
                // reach the pool thread.
                ExceptionHelp.HandleException("EventServer.cs", "Notify", e);
            }
        }
        #endregion

        #region GetEvents()

        //---------------------------
        /// <summary>
        /// Waits for events from the RAPID RobAPI EventServer.
        /// </summary>
        private void GetEvents()
        {
            // Receive events until closed, or until a newer listener thread has replaced this one.
            while (_bContinue && _wThread == Thread.CurrentThread)
            {
                try
                {
                    IntPtr refData; 	//---------------------------
                    //                     Event data strings.                    
                    uint   uid = 0;  	//---------------------------
                    //                     Subscription ID
                    long   time = 0; 	//---------------------------
                    //                     Robot time, number of 100-nanosecond intervals since 
                                        //                               1601:01:01 
                    Int32 status = 0; 	//---------------------------
                    //                     Event status.
                    int len = 0;     	//---------------------------
                    //                     Data length.
                    string text = string.Empty;
                    //---------------------------
                    // Robot tick - robot internal clock ticks timer, used to rectify corrupt timestamps
                    uint tick = 0;
                    //---------------------------
                    // Indicates the wait was aborted:
                    const int WaitAborted = unchecked((int)ReturnCodeRobAPI.E_ABORT);
                    //---------------------------
                    // Wait longer intervals to avoid reading too many 0-events caused by server side timeout.
                    int hRes = AdaptEvent.WaitForEvent(_client, 10000, ref uid, out refData, ref len, ref time, ref status, ref tick);
                    // Only an hRes of exactly 0 counts as a delivered event. Positive success
                    // codes fall through both branches and are ignored.
                    if (hRes == 0)
                    {
                        //---------------------------
                        // If the execute operation was successful:
                        if( status >= 0 )
                        {
                            // Copy event data to string
                            if (refData != IntPtr.Zero)
                            {
                                // The length-limited read copies exactly len characters. Any
                                // trailing NULs or line breaks inside that length are then trimmed
                                // so handlers see clean text.
                                text = Marshal.PtrToStringUni(refData, len);
                                // Some strings contain unnecessary \0
                                text = text.TrimEnd(new char[] {'\0', '\t', '\n', '\r'});
                                // Release string buffer
                                AdaptEvent.FreeString(refData);
                            }
                            // Convert win32 time to .net
                            DateTime et = new DateTime();
                            try
                            {
                                // FromFileTimeUtc throws on negative or out-of-range values. In
                                // that case the message keeps the default DateTime, and the tick
                                // value is left for ordering events.
                                et = DateTime.FromFileTimeUtc(time);
                            }
                            catch (ArgumentOutOfRangeException e)
                            {
                                NetTrace.Write("[Dcl.EventServer] GetEvents() Exception: {0}\n", e);
                            }
                            // Package this up in a message
                            EventServerMsg eMsg = new EventServerMsg(et, tick, text, status);
                            // And dispatch it to the client
                            Dispatch(ref eMsg, uid);
                        }
                        else // An error has occurred:
                        {
                            // Copy event data to string
                            if (refData != IntPtr.Zero)
                            {
                                // In the error branch the text is read up to the first NUL rather
                                // than by len. It is not passed on, because the error message is
                                // built with an empty data string.
                                text = Marshal.PtrToStringUni(refData);
                                // Release string buffer
                                AdaptEvent.FreeString(refData);
                            }

                            // Get the subscription.
                            Subscription sub = GetSubscription(uid);
                            
                            // If subscriber wants error events, create & dispatch the error message now:
                            if (sub != null && sub.SendError)
                            {    
                                // Convert win32 time to .net
                                DateTime et = new DateTime();
                                try
                                {
                                    et = DateTime.FromFileTimeUtc(time);
                                }
                                catch (ArgumentOutOfRangeException e)
                                {
                                    NetTrace.Write("[Dcl.EventServer] GetEvents() Exception: {0}\n", e);
                                }
                                // Package this up in a message
                                EventServerMsg eMsg = new EventServerMsg(et, tick, String.Empty, status);
                                // And dispatch it to the client
                                Dispatch(ref eMsg, uid);
                            }
                        }
                    }
                    else if (hRes != WaitAborted)
                    {
                        // Some other error:
                        if (hRes < 0)
                        {
                            // Casting a negative hRes through uint keeps its bit pattern, so it
                            // maps onto the ReturnCodeRobAPI values.
                            ExceptionHelp.GenerateException( this, "GetEvents", (ReturnCodeRobAPI)hRes,
                                null, AdaptEvent.GetLastError(_client, hRes));
                        }
                    }
                } 
                catch (Exception e) 
                {
                    // Every exception is caught inside the loop, so a single bad event cannot end
                    // the listener thread.
                    ExceptionHelp.HandleException(this, "GetEvents", e);
                }
            }
        }
        #endregion

        #region Miscellaneous
        //---------------------------
        /// <summary>
		/// Provides a string representation of the EventServer object.
		/// </summary>
		public override string ToString()
		{
			return "Dcl.EventServer";
		}

        #endregion

        #region Subscribe
        //---------------------------
        /// <summary>
        /// Counts the number of current subscriptions.
        /// </summary>
        private int NoOfSubscriptions
		{
			get 
			{
			 	int noOfSubs=0;				
				try
				{
				    // The count is taken under the lock, but it can change as soon as the lock is
				    // released.
				    lock (_lockSubList)
					{
					    if (_subscriptions != null)
						    noOfSubs = _subscriptions.Count;
					}
				} 
				catch (Exception e) 
				{
				    ExceptionHelp.HandleException(this, "Get NoOfSubscriptions", e);
				}
			    return noOfSubs;
			}
		}

        //---------------------------
        /// <summary>
		/// Subscribes to the RAPID RobAPI Event Server.
		/// </summary>
		/// <param name="sub">A new subscription.</param>
        public void Subscribe(ref DataSubscription sub)
		{
            Int32 hRes = 0;
			try
			{
				// The userdef is assigned before the subscription is added, because it becomes the
				// dictionary key and is echoed back by the server with every event.
				sub.Userdef = this.Userdef;
                // Create the event listener thread and add the subscription to the list.
                CreateEventThread();
                SubscriptionItem item = AddSubscription(sub);

                if (_bEnabled)
				{
				    if (!sub.Active) // Subscribe with Event Server.
					{
                        uint cookie = 0;
                        hRes = AdaptEvent.Subscribe(_client, sub.Url, sub.Property, sub.Argument, sub.Polltime, 
                                                        sub.Data, sub.Userdef, sub.Filter, ref cookie);
                        if (hRes >= 0)
                        {
                            item.Cookie = cookie;
                            sub.Cookie = cookie;
                            sub.Active = true;
                        }
                        else
                        {
                            NetTrace.Write("[Dcl.EventServer] Subscribe FAILED (error code: {0:X})\n", hRes);
                            // On failure the subscription is removed from the list. A later
                            // Activate therefore does not retry it.
                            RemoveSubscription(sub.Userdef);
                        }
                    }
                }
			} 
			catch (Exception e)
			{
			    ExceptionHelp.GenerateException(this, "Subscribe", e);
			}
            // Process errors.
			//---------------------------
            // SYS_CTRL_E_SYSFAIL_REJECT failures are only traced, not reported:
            if (hRes < 0 && hRes != unchecked((int)ReturnCodeRobAPI.SYS_CTRL_E_SYSFAIL_REJECT))
            {
                ExceptionHelp.GenerateException(this, "Subscribe", (ReturnCodeRobAPI)hRes,
                    new ReturnCodeRobAPI[]{ ReturnCodeRobAPI.SYS_CTRL_E_FAIL}, AdaptEvent.GetLastError(_client, hRes));
            }
		}

		//---------------------------
		/// <summary>
		/// Subscribes to non-data events.
		/// </summary>
        /// <param name="sub">A new subscription without data.</param>
        public void SubscribeNet(ref Subscription sub)
		{
            Int32 hRes = 0;
			try
			{
                // Create the event listener thread and add the subscription to the list.
                CreateEventThread();
				sub.Userdef = this.Userdef;
                SubscriptionItem item = AddSubscription(sub);

                if (_bEnabled)
				{
				    if (!sub.Active) // Subscribe with Event Server.
					{
                        uint cookie = 0;
                        // Unit subscriptions use the netscan call. All other non-data types use
                        // SubscribeNet with sub.Id.
                        if (sub.Type == SubscriptionType.UNIT)
                        {
                            hRes = AdaptEvent.SubscribeNetscan(_client, sub.Polltime, sub.Userdef, ref cookie);
                        }
                        else
                        {
                            hRes = AdaptEvent.SubscribeNet(_client, sub.Polltime, sub.Userdef, sub.Id, ref cookie);
                        }
                        if (hRes >= 0)
                        {
                            item.Cookie = cookie;
                            sub.Cookie = cookie;
                            sub.Active = true;
                        }
                        else
                        {
                            NetTrace.Write("[Dcl.EventServer] SubscribeNet FAILED (error code: {0:X})\n", hRes);
                            RemoveSubscription(sub.Userdef);
                        }
                    }
				}
			} 
			catch (Exception e)
			{
			    ExceptionHelp.GenerateException(this, "SubscribeNet", e);
			}
            if (hRes < 0)
            {
                ExceptionHelp.GenerateException(this, "SubscribeNet", (ReturnCodeRobAPI)hRes,
                    new ReturnCodeRobAPI[]{ ReturnCodeRobAPI.SYS_CTRL_E_FAIL}, AdaptEvent.GetLastError(_client, hRes));
            }
		}

        //---------------------------
        /// <summary>
        /// Unsubscribe - from either data event or general event subscription.
        /// </summary>
        /// <param name="sub">A valid subscription.</param>
        public void Unsubscribe(Subscription sub)
        {
            try
            {
                if (sub != null)
                {
                    Unsubscribe(sub.Userdef);                    
                }
            }
            catch (Exception e) 
            {
                ExceptionHelp.GenerateException(this, "Unsubscribe", e);
            }
        }
        //---------------------------
        
        /// <summary>
		/// Unsubscribe : from either data event or general event subscription.
		/// </summary>
        /// <param name="userDef">A valid userDef value in the subscription object</param>
        private static void Unsubscribe(uint userDef)
		{

            try
			{
                // The lookup does not take _lockSubList and assumes _subscriptions is not null. If
                // the list is null after the last dispose, an exception is raised and reported by
                // the catch below.
                SubscriptionItem item = (SubscriptionItem)_subscriptions[userDef];
                // Look up the subscription with a matching user definition.
                if (item != null)
                {
                    if (item.Active)
                    {
                        if (item.Type == SubscriptionType.UNIT)
                        {
                            AdaptEvent.UnsubscribeNetscan(_client, item.Cookie);
                        }
                        else
                        {
                            AdaptEvent.Unsubscribe(_client, item.Cookie);
                        }
                    }
                    // Remove a matching subscription from the dictionary.
                    int cnt = RemoveSubscription(userDef);
                    // If no subscriptions close the notification thread.
                    if (cnt == 0)
                        CloseThread();
                }
            } 
            catch (Exception e)
			{
			    ExceptionHelp.GenerateException("EventServer.cs", "Unsubscribe", e);
			}	
		}    
        #endregion
	}
    #endregion
}
