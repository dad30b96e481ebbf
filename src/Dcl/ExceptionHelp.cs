namespace DRAVEVIO.Robotics.Dcl
{
	using System;
    using System.Threading;
	using System.IO;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;

    /// <summary>
    /// ExceptionHelp class for internal functionality.
    /// </summary>
    public class ExceptionHelp
{
    /// <summary>
    /// Defines how to convert HRes values to exceptions.
    /// </summary>
    public enum  ConversionRuleFromHRes2Exception
    {
        /// <summary>
        /// Refer to InternalException and BaseExceptions.General
        /// </summary>
        Unexpected2Internal,

        /// <summary>
        /// Refer to both internal exception and general exception
        /// </summary>
        Unexpected2General
    };

    /// <summary>
    /// Reasons for a message box shown to the user.
    /// </summary>
    private enum MessageBoxReason
    {
        TimeoutRestartQuestion,
        DisplayDebugInfoBeforeRestartQuestion,
        RestartReasonMessage
    };

    /// <summary>
    /// Display debug message (Exceptions and traces) when using on field, true to dislpay.
    /// </summary>    
    public const int DisplayUnhandledTrace = 0x1;
    /// <summary>
    /// Display debug message (Exceptions and traces) when using on field, true to dislpay.
    /// </summary>   
    public const int DisplayGeneralException = 0x2;
    /// <summary>
    /// Display debug message (Exceptions and traces) when using on field, true to dislpay.
    /// </summary>   
    public const int DisplayInternalException = 0x4;
    /// <summary>
    /// Display debug message (Exceptions and traces) when using on field, true to dislpay.
    /// </summary>   
    public const int DisplayConnectionException = 0x8;
    /// <summary>
    /// Display debug message (Exceptions and traces) when using on field, true to dislpay.
    /// </summary>   
    public const int DisplaySysfailRejectException = 0x10;
    /// <summary>
    /// Display debug message (Exceptions and traces) when using on field, true to dislpay.
    /// </summary>   
    public const int DisplayTimeoutException = 0x20;
    /// <summary>
    /// Display debug message (Exceptions and traces) when using on field, true to dislpay.
    /// </summary>   
    public const int DisplaySystemException = 0x40;

    ///<summary>
    /// Minimum memory difference needed to do collect on out-of-memory
    ///</summary>
    private const long _OUTOFMEM_MIN_COLLECT = 1000000;

    private static Thread _restartMessageThread;
    private static bool _terminate = false;
    private static AutoResetEvent _restartEvent = null;
    /// <summary>
    /// This default is what makes GenerateException map unexpected codes to the typed reject
    /// exceptions or GeneralException instead of InternalException.
    /// </summary>
    private static ConversionRuleFromHRes2Exception _conversionRule = ConversionRuleFromHRes2Exception.Unexpected2General;
    private static int _displayLevel = 0;
    private static object _lockDelegate = null;

    [DllImport("KetopAPI.dll", EntryPoint = "KtpReset")]
    private static extern byte AdtReset();

    [DllImport("KetopAPI.dll", EntryPoint = "KtpAPIInit")]
    private static extern byte AdtInit();
                
    /// <summary>
    /// Delegate method for exception messages.
    /// <param name="exception">
    /// A exception derived from DRAVEVIO.Dcl.BaseExceptions, if set restart is needed in many cases. Not set if messare is trace message.
    /// </param>
    /// <param name="message">
    /// Exception or a descriptive text intended to be shown up to the user.
    /// </param>
    /// <param name="title">
    /// Type of exception in the first case, otherwise a title text. 
    /// </param>
    /// <param name="requiresRestart">
    /// true if GUI need to be restarted, false if not, need restart in most cases when this method is used.
    /// </param>
    /// <param name="isExceptionCallstack">
    /// false is the message is a general message, true if the message is created at the place of an exception.
    /// </param>
    /// <returns>
    ///	nothing.
    /// </returns>
    /// </summary>
    public delegate void ExceptionMessageHandler(Exception exception, string message, string title, bool requiresRestart, bool isExceptionCallstack);

    /// <summary>
    /// Event to tell that an handled exception occured and what to do to try to handle the case.
    /// </summary>
    public static event ExceptionMessageHandler ExceptionMessage;

    /// <summary>
    /// When one of the base exception is thrown, this whow to transfer the messages to the user, normally by MessageBox ...
    /// <param name="exception">
    /// A exception derived from DRAVEVIO.Dcl.BaseExceptions, if set restart is needed in many cases. Not set if messare is trace message.
    /// </param>
    /// <param name="message">
    /// Exception or a descriptive text intended to be shown up to the user.
    /// </param>
    /// <param name="title">
    /// Type of exception in the first case, otherwise a title text. 
    /// </param>
    /// <param name="requiresRestart">
    /// true if GUI need to be restarted, false if not, need restart in most cases when this method is used.
    /// </param>
    /// <param name="isExceptionCallstack">
    /// false is the message is a general message, true if the message is created at the place of an exception.
    /// </param>
    /// </summary>
    private static void DelegateExceptionMessage(Exception exception, string message, string title, bool requiresRestart, bool isExceptionCallstack)
    {
        try
        {
            // If no handler is subscribed, the event field is null and this call throws
            // NullReferenceException. That exception, and any thrown by a handler, is only traced,
            // so callers never see an exception from here.
            ExceptionMessage(exception, message, title, requiresRestart, isExceptionCallstack);
        }
        catch (Exception e)
		{
			NetTrace.Write("Exception in Dcl.Base::DelegateExceptionMessage. {0}.\n", e.ToString());
		}
    }

	/// <summary>
	/// A helper class used internally to resend a generic exception.
	/// </summary>
	private class MessageBoxCallbackState
	{
        /// <summary>
        /// Holds the exception and the reason for a message box together as a single state object.
        /// </summary>
        public Exception _exception;
		public MessageBoxReason _reason;
		public MessageBoxCallbackState(Exception exception, MessageBoxReason reason)
		{
			_exception = exception;
			_reason = reason;
		}
	}

    /// <summary>
    /// Create a helper thread to be able to restart the application.
    /// </summary>
    static ExceptionHelp()
	{
        // This thread will wait for the automatic reset event
        // then sleep for the requested time. Restarting the application.
        _restartEvent = new AutoResetEvent(false);
        // A new Thread is a foreground thread by default, so this one keeps the process alive
        // while it waits. Call Terminate during shutdown so it can return.
        _restartMessageThread = new Thread(new ThreadStart(_restartMessageThreadHandler));
        _restartMessageThread.Start();
        _lockDelegate = new object();
    }

    /// <summary>
    /// Close down the restart message thread. 
    /// </summary>
    public static void Terminate()
    {
        // The flag must be set before the event. The woken thread reads _terminate right after
        // WaitOne, and with the order swapped it could see false and restart the panel during
        // shutdown.
        _terminate = true;
        if (_restartEvent != null)
        {
            _restartEvent.Set();
        }
    }

	/// <summary>
	/// Rule how to convert errors from HRes to exceptions ...
	/// </summary>
	public static ConversionRuleFromHRes2Exception ConversionRule
	{
		get { return _conversionRule; }
		set { _conversionRule = value; }
	}

    /// <summary>
    /// Display Level for exceptions and debug traces
    /// </summary>
    public static int DisplayLevel
    {
        // The value is read with bitwise AND against the Display constants. Bits outside 0x7F have
        // no effect here.
        get { return _displayLevel; } 
        set { _displayLevel = value; }
    }

    /// <summary>
    /// Returns string.Empty for a null or empty array. A single element is returned exactly as
    /// given, even null, which is why callers test the result for null. Two or more elements are
    /// joined with no separator, and null and empty entries are spelled out, for example {"a",
    /// null, ""} gives "anullstring.Empty".
    /// </summary>
    private static string MergeAdditionalInfoParams(params string[] additionalInfo)
    {
      try
      {
        if ((additionalInfo != null) && (additionalInfo.Length > 0))
        {
          if (additionalInfo.Length == 1)
          {
            return additionalInfo[0];
          }
          // Merge additional info
          else
          {
            System.Text.StringBuilder sbOtherInfo = new System.Text.StringBuilder();
            for(int i = 0; i < additionalInfo.Length; i++)
            {
              if (additionalInfo[i] == null)
              {
                sbOtherInfo.Append("null");
              }
              else if (additionalInfo[i] == string.Empty)
              {
                sbOtherInfo.Append("string.Empty");
              }
              else
              {
                sbOtherInfo.Append(additionalInfo[i]);
              }
            }
            return sbOtherInfo.ToString();
          }
        }
      }
	  catch (Exception e)
	  {
		NetTrace.Write("Exception in Dcl.Base::MergeAdditionalInfoParams. {0}\n", e.ToString());
		// Stands in for the merged text so that tracing never throws out of the helper.
		return "Additional Info Trace Failure";
	  }
      return string.Empty;
    }
	
    /// <summary>
    /// Generates exceptions and other internal functionality ...
    /// </summary>
    private static void GenerateExceptionBasedOnHResult(string objStr, string method, ReturnCodeRobAPI hRes, string info)
    {
      // Every path through this method throws. Codes not listed here become GeneralException,
      // carrying the numeric code.
      if(hRes == ReturnCodeRobAPI.SYS_CTRL_E_REJECT)
      {
        throw new RejectException((int)hRes, method, objStr, info);
      }      
      else if(hRes == ReturnCodeRobAPI.SYS_CTRL_E_MASTER_REJECT)
      {
        throw new MasterRejectException((int)hRes, method, objStr, info);
      }      
      else if(hRes == ReturnCodeRobAPI.SYS_CTRL_E_RESOURCE_HELD )
      {
        throw new ResourceHeldException((int)hRes, method, objStr, info);
      }      
      else if(hRes == ReturnCodeRobAPI.SYS_CTRL_E_MODE_REJECT)
      {
        throw new ModeRejectException((int)hRes, method, objStr, info);
      }
      else if(hRes == ReturnCodeRobAPI.SYS_CTRL_E_UAS_REJECT)
      {
        throw new UasRejectException((int)hRes, method, objStr, info);
      }
      else
      {          
        throw new GeneralException((int)hRes, method, objStr, info);   
      }
    }

    /// <summary>
    /// Generate a general H_RES Exception for specified type.
    /// </summary>
    /// <param name="objStr">Illegal module name.</param>
    /// <param name="method">Method call generating the exception.</param>
    /// <param name="hRes">Error number.</param>
    /// <param name="expectedErrors"> Array of expected errors.</param>
    /// <param name="lastErrorDesc">Last error message.</param> 
    /// <param name="additionalinfo">Additional tracing infomation.</param> 
    public static void GenerateException(string objStr, string method, ReturnCodeRobAPI hRes, ReturnCodeRobAPI[] expectedErrors, string lastErrorDesc, params string[] additionalinfo)
    {
      bool bFound = false;
      string strInfo;

      // ErrorInfo
      if (lastErrorDesc == null)
      {
        strInfo = string.Empty;
      }
      else
      {
        strInfo = lastErrorDesc;
      }
      // Additional Info
      if (additionalinfo != null)
      {
        // A null merge result adds nothing here, because concatenating null onto a string leaves
        // the string as it was.
        strInfo += ExceptionHelp.MergeAdditionalInfoParams(additionalinfo);
      }
      if (method == null)
      {
        method = "null";        
      }
            
      // Look if the error was in list of expected errors ...
      if (expectedErrors != null)
      {
        foreach(ReturnCodeRobAPI expHRes in expectedErrors)
        {
          if (hRes == expHRes)
          {
            bFound = true;
            break;
          }
        }
      }
      // Normal psc exceptions ...
      if (bFound)
      {  
        // Codes in the expected list are checked first. An expected code becomes a typed exception
        // even if it is also one of the connection, timeout or SysFail codes handled below.
        GenerateExceptionBasedOnHResult(objStr, method, hRes, strInfo);
      }
      // Controller restart special, occurs when the controller is no longer reachable
      else if(hRes == ReturnCodeRobAPI.ROB_E_CONTROLLER_NOT_PRESENT || 
              hRes == ReturnCodeRobAPI.ROB_E_NETSCAN_ID_REMOVED ||
              hRes == ReturnCodeRobAPI.ROB_E_CONNECT)
      {	
        // This branch throws nothing. The caller gets a normal return after a 1 s pause, with the
        // panel reset requested unless DclBase.WarmStart is set.
        System.Threading.Thread.Sleep(1000);   
        if (!DclBase.WarmStart)
        {
          NetTrace.Write("Restart request made from Dcl.Base due to {0}\n", hRes.ToString());
          AdtInit();
          AdtReset();
        }
      }
      // tcpip errors
      else if(hRes == ReturnCodeRobAPI.ROB_E_NOTCONNECTED)
      {	 
        throw new InternalException((int)hRes, method, objStr, strInfo, InternalException.ProblemReason.Connection);      
      }      
      else if(hRes == ReturnCodeRobAPI.ROB_E_TIMEOUT)
      {
        throw new InternalException((int)hRes, method, objStr, strInfo, InternalException.ProblemReason.Timeout);
      }
      // SysFail special
      else if(hRes == ReturnCodeRobAPI.SYS_CTRL_E_SYSFAIL_REJECT)
      {
        throw new SysfailRejectException((int)hRes, method, objStr, strInfo);  
      }

      // Generate exception from real error ...
      else if(_conversionRule == ExceptionHelp.ConversionRuleFromHRes2Exception.Unexpected2General)
      {
        GenerateExceptionBasedOnHResult(objStr, method, hRes, strInfo);
      }      
      else
      {
        // Unexpected hRes ...
        throw new InternalException((int)hRes, method, objStr, strInfo, InternalException.ProblemReason.UnexpectedHResult);      
      }
    }



    /// <summary>
    /// Generate a general H_RES Exception for specified type.
    /// </summary>
    /// <param name="obj">Object that generated the exception, name of the class with illegal function.</param>
    /// <param name="method">Method call generating the exception.</param>
    /// <param name="hRes">Error number.</param>
    /// <param name="expectedErrors"> Array of expected errors</param>
    /// <param name="lastErrorDesc">Last error message</param>
    /// <param name="additionalinfo">Additional info to understand what happend.</param> 
    public static void GenerateException(object obj, string method, ReturnCodeRobAPI hRes, ReturnCodeRobAPI[] expectedErrors, string lastErrorDesc, params string[] additionalinfo)
    {
        string str = string.Empty;
        try
        {
            // Check for null - if null leave as string.Empty
            if (obj == null)
            {
                str = "null";
            }
            else
            {
                // The full, namespace-qualified type name is used as the class part of the trace
                // text.
                str = obj.GetType().ToString();
            }
        }
        catch (Exception e)
        {
            NetTrace.Write("Exception in GenerateException: {0}\n", e.ToString());
        }
        
        GenerateException(str, method, hRes, expectedErrors, lastErrorDesc, additionalinfo);
    }

    /// <summary>
    /// Generate a general H_RES Exception for specified type.
    /// </summary>
    /// <param name="obj">Object that generated the exception, name of the class with illegal function.</param>
    /// <param name="method">Method call generating the exception.</param>
    /// <param name="hRes">Error number.</param>
    /// <param name="expectedErrors"> Array of expected errors</param>
    /// <param name="lastErrorDesc">Last error message</param>
    public static void GenerateException(object obj, string method, ReturnCodeRobAPI hRes, ReturnCodeRobAPI[] expectedErrors, string lastErrorDesc)
    {
        GenerateException(obj, method, hRes, expectedErrors, lastErrorDesc, null);
    }

    /// <summary>
    /// Generate a general H_RES Exception for specified type.
    /// </summary>
    /// <param name="objStr">String with object that generated the exception, string with name of the illegal class.</param>
    /// <param name="method">Method call generating the exception.</param>
    /// <param name="hRes">Error number.</param>
    /// <param name="expectedErrors"> Array of expected errors</param>
    /// <param name="lastErrorDesc">Last error message</param>    
    public static void GenerateException(string objStr, string method, ReturnCodeRobAPI hRes, ReturnCodeRobAPI[] expectedErrors, string lastErrorDesc)
    {
        GenerateException(objStr, method, hRes, expectedErrors, lastErrorDesc, null);
    }



		/// <summary>
		/// This helper method create a trace message based on input.
		/// </summary>
		/// <param name="title">Title for the message.</param>
		/// <param name="exception">Exception message that occured.</param>
		/// <param name="message">Method information.</param>
		/// <returns>String containing all information.</returns>
		private static string createTraceMessage(string title, Exception exception, string message)
		{
			string str;
			// TickCount counts milliseconds since system start in an int. It wraps to negative
			// values after about 24.9 days, so the number only serves to order trace entries.
			int nCurrent = Environment.TickCount;
			if (exception != null)
			{
				// Example of the output: "Title:\n<exception text>\n<-- info at M in C\nEND (at
				// 123456)\n". Without an exception, the "<--" line is left out and the message
				// takes its place.
				str = string.Format(
					"{0}:\n{1}\n<-- {2}\nEND (at {3})\n",
					title, exception.ToString(), message, nCurrent.ToString());
			}
			else
			{
				str = string.Format(
					"{0}:\n{1}\nEND (at {2})\n",
					title, message, nCurrent.ToString());
			}
			return str;
		}


    /// <summary>
    /// All actions to do when handling an exception 
    /// </summary>
    /// <param name="bTryFreeMemory">true if free memory shall be tried, false if not</param>
    /// <param name="exception">Out-of-memory exception itself</param>
    private static void HandleOutOfMemoryException(bool bTryFreeMemory, Exception exception)
    {
        bool bHandled = false;
        if (bTryFreeMemory)
        {
            // The first reading does not collect; the second forces a full collection. Example:
            // 5,000,000 before and 3,500,000 after gives a difference of 1,500,000, which is above
            // the 1,000,000 minimum, so the exception counts as handled. A difference of exactly
            // 1,000,000 does not count, because the test is strictly greater.
            long lTriggered = GC.GetTotalMemory(false);
            long lCollected = GC.GetTotalMemory(true);
            long lDiff = lTriggered - lCollected;
            if (lDiff > _OUTOFMEM_MIN_COLLECT)
            {
                // We have reclaimed enough memory - so no need to kill the application
                bHandled = true;
                NetTrace.Write(string.Format("Out Of Memory Exception Handled! Triggered: '{0}' , Collect: '{1}' , Difference='{2}'\n\n",
                    lTriggered.ToString(), lCollected.ToString(), lDiff.ToString()));
            }
            else
            {
                // Not enough memory still reclaimed ... 
                NetTrace.Write(string.Format("Out Of Memory Exception Free failed! Triggered: '{0}' , Collect: '{1}' , Difference='{2}'\n\n",
                    lTriggered.ToString(), lCollected.ToString(), lDiff.ToString()));
            }
        }
        // Exception NOT handled correctly or told to shortcut out-of-memory handling and look for is enough memory
        if (!bHandled)
        {
            if (_restartEvent != null)
            {
                // The helper thread is armed before the modal box below. If the box is never
                // dismissed, the panel is still restarted about 15 s later.
                _restartEvent.Set();
            }
            // Show exception alarm to user
            if (exception != null)
            {
                string str = createTraceMessage("Out of memory exception has occured", exception, string.Empty);
                // Just write this trace message, let nobody else show it for the user ...
                NetTrace.Write(str);
            }
                  
            NetTrace.Write("\n\n>>> Out of memory !!!!!!!!!!!!!\n\n");
            // MessageBox.Show blocks this thread until the user presses OK, so the direct restart
            // that follows waits for the user.
            MessageBox.Show("The FlexPendant is out of virtual memory.\n\nThe FlexPendant will RESTART IN A FEW SECONDS.\n\n", "Out of memory");
            AdtInit();
            AdtReset();
        }
    }

	
	
	
    /// <summary>
    /// Used by all writers and readers to transfer base exceptions defined to either
    /// internal or general exceptions.
    /// </summary>
    /// <param name="objStr">String with object that generated the exception, string with name of the illegal module.</param>
    /// <param name="method">Method call generating the exception.</param>
    /// <param name="exception">The original exception to be investigated.</param> 
    /// <param name="additionalinfo">Additional information to be sent along the exception.</param> 
    /// <param name="bHandleOutOfMemoryExc">is it possible to handle out-of-memory exception</param>
    private static void HandleException(string objStr, string method, Exception exception, bool bHandleOutOfMemoryExc, params string[] additionalinfo)
    {
      // The whole body is guarded, so handling an exception never throws back into the caller; any
      // failure is only traced.
      try
      {
          if (exception == null)
          {
              NetTrace.Write("HandleException with no original exception. Required ...\n");
          }
          else     
          {
            // Out-of-memory is dealt with before any string is built for the trace. If enough
            // memory is reclaimed, the method carries on and logs the exception like any other.
            if (bHandleOutOfMemoryExc)
            {
                if (exception is OutOfMemoryException)
                {
                    ExceptionHelp.HandleOutOfMemoryException(true, exception);
                }
            }

            string strExceptionStart;
            // Additional Info
            string strOtherInfo = ExceptionHelp.MergeAdditionalInfoParams(additionalinfo);
            if (strOtherInfo == null)
            {
                strOtherInfo = string.Empty;
            }
            if (method == null)
            {
                method = "null";
            }

			strExceptionStart = string.Format("{0} at {1} in {2}",
				strOtherInfo, method, objStr);
			strExceptionStart = createTraceMessage("A handled exception has occured", exception, strExceptionStart);
			// Just write this trace message, let nobody else show it for the user ...
            NetTrace.Write(strExceptionStart);

			InternalException iex = exception as InternalException;
			
            // Restart application
            if ((iex != null) && (iex.Reason == InternalException.ProblemReason.Connection))
            {
                // With the connection display bit set, the message is passed on with
                // requiresRestart set to true, but no restart is made here and execution continues
                // past the branch. Without the bit, the panel is reset directly and the method
                // returns early.
                if ((_displayLevel & DisplayConnectionException) > 0)
                {
                    ExceptionHelp.DelegateExceptionMessage(null, strExceptionStart, "ConnectionException", true, true);
                }                                
                else 
                {
                  System.Threading.Thread.Sleep(1000);
                  if (!DclBase.WarmStart)
                  {
                      NetTrace.Write("Restart request made from Dcl.Base due to {0}\n", iex.ToString());
                      AdtInit();
                      AdtReset();
                  }

                  return;
                }
            }

            // Restart application
            else if ((iex != null) && (iex.Reason == InternalException.ProblemReason.Timeout))
            {
                if ((_displayLevel & DisplayTimeoutException) > 0)             
                {
                    ExceptionHelp.DelegateExceptionMessage(null, strExceptionStart, "TimeoutException", false, true);
                }
                // The path is relative, so the empty marker file lands under the current working
                // directory. Close releases the handle at once. If the create fails, the outer
                // catch traces it and the restart request below is not sent.
                FileStream timeoutException = File.Create("tps/tafGUI.txt");
                timeoutException.Close();
                // A null message together with a non-null exception and requiresRestart set tells
                // the subscriber to restart, rather than to show a trace.
                ExceptionHelp.DelegateExceptionMessage(exception, null, null, true, false);
            }

            // Enter system failure state and request a restart of the application
            else if (!DclBase.SysFailStartMode && exception is SysfailRejectException)
            {
              if ((_displayLevel & DisplaySysfailRejectException) > 0)
              {
                  ExceptionHelp.DelegateExceptionMessage(null, strExceptionStart, "SysFailRejectException or exception in SysFail", false, true);
              }

              // The mode is set before the restart thread is signalled, so a second SysFail
              // exception arriving during the 15 s wait does not take this branch again.
              DclBase.SysFailStartMode = true;
              NetTrace.Write("\n\n>>> Restarting ... Entering system failure state !!\n\n");              
              if (_restartEvent != null)
              {
                  _restartEvent.Set();
              }
              ExceptionHelp.DelegateExceptionMessage(exception, null, null, true, false);
            }
          
            // Show possible debug information
            // Connection exception (TCPIP) is not included in handled IPC exceptions
            else if (exception is SysfailRejectException)
            {
                if ((_displayLevel & DisplaySysfailRejectException) > 0)             
                {
                  ExceptionHelp.DelegateExceptionMessage(null, strExceptionStart, "SysFailRejectException", false, true);
                }                
            }            
            else if (iex != null)
			{
                if ((_displayLevel & DisplayInternalException) > 0)             
                {
                    ExceptionHelp.DelegateExceptionMessage(null, strExceptionStart, "InternalException", false, true);
                }
			}
            else if (exception is GeneralException)
            {
				// Show exception alarm to user
                if ((_displayLevel & DisplayGeneralException) > 0)              
                {
                  ExceptionHelp.DelegateExceptionMessage(null, strExceptionStart, "GeneralException", false, true);
                }
            }
			else if (exception is SystemException)
			{
				// Show exception alarm to user
                if ((_displayLevel & DisplaySystemException) > 0)                
                {
                    ExceptionHelp.DelegateExceptionMessage(null, strExceptionStart, "SystemException", false, true);
                }
            }
          }
      }
      catch (Exception e)
      {
		NetTrace.Write("Exception in Dcl.Base::HandleException. {0}\n", e.ToString());
      }
    }

    /// <summary>
    /// Used by all writers and readers to transfer base exceptions defined to either
    /// internal or general exceptions.
    /// </summary>
    /// <param name="objStr">String with object that generated the exception, string with name of the illegal class.</param>
    /// <param name="method">Method call generating the exception.</param>
    /// <param name="exception">The original exception to be investigated.</param> 
    /// <param name="additionalinfo">Additional information to be sent along the exception.</param> 
    public static void HandleException(string objStr, string method, Exception exception, params string[] additionalinfo)
    {
        ExceptionHelp.HandleException(objStr, method, exception, true, additionalinfo);
    }

    /// <summary>
    /// Used by all writers and readers to transfer base exceptions defined to either
    /// internal or general exceptions.
    /// </summary>
    /// <param name="obj">Object that generated the exception, name of the class with illegal function.</param>
    /// <param name="method">Method call generating the exception.</param>
    /// <param name="exception">The original exception to be investigated.</param> 
    /// <param name="additionalinfo">Additional information to be sent along the exception.</param> 
    public static void HandleException(object obj, string method, Exception exception, params string[] additionalinfo)
    {
      if (exception == null)
      {
          NetTrace.Write("HandleException with no original exception. Required ...\n");
      }
      else     
      {
        string str = string.Empty;
        try
        {
          // Check for null - if null leave as string.Empty
          if (obj == null)
            str = "null";
          else
            str = obj.GetType().ToString();

          // Out-of-memory is handled here, and false is passed below so the same exception is not
          // collected and handled a second time.
          if (exception is OutOfMemoryException)
          {
              ExceptionHelp.HandleOutOfMemoryException(true, exception);
          }          
        }
        catch (Exception e)
        {
		  NetTrace.Write("Exception in HandleException: {0}\n", e.ToString());
        }

        ExceptionHelp.HandleException(str, method, exception, false, additionalinfo);
      }
    }

    /// <summary>
    /// Runs once for the life of the process. It blocks until _restartEvent is signalled, then
    /// either exits (after Terminate) or waits 15 s and restarts the panel. Because it waits only
    /// once, later Set calls have no listener and the restart happens at most once through this
    /// thread.
    /// </summary>
    private static void _restartMessageThreadHandler()
    {
      try
      {
          if (_restartEvent != null)
          {
              _restartEvent.WaitOne();
              if (!_terminate)
              {
                  System.Threading.Thread.Sleep(15000);
                  NetTrace.Write("Restart request made from Dcl.Base\n");
                  AdtInit();
                  AdtReset();
              }
          }
      }
      catch (Exception e)
      {
		NetTrace.Write("Exception in Dcl.Base::_restartMessageThreadHandler. {0}\n", e.ToString());
      }
    }
    



    /// <summary>
    /// Used by all writers and readers to transfer base exceptions defined to either
    /// internal or general exceptions.
    /// </summary>
    /// <param name="obj">Object that generated the exception, name of the class with illegal function.</param>
    /// <param name="method">Method call generating the exception.</param>
    /// <param name="exception">The original exception to be investigated.</param> 
    public static void HandleException(object obj, string method, Exception exception)
    {
      ExceptionHelp.HandleException(obj, method, exception, null);
    }
    
    /// <summary>
    /// Used by all writers and readers to transfer base exceptions defined to either
    /// internal or general exceptions.
    /// </summary>
    /// <param name="objStr">String with object that generated the exception, string with name of the illegal class.</param>
    /// <param name="method">Method call generating the exception.</param>
    /// <param name="exception">The original exception to be investigated.</param>    
    public static void HandleException(string objStr, string method, Exception exception)
    {
      ExceptionHelp.HandleException(objStr, method, exception, null);
    }


		/// <summary>
		/// Used to internal trace unxpected system exception.
		/// </summary>
		/// <param name="objStr">String with object that generated the exception, string with name of the illegal module.</param>
		/// <param name="method">Method call generating the exception.</param>
		/// <param name="exception">The original exception to be investigated.</param> 
		/// <param name="additionalinfo">Additional information to be sent along the exception.</param> 
		/// <param name="bHandleOutOfMemoryExc">is it possible to handle out-of-memory exception</param>
		private static void TraceUnhandledSystemExceptions(string objStr, string method, Exception exception, bool bHandleOutOfMemoryExc, params string[] additionalinfo)
		{
			if (bHandleOutOfMemoryExc)
			{
				if ((exception != null) && (exception is OutOfMemoryException))
				{
					ExceptionHelp.HandleOutOfMemoryException(true, exception);
				}
			}

			string strExceptionStart;
			// Additional Info
			string strOtherInfo = ExceptionHelp.MergeAdditionalInfoParams(additionalinfo);
			if (strOtherInfo == null)
				strOtherInfo = string.Empty;
			if (method == null)
				method = "null";

			strExceptionStart= string.Format("{0} at {1} in {2}",
				strOtherInfo, method, objStr);
			// Always written to the trace. The subscriber sees it only when the
			// DisplayUnhandledTrace bit is set.
			strExceptionStart = createTraceMessage("We have a hidden exception", exception, strExceptionStart);
			// Just write this trace message, let nobody else show it for the user ...
			NetTrace.Write(strExceptionStart);

			// Show possible debug information
			if ((_displayLevel & ExceptionHelp.DisplayUnhandledTrace) > 0)
			{
				ExceptionHelp.DelegateExceptionMessage(null, strExceptionStart, "Unhandled Trace", false, true);
			}
}

        /// <summary>
        /// Used to internal trace unxpected system exception.
        /// </summary>
        /// <param name="objStr">String with object that generated the exception, string with name of the illegal module.</param>
        /// <param name="method">Method call generating the exception.</param>
        /// <param name="exception">The original exception to be investigated.</param> 
        /// <param name="additionalinfo">Additional information to be sent along the exception.</param> 
    public static void TraceUnhandledSystemExceptions(string objStr, string method, Exception exception, params string[] additionalinfo)
    {
        ExceptionHelp.TraceUnhandledSystemExceptions(objStr, method, exception, true, additionalinfo);
      }
	
    /// <summary>
    /// Used to internal trace unxpected system exception.
    /// </summary>
    /// <param name="obj">Object that generated the exception, name of the class with illegal function.</param>
    /// <param name="method">Method call generating the exception.</param>
    /// <param name="exception">The original exception to be investigated.</param> 
    /// <param name="additionalinfo">Additional information to be sent along the exception.</param> 
    public static void TraceUnhandledSystemExceptions(object obj, string method, Exception exception, params string[] additionalinfo)
    {
	  // The out-of-memory check is done before the type name is read, and false is passed below so
	  // it happens only once.
	  if (exception != null)
	  {
		if (exception is OutOfMemoryException) 
		{
          ExceptionHelp.HandleOutOfMemoryException(true, exception);
		}

      }

      string str = string.Empty;
      try
      {
        // Check for null - if null leave as string.Empty
        if (obj == null)
          str = "null";
        else
          str = obj.GetType().ToString();
      }
      catch (Exception e)
      {
		NetTrace.Write("Exception in TraceUnhandledSystemExceptions: {0}\n", e.ToString());
      }

      ExceptionHelp.TraceUnhandledSystemExceptions(str, method, exception, false, additionalinfo);
    }

    /// <summary>
    /// Used to internal trace unxpected system exception.
    /// </summary>
    /// <param name="obj">Object that generated the exception, name of the class with illegal function.</param>
    /// <param name="method">Method call generating the exception.</param>
    /// <param name="exception">The original exception to be investigated.</param> 
    public static void TraceUnhandledSystemExceptions(object obj, string method, Exception exception)
    {
      ExceptionHelp.TraceUnhandledSystemExceptions(obj, method, exception, null);
    }

    /// <summary>
    /// Used to internal trace unxpected system exception.
    /// </summary>
    /// <param name="objStr">String with object that generated the exception, string wiith name of the illegal module.</param>
    /// <param name="method">Method call generating the exception.</param>
    /// <param name="exception">The original exception to be investigated.</param>  
    public static void TraceUnhandledSystemExceptions(string objStr, string method, Exception exception)
    {
      ExceptionHelp.TraceUnhandledSystemExceptions(objStr, method, exception, null);
    }

		/// <summary>
		/// Used to internal trace handled system exception.
		/// </summary>
		/// <param name="objStr">String with object that generated the exception, string with name of the illegal module.</param>
		/// <param name="method">Method call generating the exception.</param>
		/// <param name="exception">The original exception to be investigated.</param> 
		/// <param name="additionalinfo">Additional information to be sent along the exception.</param> 
		/// <param name="bHandleOutOfMemoryExc">is it possible to handle out-of-memory exception</param>
		private static void TraceHandledSystemExceptions(string objStr, string method, Exception exception, bool bHandleOutOfMemoryExc, params string[] additionalinfo)
		{
			if (bHandleOutOfMemoryExc)
			{
				if ((exception != null) && (exception is OutOfMemoryException))
				{
					ExceptionHelp.HandleOutOfMemoryException(true, exception);
				}
			}

			string strExceptionStart;
			// Additional Info
			string strOtherInfo = ExceptionHelp.MergeAdditionalInfoParams(additionalinfo);
			if (strOtherInfo == null)
				strOtherInfo = string.Empty;
			if (method == null)
				method = "null";

			strExceptionStart= string.Format("{0} at {1} in {2}",
				strOtherInfo, method, objStr);
			// Only traced. Nothing is passed to the subscriber, whatever the display level.
			strExceptionStart = createTraceMessage("Handled exception", exception, strExceptionStart);

			// Just write this trace message, let nobody else show it for the user ...
			NetTrace.Write(strExceptionStart);
		}
	
	/// <summary>
	/// Used to internal trace handled system exceptions.
	/// </summary>
	/// <param name="objStr">String with object that generated the exception, string with name of the illegal class.</param>
	/// <param name="method">Method call generating the exception.</param>
	/// <param name="exception">The original exception to be investigated.</param> 
	/// <param name="additionalinfo">Additional information to be sent along the exception.</param> 
	public static void TraceHandledSystemExceptions(string objStr, string method, Exception exception, params string[] additionalinfo)
	{
		ExceptionHelp.TraceHandledSystemExceptions(objStr, method, exception, true, additionalinfo);
	}
	
	/// <summary>
	/// Used to internal trace handled system exceptions.
	/// </summary>
	/// <param name="obj">Object that generated the exception, name of the class with illegal function.</param>
	/// <param name="method">Method call generating the exception.</param>
	/// <param name="exception">The original exception to be investigated.</param> 
	/// <param name="additionalinfo">Additional information to be sent along the exception.</param> 
    public static void TraceHandledSystemExceptions(object obj, string method, Exception exception, params string[] additionalinfo)
    {
	  // The out-of-memory check is done before the type name is read, and false is passed below so
	  // it happens only once.
	  if (exception != null)
	  {
		if (exception is OutOfMemoryException) 
		{
			ExceptionHelp.HandleOutOfMemoryException(true, exception);
		}

      }

      string str = string.Empty;
      try
      {
        // Check for null - if null leave as string.Empty
        if (obj == null)
          str = "null";
        else
          str = obj.GetType().ToString();

      }
      catch (Exception e)
      {
        NetTrace.Write("Exception in TraceHandledSystemExceptions: {0}\n", e.ToString());
      }

      ExceptionHelp.TraceHandledSystemExceptions(str, method, exception, false, additionalinfo);
    }

    /// <summary>
    /// Used to internal trace handled system exceptions.
    /// </summary>
    /// <param name="obj">Object that generated the exception, name of the class with illegal function.</param>
    /// <param name="method">Method call generating the exception.</param>
    /// <param name="exception">The original exception to be investigated.</param> 
    public static void TraceHandledSystemExceptions(object obj, string method, Exception exception)
    {
      ExceptionHelp.TraceHandledSystemExceptions(obj, method, exception, null);
    }

    /// <summary>
    /// Used to internal trace handled system exceptions.
    /// </summary>
    /// <param name="objStr">String with object that generated the exception, string with name of the illegal class.</param>
    /// <param name="method">Method call generating the exception.</param>
    /// <param name="exception">The original exception to be investigated.</param>   
    public static void TraceHandledSystemExceptions(string objStr, string method, Exception exception)
    {
      ExceptionHelp.TraceHandledSystemExceptions(objStr, method, exception, null);
    }
	
		/// <summary>
		/// Generate a general exception for specified type from a base exceptions ...
		/// <param name="objStr">String with object that generated the exception, string with name of the illegal class.</param>
		/// <param name="method">Method call generating the exception.</param>
		/// <param name="exception">The original exception to be investigated.</param>  
		/// <param name="additionalinfo">Additional information to be sent along the exception.</param> 
		/// </summary>
		public static void GenerateException(string objStr, string method, Exception exception, params string[] additionalinfo)
		{
		  if (exception == null)
		  {
			throw new ArgumentException("GenerateException with no original exception. Required ...\n");
		  }
		  
		  // OutOfMemoryException is rethrown as the same object, never wrapped, so no new
		  // exception has to be allocated while memory is short.
		  if (exception is OutOfMemoryException)
			throw exception;
		  
		  // Additional Info
		  string strOtherInfo = ExceptionHelp.MergeAdditionalInfoParams(additionalinfo);
		  if (strOtherInfo == null)
		  {
			strOtherInfo = string.Empty;
		  }
		  if (method == null)
		  {
			method = "null";
		  }
		  string strExceptionStart = string.Format("{0} at {1} in {2}",
			strOtherInfo, method, objStr);
		  // InternalException and SysfailRejectException keep their type. GeneralException keeps
		  // its type only under Unexpected2General. Any other BaseException is wrapped into an
		  // InternalException with reason Unspecified, and non-BaseException types go through
		  // ReThrowException's mapping.
		  if ((exception is InternalException) ||	(exception is SysfailRejectException) ||
			(_conversionRule == ExceptionHelp.ConversionRuleFromHRes2Exception.Unexpected2General && exception is GeneralException))
		  {
			ExceptionHelp.ReThrowException(objStr, method, exception, strOtherInfo);
		  }
		  else if (exception is BaseException)
		  {
			// Convert a base exception gnerated from another part of the code ...
			throw new InternalException(exception, method, objStr, strOtherInfo, 
			  InternalException.ProblemReason.Unspecified);
		  }
		  else 
		  {
			ExceptionHelp.ReThrowException(objStr, method, exception, strOtherInfo);
		  }		    		  
		}

		/// <summary>
		/// Generate a general exception for specified type from a base exceptions ...
		/// <param name="obj">Object that generated the exception, name of the class with illegal function.</param>
		/// <param name="method">Method call generating the exception.</param>
		/// <param name="exception">The original exception to be investigated.</param> 
		/// <param name="additionalinfo">Additional information to be sent along the exception.</param> 
		/// </summary>
		public static void GenerateException(object obj, string method, Exception exception, params string[] additionalinfo)
		{
	  if (exception == null)
	  {
		throw new ArgumentException("GenerateException with no original exception. Required ...\n");
	  }
	  
	  if (exception is OutOfMemoryException)
			throw exception;

	  string str = string.Empty;
	  try
	  {
		// Check for null - if null leave as string.Empty
		if (obj == null)
		  str = "null";
		else
		  str = obj.GetType().ToString();
	  }
	  catch (Exception e)
	  {
		NetTrace.Write("Exception in GenerateException: {0}\n", e.ToString());
	  }

	  ExceptionHelp.GenerateException(str, method, exception, additionalinfo);
		}

		/// <summary>
		/// Generate a general exception for specified type from a base exceptions ...
		/// <param name="obj">Object that generated the exception, name of the class with illegal function.</param>
		/// <param name="method">Method call generating the exception.</param>
		/// <param name="exception">The original exception to be investigated.</param>   
		/// </summary>
		public static void GenerateException(object obj, string method, Exception exception)
		{
		  ExceptionHelp.GenerateException(obj, method, exception, null);
		}

		/// <summary>
		/// Generate a general exception for specified type from a base exceptions ...
		/// <param name="objStr">String with object that generated the exception, string with name of the illegal class.</param>
		/// <param name="method">Method call generating the exception.</param>
		/// <param name="exception">The original exception to be investigated.</param>  
		/// </summary>
		public static void GenerateException(string objStr, string method, Exception exception)
		{
		  ExceptionHelp.GenerateException(objStr, method, exception, null);
		}

    /// <summary>
    /// Generate a general exception for specified type.
    /// </summary>
    /// <param name="objStr">String with object that generated the exception, string with name of the illegal module.</param>
    /// <param name="method">Method call generating the exception.</param>
    /// <param name="lastErrorDesc">An error description as a string.</param>
    /// <param name="additionalinfo">Additional information to be sent along the exception.</param> 
    public static void GenerateException(string objStr, string method, string lastErrorDesc, params string[] additionalinfo)
    {
      // Additional Info
      string strOtherInfo = ExceptionHelp.MergeAdditionalInfoParams(additionalinfo);
      if (strOtherInfo == null)
      {
        strOtherInfo = string.Empty;
      }
      if (method == null)
      {
        method = "null";
      }
      if (lastErrorDesc == null)
      {
        lastErrorDesc = string.Empty;
      }

      // Always throws. A null description becomes an empty string rather than being passed on as
      // null.
      throw new InternalException(lastErrorDesc, method, objStr, strOtherInfo,
        InternalException.ProblemReason.Unspecified);      
    }
	
    /// <summary>
    /// Generate a general exception for specified type.
    /// </summary>
    /// <param name="obj">Object that generated the exception, name of the class with illegal function.</param>
    /// <param name="method">Method call generating the exception.</param>
    /// <param name="lastErrorDesc">An error description as a string.</param>
    /// <param name="additionalinfo">Additional information to be sent along the exception.</param> 
    public static void GenerateException(object obj, string method, string lastErrorDesc, params string[] additionalinfo)
    {
      string str = string.Empty;
      try
      {
        // Check for null - if null leave as string.Empty
        if (obj == null)
          str = "null";
        else
          str = obj.GetType().ToString();
      }
      catch (Exception e)
      {
		NetTrace.Write("Exception in GenerateException: {0}\n", e.ToString());
      }

      ExceptionHelp.GenerateException(str, method, lastErrorDesc, additionalinfo);
    }
    
    /// <summary>
    /// Generate a general exception for specified type.
    /// </summary>
    /// <param name="obj">Object that generated the exception, name of the class with illegal function.</param>
    /// <param name="method">Method call generating the exception.</param>
    /// <param name="lastErrorDesc">An error description as a string.</param>
    public static void GenerateException(object obj, string method, string lastErrorDesc)
    {
      ExceptionHelp.GenerateException(obj, method, lastErrorDesc, null);
		}

		/// <summary>
		/// Generate a general exception for specified type.
		/// </summary>
		/// <param name="objStr">String with object that generated the exception, string with name of the illegal class.</param>
		/// <param name="method">Method call generating the exception.</param>
		/// <param name="lastErrorDesc">An error description as a string.</param>
		public static void GenerateException(string objStr, string method, string lastErrorDesc)
		{
			ExceptionHelp.GenerateException(objStr, method, lastErrorDesc, null);
		}

		/// <summary>
		/// Generate a Base Exception as Internal Exception.
		/// <param name="objStr">String with object that generated the exception, string with name of the illegal module.</param>
		/// <param name="method">Method call generating the exception.</param>
		/// <param name="exception">The original exception to be converted into a internal exception.</param>		
		/// <param name="additionalinfo">Additional information to be sent along the exception.</param> 		
		/// </summary>
		public static void ReThrowException(string objStr, string method, Exception exception, params string[] additionalinfo)
		{
			// Workaround not do't reinthrow OutOfMemoryException (not possible to throw another one)
			if (exception == null)
			{
				throw new ArgumentException("ReThrowException with no original exception. Required ...\n");
			}
              
			if (exception is OutOfMemoryException)
				throw exception;

			// Additional Info
			string strOtherInfo = ExceptionHelp.MergeAdditionalInfoParams(additionalinfo);
			if (strOtherInfo == null)
			{
				strOtherInfo = string.Empty;
			}
			if (method == null)
			{
				method = "null";
			}
			
			// A BaseException is rethrown as the same object, with its ExtendedErrorInformation
			// replaced by the text "info at method in class".
			if (exception is BaseException)
			{
				BaseException bex = (BaseException)exception;
				// Set as extended error information
				string strExtendedErrorInformation = string.Format("{0} at {1} in {2}", 
							strOtherInfo, method, objStr);
				bex.ExtendedErrorInformation = strExtendedErrorInformation;
				throw bex;
			}
			else
			{
				// Rethrowing inheritated is not supported that much ...
				// Now using direct informationtransfer ...
				string strExInfoConverted = String.Format("{0}\n<-- {1} at {2} in {3}",
					exception.Message, strOtherInfo, method, objStr);
			  
				// Try to convert it into known exceptions ...
				if (exception is ArgumentNullException)
				{
					// This constructor takes the parameter name first, so "See Message" becomes
					// ParamName and the combined text becomes the message.
					throw new ArgumentNullException("See Message", strExInfoConverted);
				}
				else if (exception is ArgumentOutOfRangeException)
				{
					throw new ArgumentOutOfRangeException("See Message", strExInfoConverted);
				}
				else if (exception is ArgumentException)
				{
					throw new ArgumentException(strExInfoConverted);
				}				
				else if (exception is ObjectDisposedException)
				{
					throw new ObjectDisposedException("See Message", strExInfoConverted);
				}				
				else if (exception is InvalidOperationException)
				{
					throw new InvalidOperationException(strExInfoConverted);
				}
				else if (exception is PlatformNotSupportedException)
				{
					throw new PlatformNotSupportedException(strExInfoConverted);
				}
				else if (exception is NotSupportedException)
				{
					throw new NotSupportedException(strExInfoConverted);
				}
				else if (exception is UnauthorizedAccessException)
				{
					throw new UnauthorizedAccessException(strExInfoConverted);
				}
				else if (exception is System.Threading.ThreadStateException)
				{
					throw new System.Threading.ThreadStateException(strExInfoConverted);
				}				
				else if (exception is DivideByZeroException)
				{
					throw new DivideByZeroException(strExInfoConverted);
				}
				else if (exception is System.NotFiniteNumberException)
				{
					throw new System.NotFiniteNumberException(strExInfoConverted);
				}
				else if (exception is OverflowException)
				{
					throw new OverflowException(strExInfoConverted);
				}				
				else if (exception is ArithmeticException)
				{
					throw new ArithmeticException(strExInfoConverted);
				}
				else
				{
					// Convert it into a base exception ...
					throw new InternalException(exception, method, objStr, strOtherInfo, 
						InternalException.ProblemReason.Unspecified);
				}				
			}		  
		}
		
		/// <summary>
		/// Generate a Base Exception as Internal Exception. 
		/// </summary>
		/// <param name="obj">Object that generated the exception, name of the class with illegal function.</param>
		/// <param name="method">Method call generating the exception.</param>
		/// <param name="exception">The original exception to be converted into a internal exception.</param>		
		/// <param name="additionalinfo">Additional information to be sent along the exception.</param> 
		public static void ReThrowException(object obj, string method, Exception exception, params string[] additionalinfo)
		{                     
		  if (exception == null)
		  {
			throw new ArgumentException("ReThrowException with no original exception. Required ...\n");
		  }

		  if (exception is OutOfMemoryException)
			throw exception;


		  string str = string.Empty;
		  try
		  {
			// Check for null - if null leave as string.Empty
			if (obj == null)
			  str = "null";
			else
			  str = obj.GetType().ToString();
		  }
		  catch (Exception e)
		  {
			NetTrace.Write("Exception in ReThrowException: {0}\n", e.ToString());
		  }

		  ExceptionHelp.ReThrowException(str, method, exception, additionalinfo);
		}

		/// <summary>
		/// Generate a Base Exception as Internal Exception.
		/// </summary>
		/// <param name="obj">Object that generated the exception, name of the class with illegal function.</param>
		/// <param name="method">Method call generating the exception.</param>
		/// <param name="exception">The original exception to be converted into a internal exception.</param>		
		public static void ReThrowException(object obj, string method, Exception exception)
		{   
		  ExceptionHelp.ReThrowException(obj, method, exception, null);                
		}

		/// <summary>
		/// Generate a Base Exception as Internal Exception.
		/// </summary>
		/// <param name="objStr">String with object that generated the exception, string with name of the illegal class.</param>
		/// <param name="method">Method call generating the exception.</param>
		/// <param name="exception">The original exception to be converted into a internal exception.</param>
		public static void ReThrowException(string objStr, string method, Exception exception)
		{   
		  ExceptionHelp.ReThrowException(objStr, method, exception, null);                
		}


        /// <summary>
        /// Used by all writers and readers to transfer base exceptions defined to either
        /// internal or general exceptions usefull for TAF generation.
        /// </summary>
        /// <param name="objStr">String with object that generated the exception, string with name of the illegal class.</param>
        /// <param name="method">Method call generating the exception.</param>
        /// <param name="exception">The original exception to be investigated.</param> 
        public static void TafException(string objStr, string method, Exception exception)
        {
            try
            {
                if (exception == null)
                {
                    NetTrace.Write("TafException with no original exception. Required ...\n");
                }
                else
                {
                    if (exception is OutOfMemoryException)
                    {
                        // Passing false skips the collection attempt, so a fatal out-of-memory
                        // always leads to a restart.
                        ExceptionHelp.HandleOutOfMemoryException(false, exception);
                    }


                    // Additional information
                    if (method == null)
                    {
                        method = "null";
                    }
                    // No additional info is taken here, so the location text is just "at method in
                    // class".
                    string strExceptionStart = string.Format("at {0} in {1}", method, objStr);
                    strExceptionStart = createTraceMessage("A fatal exception has occured", exception, strExceptionStart);
                    // Just write this trace message, let nobody else show it for the user ...
                    NetTrace.Write(strExceptionStart);

                    InternalException iex = exception as InternalException;

                    // Restart application
                    if ((iex != null) && (iex.Reason == InternalException.ProblemReason.Timeout))
                    {
                        // Show exception alarm to user
                        if ((_displayLevel & ExceptionHelp.DisplayTimeoutException) > 0)
                        {
                            MessageBox.Show(strExceptionStart, "TimeoutException");
                        }
                        string str = "The FlexPendant failed to communicate with the Robot Controller.\n" +
                            "Press OK to restart the FlexPendant.\n\n" +
                            "If the problem remains, please try to warm start the Robot Controller by turning the main switch off and on.\n" +
                            "If the problem still remains, please contact your DRAVEVIO contact person.\n\n";
                        MessageBox.Show(str, "Communication Timeout");

                        NetTrace.Write("\n\n>>> Restarting ... Timeout exception !!\n\n");
                        AdtInit();
                        AdtReset();
                    }

                    // Enter system failure state and restart the application
                    else if (!DclBase.SysFailStartMode)
                    {
                        // DclBase.SysFailState alone is enough to enter this branch, even when the
                        // exception is not a SysfailRejectException.
                        if (exception is SysfailRejectException || DclBase.SysFailState)
                        {
                            // Show exception alarm to user
                            if ((_displayLevel & ExceptionHelp.DisplaySysfailRejectException) > 0)
                            {
                                MessageBox.Show(strExceptionStart, "SysfailRejectException");
                            }

                            DclBase.SysFailStartMode = true;					            
                            NetTrace.Write("\n\n>>> Restarting ... Entering system failure state !!\n\n");
                            // The thread is signalled before the modal box, so the restart still
                            // happens about 15 s later if the box stays open. Pressing OK sooner
                            // resets the panel directly.
                            if (_restartEvent != null) 
                            {
                                _restartEvent.Set();
                            }
                            string str = "The Robot Controller has entered System Failure state.\n\nThe FlexPendant will RESTART IN A FEW SECONDS.\n\n";
                            MessageBox.Show(str, "System Failure");
                            AdtInit();
                            AdtReset();	
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // TafException never throws to its caller; failures, including those in the
                // message boxes, are only traced.
                NetTrace.Write("Exception in Dcl.Base::TafException. {0}\n", e.ToString());
            }
        }
}

    /// <summary>
    /// Extension forms of ExceptionHelp.HandleException and GenerateException for the calling object.
    /// </summary>
    public static class ExceptionHelpExtensions
    {
        public static void HandleException(this object obj, string method, Exception exception)
        {
            ExceptionHelp.HandleException(obj, method, exception);
        }

        public static void GenerateException(this object obj, string method, Exception exception)
        {
            ExceptionHelp.GenerateException(obj, method, exception);
        }
    }
}
