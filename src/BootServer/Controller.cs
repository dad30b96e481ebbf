/*
 * Wraps a robot controller's boot server. Instances share one native connection, one event server
 * and one command server, all kept in static fields and counted through _noOfInstances: the first
 * instance connects and creates the servers, later instances only add to the count, and Dispose
 * tears the shared state down when the count returns to zero. Most methods send a named Get or Set
 * request through the command server and cut a value out of a text reply. Connection and
 * NetConnection listeners live in shared lists fed by event-server subscriptions, which are made
 * when the first listener is added and dropped when the last one goes.
 */
using System.Collections;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.BootServer;
using System.Collections.Generic;
using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace DRAVEVIO.Robotics.BootServer
{
    /// <summary>
    /// Summary description for Controller.
    /// </summary>
    public class Controller : DRAVEVIO.Robotics.Dcl.DclBase, IDisposable
    {
        /// <summary>
        /// Release data that ReleaseInformation reads once per instance and then reuses; it stays
        /// null until a read succeeds.
        /// </summary>
        private RobMediaVersion _rwRelease = null;

        /// <summary>
        /// Command and event servers shared by every instance. The first instance's constructor or
        /// Logon creates them, and Dispose disposes and nulls both when the instance count drops to
        /// zero, so methods that use _cServer rely on a live, connected instance.
        /// </summary>
        private static CmdServer _cServer = null;
        private static EventServer _eServer = null;

        /// <summary>
        /// Connection-event subscription, present only while _evtConnection has listeners. The
        /// Connection add accessor creates it, and the remove accessor, OnConnect (once no
        /// listeners remain) or Dispose cancels it.
        /// </summary>
        private static Subscription _subConnection = null;

        /// <summary>
        /// Listener lists for the two events, shared across instances. Each one is null while it
        /// has no listeners, and a null list is what tells the add accessors to subscribe again.
        /// </summary>
        private static DRAVEVIO.Robotics.Dcl.StaticDelegate<ConnectionHandler> _evtConnection = null;
        private static DRAVEVIO.Robotics.Dcl.StaticDelegate<ConnectionHandler> _evtNetConnection = null;

        /// <summary>
        /// Reason codes carried in the third field of a NetScan event. The values start at 0, so
        /// CtrlLostRestart is 4, and OnNet compares the reason only against that member.
        /// </summary>
        private enum NetEventReason
        {
            CtrlNew,					// New RC found
            CtrlUpdated,				// RC updated
            CtrlLostConnection,			// Actively disconnected
            CtrlLostLAN,				// Connection lost
            CtrlLostRestart,			// Boot server restarted
            CtrlLostPowerDown,			// Power supply lost
            CtrlLostSystemIdCollision,	// Collision detected
            CtrlLostIPAddressCollision,
            CtrlRemovedSystemIdChanged,	// SysId changed
            CtrlReconnected,            // Reconnected
        }

        /// <summary>
        /// Status codes carried in the second field of a NetScan event, numbered from 1. OnNet
        /// checks only for CtrlAvailable; any other status falls through to the reason test.
        /// </summary>
        private enum NetEventStatus
        {
            CtrlAvailable = 1,			// Controller became available
            CtrlUnavailable,			// Controller became unavailable
            CtrlRemoved,				// Controller was removed from the network
        }


        /// <summary>
        /// Guards for _evtConnection with _subConnection, and for _evtNetConnection with
        /// _subNetscan. The static constructor creates them, so they exist before any accessor or
        /// event callback locks on them.
        /// </summary>
        private static object _lockConnection = null;
        private static object _lockNetConnection = null;


        public delegate void ConnectionHandler(object sender, ConnectionArgs args);

        /// <summary>
        /// Cached user-list XML shared by all instances. UserList fills it from the first non-empty
        /// reply, and LogOff empties it so the list is fetched again after a logoff.
        /// </summary>
        private static string _usersXml = string.Empty;

        /// <summary>
        /// Callback for the connection subscription. It first drops the subscription if every
        /// listener has gone, then turns the event status into a ConnectionStatus and passes a
        /// ConnectionArgs carrying the event time to each listener, with a null sender. Exceptions
        /// from the whole callback are passed to HandleException.
        /// </summary>
        private static void OnConnect(EventServerMsg eventMsg)
        {
            try
            {
                NetTrace.Write("[Dcl.Controller] OnConnect: 0x{0:x}\n", eventMsg.Status);

                lock (_lockConnection)
                {
                    // With no listener left, the subscription is cancelled and both fields are
                    // cleared, so the next add to Connection builds and subscribes a fresh one.
                    if (_evtConnection == null || _evtConnection.Size == 0)
                    {
                        if (_eServer != null && _subConnection != null)
                        {
                            _eServer.Unsubscribe(_subConnection);
                        }

                        _subConnection = null;
                        _evtConnection = null;
                    }
                }

                if (_evtConnection != null)
                {
                    // Status 0 maps to Connected, and only ROB_E_NOTCONNECTED and ROB_E_CONNECT
                    // map to Disconnected; any other non-zero code keeps the Connected default.
                    // For example, a status equal to ROB_E_CONNECT gives Disconnected, while a
                    // different error code still reports Connected.
                    ConnectionStatus status = ConnectionStatus.Connected;

                    if (eventMsg.Status == 0)
                    {
                        status = ConnectionStatus.Connected;
                    }
                    else
                    {
                        ReturnCodeRobAPI err = (ReturnCodeRobAPI)eventMsg.Status;
                        if (err == ReturnCodeRobAPI.ROB_E_NOTCONNECTED ||
                            err == ReturnCodeRobAPI.ROB_E_CONNECT)
                        {
                            status = ConnectionStatus.Disconnected;
                        }
                    }

                    NetTrace.Write("[Dcl.Controller] OnConnect status: {0}\n", status);

                    ConnectionArgs connectionArgs = new ConnectionArgs(status, eventMsg.Time);

                    // The invocation list is copied under the lock and the handlers run after the
                    // lock is released. Listeners added or removed on other threads therefore
                    // neither wait for the handlers nor change the list being walked.
                    Delegate[] list = null;
                    lock (_lockConnection)
                    {
                        if (_evtConnection != null)
                        {
                            list = _evtConnection.GetInvocationList();
                        }
                    }

                    if (list != null)
                    {
                        foreach (ConnectionHandler e in list)
                        {
                            // Each handler is guarded on its own, so an exception in one listener
                            // is reported and the remaining listeners still run.
                            try
                            {
                                e(null, connectionArgs);
                            }
                            catch (Exception exc)
                            {
                                ExceptionHelp.HandleException("Dcl.Controller/Controller.cs", "OnConnect", exc);
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                ExceptionHelp.HandleException("Dcl.Controller/Controller.cs", "OnConnect", exc);
            }

        }

		/// <summary>
		/// Number of live Controller instances, guarded by _lockRefCountObj. The constructor
		/// increments it and connects only on the step from 0 to 1; Dispose decrements it and
		/// disconnects on reaching 0.
		/// </summary>
		private static int _noOfInstances = 0;
		private static object _lockRefCountObj = null;
		
		/// <summary>
		/// Creates the lock objects before any instance exists. The server fields start null and
		/// are filled only by an instance constructor or by Logon.
		/// </summary>
		static Controller()
		{
			try
			{
				_lockConnection = new object();
				_lockNetConnection = new object();
				
				_cServer = null;
				_eServer = null;

				_lockRefCountObj = new object();

			}
			catch (Exception exc)
			{
				ExceptionHelp.GenerateException("Controller.cs", "Controller", exc);
			}
		}

		/// <summary>
		/// True until the first successful client registration in Logon. Only that logon rewrites
		/// Url from the system id and reports up-and-running. Because the field is static and
		/// Dispose does not reset it, a later connection in the same process skips those steps.
		/// </summary>
		private static bool _bFirstConnect = true;

        /// <summary>
        /// Default constructor.
        /// </summary>
        public Controller() : base()
        {
			// retError stays 0 for every instance after the first and for a successful Connect, so
			// only a negative result from Connect runs the cleanup after the try blocks.
			int retError = 0;
			try
			{
				lock (_lockRefCountObj)
				{
					_noOfInstances++;

					if (_noOfInstances == 1)
					{
						uint netId = 0;
						ControllerType controllerType = ControllerType.Unknown;
						BootLevel bootLevel = BootLevel.Unknown;

						// Connect fills the shared client id, network id, controller type and boot
						// level from Url. The network id is kept as text because OnNet matches it
						// against the first field of NetScan event data. The event server is
						// created after any successful connect, but the command server only when
						// ClientID is non-zero.
						if ((retError = AdaptController.Connect(Url, ref _clientId, ref netId, ref controllerType, ref bootLevel)) >= 0)
						{
							if (_eServer == null)
							{
								_eServer = EventServer.CreateEventServer();
							}

							_netId = netId.ToString();
							DclBase.ControllerType = controllerType;

							if (ClientID != 0)
							{
								if (_cServer == null)
								{
		                            _cServer = CmdServer.CreateCmdServer();
								}

								if (_eServer == null)
								{
									_eServer = EventServer.CreateEventServer();
								}
							}
						}
					}
				}

			}
			catch (GeneralException gexc)
			{
				ExceptionHelp.ReThrowException("Controller.cs", "Controller", gexc);
			}
			catch (Exception exc)
			{
				ExceptionHelp.GenerateException("Controller.cs", "Controller", exc);
			}

            // This runs after the catch blocks, so a failed Connect raises an exception built from
            // the native return code and its last-error text. The failed instance is no longer
            // counted, and it is marked disposed so that neither Dispose nor the finalizer counts
            // it down again; the next instance connects.
            if (retError < 0)
            {
                lock (_lockRefCountObj)
                {
                    _noOfInstances--;
                }
                base.Dispose(true);

                ExceptionHelp.GenerateException("Controller.cs", "Controller", (ReturnCodeRobAPI)retError, null,
                                                AdaptController.GetLastErrorGeneral(
                                                    retError));
            }
		}

        /// <summary>
        /// Listeners are kept in the shared _evtNetConnection list. Adding the first one subscribes
        /// to NetScan events with this instance's OnNet as handler, and later adds only join the
        /// list. If no event server exists yet, the listener is not recorded at all.
        /// </summary>
        public event ConnectionHandler NetConnection
        {
            add
            {
                try
                {
                    lock (_lockNetConnection)
                    {
                        if (_eServer != null)
                        {
                            if (_evtNetConnection == null)
                            {
                                // The subscription is held strongly by this instance in
                                // _subNetscan2holdRef and weakly by the static _subNetscan, which
                                // the remove accessor and OnNet read. The list is created only
                                // after SubscribeNet returns, so a failed subscribe leaves
                                // _evtNetConnection null and the next add tries again.
                                _subNetscan2holdRef = new Subscription(SubscriptionType.NetScan, 0, new EventServerHandler(OnNet), 0, false, EventPriority.High);
                                _subNetscan = new WeakReference(_subNetscan2holdRef);
                                try
                                {
                                    _eServer.SubscribeNet(ref _subNetscan2holdRef);

                                    _evtNetConnection = new DRAVEVIO.Robotics.Dcl.StaticDelegate<ConnectionHandler>();
                                    _evtNetConnection.Add(this, value);
                                }

                                catch (GeneralException gexc)
                                {
                                    ExceptionHelp.ReThrowException(this, "add NetConnection", gexc);
                                }
                            }
                            else
                            {
                                _evtNetConnection.Add(this, value);
                            }
                        }
                    }
                }
                catch (Exception exc)
                {
                    ExceptionHelp.GenerateException(this, "add NetConnection", exc);
                }
            }
            // Removing the last listener nulls the list, then cancels the NetScan subscription if
            // its weak reference still resolves, and clears both references. The cleanup test also
            // runs when the list was already null, so a remove without a matching add still clears
            // leftover subscription fields.
            remove
            {
                try
                {
                    lock (_lockNetConnection)
                    {
                        if (_evtNetConnection != null)
                        {
                            _evtNetConnection.Remove(this, value);

                            if (_evtNetConnection.Size == 0)
                            {
                                _evtNetConnection = null;
                            }
                        }

                        if (_evtNetConnection == null)
                        {
                            if (_eServer != null && _subNetscan != null)
                            {
                                Subscription sub = (Subscription)_subNetscan.Target;
                                if (sub != null)
                                {
                                    _eServer.Unsubscribe(sub);
                                }
                            }

                            _subNetscan = null;
                            _subNetscan2holdRef = null;
                        }
                    }
                }
                catch (Exception exc)
                {
                    ExceptionHelp.GenerateException(this, "remove NetConnection", exc);
                }
            }
        }

        /// <summary>
        /// Follows the NetConnection pattern, but the handler is the static OnConnect and the
        /// subscription is held directly in the static _subConnection, guarded by _lockConnection.
        /// </summary>
        public event ConnectionHandler Connection
        {
            add
            {
                try
                {
                    lock (_lockConnection)
                    {
                        if (_eServer != null)
                        {
                            if (_evtConnection == null)
                            {
                                // The list is created only after SubscribeNet succeeds. If the
                                // call throws, _evtConnection stays null, so the next add builds
                                // and subscribes a new Subscription.
                                _subConnection = new Subscription(SubscriptionType.Connection, 13u, new EventServerHandler(OnConnect), 2147483647u, true, EventPriority.High);

                                try
                                {
                                    _eServer.SubscribeNet(ref _subConnection);

                                    _evtConnection = new DRAVEVIO.Robotics.Dcl.StaticDelegate<ConnectionHandler>();
                                    _evtConnection.Add(this, value);
                                }
                                catch (GeneralException gexc)
                                {
                                    ExceptionHelp.ReThrowException(this, "add Connection", gexc);
                                }
                            }
                            else
                            {
                                _evtConnection.Add(this, value);
                            }
                        }
                    }
                }
                catch (Exception exc)
                {
                    ExceptionHelp.GenerateException(this, "add Connection", exc);
                }
            }
            // When the list empties it is nulled and the subscription is cancelled; the event
            // server is asked to unsubscribe only if both the server and the subscription exist.
            remove
            {
                try
                {
                    lock (_lockConnection)
                    {
                        if (_evtConnection != null)
                        {
                            _evtConnection.Remove(this, value);

                            if (_evtConnection.Size == 0)
                            {
                                _evtConnection = null;
                            }
                        }

                        if (_evtConnection == null)
                        {
                            if (_eServer != null && _subConnection != null)
                            {
                                _eServer.Unsubscribe(_subConnection);
                            }

                            _subConnection = null;
                        }
                    }
                }
                catch (Exception exc)
                {
                    ExceptionHelp.GenerateException(this, "remove Connection", exc);
                }
            }
        }
        /// <summary>
        /// If logon was successfull then Information about MediaPool is available otherwise exception is thrown.
        /// </summary>
        public RobMediaVersion ReleaseInformation
        {
            get
            {
                try
                {
                    // Read lazily. If GetVersionInfo throws, _rwRelease stays null and the next
                    // read calls it again.
                    if (_rwRelease == null)
                    {
                        _rwRelease = GetVersionInfo();
                    }
                }
                catch (Exception exc)
                {
                    ExceptionHelp.HandleException(this, "ReleaseInformation", exc);
                }
                return _rwRelease;
            }
        }

        /// <summary>
        /// Get/Set Selected systemname
        /// Get: Name of the selected system, or empty string if no system is selected
        /// Set: system name. The system will be selected if it exist. Empty string will deselected a selected system.
        /// </summary>
        public string SelectedSystem
        {
            get
            {
                string systemName = string.Empty;
                try
                {
                    systemName = GetSelectedSystem();
                }
                catch (Exception exc)
                {
                    ExceptionHelp.HandleException(this,
                                                  "Get SelectedSystem", exc);
                }
                return systemName;
            }
            set
            {
                try
                {
                    // A null or empty name deselects the system; any other value goes to
                    // SelectSystem as given. Setter failures go to GenerateException, while the
                    // getter reports failures through HandleException and falls back to an empty
                    // name.
                    if (value != null && value.Length > 0)
                    {
                        SelectSystem(value);
                    }
                    else
                    {
                        DeselectSystem();
                    }
                }
                catch (Exception exc)
                {
                    ExceptionHelp.GenerateException(this,
                                                    "Set SelectedSystem",
                                                    exc);

                }
            }
        }

        /// <summary>
        /// Get the DclBase.ControllerType
        /// </summary>
        public ControllerType Type
        {
            get { return DclBase.ControllerType; }
        }
		


        /// <summary>
        /// Get IP Configuration
        /// Get: Current IP method, i.e. which IP method is used at current time
        /// </summary>

		public IPMethod IPConfiguration
		{
			get
			{
				// FixIP is the result when the reply is empty, too short or names no known method.
				IPMethod ipMethod = IPMethod.FixIP;

				try
				{
	                string strAdaptorSettings = string.Empty;

	                _cServer.Get(
	                    this.Url,
	                    "LANAdaptorMethod",
	                    string.Empty,
	                    out strAdaptorSettings);

	                // The prefix '-Method ' is 8 characters, so Substring(8) keeps only the method
	                // name: '-Method DHCP' (12 characters) yields 'DHCP' and IPMethod.DHCP. The
	                // Length > 8 test makes sure at least one character follows the prefix.
	                if (!string.IsNullOrEmpty(strAdaptorSettings)
	                    && strAdaptorSettings.Length > 8)
	                {
	                    // Parse text [-Method NONE] to get NONE, DHCP or FIXIP
	                    string ipMethodName = strAdaptorSettings.Substring(8);
	                    if (ipMethodName == "NONE")
	                    {
	                        ipMethod = IPMethod.None;
	                    }
	                    else if (ipMethodName == "FIXIP")
	                    {
	                        ipMethod = IPMethod.FixIP;
	                    }
	                    else if (ipMethodName == "DHCP")
	                    {
	                        ipMethod = IPMethod.DHCP;
	                    }
	                }
				}
                catch (Exception exc)
                {
                    ExceptionHelp.GenerateException(this,
                                                    "Get IPConfiguration",
                                                    exc);
                }
                return ipMethod;
            }
		}

        /// <summary>
        /// Exposes the shared command server to other classes in the assembly. It is null until an
        /// instance or Logon creates it, and null again after the last instance is disposed.
        /// </summary>
        internal CmdServer CmdServer
        {
            get
            {
                return _cServer;
            }
        }

        /// <summary>
        /// Logon as a user on an Robot Controller.
        /// </summary>
        /// <param name="User">Name of the user to logon.</param>
        /// <param name="Password">Password for the user.</param>
        public void Logon(string User, string Password)
        {
            // iRet carries the first negative return code out of the try blocks. The exception
            // built after them names that code, the listed codes and the client's last-error text.
            // Every step after RegisterClient runs only while iRet is non-negative.
            int iRet = 0;
            try
            {
                uint clientId = 0;

                // Register an client with the user and password
                if ((iRet = AdaptController.RegisterClient(_clientId, User, Password, ref clientId)) < 0)
                {
                    NetTrace.Write("[Dcl.Controller] RegisterClient FAILED 0x{0:X}\n", iRet);
                }
                else
                {
                    // On the first registration the controller's system id replaces Url, so an id
                    // 'ABC' makes Url '/ABC', and ControllerUrl follows it; the native string is
                    // freed after copying, and an empty id leaves Url unchanged. GetSystemId's
                    // code lands in iRet, so if it fails, LogonUser is skipped and the exception
                    // below is raised even though registration worked.
                    if (_bFirstConnect)
                    {
                        string strCtlrId = string.Empty;
                        IntPtr pValue = new IntPtr(0);

                        //Update controllerID in URL
                        if ((iRet = AdaptController.GetSystemId(_clientId, ref pValue)) >= 0)
                        {
                            strCtlrId = Marshal.PtrToStringUni(pValue);
                            AdaptController.FreeString(pValue);

                            if (strCtlrId.Length > 0)
                            {
                                this.Url = "/" + strCtlrId;
                                ControllerUrl = this.Url;
                            }
                        }

                        // notify the controller that we're up and running
                        AdaptController.RobAPI_IsUpAndRunning(ControllerUrl,
                                                              clientId);

                        _bFirstConnect = false;
                    }

                    // If clientId different then it should be updated 
                    if (clientId != DclBase.ClientID)
                    {
                        DclBase.ClientID = clientId;
                    }

                    if (_cServer == null)
                    {
                       _cServer = CmdServer.CreateCmdServer();
                    }

                    if (_eServer == null)
                    {
                        _eServer = EventServer.CreateEventServer();
                    }
                }

                if (iRet >= 0)
                {
                    // The user and its grants are recorded only after LogonUser succeeds. OnNet
                    // later uses _currentUser to log the user on again when the controller becomes
                    // available.
                    if ((iRet = AdaptController.LogonUser(_clientId, User)) < 0)
                    {
                        NetTrace.Write("[Dcl.Controller] LogonUser FAILED 0x{0:X}\n", iRet);
                    }
                    else
                    {
                        _currentUser = User;
                        _grants = GetUserGrants();
                    }
                }
            }
            catch (GeneralException gexc)
            {
                ExceptionHelp.ReThrowException(this, "Logon", gexc);
            }
            catch (Exception exc)
            {
                ExceptionHelp.GenerateException(this, "Logon", exc);
            }
            if (iRet < 0)
            {
                ReturnCodeRobAPI[] retArray = new ReturnCodeRobAPI[]
                                              {
                                                  ReturnCodeRobAPI.
                                                      SYS_CTRL_E_UAS_REJECT
                                                  ,
                                                  ReturnCodeRobAPI.
                                                      SYS_CTRL_E_FAIL,
                                                  ReturnCodeRobAPI.
                                                      ROB_E_IN_USE,
                                                  ReturnCodeRobAPI.
                                                      SYS_CTRL_E_LOCAL_NOT_ALLOWED,
                                                  ReturnCodeRobAPI.
                                                      ROB_E_ALREADY_LOGGED_ON,
                                                  ReturnCodeRobAPI.
                                                      SYS_CTRL_E_MAX_LIMIT_REACHED
                                              };

                ExceptionHelp.GenerateException(this, "Logon",
                                                (ReturnCodeRobAPI)iRet,
                                                retArray,
                                                AdaptController.GetLastError(
                                                    _clientId, iRet));
            }
        }

        /// <summary>
        /// Returns the cached user XML and fetches it only while the cache is empty. An empty reply
        /// leaves the cache empty, so each read retries until the controller returns something.
        /// </summary>
        private string UserList
        {
            get
            {
                try
                {
                    if (_usersXml.Length == 0)
                    {
                        string tmpDomList = string.Empty;

                        // Use a new CMDserver to be able to get the list during a busy event
                        // This will prevent locking.
                        using (CmdServer usersServer = CmdServer.CreateCmdServer())
                        {
                            usersServer.Get(ControllerUrl,
                                            "UASUsers",
                                            string.Empty,
                                            out tmpDomList);
                        }

                        if (!string.IsNullOrEmpty(tmpDomList))
                        {
                            _usersXml = tmpDomList;
                        }
                    }
                }
                catch (GeneralException gexc)
                {
                    ExceptionHelp.ReThrowException(this,
                                                   "Get UserList",
                                                   gexc);
                }
                catch (Exception exc)
                {
                    ExceptionHelp.GenerateException(this,
                                                    "Get UserList",
                                                    exc);
                }
                return _usersXml;
            }
        }

        /// <summary>
        /// Returns a list of users which are available to be logged on against.
        /// </summary>
        /// <returns>List of users. If failed, list may be empty.</returns>
        public List<string> GetUserList()
        {
            // Collects, in order, the value XmlParser.FindElement reports under 'name' for each
            // User element. An empty XML string or a reader that cannot be created gives an empty
            // list, and the finally block closes any reader that was made.
            List<string> list = new List<string>();
            System.Xml.XmlTextReader currentReader = null;
            try
            {
                string xml = this.UserList;

                if (xml.Length > 0)
                {
                    currentReader = XmlParser.CreateReader(xml);
                    if (currentReader != null)
                    {
                        string name;
                        while (XmlParser.FindElement(currentReader,
                                                     "User",
                                                     "name", out name))
                        {
                            list.Add(name);
                        }
                    }
                }
            }
            catch (GeneralException gexc)
            {
                ExceptionHelp.ReThrowException(this,
                                               "GetUserList",
                                               gexc);
            }
            catch (Exception exc)
            {
                ExceptionHelp.GenerateException(this,
                                                "GetUserList",
                                                exc);
            }
            finally
            {
                if (currentReader != null)
                {
                    currentReader.Close();
                }
            }
            return list;
        }

        /// <summary>
        /// Logoff from a Robot Controller.
        /// </summary>
        public void LogOff()
        {
            // Local state is cleared even when LogOffUser returns an error code, and the error is
            // reported afterwards. Grants are cleared rather than nulled, so CheckUASRights sees a
            // non-null empty list and returns false until the next Logon fills it again.
            int err = 0;
            try
            {
                err = AdaptController.LogOffUser(_clientId);
                _currentUser = string.Empty;
                if (_grants != null)
                {
                    _grants.Clear();
                }
                // reset users, as they will change with next login
                _usersXml = string.Empty;

            }
            catch (GeneralException gexc)
            {
                ExceptionHelp.ReThrowException(this,
                                               "LogOff",
                                               gexc);
            }
            catch (Exception exc)
            {
                ExceptionHelp.GenerateException(this,
                                                "LogOff",
                                                exc);
            }
            if (err < 0)
            {
                ReturnCodeRobAPI[] retArray = new ReturnCodeRobAPI[]
                                              {
                                                  ReturnCodeRobAPI.
                                                      SYS_CTRL_E_FAIL,
                                                  ReturnCodeRobAPI.
                                                      ROB_E_NOT_LOGGED_ON
                                              };

                ExceptionHelp.GenerateException(this, "LogOff",
                                                (ReturnCodeRobAPI)err,
                                                retArray,
                                                AdaptController.
                                                    GetLastError(
                                                        Controller.
                                                            _clientId,
                                                        err));
            }
        }

        /// <summary>Disposes of the resources used by this instance.</summary>
        /// <param name="disposing">True to release both managed and unmanaged resources. False to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            try
            {
                // IsDisposed makes each instance count down only once, and the constructor's
                // failure path marks the instance disposed for the same reason. Only the instance
                // that takes the count to zero releases the shared state.
                if (!this.IsDisposed)
                {
					int noOfInstances = 0;
					try
					{
						Subscription connection;

						lock(_lockRefCountObj)
						{
							_noOfInstances--;
							// The count is copied before clamping so an extra Dispose can still be
							// traced. If the count goes from 0 to -1, the copy is -1, the field is
							// reset to 0 and the trace below fires.
							noOfInstances = _noOfInstances;

							if (_noOfInstances <= 0)
							{
								_noOfInstances = 0;
								// The connection subscription is cancelled before the event server
								// is disposed. Both servers are nulled so that the next first
								// instance or Logon creates new ones.
								if (_eServer != null)
								{
									connection = _subConnection;
									if (connection != null)
										_eServer.Unsubscribe(connection);

		                            _eServer.Dispose();
									_eServer = null;
								}

								if (_cServer != null)
								{
									_cServer.Dispose();
									_cServer = null;
								}

								lock(_lockConnection)
								{
									_subConnection = null;
									_evtConnection = null;
								}

								// The NetScan listeners went with the event server, so the next
								// instance's first listener subscribes again.
								lock(_lockNetConnection)
								{
									_subNetscan = null;
									_evtNetConnection = null;
								}

								// ClientID is reset before logoff and disconnect. With AutoLogin
								// set, the user is logged off only when disposing is true. LogOff
								// runs while the count lock is held; if it throws, Disconnect is
								// skipped, base.Dispose still runs from finally, and the exception
								// reaches HandleException.
								DclBase.ClientID = 0;

								if (DclBase.AutoLogin)
								{
									if (disposing)
									{
										this.LogOff();
									}
								}

								AdaptController.Disconnect(_clientId);
							}
						}
						if (noOfInstances < 0)
						{
							NetTrace.Write("[Dcl.Controller] Too many Dispose...");
						}
					}
					finally
					{
						base.Dispose(disposing);
					}
                }
            }
            catch (Exception exc)
            {
                ExceptionHelp.HandleException(this, "Dispose", exc);
            }
        }

        /// <summary>
        /// Sets the IP configuration(None or DHCP only). To use a FixIP address then call the SetIPSettings.
        /// </summary>
        /// <param name="method">Method used to retrieve the IP address. None and DHCP only.</param>
        public void SetIPConfiguration(IPMethod method)
        {
            // Only None and DHCP are sent, as '-Method NONE' or '-Method DHCP'. FixIP does nothing
            // here, because SetIPSettings sends the fixed method together with its address values.
            try
            {
                if (method == IPMethod.None || method == IPMethod.DHCP)
                {
                    string strXmlResult = string.Empty;

                    string strXmlParamNames = string.Format("-Method {0}", method == IPMethod.None ? "NONE" : "DHCP");


                    _cServer.Set(this.Url,
                                 "LANAdaptorMethod",
                                 strXmlParamNames, out strXmlResult);
                }
            }
            catch (Exception exc)
            {
                ExceptionHelp.GenerateException(this,
                                                "Get IPConfiguration",
                                                exc);
            }
        }

        /// <summary>
        /// Sets the value of the Fix IP adaptor.
        /// </summary>
        /// <param name="ipAddress">Ip address</param>
        /// <param name="subnetMask">Ip subnet mask, i.e. "255.255.255.0"</param>
        /// <param name="gateway">Gateway address</param>
        public void SetIPSettings(string ipAddress, string subnetMask, string gateway)
		{
            try
            {
                string strXmlResult = string.Empty;

                // The three values are inserted unquoted into one command that also sets the
                // method to FIXIP, so no separate SetIPConfiguration call is needed.
                string strXmlParamNames = string.Format(
											"-Method FIXIP -Address {0} -Submask {1} -Gateway {2}",
											ipAddress,
											subnetMask,
											gateway);

                _cServer.Set(this.Url,
                             "LANAdaptor",
                             strXmlParamNames, out strXmlResult);
           }
            catch (Exception exc)
            {
                ExceptionHelp.GenerateException(this,
                                                "Get IPConfiguration",
                                                exc);
            }
		}

        /// <summary>
        /// Get the information about the Fixed IP adaptor
        /// </summary>
        /// <param name="address">IP address.</param>
        /// <param name="subnet">Ip subnet mask, i.e. "255.255.255.0"</param>
        /// <param name="gateway">Gateway address.</param>
        public void GetIPSettings(ref string address, ref string subnet, ref string gateway)
		{
            try
            {

                string strXmlIPAddress = string.Empty;

			    _cServer.Get(this.Url, "LANAdaptorInfo", string.Empty, out strXmlIPAddress);

                if (!string.IsNullOrEmpty(strXmlIPAddress)
                    && strXmlIPAddress.Length > 0)
                {
                    // The reply is split at every '-', and each value is the second
                    // space-separated word of pieces 1 to 3. For '-Address A -Submask S -Gateway
                    // G' the pieces are '', 'Address A ', 'Submask S ' and 'Gateway G', which
                    // gives A, S and G. Fewer pieces, or a piece with no space, throws and ends in
                    // GenerateException; on an empty reply the ref arguments keep their values.
                    string[] splitString = strXmlIPAddress.Split('-');
                    address = splitString[1].Split(' ')[1];
                    subnet = splitString[2].Split(' ')[1];
                    gateway = splitString[3].Split(' ')[1];
                }
            }
            catch (Exception exc)
            {
                ExceptionHelp.GenerateException(this, "GetAdaptorInfo",
                                                exc);
            }
		}

        /// <summary>
        /// Returns a list of system names (string).
        /// </summary>
        /// <returns>Returns a list that contains system names.</returns>
		public List<string> GetSystemNames()
		{
            List<string> systemList = new List<string>();
			try
			{
                string strXmlresult = string.Empty;
				
				_cServer.Get(this.Url, "SystemList", string.Empty, out strXmlresult);

                if (!string.IsNullOrEmpty(strXmlresult)
                    && strXmlresult.Length > 0)
                {
                    // Everything from '-Names' onward is kept, every '-Names ' is removed, and the
                    // rest is split at commas without trimming. '-Names SysA,SysB' gives SysA and
                    // SysB, while 'SysA, SysB' gives a second entry with a leading space. A reply
                    // without '-Names' gives an empty list.
                    int nNamesIndex = strXmlresult.IndexOf("-Names");
                    if (nNamesIndex > -1)
                    {
                        string prunedResult = strXmlresult.Substring(nNamesIndex).Replace("-Names ", string.Empty);
                        string[] namesCollection = prunedResult.Split(',');

                        if (namesCollection != null)
                        {
                            foreach (string item in namesCollection)
                            {
                                systemList.Add(item);
                            }
                        }
                    }
                }
			}
            catch (Exception exc)
            {
                ExceptionHelp.GenerateException(this, "GetSystemNames",
                                                exc);
            }
            return systemList;
		}
		
        /// <summary>
        /// Selects the system. After a system has been selected the Controller
        /// will boot up using that system.
        /// </summary>
        /// <param name="systemName">Name of the system to select.</param>
        private void SelectSystem(string systemName)
		{
            // The name is wrapped in double quotes, so selecting Sys A sends '-Name "Sys A"'.
            try
            {
                string strXmlResult = string.Empty;

                string strXmlparamNames = string.Format("-Name \"{0}\"", systemName);
			    
                _cServer.Set(this.Url, "SelectSystem",
                             strXmlparamNames, out strXmlResult);
            }
            catch (Exception exc)
            {
                ExceptionHelp.GenerateException(this, "SelectSystem",
                                                exc);
            }
		}

        /// <summary>
        /// Returns the selected name, or an empty string when no system is selected or the call
        /// fails.
        /// </summary>
        private string GetSelectedSystem()
        {
            string systemName = string.Empty;
            try
            {
                string strXmlResult = string.Empty;
                try
                {
			        _cServer.Get(this.Url, "SelectSystem",
                        string.Empty, out strXmlResult);
                }
                catch (GeneralException excg)
                {
                    // SYS_CTRL_E_NO_DATA is treated as "no system selected" and yields an empty
                    // name. Any other GeneralException is rethrown to the handler below.
                    if (excg.HResult == unchecked((int)ReturnCodeRobAPI.SYS_CTRL_E_NO_DATA))
                    {
                        strXmlResult = string.Empty;
                    }
                    else
                    {
                        throw;
                    }
                }

                // The reply is "-Name X". The first 6 characters are dropped, so a name of one
                // character is read too.
                if (!string.IsNullOrEmpty(strXmlResult) && strXmlResult.Length > 6)
                {
                    systemName = strXmlResult.Substring(6);
                }
            }
            catch (Exception exc)
            {
                ExceptionHelp.HandleException(this, "SelectSystem",
                                                exc);
            }
            return systemName;

        }

        /// <summary>
        /// Sends DeselectSystem with no parameters. The SelectedSystem setter uses it for a null or
        /// empty name.
        /// </summary>
        private void DeselectSystem()
        {
            try
            {
                string strXmlResult = string.Empty;

                _cServer.Set(this.Url, "DeselectSystem",
                             string.Empty, out strXmlResult);
            }
            catch (Exception exc)
            {
                ExceptionHelp.GenerateException(this, "SelectSystem",
                                                exc);
            }
        }
		
        /// <summary>
        /// Deletes a system from the controller.
        /// </summary>
        /// <param name="systemName">Name of the system to delete.</param>
        public void DeleteSystem(string systemName)
		{
            try
            {
                string strXmlResult = string.Empty;

                // The name is wrapped in double quotes, as in SelectSystem, before the
                // RemoveSystem request is sent.
                string strXmlparamNames = string.Format("-Name \"{0}\"", systemName);

                _cServer.Set(this.Url, "RemoveSystem",
                             strXmlparamNames, out strXmlResult);
            }
            catch (Exception exc)
            {
                ExceptionHelp.GenerateException(this, "SelectSystem",
                                                exc);
            }
		}
		
        /// <summary>
        /// Gets the version name of the Controller.
        /// </summary>
        public string VersionName
        {
            get
            {
                string strName = string.Empty;
                try
                {
                    _cServer.Get(this.Url, "VersionName",
                                 string.Empty, out strName);
                    // The first five characters of the reply are dropped. A shorter reply makes
                    // Substring throw, and the exception goes to HandleException, so strName still
                    // holds the uncut reply.
                    strName = strName.Substring(5);
                }
                catch (Exception exc)
                {
                    ExceptionHelp.HandleException(this, "VersionName", exc);
                }
                return strName;
            }
        }

        /// <summary>
        /// Gets the storage devices available at the currect controller.
        /// </summary>
        public List<StorageDeviceInfo> GetStorageDevices()
        {
            // Same as GetStorageDevices(false), which lists only the devices the controller
            // reports.
            return this.GetStorageDevices(false);
        }
		
        /// <summary>
        /// Gets the storage devices available on the Controller.
        /// </summary>
        /// <param name="all">if set to <c>true</c> then all storage devices should be returned, even those this sytem cannot currently see </param>
        public List<StorageDeviceInfo> GetStorageDevices(bool all)
        {
            List<StorageDeviceInfo> devices = new List<StorageDeviceInfo>();

            try
            {
                // Get the DeviceList
                string strXmlMassStorageOrder = string.Empty;

                _cServer.Get(this.Url, "StorageDevice2", string.Empty,
                    out strXmlMassStorageOrder);

                // The reply is tab-separated. Token 0 is a header whose sixth space-separated word
                // is the device count, and tokens 1 to that count describe one device each. If
                // that word is '2', tokens 1 and 2 are read, and empty tokens are skipped. Too few
                // tokens or a non-numeric count throws and ends in GenerateException.
                string[] strTokens = strXmlMassStorageOrder.Split('\t');

                string[] strStorageHeader = strTokens[0].Split(' ');
                
                int numberDevices = int.Parse(strStorageHeader[5]);
                
                // option to include non-boot manager reachable storage devices [TPU FTP here!]
                // MO=/REMOVABLE_MEDIA & CF=/CF_DISK
                if (all)
                {
                    // Reads the local file system through Directory.GetDirectories. Every entry
                    // starting with '/USB' is put first in the list as a TPU device with flags
                    // true, false, true.
                    string[] directories = System.IO.Directory.GetDirectories("/");
                    ArrayList usbs = new ArrayList(4);

                    foreach (string dir in directories)
                    {
                        if (dir.StartsWith("/USB"))
                        {
                            usbs.Add(new StorageDeviceInfo(dir, StorageDeviceType.TPU, true, false, true));
                        }
                    }
                    for (int i = 0; i < usbs.Count; i++)
                    {
                        devices.Add((StorageDeviceInfo) usbs[i]);
                    }
                }
                
                for (int count = 1; count <= numberDevices; count++)
                {
                    if (strTokens[count] != string.Empty)
                    {
                        // Each device entry must have exactly five ';'-separated fields: a name, a
                        // type, then three flags where only '1' counts as true. The type is
                        // matched to StorageDeviceType ignoring case, with Unknown when it does
                        // not match. Any other field count throws, which ends the loop and goes to
                        // GenerateException.
                        string[] storageInfo = strTokens[count].Split(';');
                        StorageDeviceType deviceType = StorageDeviceType.Unknown;

                        if (storageInfo.Length == 5)
                        {
                            try
                            {
                                deviceType = (StorageDeviceType)Enum.Parse(typeof(StorageDeviceType), storageInfo[1], true);
                            }
                            catch (Exception)
                            {
                                deviceType = StorageDeviceType.Unknown;
                            }
                            devices.Add(new StorageDeviceInfo(storageInfo[0], deviceType,
                                storageInfo[2] == "1",
                                storageInfo[3] == "1",
                                storageInfo[4] == "1"));
                        }
                        else
                        {
                            throw new Exception("GetStorageDevices is returning an invalid storage instance");
                        }
                    }
                }
            }
            catch (GeneralException gexc)
            {
                ExceptionHelp.ReThrowException(this, "GetStorageDevices", gexc);
            }
            catch (Exception exc)
            {
                ExceptionHelp.GenerateException(this, "GetStorageDevices", exc);
            }
            return devices;
        }
		
        /// <summary>
        /// Gets the environment variable at the selected Controller.
        /// </summary>
        /// <param name="var">Name of the variable.</param>
        /// <returns>The value of the variable. If the variable doesn't exist then the returned string is empty.</returns>
        public string GetEnvironmentVariable(string var)
        {
            string value = string.Empty;
            try
            {
                // The path is Url, a slash, then '/DHROOT', so a Url of '/ABC' gives
                // '/ABC//DHROOT'. The variable name is sent as the request parameter, and value
                // stays empty if the call fails.
                _cServer.Get(string.Format("{0}/{1}", this.Url, "/DHROOT"), "EnvironmentVar",
                    var, out value);
            }
            catch (Exception exc)
            {
                ExceptionHelp.HandleException(this, "GetEnvironmentVariable", exc);
            }
            return value;
        }

        /// <summary>
        /// Returns the name of the Controller.
        /// </summary>
        /// <returns>Name of the currently connected Controller.</returns>
        public string GetControllerName()
        {
            string name = string.Empty;
            try
            {
                string strXmlResult = string.Empty;

                _cServer.Get(this.Url, "CtrlName",
                                  string.Empty, out strXmlResult);

                if (!string.IsNullOrEmpty(strXmlResult) && strXmlResult.Length > 0)
                {
                    // Only a reply that starts with '-Name ' is used. Every double quote is then
                    // removed, so '-Name "Cell 1"' gives Cell 1.
                    if (strXmlResult.StartsWith("-Name "))
                    {
                        name = strXmlResult.Substring(6);
                        // remove quotes around
                        name = name.Replace("\"", string.Empty);
                    }
                }
            }
            catch (Exception exc)
            {
                ExceptionHelp.HandleException(this, "GetControllerName", exc);
            }
            return name;
        }

        /// <summary>
        /// Sets the name of the controller
        /// </summary>
        /// <example>SetControllerName("OnlineHypVanilla")</example>
        /// <param name="name">Name to be set</param>
        public void SetControllerName(string name)
        {
            try
            {
                // A null name produces the same request as an empty one, '-Name ""'.
                string strXmlparamNames = name != null ? string.Format("-Name \"{0}\"", name) : "-Name \"\"";
                _cServer.Set(this.Url, "CtrlName", strXmlparamNames);
            }
            catch (Exception exc)
            {
                ExceptionHelp.HandleException(this, "GetControllerName", exc);
            }
        }




        /// <summary>
        /// Returns the ID of the Controller.
        /// </summary>
        /// <returns>ID of the currently connected Controller.</returns>
        public string GetControllerId()
        {
            string id = string.Empty;
            try
            {
                string strXmlResult = string.Empty;

                _cServer.Get(this.Url, "CtrlID",
                                  string.Empty, out strXmlResult);

                if (!string.IsNullOrEmpty(strXmlResult) && strXmlResult.Length > 0)
                {
                    // extract out id
                    int nameStart = 5;
                    int nameEnd = strXmlResult.LastIndexOf('\"');
                    id = strXmlResult.Substring(nameStart, nameEnd - nameStart);
                }
            }
            catch (Exception exc)
            {
                ExceptionHelp.HandleException(this, "GetControllerId", exc);
            }
            return id;
        }

        /// <summary>
        /// Restarts the Controller in the selected mode.
        /// </summary>
        /// <param name="mode">RestartModeType to be performed.</param>
        public void Restart(RestartModeType mode)
        {
            try
            {
                // Each RestartModeType member listed maps to its command word. A value not in the
                // switch leaves the word empty, and the Restart request is still sent with it.
                string strRestartMode = string.Empty;
                switch (mode)
                {
                    case RestartModeType.WarmStart:
                        strRestartMode = "WARM";
                        break;
                    case RestartModeType.ColdStart:
                        strRestartMode = "COLD";
                        break;
                    case RestartModeType.PStart:
                        strRestartMode = "P_START";
                        break;
                    case RestartModeType.IStart:
                        strRestartMode = "I_START";
                        break;
                    case RestartModeType.XStart:
                        strRestartMode = "X_START";
                        break;
                    case RestartModeType.SStart:
                        strRestartMode = "S_START";
                        break;
                    case RestartModeType.BStart:
                        strRestartMode = "B_START";
                        break;
                }

                _cServer.Set(this.Url, "Restart",
                                  strRestartMode);
			}
			catch (Exception exc)
			{
				ExceptionHelp.HandleException(this, "Restart", exc);
			}
		}
		
        /// <summary>
        /// Performs a boot server upgrade.
        /// </summary>
        /// <param name="path">Location of the inbox where the upgrade should be read from.</param>
        public bool UpgradeBootServer(string path)
        {
            // Returns true as soon as Set returns without throwing; the reply text is not
            // examined. The path is inserted unquoted after '-path'.
            bool result = false;
            try
            {
                string strXmlResult = string.Empty;
                
                string strXmlParamNames = string.Format("-path {0}", path);

                _cServer.Set(this.Url, "InboxUpgradeBootServer",
                                  strXmlParamNames, out strXmlResult);
                result = true;
            }
            catch (Exception exc)
            {
                ExceptionHelp.HandleException(this, "UpgradeBootServer",
                                              exc);
            }
			return result;
        }
		
        /// <summary>
        /// Performs a particular job while adding a software inbox to the controller
        /// Job #1: 
        /// Check for general conditions like space requirements etc..
        /// Job #2:
        /// Based on contents of the inbox, go to UBS or SI state.
        /// Job #3:
        /// If Job#2 was successful then apply the code changes to when applying a UBS or SI.
        /// Job#4:
        /// generates a list of events that the client consumes and based on the
        /// process notifies user of whether to prompt user to RESTART or take a different action.
        /// </summary>
        /// <param name="path">Path to the inbox that contains the software.</param>
        /// <returns>Boolean value of whether the pre-installation check succeded or not.</returns>
        public bool Validate(string path)
        {
            // True only when the pre-install check returns a non-empty reply, and false for an
            // empty one. Unlike most methods here, failures go to ReThrowException.
            bool result = false;
            try
            {
                string strXmlResult = string.Empty;

                string strXmlParamNames = string.Format("-path {0}", path);

                _cServer.Set(this.Url, "InboxPreInstallCheck",
                                  strXmlParamNames, out strXmlResult);

                if (!string.IsNullOrEmpty(strXmlResult))
                {
                    result = true;
                }
            }
            catch (Exception exc)
            {
                ExceptionHelp.ReThrowException(this, "Validate failed", exc);
            }
            return result;
        }



        /// <summary>
        /// Returns the path to the currently loaded inbox.
        /// </summary>
        /// <returns>Full path to the currently loaded inbox.</returns>
        public string GetInboxPath()
        {
            string path = string.Empty;
            try
            {
                string strXmlResult = string.Empty;

                // The length test admits a 6-character reply, for which Substring(6) gives an
                // empty path; a longer reply gives everything after the sixth character.
                string strXmlparamNames = "-Type ctrl";

                _cServer.Get(this.Url, "InboxPath",
                                  strXmlparamNames, out strXmlResult);

                if (!string.IsNullOrEmpty(strXmlResult) && strXmlResult.Length > 5)
                {
                    // extract out path
                    path = strXmlResult.Substring(6);
                }
            }
            catch (Exception exc)
            {
                ExceptionHelp.HandleException(this, "GetInboxPath", exc);
            }
            return path;
        }
		
        /// <summary>
        /// Returns the version of a file in the inbox.
        /// </summary>
        /// <returns>Version string of the inbox file.</returns>
        public string GetInboxVersion(InboxFileType type)
        {
            string version = string.Empty;
            try
            {
                string strXmlResult = string.Empty;

                // The inbox file type picks the name sent after '-Name ', and an unmapped type
                // sends just '-Name '. The first eight characters of the reply are dropped: an
                // 8-character reply gives an empty version, and a 12-character reply gives four
                // characters.
                string strXmlparamNames = "-Name ";
                switch (type)
                {
                    case InboxFileType.Controller:
                        strXmlparamNames += "CTRL_MANIFEST";
                        break;
                    case InboxFileType.ProdSettings:
                        strXmlparamNames += "CTRL_PROD_SETTING";
                        break;
                    case InboxFileType.InstallPackage:
                        strXmlparamNames += "INSTALL_PKG_MANIFEST";
                        break;
                    case InboxFileType.License:
                        strXmlparamNames += "LICENSE";
                        break;
                    case InboxFileType.System:
                        strXmlparamNames += "SYS_MANIFEST";
                        break;
                    case InboxFileType.UpdatePackage:
                        strXmlparamNames += "UPDATE_PKG_MANIFEST";
                        break;
                    case InboxFileType.UpdateSummary:
                        strXmlparamNames += "UPDATE_SUMMARY";
                        break;
                    default:
                        break;
                }

                _cServer.Get(this.Url, "InboxVersion",
                                  strXmlparamNames, out strXmlResult);

                if (!string.IsNullOrEmpty(strXmlResult) && strXmlResult.Length > 7)
                {
                    version = strXmlResult.Substring(8);
                }
            }
            catch (Exception exc)
            {
                ExceptionHelp.HandleException(this, "GetInboxVersion", exc);
            }
            return version;
        }
		
        /// <summary>
        /// Returns whether the currently selected system(removable medio=SD card or HDD)
        /// is empty, initiallized, or contains software
        /// </summary>
        /// <returns>string containing the current state of the inbox</returns>
        public string GetInboxState()
        {
            string state = string.Empty;
            try
            {
                string strXmlResult = string.Empty;
                string strXmlparamNames = string.Empty;

                _cServer.Get(this.Url, "InboxState",
                                  strXmlparamNames, out strXmlResult);

                // A reply of eight or more characters is cut after the seventh character, so a
                // 10-character reply gives a 3-character state. A reply of seven or fewer
                // characters gives an empty state.
                if (!string.IsNullOrEmpty(strXmlResult) && strXmlResult.Length > 7)
                {
                    state = strXmlResult.Substring(7);
                }
            }
            catch (Exception exc)
            {
                ExceptionHelp.HandleException(this, "GetInboxState", exc);
            }
            return state;
        }
		
        /// <summary>
        /// Gets the IsInboxBusy.
        /// </summary>
        /// <returns> Boolean value that represents the busy state of the Inbox.</returns>
        public bool IsInboxBusy()
        {
            bool result = false;
            try
            {
                string strXmlResult = string.Empty;
                string strXmlparamNames = string.Empty;

                _cServer.Get(this.Url, "InboxIsBusy",
                                  strXmlparamNames, out strXmlResult);
                // The text after the sixth character must be exactly 'true', compared
                // case-sensitively, for the result to be true. A reply of six or fewer characters
                // gives false.
                if (!string.IsNullOrEmpty(strXmlResult) && strXmlResult.Length > 6)
                {
                    string strbusy = strXmlResult.Substring(6);

                    result = strbusy == "true";
                }
            }
            catch (Exception exc)
            {
                ExceptionHelp.GenerateException(this, "IsInboxBusy", exc);
            }
            return result;
        }
        
        /// <summary>
        /// Performs the installation of a new system.
        /// </summary>
        /// <param name="systemPath">Path to the system.</param>
        /// <param name="controllerName">Controller name, which has to be registered at the WAN.
        /// RobotStudio -Online has to includes the username, password and domain to perform all
        /// the steps without the maintanence tool having to show a dialog to enter these data.</param>
        /// <param name="controllerId">Controller Id, which has to be registered at the WAN.
        /// RobotStudio -Online has to includes the username, password and domain to perform all
        /// the steps without the maintanence tool having to show a dialog to enter these data.</param>
        /// <param name="rootPath">Dp pkg root path.</param>
        /// <returns>returns whether the installation was successful or not.</returns>
        public bool InstallSystem(string systemPath, string controllerName, string controllerId, string rootPath)
        {
            bool result = false;

            string strCmdResult = string.Empty;

            try
            {
                // All four values are quoted in the command. The command server's timeout is
                // raised before the request, success means only that the reply was non-empty, and
                // failures go to ReThrowException.
                string paramNames = string.Format("-system_path \"{0}\" -ctrl_name \"{1}\" -ctrl_id \"{2}\" -dp_pkg_root \"{3}\""
                    ,systemPath, controllerName, controllerId, rootPath);

                _cServer.SetTimeout(600000);//wait up to 10 minutes
                _cServer.Set(this.Url, "InstallNewSystem",
                                  paramNames, out strCmdResult);

                if (!string.IsNullOrEmpty(strCmdResult))
                {
                    result = true;
                }
            }
            catch (Exception exc)
            {
                ExceptionHelp.ReThrowException(this, "InstallSystem", exc);
            }

            return result;
        }



        /// <summary>
        /// Get the version information about the App engine version of the controller
        /// </summary>
        /// <returns></returns>
        private RobMediaVersion GetVersionInfo()
        {
            // A RobMediaVersion is returned even for an empty reply, with its fields as its
            // constructor left them. The XmlReader only moves forward, so each element is found
            // only if it comes after the previous one. Once a ReadToFollowing call fails, the
            // reader sits at the end and the later searches fail too.
            RobMediaVersion version = new RobMediaVersion();
            try
            {
                string paramNames = "-Type Release";
                string versionXml = string.Empty;
                _cServer.Get(this.Url, "VersionInfo", paramNames, out versionXml);

                if (!string.IsNullOrEmpty(versionXml))
                {
                    // Create strings to find relevant information
                    using (System.Xml.XmlReader reader = System.Xml.XmlReader.Create(new System.IO.StringReader(versionXml)))
                    {
                        // Read 
                        reader.ReadToFollowing("Major");
                        version.Major = XmlAttributeReader.GetString(reader);

                        reader.ReadToFollowing("Minor");
                        version.Minor = XmlAttributeReader.GetString(reader);

                        reader.ReadToFollowing("Build");
                        version.Build = XmlAttributeReader.GetString(reader);

                        reader.ReadToFollowing("Revision");
                        version.Revision = XmlAttributeReader.GetString(reader);

                        reader.ReadToFollowing("SubRevision");
                        version.SubRevision = XmlAttributeReader.GetString(reader);

                        reader.ReadToFollowing("VersionName");
                        version.VersionName = XmlAttributeReader.GetString(reader);
                    }
                }
            }
            catch (Exception exc)
            {
                ExceptionHelp.GenerateException(this, "GetVersionInfo", exc);
            }
            return version;
        }
		
        /// <summary>
        /// Returns all readable version information as an xml structure
        /// </summary>
        /// <param name="system">Name of the system to get the information on.</param>
        /// <returns>xml structure of read-only version information</returns>
        public string GetReleaseInformation(string system)
        {
            string versionInfo = string.Empty;
            try
            {
                // The system name is quoted, and the raw reply is returned unparsed; the result is
                // empty if the call fails.
                string paramNames = string.Format("-Type Release -SystemName \"{0}\"", system);
                _cServer.Get(this.Url, "SystemInfo", paramNames, out versionInfo); 
            }
            catch (Exception exc)
            {
                ExceptionHelp.HandleException(this, "GetReleaseInformation", exc);
            }
            return versionInfo;
        }
		
        /// <summary>
        /// Gets the disk space available.
        /// </summary>
        public long GetDiskSpaceAvailable()
        {
            long val = 0;
            try
            {
                string paramNames = "-Name /hd0a";
                string outargs = string.Empty;
                // Queries ControllerUrl and parses the second space-separated word as a long, so a
                // reply 'x 1048576' gives 1048576. A reply without a second word, or with a
                // non-numeric one, throws and val stays 0.
                _cServer.Get(ControllerUrl, "DiskSpace", paramNames, out outargs);
                if (!string.IsNullOrEmpty(outargs))
                {
                    val = long.Parse(outargs.Split(' ')[1]);
                }
            }
            catch (Exception exc)
            {
                ExceptionHelp.HandleException(this, "OnClick", exc);
            }
            return val;
        }

        /// <summary>
        /// Gets the user grants for the controller
        /// </summary>
        private List<string> GetUserGrants()
        {
            // Fetches fresh grant XML through GrantList on every call and collects the value
            // FindElement reports under 'name' for each Grant element. The using block disposes
            // the reader, and an empty XML string gives an empty list.
            List<string> userGrants = new List<string>();
            try
            {
                string grantsXml = this.GrantList;

                if (grantsXml.Length > 0)
                {
                    using (System.Xml.XmlTextReader reader = XmlParser.CreateReader(grantsXml))
                    {
                        if (reader != null)
                        {
                            string result;
                            // return one at a time..
                            while (XmlParser.FindElement(reader, "Grant", "name", out result))
                            {
                                userGrants.Add(result);
                            }
                        }
                    }
                }
            }
            catch (GeneralException gexc)
            {
                ExceptionHelp.ReThrowException(this, "GetUserGrants", gexc);
            }
            catch (Exception exc)
            {
                ExceptionHelp.GenerateException(this,
                                                "GetUserGrants",
                                                exc);
            }
            return userGrants;
        }

        /// <summary>
        /// Last non-empty grants reply, shared by all instances. GrantList overwrites it only with
        /// a non-empty reply, so an empty reply hands back the previous XML.
        /// </summary>
        static private string _grantsXml = string.Empty;
   
        /// <summary>
        /// CHecks whether UAS rights has been granted for the current operation.
        /// </summary>
        /// <param name="grantName">Name of grant procedure</param>
        /// <returns>Boolean value that represents whether the user has rights or not.</returns>
        public bool CheckUASRights(string grantName)
        {
            // Grants are loaded lazily, and only while _grants is null. The match uses
            // List.IndexOf and is exact and case-sensitive, so 'Read' does not match 'read'; an
            // empty grant list gives false.
            bool ret = false;
            if (_grants == null)
            {
                _grants = this.GetUserGrants();
            }
            if (_grants != null && _grants.Count > 0)
            {
                ret = _grants.IndexOf(grantName) >= 0;
            }
            return ret;
        }

        /// <summary>
        /// Unlike UserList, this always asks the controller, even when _grantsXml already holds
        /// data.
        /// </summary>
        private string GrantList
        {
            get
            {
                try
                {
                    string tmpDomList = string.Empty;

                    _cServer.Get(ControllerUrl, "UserGrants",
                                      string.Empty, out tmpDomList);

                    if (!string.IsNullOrEmpty(tmpDomList))
                    {
                        _grantsXml = tmpDomList;
                    }
                }
                catch (Exception exc)
                {
                    ExceptionHelp.GenerateException(this, "get GrantList",
                                                    exc);
                }
                return _grantsXml;
            }
        }
   
        /// <summary>
        /// _clientId is the native client handle set by Connect and passed to the AdaptController
        /// calls; it is -1 until the first connect. _netId is the filter OnNet applies to NetScan
        /// events, _currentUser is the user OnNet logs on again, and _grants holds the names from
        /// GetUserGrants.
        /// </summary>
        private static int _clientId = -1;
        private static string _netId = string.Empty;
        private static string _currentUser = string.Empty;
        private static List<string> _grants = null;

        /// <summary>
        /// Callback for the NetScan subscription. It drops the subscription when no listeners
        /// remain, then handles only events whose first ';' field equals _netId. It maps status and
        /// reason to a ConnectionStatus, logs the stored user on again when the status is
        /// Connected, and passes a ConnectionArgs to each listener.
        /// </summary>
        private void OnNet(EventServerMsg eventMsg)
        {

            try
            {
                lock (_lockNetConnection)
                {
                    if (_evtNetConnection == null || _evtNetConnection.Size == 0)
                    {
                        if (_eServer != null)
                        {
                            Subscription netscan = null;
                            if (_subNetscan != null)
                            {
                                netscan = (Subscription)_subNetscan.Target;
                            }
                            if (netscan != null)
                            {
                                _eServer.Unsubscribe(netscan);
                            }
                        }
                        _subNetscan = null;
                        _subNetscan2holdRef = null;
                        _evtNetConnection = null;
                    }
                }

                if (_evtNetConnection != null)
                {
                    NetTrace.Write("[Dcl.Controller] OnNet {0} '{1}'\n", _netId, eventMsg.Data);

                    string[] splitdata = eventMsg.Data.Split(new char[] { ';' });
                    // Events for other network ids are ignored. With _netId '7', data '7;2;4' has
                    // status 2, which is not CtrlAvailable, and reason 4, which is
                    // CtrlLostRestart, so listeners get Restarting. Data '7;1;4' gives Connected
                    // because the status is tested first. Fewer than three fields or a non-numeric
                    // field throws, and then no listener is called.
                    if (splitdata[0] == _netId)
                    {
                        // This is a NetServer event data is "SysID;status;reason"
                        string evStatus = splitdata[1];
                        string evReason = splitdata[2];

                        // Status Available gives Connected. Otherwise, reason CtrlLostRestart
                        // gives Restarting, and anything else gives Disconnected.
                        int iReason = Convert.ToInt32(evReason);
                        int iStatus = Convert.ToInt32(evStatus);
                        ConnectionStatus status = ConnectionStatus.Connected;

                        if (iStatus == (int)NetEventStatus.CtrlAvailable)
                        {
                            status = ConnectionStatus.Connected;
                        }
                        else if (iReason == (int)NetEventReason.CtrlLostRestart)
                        {
                            status = ConnectionStatus.Restarting;
                        }
                        else
                        {
                            status = ConnectionStatus.Disconnected;
                        }

                        // The stored user is logged on again when the controller becomes
                        // available. The listeners are called whatever that call returns.
                        if (status == ConnectionStatus.Connected)
                        {
                            AdaptController.LogonUser(_clientId, Controller._currentUser);
                        }

                        ConnectionArgs connectionArgs = new ConnectionArgs(status, eventMsg.Time);

                        Delegate[] list = null;
                        lock (_lockNetConnection)
                        {
                            if (_evtNetConnection != null)
                            {
                                list = _evtNetConnection.GetInvocationList();
                            }
                        }

                        if (list != null)
                        {
                            foreach (ConnectionHandler e in list)
                            {
                                try
                                {
                                    e(null, connectionArgs);
                                }
                                catch (Exception exc)
                                {
                                    // eat the error here, a failing handler must not stop the others
                                    ExceptionHelp.HandleException(
                                        "Dcl.Controller/Controller.cs",
                                        "OnNet handler", exc);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                ExceptionHelp.HandleException("Dcl.Controller/Controller.cs",
                                              "OnNet", exc);
            }
        }
		
        #region IDisposable Members
		/// <summary>
		/// Static weak reference to the NetScan subscription, read by the NetConnection remove
		/// accessor and by OnNet; it does not keep the subscription alive. The strong reference is
		/// _subNetscan2holdRef, held by the instance that added the first NetConnection listener.
		/// </summary>
		private static WeakReference _subNetscan = null;
		private Subscription _subNetscan2holdRef = null;
		#endregion
    }
}
