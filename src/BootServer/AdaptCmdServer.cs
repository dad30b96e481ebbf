using System;
using System.Runtime.InteropServices;

namespace DRAVEVIO.Robotics.BootServer
{
	/// <summary>
	/// Access adaptboot command layer.
	/// </summary>
	internal abstract class AdaptCmdServer
	{
		private AdaptCmdServer()
		{
		}


		#region class variables
		[DllImport("AdaptBoot.dll", EntryPoint="AdaptCmdConnect", CharSet=CharSet.Unicode)]
		internal static extern int AdtConnect(string url, uint clientID, ref int client);
		[DllImport("AdaptBoot.dll", EntryPoint="AdaptCmdDisconnect")]
		internal static extern void AdtDisconnect(int client);
		[DllImport("AdaptBoot.dll", EntryPoint="Send", CharSet=CharSet.Unicode)]
		internal static extern int SendCmd(int client, string Cmd, string Url, string Prop, string Arg, ref IntPtr result);
		[DllImport("AdaptBoot.dll",CallingConvention=CallingConvention.Winapi)]
		internal static extern int FreeString(IntPtr bstr);
		[DllImport("AdaptBoot.dll", EntryPoint="AdaptCmdGetLastErrorInfo")]
		internal static extern int GetLastErrorInfo(int client, ref System.IntPtr refName);
		[DllImport("AdaptBoot.dll", EntryPoint="AdaptCmdGetLastErrorInfoGeneral")]
		internal static extern int GetLastErrorInfoGeneral(ref System.IntPtr refName);
		[DllImport("AdaptBoot.dll", EntryPoint="AdaptCmdSetTimeout")]
		internal static extern int SetTimeout(int client, int timeout);
		#endregion

		#region member functions
	
		/// <summary>
		/// Retrieves the last RAPI error for a specific client. 
		/// </summary>
		/// <param name="client">The specified client to get the error for</param>
		/// <param name="hRes">The Rapi error code</param>
		/// <returns>The last RAPI error for a specific client in clear text format</returns>
		internal static string GetLastError(int client, int hRes)
		{				
			// This fallback is what callers get when the native lookup fails, e.g. "RobAPI return
			// code: -1".
			string returnValue = string.Format("RobAPI return code: {0}",hRes.ToString());

			try
			{
				IntPtr pBstr = new System.IntPtr();

				// A negative return means failure, and in that case the pointer is neither read
				// nor freed.
				if(GetLastErrorInfo(client, ref pBstr)>=0)
				{
					returnValue=Marshal.PtrToStringUni(pBstr);
					// The text is copied into a managed string before its buffer is freed.
					FreeString(pBstr);
				}
			}
			catch(Exception)
			{
			}

			return returnValue;
		}


		/// <summary>
		/// Retrieves the last global RAPI error. 
		/// </summary>		
		/// <param name="hRes">The Rapi error code</param>
		/// <returns>The last RAPI error in clear text format</returns>
		internal static string GetLastErrorGeneral(int hRes)
		{				
			// Same fallback text as GetLastError, but this queries the global error instead of one
			// client's.
			string returnValue = string.Format("RobAPI return code: {0}",hRes.ToString());
		
			try
			{
				IntPtr pBstr = new System.IntPtr();

				if(GetLastErrorInfoGeneral(ref pBstr)>=0)
				{
					returnValue=Marshal.PtrToStringUni(pBstr);
					// The string is released only after it has been copied into a managed string.
					FreeString(pBstr);
				}
			}
			catch(Exception)
			{
			}

			return returnValue;
		}
		#endregion
	}
}
