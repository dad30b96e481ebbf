using System;
using System.Collections;

// This C# file contains all classes in the Fieldpoint Log (or FPLog) object data model

namespace DRAVEVIO.Robotics.Dcl
{
	/// <summary>
	/// Base Argument class for the FPLog events
	/// </summary>
	public class FPLogEventArgs : EventArgs
	{
		public FPLogEventArgs() {}
	}

	/// <summary>
	/// Structure of the FPLog item
	/// </summary>
	public class FPLogMsg
	{
		public string TitleResource;  // not localized
		public string Title;		  // localized

		public string DescriptionInfoResource; // not localized
		public string DescriptionInfo;		   // localized

		public string ExtendedInfo;
		public string ExtendedInfoResource;  // not localized
		
		public FPLogMsg() {}
	}

	/// <summary>
	/// FPLog holds the shared list of log messages and notifies registered
	/// handlers when the list changes.
	/// </summary>
	public abstract class FPLog
	{
		/// <summary>
		/// Handlers are kept per owner object. The log's SyncRoot guards both the message list and
		/// the handler set, and the set is created on first use.
		/// </summary>
		static public void AddChangeEventEventHandler(Object ownerObject, EventHandler evtHandler)
		{
            lock (_logArray.SyncRoot)
            {
                if (_changeHandler == null)
                    _changeHandler = new StaticDelegate<EventHandler>();
                _changeHandler.Add(ownerObject, evtHandler);
            }

		}

		static public void RemoveChangeEventEventHandler(Object ownerObject, EventHandler evtHandler)
		{
            lock (_logArray.SyncRoot)
            {
                if (_changeHandler != null)
                    _changeHandler.Remove(ownerObject, evtHandler);
            }

		}

		static public void Add(FPLogMsg msg)
		{
            lock (_logArray.SyncRoot)
            {
                _logArray.Add(msg);
            }
            // Listeners are notified after the lock is released, so handlers never run while
            // holding it.
            OnChange();
		}

        static private void OnChange()
		{
			Delegate[] delegates = null;

            lock (_logArray.SyncRoot)
            {
                if (_changeHandler != null)
                    delegates = _changeHandler.GetInvocationList();
            }

			if (delegates != null)
				for (int i=0; i<delegates.Length; i++)
				{
					EventHandler eh = (EventHandler) delegates[i];
					try 
					{
                        // The sender is null and the arguments carry no data. Listeners must
                        // re-read the log through Count and Get.
                        eh(null, new FPLogEventArgs());
					} 
					catch (Exception e) 
					{
                        // A failing handler is logged and the remaining handlers are still called.
                        ExceptionHelp.HandleException("Dcl.Base/Base.cs", "Add", e);
					}
				}
		}

		static public int Count
		{
			get
			{
			    lock (_logArray.SyncRoot)
				    return _logArray.Count;
			}
		}

		/// <summary>
		/// Count and Get take the lock separately, so the list can change between the two calls. An
		/// index out of range throws.
		/// </summary>
		static public FPLogMsg Get(int index)
		{
            lock (_logArray.SyncRoot)
            {
                return (FPLogMsg)_logArray[index];
            }
		}

		static public void Clear()
		{
            lock (_logArray.SyncRoot)
            {
                _logArray.Clear();
            }
            // Listeners are notified even when the log was already empty.
            OnChange();
		}

        // Data
        static private ArrayList _logArray = new ArrayList(5);
        static private StaticDelegate<EventHandler> _changeHandler = null;
    }

}
