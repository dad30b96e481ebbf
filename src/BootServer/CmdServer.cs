namespace DRAVEVIO.Robotics.BootServer
{
    using System;
    using System.Threading;
    using System.Runtime.InteropServices;

    using DRAVEVIO.Robotics.Dcl;
    /// <summary>
    /// Shared connection to the command service: every CreateCmdServer call returns the same live
    /// instance and bumps a usage count, and each Dispose lowers it; only the last Dispose
    /// disconnects.
    /// </summary>
    internal class CmdServer : DclBase, IDisposable
    {
        private static int _noOfInstances = 0;
        private bool _bConnected = false;
        private static System.WeakReference _wr_cmdServer = null;
        private static object _lockObj;

        /// <summary>
        /// Counts the caller even when an existing instance is reused, so each call must be matched
        /// by exactly one Dispose.
        /// </summary>
        public static CmdServer CreateCmdServer()
        {
            CmdServer cmdServer = null;
            System.Threading.Monitor.Enter(_lockObj);
            try
            {
                if (_wr_cmdServer == null)
                {
                    cmdServer = new CmdServer();
                    _wr_cmdServer = new System.WeakReference(cmdServer);
                }
                else
                {
                    // The weak reference lets the instance be collected when no caller holds it; a
                    // collected target is replaced by a fresh connection.
                    cmdServer = (CmdServer)_wr_cmdServer.Target;
                    if (cmdServer == null)
                    {
                        cmdServer = new CmdServer();
                        _wr_cmdServer = new System.WeakReference(cmdServer);
                    }
                }
                // Incremented after the instance lookup, so a constructor that throws leaves the
                // count as it was.
                _noOfInstances++;
            }
            finally
            {
                System.Threading.Monitor.Exit(_lockObj);
            }
            return cmdServer;
        }

        /// <summary>
        /// Runs before any static member is used, so the lock object exists before CreateCmdServer
        /// or Dispose can enter it.
        /// </summary>
        static CmdServer()
        {
            if (_lockObj == null)
            {
                _lockObj = new object();
            }
        }
        private int _clientId = -1;
        /// <summary>
        /// Connects at construction; a negative return code becomes an exception, so a returned
        /// instance has connected.
        /// </summary>
        private CmdServer()
        {
            int hRes = 0;
            try
            {
                if ((hRes = AdaptCmdServer.AdtConnect(ControllerUrl, ClientID, ref _clientId)) >= 0)
                {
                    _bConnected = true;
                }
                else
                {
                    NetTrace.Write(string.Format("[Dcl.CmdServer] AdtConnect FAILED (error code: {0:X})\n", hRes));
                }
            }
            catch (System.Exception e)
            {
                ExceptionHelp.GenerateException("CmdServer.cs", "CmdServer", e);
            }
            // Checked outside the try so the failure code is turned into an error even when
            // AdtConnect itself did not throw. The failed instance is not finalized, so it never
            // counts down the instances that did connect.
            if (hRes < 0)
            {
                GC.SuppressFinalize(this);
                ExceptionHelp.GenerateException("CmdServer.cs", "CmdServer", (ReturnCodeRobAPI)hRes, new ReturnCodeRobAPI[] { ReturnCodeRobAPI.SYS_CTRL_E_FAIL },
                                                AdaptCmdServer.GetLastErrorGeneral(hRes));
            }
        }

        // [summary] Set Property on the Item identified by the URL.
        // [param name (s)=Url] URL of the Item which has to be modified.
        // [param name (s)=Property] Name for the Property [PROPETY].
        // [param name (str)=Arg] Arguments of the Command.
        public void Set(string Url, string Property, string Arg)
        {
            try
            {
                string refResult;
                Send("Set", Url, Property, Arg, out refResult);
            }
            catch (GeneralException ex)
            {
                ExceptionHelp.ReThrowException(this, "Set", ex);
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "Set", ex);
            }
        }
        
        // [summary] Set Property on the Item identified by the URL.
        // [param name (s)=Url] URL of the Item which has to be modified.
        // [param name (s)=Property] Name for the Property [PROPETY].
        // [param name (str)=Arg] Arguments of the Command.
        // [param name (out str)=refResult] Result of the Command.
        public void Set(string Url, string Property, string Arg, out string refResult)
        {
            refResult = null;
            try
            {
                Send("Set", Url, Property, Arg, out refResult);
            }
            catch (GeneralException ex)
            {
                ExceptionHelp.ReThrowException(this, "Set", ex);
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "Set", ex);
            }
        }

        // [summary] Get Property on the Item identified by the URL.
        // [param name (s)=Url] URL of the Item of interest.
        // [param name (s)=Property] Name for the Property [PROPETY].
        // [param name (s)=Arg] Arguments of the Command.
        // [param name (out s)=Result] Result of the Command.
        // [returns] The return code of the API call.
        public int Get(string Url, string Property, string Arg, out string refResult)
        {
            refResult = null;
            int hRes = -1;
            try
            {
                hRes = Send("Get", Url, Property, Arg, out refResult);
            }
            catch (GeneralException ex)
            {
                ExceptionHelp.ReThrowException(this, "Get", ex);
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "Get", ex);
            }
            return hRes;
        }

        /// <summary>
        /// Common path for Get and Set: a non-negative code is success, a negative code always ends
        /// in an exception, so callers only ever see codes of zero or more.
        /// </summary>
        private int Send(string Cmd, string Url, string Property, string Arg, out string refResult)
        {
            int hRes = 0;
            refResult = null;
            try
            {
                // Stays zero when the call returns no result text; then refResult stays an empty
                // string rather than null.
                IntPtr refPtr = new IntPtr(0);
                refResult = string.Empty;
                hRes = AdaptCmdServer.SendCmd(_clientId, Cmd, Url, Property, Arg, ref refPtr);
                if (hRes >= 0)
                {
                    if (refPtr != IntPtr.Zero)
                    {
                        // The returned string is owned by the native side, so it is copied first
                        // and then handed back through FreeString.
                        refResult = Marshal.PtrToStringUni(refPtr);
                        AdaptCmdServer.FreeString(refPtr);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "Send", ex);
            }
            if (hRes < 0)
            {
                string message = string.Format("{0} 'Url:{1} Prop:{2} Arg:{3}';",
                    AdaptCmdServer.GetLastError(_clientId, hRes), Url, Property, Arg);
                // These codes map to rejection-type errors and go through the mapped error path;
                // every other negative code becomes a plain GeneralException carrying the URL,
                // property and argument.
                if ((hRes == unchecked((int)ReturnCodeRobAPI.ROB_E_CONTROLLER_NOT_PRESENT)) ||
                    (hRes == unchecked((int)ReturnCodeRobAPI.ROB_E_NETSCAN_ID_REMOVED)) ||
                    (hRes == unchecked((int)ReturnCodeRobAPI.ROB_E_CONNECT)) ||
                    (hRes == unchecked((int)ReturnCodeRobAPI.ROB_E_NOTCONNECTED)) ||
                    (hRes == unchecked((int)ReturnCodeRobAPI.ROB_E_TIMEOUT)) ||
                    (hRes == unchecked((int)ReturnCodeRobAPI.SYS_CTRL_E_SYSFAIL_REJECT)) ||
                    (hRes == unchecked((int)ReturnCodeRobAPI.SYS_CTRL_E_REJECT)) ||
                    (hRes == unchecked((int)ReturnCodeRobAPI.SYS_CTRL_E_UAS_REJECT)) ||
                    (hRes == unchecked((int)ReturnCodeRobAPI.SYS_CTRL_E_MASTER_REJECT)) ||
                    (hRes == unchecked((int)ReturnCodeRobAPI.SYS_CTRL_E_RESOURCE_HELD)))
                {
                    ExceptionHelp.GenerateException(this, "Send", (ReturnCodeRobAPI)hRes, new ReturnCodeRobAPI[]{ReturnCodeRobAPI.SYS_CTRL_E_REJECT,
                                                                                                               ReturnCodeRobAPI.SYS_CTRL_E_UAS_REJECT,
                                                                                                               ReturnCodeRobAPI.SYS_CTRL_E_MASTER_REJECT,
                                                                                                               ReturnCodeRobAPI.SYS_CTRL_E_RESOURCE_HELD},
                                                    AdaptCmdServer.GetLastError(_clientId, hRes), string.Format("{0} {1} {2}", Url, Property, Arg));
                }
                else
                {
                    throw new GeneralException(hRes, "Send", GetType().ToString(), message);
                }
            }
            return hRes;
        }
        // [Summary] This routine sets the time-out value for a client.
        // [Parameter] timeout - The time-out value.
        public void SetTimeout(int timeout)
        {
            int hr = 0;
            try
            {
                hr = AdaptCmdServer.SetTimeout(_clientId, timeout);
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "SetTimeout", ex);
            }
            if (hr < 0)
                throw new GeneralException(hr, "SetTimeout", GetType().ToString(), "");
        }

        /// <summary>
        /// Only the call that brings the usage count to zero disconnects and disposes the base;
        /// earlier calls just decrement.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (IsDisposed == false)
                {
                    int refval = 1;
                    System.Threading.Monitor.Enter(_lockObj);
                    try
                    {
                        _noOfInstances--;
                        // A finalizer-driven call (disposing false) forces the count to zero so
                        // the connection is released even though other users never disposed.
                        if ((disposing == false) && (_noOfInstances > 0))
                            _noOfInstances = 0; //special case

                        // refval keeps the count read under the lock so the disconnect decision
                        // below does not race with CreateCmdServer.
                        if ((refval = _noOfInstances) <= 0)
                        {
                            _wr_cmdServer = null;
                            _noOfInstances = 0;
                        }
                    }
                    finally
                    {
                        System.Threading.Monitor.Exit(_lockObj);
                    }

                    try
                    {
                        if (refval <= 0)
                        {
                            if (_bConnected)
                            {
                                // Cleared before disconnecting so a repeated Dispose cannot
                                // disconnect twice.
                                _bConnected = false;
                                AdaptCmdServer.AdtDisconnect(_clientId);
                            }
                        }
                        // A negative value means Dispose was called more often than
                        // CreateCmdServer; it is only traced.
                        if (refval < 0)
                            NetTrace.Write("[Dcl.CmdServer] Too many Dispose()\n");
                    }
                    finally
                    {
                        if (refval <= 0)
                            base.Dispose(disposing);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "Dispose", ex);
            }
        }
    }
}
