/*
 * Declares the native entry points of AdaptBoot.dll for connecting to a controller, logging users
 * on and off, registering clients, and reading error text and system ids. Two helpers turn a
 * failing return code into a readable message. The helpers treat a native return of zero or above
 * as success. Strings the native side hands back through an IntPtr are copied into managed text
 * and then released with FreeString.
 */
namespace DRAVEVIO.Robotics.BootServer
{
    using System;
    using System.Runtime.InteropServices;
    using DRAVEVIO.Robotics.Dcl;

    internal abstract class AdaptController
    {
        /// <summary>
        /// Connect reports the client handle, net id, controller type and boot level back through
        /// its ref arguments, so callers must pass variables that can receive them.
        /// </summary>
        [DllImport("AdaptBoot.dll",
        EntryPoint = "AdaptControllerConnect",
        CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        internal static extern int Connect(string url,
                                           ref int client,
                                           ref UInt32 netId,
                                           ref ControllerType type,
                                           ref BootLevel level);

        [DllImport("AdaptBoot.dll",
        EntryPoint = "AdaptControllerDisconnect")]
        internal static extern void Disconnect(int client);

        [DllImport("AdaptBoot.dll",
        EntryPoint = "FreeString")]
        internal static extern void FreeString(IntPtr str);

        [DllImport("AdaptBoot.dll",
        EntryPoint = "FreeObject")]
        internal static extern void FreeObject(IntPtr refObj);

        [DllImport("AdaptBoot.dll",
        EntryPoint = "Logon",
        CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        internal static extern int LogonUser(int client, string user);

        [DllImport("AdaptBoot.dll",
        EntryPoint = "Logoff")]
        internal static extern int LogOffUser(int client);

        [DllImport("AdaptBoot.dll",
        EntryPoint = "RegisterClient",
        CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        internal static extern int RegisterClient(int client, string pUser, string pPassword, ref UInt32 pCid);

        [DllImport("AdaptBoot.dll",
        EntryPoint = "AdaptControllerGetLastErrorInfo")]
        internal static extern int GetLastErrorInfo(int client, ref IntPtr refName);

        [DllImport("AdaptBoot.dll",
        EntryPoint = "AdaptControllerGetLastErrorInfoGeneral")]
        internal static extern int GetLastErrorInfoGeneral(ref IntPtr refName);

        [DllImport("AdaptBoot.dll",
        EntryPoint = "RobAPI_IsUpAndRunning",
        CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        internal static extern void RobAPI_IsUpAndRunning(string url, UInt32 ccid);

        [DllImport("AdaptBoot.dll",
        EntryPoint = "GetSystemId")]
        internal static extern int GetSystemId(int client, ref IntPtr refId);


        /// <summary>
        /// Starts from a fallback text (for example, hRes -5 gives "RobAPI return code: -5") and
        /// replaces it only when GetLastErrorInfo succeeds. The native string is copied before
        /// FreeString releases it, and any exception during the lookup is swallowed so the fallback
        /// is returned.
        /// </summary>
        internal static string GetLastError(int client, int hRes)
        {
            string message = string.Format("RobAPI return code: {0}", hRes.ToString());
            try
            {
                IntPtr refName = new IntPtr(0);
                if (GetLastErrorInfo(client, ref refName) >= 0)
                {
                    message = Marshal.PtrToStringUni(refName);
                    FreeString(refName);
                }
            }
            catch (Exception) { }
            return message;
        }

        /// <summary>
        /// Works like GetLastError but asks for the general error text, so it needs no client
        /// handle.
        /// </summary>
        internal static string GetLastErrorGeneral(int hRes)
        {
            string message = string.Format("RobAPI return code: {0}", hRes.ToString());
            try
            {
                IntPtr refName = new IntPtr(0);
                if (GetLastErrorInfoGeneral(ref refName) >= 0)
                {
                    message = Marshal.PtrToStringUni(refName);
                    FreeString(refName);
                }
            }
            catch (Exception) { }
            return message;
        }

        /// <summary>
        /// Nothing to set up here, because every member of the class is static.
        /// </summary>
        protected AdaptController()
        {
        }
    }
}
