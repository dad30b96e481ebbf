/*
 * Connects to a robot controller's file system and serves file and directory operations, sending
 * controller paths to the native AdaptFileSystem calls and paths that begin with "/USB" to
 * System.IO on the local machine. The constructor connects, keeps the client handle that the
 * instance's native calls reuse, and seeds a current directory from the controller's HOME path and
 * a local transfer directory; Dispose disconnects once. Listing, lookup and relative-path members
 * build their paths from the mutable current directory, and several of them repoint it for a
 * moment and restore it in a finally block. Native searches return unmanaged arrays that are
 * walked with a byte stride and then freed. Negative return codes go to ExceptionHelp together
 * with the controller's last error text, and resolved HOME, INTERNAL, SYSTEM and RELEASE paths are
 * cached in static fields shared by all instances.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Xml.Serialization;
using System.Text;
using DRAVEVIO.Robotics.Dcl;

namespace DRAVEVIO.Robotics.BootServer
{
    /// <summary>
    /// The FileSystem class supply funktions for handling files in the file system.
    /// </summary>
    public class FileSystem : DclBase, IDisposable
    {
        /// <summary>
        /// Client handle that AdtConnect fills in. It stays -1 if the connection fails, and the
        /// instance's native calls and GetLastError lookups pass it.
        /// </summary>
        private int _clientId = -1;
        /// <summary>
        /// Set only after a successful connect and cleared by Dispose before AdtDisconnect, so the
        /// disconnect is attempted at most once per instance.
        /// </summary>
        private bool _bConnected;
        /// <summary>
        /// Base path for relative listings, lookups and GetFile. It is created only on a successful
        /// connect, so those members need a connected instance. The CurrentDirectory setter edits
        /// it in place, while MoveUp swaps in a new builder.
        /// </summary>
        private StringBuilder _currentDirectory = null;
        /// <summary>
        /// Local directory that GetFile combines with the destination name. Like the current
        /// directory, it exists only after a successful connect.
        /// </summary>
        private StringBuilder _localDirectory = null;
        private string directory = string.Empty;
        /// <summary>
        /// Static caches of the controller's HOME, INTERNAL, SYSTEM and RELEASE paths, shared by
        /// every instance. The first instance to resolve one fixes it for all later instances and
        /// for ConvertFilePath2EnvironmentVariables.
        /// </summary>
        private static string _env_home;
        private static string _env_internal;
        private static string _env_system;
        private static string _env_release;

        /// <summary>
        /// Constructor for the FileSystem object. It is prefered to use the
        /// FileGetter class instead of this class in ordinary cases.
        /// </summary>
        public FileSystem()
        {
            int hr = 0;
            try
            {
                // ControllerUrl and ClientID come from the base class. On success the native call
                // writes the new handle into _clientId, which must be set before
                // GetEnvironmentVariable below can query the controller.
                hr = AdaptFileSystem.AdtConnect(ControllerUrl, ClientID, ref _clientId);
                if (hr >= 0)
                {
                    _bConnected = true;
                    // HOME is resolved once and cached; later instances reuse the cached value as
                    // their starting current directory.
                    if (string.IsNullOrEmpty(_env_home))
                    {
                        _env_home = GetEnvironmentVariable("HOME");
                    }
                    _currentDirectory = new StringBuilder(_env_home);
                    // On a Windows CE device or an RC controller type, the local transfer path is
                    // the fixed "/Temp/". Elsewhere it is the controller's INTERNAL path followed
                    // by a backslash.
                    if (Environment.OSVersion.Platform == PlatformID.WinCE || (DclBase.ControllerType == ControllerType.RC))
                    {
                        _localDirectory = new StringBuilder("/Temp/");
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(_env_internal))
                        {
                            _env_internal = GetEnvironmentVariable("INTERNAL");
                        }
                        _localDirectory = new StringBuilder(_env_internal + "\\");
                    }
                }
            }
            catch (Exception e)
            {
                // Exceptions thrown by the native layer are handed to ExceptionHelp here. A
                // negative return code is reported separately below.
                ExceptionHelp.GenerateException(this, "FileSystem", e);
            }
            if (hr < 0)
            {
                // A failed connect is reported with GetLastErrorGeneral, which needs no client
                // handle. In that case both path builders stay null.
                ExceptionHelp.GenerateException("FileSystem.cs", "FileSystem", (ReturnCodeRobAPI)hr, null, GetLastErrorGeneral(hr));
            }
        }
        /// <summary>
        /// Internal dispose method to disconnect the connection to file system on the controller.
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            try
            {
                // IsDisposed guards against a second disposal. The inner finally lets base.Dispose
                // run even when AdtDisconnect throws, and the outer catch passes such an exception
                // to HandleException instead of letting it leave Dispose.
                if (!IsDisposed)
				{
					try
					{
						if (_bConnected)
						{
							// The flag is cleared before the disconnect call, so a disconnect that
							// throws is not retried by a later Dispose.
							_bConnected = false;
							AdaptFileSystem.AdtDisconnect(_clientId);
						}
					}
					finally
					{
						base.Dispose(disposing);
					}
				}
            }
            catch (Exception exs)
            {
                ExceptionHelp.HandleException(this, "Dispose", exs);
            }
        }

        /// <summary>
        /// This method sets the maximum time the file system will wait for a resonse when transferring files.  
        /// </summary>
        /// <param name="timeout">The time in milliseconds defining the maximum response time.</param>
        public void SetTimeout(int timeout)
        {
            int hr = 0;
            try
            {
                // The int is cast to uint with no range check here before reaching the native
                // call. Callers should therefore pass a non-negative number of milliseconds.
                hr = AdaptFileSystem.SetTimeout(_clientId, (uint)timeout);
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "SetTimeout", e);
            }
            if (hr < 0)
            {
                // Unlike most members, this builds a GeneralException directly from the raw code
                // and the runtime type name, with no controller error text.
                throw new GeneralException(hr, "SetTimeout", this.GetType().ToString(), "");
            }
        }

        /// <summary>
        /// This method cancels the current file operation.
        /// </summary>
        public void Cancel()
        {
            int hr = 0;
            try
            {
                // The handle-taking Abort targets this connection's current operation. The static
                // Abort below calls the overload that takes no handle.
                hr = AdaptFileSystem.Abort(_clientId);
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "Cancel", e);
            }
            if (hr < 0)
            {
                throw new GeneralException(hr, "Cancel", this.GetType().ToString(), "");
            }
        }

        /// <summary>
        /// Abort all file system operations.
        /// </summary>
        public static void Abort()
        {
            int hr = 0;
            try
            {
                // Without an instance there is no client handle or this reference, so errors are
                // reported under the file name string instead.
                hr = AdaptFileSystem.Abort();
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException("FileSystem.cs", "Abort", e);
            }
            if (hr < 0)
            {
                throw new GeneralException(hr, "Abort", "FileSystem.cs", "");
            }
        }

        /// <summary>
        /// This method translates an environment variable into the corresponding path. 
        /// </summary>
        /// <param name="variable">The name of the environment variable to be converted.</param>
        /// <returns>A string, containing the path defined by the environment variable.</returns>
        public string GetEnvironmentVariable(string variable)
        {
            // The variable name is wrapped as "(NAME$)", the same form that
            // ConvertFilePath2EnvironmentVariables produces. HOME becomes "(HOME$)" before
            // ConvertFilePath resolves it through the controller.
            string path = "(" + variable + "$)";  
			return ConvertFilePath(path);
		}
				
        /// <summary>
        /// Convert a path that contain environment variables, to real paths.
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public string ConvertFilePath(string path)
        {
            // Returns an empty string when the call succeeds but hands back no string pointer. A
            // negative code goes to ExceptionHelp with SYS_CTRL_E_FAIL as the accompanying code
            // list and this client's last error text.
            string convertedPath = string.Empty;
            int hr = 0;
            try
            {
                IntPtr ptrCurDir = IntPtr.Zero;
                hr = AdaptFileSystem.AdtHandleEnvironmentVariable(_clientId, path, out ptrCurDir);
                if (hr >= 0)
                {
                    if (ptrCurDir != IntPtr.Zero)
                    {
                        // if (condition) to make checking of return value work
                        // (with NULL return value it crashes - not our choice)
                        convertedPath = Marshal.PtrToStringUni(ptrCurDir);
                        // The string is copied into managed memory first and only then released
                        // with AdtFreeString. Reversing the two steps would read freed native
                        // memory.
                        AdaptFileSystem.AdtFreeString(ptrCurDir);
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "ConvertFilePath", e);
            }
            if (hr < 0)
            {
                ReturnCodeRobAPI[] rcg = new ReturnCodeRobAPI[1] { ReturnCodeRobAPI.SYS_CTRL_E_FAIL };
                ExceptionHelp.GenerateException(this, "ConvertFilePath", (ReturnCodeRobAPI)hr, rcg, GetLastError(_clientId, hr));
            }
            return convertedPath;
        }

		/// <summary>
        /// Convert a file path to environment variable path representation.
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public string ConvertFilePath2EnvironmentVariables(string filename)
        {
            // Rewrites an absolute controller path into its "(VAR$)" form by matching prefixes.
            // Example: with HOME cached as "pc:/home", "ctrl:pc:/home/a.mod" loses "ctrl:" to
            // become "pc:/home/a.mod", then loses the HOME prefix, and "(HOME$)/a.mod" is
            // returned. A path that matches no cached prefix comes back with only "ctrl:" removed.
            try
            {
                // remove "ctrl:" if file path
                if (!IsLocalUSB(filename))
                {
                    filename = TrimCtrlPath(filename);
                }
                // convert absolute paths to environment variables
                // read the special ones when used first time
                if (_env_home == null)
                {
                    _env_home = GetEnvironmentVariable("HOME");
                }
                if (_env_internal == null)
                {
                    _env_internal = GetEnvironmentVariable("INTERNAL");
                }
                if (_env_system == null)
                {
                    _env_system = GetEnvironmentVariable("SYSTEM");
                }
                if (_env_release == null)
                {
                    _env_release = GetEnvironmentVariable("RELEASE");
                }

                // replace to env. variables
                if (filename.StartsWith(_env_home))
                {
                    filename = filename.Remove(0, _env_home.Length);
                    filename = "(HOME$)" + filename;
                }
                else if (filename.StartsWith(_env_internal))
                {
                    filename = filename.Remove(0, _env_internal.Length);
                    filename = "(INTERNAL$)" + filename;
                }
                else if (filename.StartsWith(_env_system))
                {
                    filename = filename.Remove(0, _env_system.Length);
                    filename = "(SYSTEM$)" + filename;
                }
                else if (filename.StartsWith(_env_release))
                {
                    filename = filename.Remove(0, _env_release.Length);
                    filename = "(RELEASE$)" + filename;
                }
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "ConvertFilePath2EnvironmentVariables", e);
            }
            return filename;
        }

		#region Internal methods

        /// <summary>
        /// Builds the error text for a failed call on one client. It starts as "RobAPI return code:
        /// N", so hr = -5 gives "RobAPI return code: -5". That text is replaced by the controller's
        /// message when GetLastErrorInfo succeeds. Exceptions during the lookup are swallowed, so
        /// building the report does not add a failure of its own.
        /// </summary>
        internal static string GetLastError(int client, int hRes)
        {
            string lastError = string.Format("RobAPI return code: {0}", hRes.ToString());
            try
            {
                IntPtr pMessage = new IntPtr(0);
                int hr = AdaptFileSystem.GetLastErrorInfo(client, ref pMessage);
                if (hr >= 0)
                {
                    lastError = Marshal.PtrToStringUni(pMessage);
                    AdaptFileSystem.AdtFreeString(pMessage);
                }
            }
            catch (Exception)
            {
            }
            return lastError;
        }

        /// <summary>
        /// Same fallback scheme as GetLastError, but the last error is requested without a client
        /// handle. This is the variant the constructor uses when AdtConnect fails.
        /// </summary>
        internal static string GetLastErrorGeneral(int hRes)
        {
            string lastError = string.Format("RobAPI return code: {0}", hRes.ToString());
            try
            {
                IntPtr pMessage = new IntPtr(0);
                int hr = AdaptFileSystem.GetLastErrorInfoGeneral(ref pMessage);
                if (hr >= 0)
                {
                    lastError = Marshal.PtrToStringUni(pMessage);
                    AdaptFileSystem.AdtFreeString(pMessage);
                }
            }
            catch (Exception)
            {
            }
            return lastError;
        }

        /// <summary>
        /// Reads the working directory that the controller holds for this client. That directory is
        /// separate from the managed _currentDirectory string, which the rest of the class uses to
        /// build paths.
        /// </summary>
        private string GetCurrentRemoteDirectory()
        {
            int hr = 0;
            string curDir = string.Empty;
            try
            {
                IntPtr ptrCurDir = new IntPtr(0);
                hr = AdaptFileSystem.AdtGetCurrentDirectory(_clientId, ref ptrCurDir);
                if (hr >= 0)
                {
                    curDir = Marshal.PtrToStringUni(ptrCurDir);
                    AdaptFileSystem.AdtFreeString(ptrCurDir);
                }
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "GetCurrentRemoteDirectory", e);
            }
            if (hr < 0)
            {
                ReturnCodeRobAPI[] rcg = new ReturnCodeRobAPI[3]{ ReturnCodeRobAPI.SYS_CTRL_E_FAIL,
                    ReturnCodeRobAPI.ROB_E_REMOTE_FILE_NOT_FOUND, ReturnCodeRobAPI.SYS_CTRL_E_UAS_REJECT};
                ExceptionHelp.GenerateException(this, "GetCurrentRemoteDirectory", (ReturnCodeRobAPI)hr, rcg, GetLastError(_clientId, hr));
            }
            return curDir;
        }

        #endregion Internal methods

        #region Internal helpers

        /// <summary>
        /// Create a remote direvtory. Directory must not exist.
        /// </summary>
        /// <param name="path"></param>
        public void CreateDirectory(string path)
        {
            // Fails in two distinct ways. bExist triggers a SYS_CTRL_E_DIR_EXIST GeneralException
            // after the try when the directory is already there, and a negative native code is
            // reported below it.
            int hr = 0;
            bool bExist = false;
            try
            {
                // A "/USB" path is created with System.IO on the local machine. Any other path has
                // "ctrl:" stripped and is created on the controller.
                if (IsLocalUSB(path))
                {
                    bExist = System.IO.Directory.Exists(path);
                    if (!bExist)
                    {
                        System.IO.Directory.CreateDirectory(path);
                    }
                }
                else
                {
                    path = TrimCtrlPath(path);
                    // DirectoryExists may repoint CurrentDirectory while it checks, but its
                    // finally block restores it before this call continues.
                    bExist = DirectoryExists(path);
                    if (!bExist)
                    {
                        hr = AdaptFileSystem.AdtCreateDirectory(_clientId, path);
                    }
                }
            }
            catch (GeneralException ex)
            {
                // GeneralExceptions, such as those raised inside DirectoryExists, are passed back
                // through ReThrowException rather than reported as a new failure.
                ExceptionHelp.ReThrowException(this, "CreateDirectory", ex);
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "CreateDirectory", e);
            }
            // This check sits after the try, so the already-exists error is raised outside the
            // catch blocks and is not rewrapped by them.
            if (bExist)
            {
                string desc = string.Format("Directory already exist.");
                throw new GeneralException(unchecked((int)ReturnCodeRobAPI.SYS_CTRL_E_DIR_EXIST), "CreateDirectory", this.GetType().ToString(), desc);
            }
            if (hr < 0)
            {
                ReturnCodeRobAPI[] rcg = new ReturnCodeRobAPI[6]{ ReturnCodeRobAPI.SYS_CTRL_E_FAIL,
                    ReturnCodeRobAPI.SYS_CTRL_E_UAS_REJECT, ReturnCodeRobAPI.ROB_E_GENERAL_REMOTE_FILE_ERROR,
                    ReturnCodeRobAPI.ROB_E_INVALIDENCODING, ReturnCodeRobAPI.ROB_E_INVALIDPATH,
                    ReturnCodeRobAPI.ROB_E_REMOTE_FILE_NOT_FOUND };
                ExceptionHelp.GenerateException(this, "GetCurrentRemoteDirectory", (ReturnCodeRobAPI)hr, rcg, GetLastError(_clientId, hr));
            }
        }

        /// <summary>
        /// This method checks whether a specific file exists on the controller file system.
        /// </summary>
        /// <param name="fullPath">The complete path of the file including filename.</param>
        /// <returns>True if file exists.</returns>
        public bool FileExists(string fullPath)
        {
            // Empty is tested before null. A null argument fails the first comparison and is
            // caught by the second.
            if (fullPath == string.Empty)
            {
                throw new ArgumentException(" Argument fullPath is empty! ");
            }
            if (fullPath == null)
            {
                throw new ArgumentNullException(" Argument fullPath is null! ");
            }

            string fileName = string.Empty;
            // USB paths are answered by the local File.Exists; the separator and name checks below
            // apply only to controller paths.
            if (IsLocalUSB(fullPath))
            {
                return System.IO.File.Exists(fullPath);
            }
            // split fullPath to get directory-path and filename
            int index = fullPath.LastIndexOf("/");
            // A forward slash takes precedence, and a backslash is looked for only when no '/'
            // exists. Example: "pc:/A/b.mod" gives fileName "b.mod"; "pc:/A/" gives an empty name
            // and the throw below; "b.mod" has no separator and is rejected as not a path.
            if (index > -1)
            {
                fileName = fullPath.Substring(index + 1);
            }
            else if ((index = fullPath.LastIndexOf("\\")) > -1)
            {
                fileName = fullPath.Substring(index + 1);
            }
            else
            {   // error: not a path
                throw new ArgumentException(string.Format(" Argument fullPath is not a path! fullPath = '{0}'", fullPath));
            }
            if (fileName == string.Empty)
            {   // error: no filename included
                throw new ArgumentException(string.Format(" Argument fullPath does not contain any filename! fullpath = '{0}'", fullPath));
            }
            bool bExist = false;
            int hr = -1;
            try
            {
                int files = 0;
                int itemSize = 0;
                IntPtr p = new IntPtr(0);
                // The full path itself is the search pattern. The native call returns an array of
                // files entries, each itemSize bytes apart, which is walked with NextItem and must
                // be released with AdtFreeArray.
                hr = AdaptFileSystem.AdtSearch(_clientId, fullPath, ref p, ref files, ref itemSize);
                if (hr >= 0)
                {
                    if (files > 0)
                    {
                        IntPtr p2 = p;
                        RobFileInfo info = new RobFileInfo();
                        for (int i = 0; i < files; i++)
                        {
                            // PtrToStructure copies the entry at p2 into a RobFileInfo value. Its
                            // Name field is itself a pointer to a Unicode string, read with
                            // PtrToStringUni.
                            info = (RobFileInfo)Marshal.PtrToStructure(p2, info.GetType());
                            string name = Marshal.PtrToStringUni(info.Name);
                            // Names are compared case-insensitively through ToLower, and the "."
                            // and ".." entries are skipped. The loop does not stop at a match, so
                            // every entry is visited before the array is freed.
                            if ((name != ".") && (name != "..") && name.ToLower() == fileName.ToLower())
                            {
                                bExist = true;
                            }
                            p2 = NextItem(p2, itemSize);
                        }
                    }
                    // The array is freed only when entries were returned, which is the same
                    // pattern the GetFiles listings follow.
                    if (files > 0)
                    {
                        AdaptFileSystem.AdtFreeArray(p, files);
                    }
                }
            }
            catch (GeneralException exGeneral)
            {
                // A GeneralException carrying ROB_E_INVALIDPATH means the file does not exist. Any
                // other GeneralException is rethrown.
                bExist = false;
                if (exGeneral.HResult != unchecked((int)ReturnCodeRobAPI.ROB_E_INVALIDPATH))
                {
                    ExceptionHelp.ReThrowException(this, "FileExists", exGeneral);
                }
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "FileExists", e);
            }
            if (hr < 0)
            {
                // The not-found and invalid-path codes are ordinary "does not exist" answers and
                // return false. Other negative codes go to ExceptionHelp.
                if (hr == unchecked((int)ReturnCodeRobAPI.ROB_E_REMOTE_FILE_NOT_FOUND) || hr == unchecked((int)ReturnCodeRobAPI.ROB_E_INVALIDPATH))
                {
                    bExist = false;
                }
                else
                {
                    ReturnCodeRobAPI[] rcg = new ReturnCodeRobAPI[6]{ ReturnCodeRobAPI.SYS_CTRL_E_FAIL,
                    ReturnCodeRobAPI.SYS_CTRL_E_UAS_REJECT, ReturnCodeRobAPI.ROB_E_REMOTE_FILE_NOT_FOUND,
                    ReturnCodeRobAPI.ROB_E_GENERAL_REMOTE_FILE_ERROR, ReturnCodeRobAPI.ROB_E_INVALIDENCODING,
                    ReturnCodeRobAPI.ROB_E_CONNECT};
                    ExceptionHelp.GenerateException(this, "FileExists", (ReturnCodeRobAPI)hr, rcg, GetLastError(_clientId, hr));
                }
            }
            return bExist;
        }

        /// <summary>
        /// Check if files or folders exists with a specified pattern in the current directory.
        /// </summary>
        /// <param name="pattern">A search patter, e.g. "*.txt"</param>
        /// <returns>True if any file or folder exist, false if no match found.</returns>
        public bool FileInfoExist(string pattern)
        {
            bool bExist = false;
            try
            {
                // Delegates to the two-argument overload with the current directory. That overload
                // switches the directory and switches it back, so the current directory is the
                // same afterwards.
                bExist = FileInfoExist(CurrentDirectory, pattern);
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "FileInfoExist", e);
            }
            return bExist;
        }

        /// <summary>
        /// Check if files or folders exists with a specified pattern in the specified directory.
        /// </summary>
        /// <param name="pattern">A search patter, e.g. "*.txt"</param>
        /// <returns>True if any file or folder exist, false if no match found.</returns>
        public bool FileInfoExist(string dirPath, string pattern)
        {
            // Same empty-then-null order as in FileExists.
            if (pattern == string.Empty)
            {
                throw new ArgumentException(" Argument pattern is empty! ");
            }
            if (pattern == null)
            {
                throw new ArgumentNullException(" Argument pattern is null! ");
            }

            // The caller's directory is saved before CurrentDirectory is pointed at dirPath, and
            // the finally block restores it even when the listing throws. An empty or null dirPath
            // makes the setter fall back to the first fixed storage device.
            string curDir = CurrentDirectory;
            bool bExist = false;
            try
            {
                CurrentDirectory = dirPath;
                DclFileInfo[] fileInfo = null;
                try
                {
                    GetFiles(pattern, out fileInfo);
                }
                catch (GeneralException ex)
                {
                    // ROB_E_REMOTE_FILE_NOT_FOUND from the listing is treated as "no match". Every
                    // other GeneralException is rethrown.
                    if (ex.HResult != unchecked((int)ReturnCodeRobAPI.ROB_E_REMOTE_FILE_NOT_FOUND))
                    {
                        ExceptionHelp.ReThrowException(this, "FileInfoExist", ex);
                    }
                }
                // A null array from a failed listing and an empty array both mean no match.
                if (fileInfo == null || fileInfo.Length == 0)
                {
                    bExist = false;
                }
                else
                {
                    bExist = true;
                }
            }
            catch (GeneralException exg)
            {
                ExceptionHelp.ReThrowException(this, "FileInfoExist", exg);
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "FileInfoExist", e);
            }
            finally
            {
                CurrentDirectory = curDir;
            }
            return bExist;
        }

        /// <summary>
        /// Opens a fresh Controller on each call and disposes it through using. The result is the
        /// name of the first fixed storage device; the CurrentDirectory setter uses it when given
        /// an empty value.
        /// </summary>
        private string DeviceRoot()
        {
            string root = string.Empty;
            using (Controller controller = new Controller())
            {
                // The first fixed device gives the root, and if there is none the root is empty.
                foreach (StorageDeviceInfo deviceInfo in controller.GetStorageDevices())
                {
                    StorageDeviceType type = deviceInfo.Type;
                    if ((type == StorageDeviceType.Fixed))
                    {
                        root = deviceInfo.Name;
                        break;
                    }
                }
            }
            return root;
        }

        private bool IsCtrlPath(string path)
        {
            // The match is case-sensitive and needs the exact five-character "ctrl:" prefix.
            return path.StartsWith("ctrl:");
        }

        // remove headers in path string
        private string TrimCtrlPath(string path)
        {
            // Null passes through unchanged. Example: "ctrl:pc:/A" loses its first five characters
            // and becomes "pc:/A", while "CTRL:pc:/A" is left as it is.
            string returnPath = path;
            if (path != null)
            {
                if (IsCtrlPath(path))
                {
                    returnPath = path.Remove(0, 5);
                }
            }
            return returnPath;
        }

        private bool IsLocalUSB(string path)
        {
            // Only a case-sensitive "/USB" prefix counts, and the path must be longer than three
            // characters. "/USB" and "/USB1/x" match; "/usb1" does not.
            bool bCorrect = false;
            if (path != null)
            {
                if (path.Length > 3)
                {
                    bCorrect = path.StartsWith("/USB");
                }
            }
            return bCorrect;
        }

        private bool IsLocalStorage(string path)
        {
            // Same test for the "//pc:" prefix. DirectoryExists uses it on Windows CE or RC
            // controllers to check such paths with System.IO.
            bool bCorrect = false;
            if (path != null)
            {
                if (path.Length > 3)
                {
                    bCorrect = path.StartsWith("//pc:");
                }
            }
            return bCorrect;
        }

        private bool IsStorageDevice(string name)
        {
            bool bOk = false;
            try
            {
                List<StorageDeviceInfo> StorageDeviceList = null;
                // The device list is fetched through a short-lived Controller that is disposed
                // before the loop runs.
                using (Controller controller = new Controller())
                {
                    StorageDeviceList = controller.GetStorageDevices(true);
                }
                if (StorageDeviceList != null)
                {
                    // Both sides are lowercased and device names lose trailing slashes, so a
                    // device listed as "PC:/" matches the name "pc:".
                    string path = name.ToLower();
                    // The first entry whose name trimmed of '/' is the name asked for decides.
                    // For "pc:" the answer is that entry's Show flag; any other device is there.
                    foreach (StorageDeviceInfo info in StorageDeviceList)
                    {
                        if (info.Name.TrimEnd(new char[] { '/' }).ToLower() == "pc:" && path == "pc:" && info.Show == true)
                        {
                            bOk = true;
                            break;
                        }
                        else if (info.Name.TrimEnd(new char[] { '/' }).ToLower() == "pc:" && path == "pc:" && info.Show == false)
                        {
                            bOk = false;
                            break;
                        }
                        else if (info.Name.TrimEnd(new char[] { '/' }).ToLower() == path)
                        {
                            bOk = true;
                            break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Failures are handed to HandleException, and bOk stays false on this path. A
                // device lookup that fails therefore reads as "no such device".
                ExceptionHelp.HandleException(this, "IsStorageDevice", e);
            }
            return bOk;
        }

        /// <summary>
        /// Check if the name param is an existing folder in the current directory.
        /// </summary>
        /// <param name="name">The name param that should be checked.</param>
        /// <returns></returns>
        private bool IsSubDirectory(string name)
        {
            // Lists everything in the current directory, using an empty filter so the search path
            // is the directory itself. It then looks for a Directory entry whose name matches
            // case-insensitively. Any failure, including a listing that leaves the array null,
            // ends in a trace line and false.
            bool bOk = false;
            try
            {
                DclFileInfo[] files;
                GetFiles(string.Empty, out files);
                string dir = name.ToLower();
                foreach (DclFileInfo fi in files)
                {
                    if (fi.Type == FileType.Directory && fi.Name.ToLower() == dir)
                    {
                        bOk = true;
                        break;
                    }
                }
            }
            catch (Exception)
            {
                // The trace names both the current directory and the folder that was asked for;
                // the method then returns false.
                NetTrace.Write(string.Format("[Dcl.FileSystem] IsSubDirectory failed for path: '{0}' folder: '{1}'\n", CurrentDirectory, name));
            }
            return bOk;
        }

        /// <summary>
        /// An exception from System.IO is traced and reported as false.
        /// </summary>
        private bool LocalDirectoryExists(string dir)
        {
            bool bOk = false;
            try
            {
                bOk = System.IO.Directory.Exists(dir);
            }
            catch (Exception)
            {
                NetTrace.Write(string.Format("[Dcl.FileSystem] System.IO.Directory.Exists failed for path: '{0}'\n", dir));
            }
            return bOk;
        }

        private bool LocalFileExists(string path)
        {
            bool bOk = false;
            try
            {
                bOk = System.IO.File.Exists(path);
            }
            catch (Exception)
            {
                NetTrace.Write(string.Format("[Dcl.FileSystem] System.IO.File.Exists failed for path: '{0}'\n", path));
            }
            return bOk;
        }

        /// <summary>
        /// Check for an absolute path.
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        private bool IsAbsolutePath(string path)
        {
            // A path is absolute when it starts with '/', ends with ':' or has ":/" after its
            // first character. Examples: "/D/A", "pc:" and "pc:/A" are absolute; "A/B" is not;
            // ":/A" is not either, because the ":/" search starts at index 1.
            bool bAbsolutePath = false;
            if (path != null && path.Length > 0)
            {
                bAbsolutePath = path.StartsWith("/") || path.EndsWith(":") || path.IndexOf(":/", 1) > 0;
            }
            return bAbsolutePath;
        }

        // Split a path in the path prefix and the longest sub folder that is found.
        // With "ctrl://pc:/A" as path, root="ctrl://pc:/", folder="A"
        // With "B" as path, root="B", folder="" if no sub folders found.
        // Else root="", folder=""
        private void SplitPath(string path, out string root, out string folder)
        {
            // Both outputs start empty, so a null or empty path returns an empty root and an empty
            // folder.
            root = folder = string.Empty;
            if (path == null || path.Length == 0)
            {
                return;
            }
            int index = path.LastIndexOf('/');
            // Index -1 (no slash) and index 0 (only a leading slash) both make the whole path the
            // root. For example, "pc:" and "/D" each give a root equal to the path and no folder.
            if (index <= 0)
            {
                root = path;    // relative path
                return;
            }
            if (index > 0)
            {
                root = path.Substring(0, index + 1);
                // A trailing slash leaves the folder empty: "pc:/A/" gives root "pc:/A/" and
                // folder "".
                if (index < path.Length - 1)
                {
                    folder = path.Substring(index + 1);
                }
            }
        }

        /// <summary>
        /// This method tests if a given path exist.
        /// </summary>
        /// <param name="dirPath">The name of the path to check. This param could also be a storage device name.</param>
        /// <returns>True if the path exist. </returns>
        public bool DirectoryExists(string dirPath)
        {
            // save 'current directory'
            string curDir = CurrentDirectory;
            // bStatus stays false unless one of the checks below shows the directory exists. The
            // saved current directory is put back in the finally block on every exit, including
            // the early returns.
            bool bStatus = false;
            try
            {
                string ctrlName;
                bool bAbsolutePath;
                string sroot;
                string sfolder;

                // Accepts "ctrl:" prefixes, backslashes and a trailing slash. Example:
                // "ctrl:pc:\A\" becomes "pc:/A/", is judged absolute, and is then trimmed to
                // "pc:/A".
                ctrlName = TrimCtrlPath(dirPath);
                // check for backslash and convert it to forwardslash
                ctrlName = ctrlName.Replace('\\', '/');

                // Absoluteness is decided before the trailing slash is stripped. That is why "/"
                // counts as absolute, becomes empty after trimming, and returns false at the
                // length check.
                bAbsolutePath = IsAbsolutePath(ctrlName);
                // strip away trailing slash if present
                ctrlName = ctrlName.TrimEnd(new char[] { '/' });
                if (!bAbsolutePath)
                {
                    // A relative name is appended to the saved current directory with an extra '/'
                    // separator.
                    ctrlName = curDir + '/' + ctrlName;
                }
                if (ctrlName.Length == 0)
                {
                    return false;
                }

                // find the root and relative folder (if any) in the search path
                SplitPath(ctrlName, out sroot, out sfolder);

                // check if it is a storage device
                if (bAbsolutePath && (sfolder.Length == 0))
                {
                    // Only an absolute path with no folder part, such as "pc:" or "/D", is checked
                    // against the storage device list. "pc:/A" splits into root "pc:/" and folder
                    // "A", so it skips this check.
                    bStatus = IsStorageDevice(ctrlName.ToLower());
                }
                
                if(!bStatus)
                {
                    // Windows CE devices and RC controllers check "/USB" and "//pc:" paths with
                    // local System.IO and all other paths with the native AdtDirectoryExists.
                    // Other platforms list the controller directory instead.
                    if (Environment.OSVersion.Platform == PlatformID.WinCE || (DclBase.ControllerType == ControllerType.RC))
                    {
                        if (IsLocalUSB(ctrlName))
                        {
                            bStatus = LocalDirectoryExists(ctrlName);
                        }
                        else if (IsLocalStorage(ctrlName))
                        {
                            bStatus = LocalDirectoryExists(ctrlName);
                        }
                        else
                        {
                            int bExist = 0;
                            // The native call writes a nonzero flag when the directory exists.
                            // ROB_E_REMOTE_FILE_NOT_FOUND counts as a plain false; other negative
                            // codes go to ExceptionHelp.
                            int hr = AdaptFileSystem.AdtDirectoryExists(_clientId, ctrlName, ref bExist);
                            if (hr < 0)
                            {
                                if (hr != unchecked((int)ReturnCodeRobAPI.ROB_E_REMOTE_FILE_NOT_FOUND))
                                {
                                    ReturnCodeRobAPI[] rcg = new ReturnCodeRobAPI[3]{
                                        ReturnCodeRobAPI.ROB_E_TIMEOUT, ReturnCodeRobAPI.ROB_E_NOTCONNECTED, ReturnCodeRobAPI.ROB_E_INVALIDENCODING
                                        };
                                    ExceptionHelp.GenerateException(this, "DirectoryExists", (ReturnCodeRobAPI)hr, rcg, GetLastError(_clientId, hr));
                                }
                            }
                            else
                            {
                                bStatus = bExist != 0;
                            }
                        }
                    }
                    else
                    {
                        // On this branch, an absolute root without ":/" gives false. "/D/A" splits
                        // into root "/D/" and is rejected, while "pc:/A" with root "pc:/"
                        // continues.
                        if (bAbsolutePath && sroot.Length > 0 && sroot.IndexOf(":/") < 0)
                        {
                            return false;
                        }

                        // use the root part of the search path
                        if (sroot.Length > 0)
                        {   // failure situation when root path not found. 
                            // The current directory is pointed at the root so that IsSubDirectory
                            // can list it; the finally block restores the caller's directory. With
                            // an empty folder part nothing is listed, and the result stays false.
                            CurrentDirectory = sroot;
                            // check the folder component, if any
                            if (sfolder.Length > 0)
                            {
                                // verify that it is a folder or a sub folder
                                bStatus = IsSubDirectory(sfolder.ToLower());
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "DirectoryExists", e);
            }
            finally
            {
                CurrentDirectory = curDir;
            }
            return bStatus;
        }

        /// <summary>
        /// This method removes a directory in the controller file system. The 
        /// directory must exist. All files and subdirectories are recursively deleted.
        /// </summary>
        /// <param name="path">The name of the directory to remove.</param>
        public void RemoveDirectory(string path)
        {
            int hr = 0;
            try
            {
                // USB paths are deleted recursively with System.IO, and any exception becomes the
                // code -1. Other paths go to AdtRemoveDirectory unchanged, including any "ctrl:"
                // prefix, with true as the last argument.
                if (IsLocalUSB(path))
                {
                    try
                    {
                        System.IO.Directory.Delete(path, true);
                    }
                    catch (Exception)
                    {
                        hr = -1;
                    }
                }
                else
                {
                    hr = AdaptFileSystem.AdtRemoveDirectory(_clientId, path, true);
                }
            }
            catch (Exception e) 
            {
                ExceptionHelp.GenerateException(this, "RemoveDirectory", e);
            }
            if (hr < 0)
            {
                ReturnCodeRobAPI[] rcg = new ReturnCodeRobAPI[6]{ ReturnCodeRobAPI.SYS_CTRL_E_FAIL,
                    ReturnCodeRobAPI.SYS_CTRL_E_UAS_REJECT, ReturnCodeRobAPI.ROB_E_GENERAL_REMOTE_FILE_ERROR,
                    ReturnCodeRobAPI.ROB_E_INVALIDENCODING, ReturnCodeRobAPI.ROB_E_REMOTE_FILE_NOT_FOUND,
                    ReturnCodeRobAPI.ROB_E_CONNECT};
                ExceptionHelp.GenerateException(this, "RemoveDirectory", (ReturnCodeRobAPI)hr, rcg, GetLastError(_clientId, hr));
            }
        }

        /// <summary>
        /// This method removes a file in the controller file system. 
        /// </summary>
        /// <param name="path">The name of the file to be removed.</param>
        public void RemoveFile(string path)
        {
            int hr = 0;
            try
            {
                // A failed local delete is traced with its message and turned into -1, so it is
                // reported along the same path as a native failure.
                if (IsLocalUSB(path))
                {
                    try
                    {
                        System.IO.File.Delete(path);
                    }
                    catch (Exception x)
                    {
                        NetTrace.Write("[Dcl.FileSystem] RemoveFile {0}\n", x.Message);
                        hr = -1;
                    }
                }
                else
                {
                    hr = AdaptFileSystem.AdtRemoveFile(_clientId, path);
                }
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "RemoveFile", e);
            }
            if (hr < 0)
            {
                ReturnCodeRobAPI[] rcg = new ReturnCodeRobAPI[5]{ ReturnCodeRobAPI.SYS_CTRL_E_FAIL, 
                    ReturnCodeRobAPI.SYS_CTRL_E_UAS_REJECT, ReturnCodeRobAPI.ROB_E_GENERAL_REMOTE_FILE_ERROR,
                    ReturnCodeRobAPI.ROB_E_INVALIDENCODING, ReturnCodeRobAPI.ROB_E_REMOTE_FILE_NOT_FOUND};
                ExceptionHelp.GenerateException(this, "RemoveFile", (ReturnCodeRobAPI)hr, rcg, GetLastError(_clientId, hr));
            }
        }

        public void GetFileUsingPath(string srcPath, string destPath)
        {
            int hr = 0;
            try
            {
                // The source decides the direction. A non-USB source is fetched with AdtGetFile
                // whatever the destination. A USB source is copied locally, with overwrite, when
                // the destination is also USB, and is uploaded with AdtPutFile otherwise.
                bool src = IsLocalUSB(srcPath);
                bool dst = IsLocalUSB(destPath);
                
                if (!src)
                {
                    hr = AdaptFileSystem.AdtGetFile(_clientId, srcPath, destPath);
                }
                else
                {
                    if (dst)
                    {
                        try
                        {
                            System.IO.File.Copy(srcPath, destPath, true);
                        }
                        catch (Exception)
                        {
                            hr = -1;
                        }
                    }
                    else
                    {
                        hr = AdaptFileSystem.AdtPutFile(_clientId, srcPath, destPath);
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "GetFileUsingPath", e);
            }

            if (hr < 0)
            {
                ReturnCodeRobAPI[] rcg = new ReturnCodeRobAPI[8]{ ReturnCodeRobAPI.SYS_CTRL_E_FAIL, 
                    ReturnCodeRobAPI.SYS_CTRL_E_UAS_REJECT, ReturnCodeRobAPI.ROB_E_REMOTE_FILE_NOT_FOUND, 
                    ReturnCodeRobAPI.ROB_E_GENERAL_REMOTE_FILE_ERROR, ReturnCodeRobAPI.ROB_E_GENERAL_FILE_ERROR,
                    ReturnCodeRobAPI.ROB_E_INVALIDENCODING, ReturnCodeRobAPI.ROB_E_TRANSFER_ERROR,
                    ReturnCodeRobAPI.ROB_E_LOCAL_DEVICE_FULL
                };
                // Unlike the other members, this failure report also carries the source path as an
                // extra argument.
                ExceptionHelp.GenerateException(this, "GetFileUsingPath", (ReturnCodeRobAPI)hr, rcg, GetLastError(_clientId, hr), new string[] { srcPath });
            }
        }


        /// <summary>
        /// This method copies a remote file from drive a to c.
        /// </summary>
        /// <param name="srcName">The name of the source file that will be copied.</param>
        /// <param name="destName">The name of the destination file to be created.</param>
        public void GetFile(string srcName, string destName)
        {
            int hr = 0;
            try
            {
                // Both names are made relative: destName under the local directory and srcName
                // under the current directory. Example: with current directory "pc:/A/" and
                // srcName "x.mod", the remote path is "pc:/A/x.mod". The same USB routing as in
                // GetFileUsingPath then applies to the built paths.
                string localFile = CreatePath(_localDirectory.ToString(), destName);
                string remoteFile = CreatePath(_currentDirectory.ToString(), srcName);
                bool src = IsLocalUSB(remoteFile);
                bool dst = IsLocalUSB(localFile);
                if (!src)
                {
                    hr = AdaptFileSystem.AdtGetFile(_clientId, remoteFile, localFile);
                }
                else
                {
                    if (dst)
                    {
                        try
                        {
                            System.IO.File.Copy(remoteFile, localFile, true);
                        }
                        catch (Exception)
                        {
                            hr = -1;
                        }
                    }
                    else
                    {
                        hr = AdaptFileSystem.AdtPutFile(_clientId, remoteFile, localFile);
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "GetFile", e);
            }
            if (hr < 0)
            {
                ReturnCodeRobAPI[] rcg = new ReturnCodeRobAPI[8]{ ReturnCodeRobAPI.SYS_CTRL_E_FAIL, 
                    ReturnCodeRobAPI.SYS_CTRL_E_UAS_REJECT, ReturnCodeRobAPI.ROB_E_REMOTE_FILE_NOT_FOUND, 
                    ReturnCodeRobAPI.ROB_E_GENERAL_REMOTE_FILE_ERROR, ReturnCodeRobAPI.ROB_E_GENERAL_FILE_ERROR,
                    ReturnCodeRobAPI.ROB_E_INVALIDENCODING, ReturnCodeRobAPI.ROB_E_TRANSFER_ERROR,
                    ReturnCodeRobAPI.ROB_E_LOCAL_DEVICE_FULL
                };
                ExceptionHelp.GenerateException(this, "GetFile", (ReturnCodeRobAPI)hr, rcg, GetLastError(_clientId, hr));
            }
        }

        /// <summary>
        /// This method is used when saving a file from the controller to the PC or the Teach Pendant
        /// (via network). The destination file is set as write protected to prevent editing of the remote file.
        /// </summary>
        /// <param name="srcPath">The name of the source file that will be copied.</param>
        /// <param name="destPath">The name of the destination file to be created.</param>
        public void SaveFile(string srcPath, string destPath)
        {
            // During a warm start the call is refused with ROB_E_NOTCONNECTED before any transfer
            // begins. CopyFile, RenameFile, CopyDirectory and the DclFileInfo listings make the
            // same check.
            if (WarmStart)
            {
                ReturnCodeRobAPI[] rcg = new ReturnCodeRobAPI[1] { ReturnCodeRobAPI.ROB_E_NOTCONNECTED };
                ExceptionHelp.GenerateException(this, "SaveFile", ReturnCodeRobAPI.ROB_E_NOTCONNECTED, rcg, "Save file call while warmstarting");
            }
            int hr = 0;
            try
            {
                bool src = IsLocalUSB(srcPath);
                bool dst = IsLocalUSB(destPath);
                // Fixed local staging file for transfers that must pass through this machine. Each
                // staged path overwrites it and deletes it once its copies are done.
                string tempFile = "/Temp/save.ext";
                if (!dst)
                {
                    // A USB source or a "ctrl:" destination is copied to the staging file and
                    // uploaded from there. A failure in these local System.IO calls is not turned
                    // into hr; it reaches the outer catch. The staging file is deleted whatever
                    // code the upload returned.
                    if (src ||IsCtrlPath(destPath))
                    {
                        // JOB 
                        // From PC to Controller struct
                        System.IO.File.Copy(srcPath, tempFile, true);
                        hr = AdaptFileSystem.AdtPutFile(_clientId, tempFile, destPath);// put file
                        System.IO.File.Delete(tempFile);
                    }
                    else
                    {
                        // RAPID
                        hr = AdaptFileSystem.AdtPutFile(_clientId, srcPath, destPath); // put file
                        // For any other non-USB pair, an upload is tried first. If it returns a
                        // negative code, a controller-side copy with AdtCopyFileEx is tried, and
                        // only that second result is reported.
                        if (hr < 0)
                        {
                            hr = AdaptFileSystem.AdtCopyFileEx(_clientId, srcPath, destPath);
                        }
                    }
                }
                else
                {
                    // USB to USB goes through the staging file in two overwriting copies, and any
                    // exception becomes -1.
                    if (src)
                    {
                        // JOB
                        // From PC to Controller struct = copy to temp folder and get from there
                        try
                        {
                            System.IO.File.Copy(srcPath, tempFile, true);
                            System.IO.File.Copy(tempFile, destPath, true);
                            System.IO.File.Delete(tempFile);
                        }
                        catch (Exception)
                        {
                            hr = -1;
                        }
                    }
                    else
                    {
                        if (IsCtrlPath(srcPath))
                        {
                            // The controller file is fetched to the temporary file first, and only
                            // copied over the destination if the fetch succeeded.
                            hr = AdaptFileSystem.AdtGetFile(_clientId, srcPath, tempFile);	// get file (to tempFile)
                            if (hr >= 0)
                            {
                                // copy from temp file to detsination dir (on TPC), overwriting it.
                                System.IO.File.Copy(tempFile, destPath, true);
                                System.IO.File.Delete(tempFile);
                            }
                        }
                        else if (dst)
                        {
                            // Reached for a non-USB source without "ctrl:" going to USB. The
                            // native fetch is tried first, then a direct File.Copy if it fails. A
                            // successful copy resets hr to 0. A failed copy goes to
                            // HandleException and leaves the negative code to be reported below.
                            hr = AdaptFileSystem.AdtGetFile(_clientId, srcPath, destPath);
                            if (hr < 0)
                            {
                                // copy manually 
                                try
                                {
                                    System.IO.File.Copy(srcPath, destPath, true);
                                    hr = 0;
                                }
                                catch (Exception e)
                                {
                                    ExceptionHelp.HandleException(this, "SaveFile(Copy from temp to TPU(USB))", e);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "SaveFile", e);
            }
            if (hr < 0)
            {
                ReturnCodeRobAPI[] rcg = new ReturnCodeRobAPI[9]{ ReturnCodeRobAPI.SYS_CTRL_E_FAIL, 
                    ReturnCodeRobAPI.SYS_CTRL_E_UAS_REJECT, ReturnCodeRobAPI.ROB_E_FILE_NOT_FOUND,
                    ReturnCodeRobAPI.ROB_E_REMOTE_FILE_NOT_FOUND, ReturnCodeRobAPI.ROB_E_GENERAL_FILE_ERROR, 
                    ReturnCodeRobAPI.ROB_E_GENERAL_REMOTE_FILE_ERROR, ReturnCodeRobAPI.ROB_E_TRANSFER_ERROR,
                    ReturnCodeRobAPI.ROB_E_INVALIDENCODING, ReturnCodeRobAPI.ROB_E_INVALIDPATH
                };
                ExceptionHelp.GenerateException(this, "SaveFile", (ReturnCodeRobAPI)hr, rcg, GetLastError(_clientId, hr));
            }
        }

        /// <summary>
        /// This method renames a file.
        /// </summary>
        /// <param name="srcPath">The old name of the file.</param>
        /// <param name="destPath">The new name of the file.</param>
        public void RenameFile(string srcPath, string destPath)
        {
            int hr = 0;
            if (WarmStart)
            {
                ReturnCodeRobAPI[] rcg = new ReturnCodeRobAPI[1] { ReturnCodeRobAPI.ROB_E_NOTCONNECTED };
                ExceptionHelp.GenerateException(this, "RenameFile", ReturnCodeRobAPI.ROB_E_NOTCONNECTED, rcg, "RenameFile call while warmstarting");
            }
            try
            {
                bool src = IsLocalUSB(srcPath);
                bool dst = IsLocalUSB(destPath);
                // Any non-USB destination is renamed on the controller with AdtRenameFile,
                // whatever the source. With a USB destination, a USB source is moved locally, and
                // File.Move fails if the destination already exists. A controller source is
                // instead fetched to the USB path with AdtGetFile rather than renamed.
                if (!dst)
                {
                    hr = AdaptFileSystem.AdtRenameFile(_clientId, srcPath, destPath);
                }
                else
                {
                    if (src)
                    {
                        try
                        {
                            System.IO.File.Move(srcPath, destPath);
                        }
                        catch (Exception)
                        {
                            hr = -1;
                        }
                    }
                    else
                    {
                        hr = AdaptFileSystem.AdtGetFile(_clientId, srcPath, destPath);
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "RenameFile", e);
            }
            if (hr < 0)
            {
                ReturnCodeRobAPI[] rcg = new ReturnCodeRobAPI[6]{ ReturnCodeRobAPI.SYS_CTRL_E_FAIL, 
                    ReturnCodeRobAPI.SYS_CTRL_E_UAS_REJECT, ReturnCodeRobAPI.ROB_E_REMOTE_FILE_NOT_FOUND,
                    ReturnCodeRobAPI.ROB_E_GENERAL_REMOTE_FILE_ERROR, ReturnCodeRobAPI.ROB_E_INVALIDENCODING, 
                    ReturnCodeRobAPI.ROB_E_INVALIDPATH
                };
                ExceptionHelp.GenerateException(this, "RenameFile", (ReturnCodeRobAPI)hr, rcg, GetLastError(_clientId, hr));
            }
        }


        /// <summary>
        /// This method copies a file within the controller filesystem.
        /// </summary>
        /// <param name="srcPath">The source filename.</param>
        /// <param name="destPath">The destination filename.</param>
        public void CopyFile(string srcPath, string destPath)
        {
            int hr = 0;
            if (WarmStart)
            {
                ReturnCodeRobAPI[] rcg = new ReturnCodeRobAPI[1] { ReturnCodeRobAPI.ROB_E_NOTCONNECTED };
                ExceptionHelp.GenerateException(this, "CopyFile", ReturnCodeRobAPI.ROB_E_NOTCONNECTED, rcg, "CopyFile call while warmstarting");
            }
            try
            {
                bool src = IsLocalUSB(srcPath);
                bool dst = IsLocalUSB(destPath);
                // Routing follows the two USB flags. Controller to controller uses AdtCopyFileEx,
                // and USB to controller uses AdtPutFile. USB to USB uses an overwriting File.Copy
                // whose failure becomes -1, and controller to USB uses AdtGetFile.
                if (!dst)
                {
                    if (!src)
                    {
                        hr = AdaptFileSystem.AdtCopyFileEx(_clientId, srcPath, destPath);
                    }
                    else
                        hr = AdaptFileSystem.AdtPutFile(_clientId, srcPath, destPath);
                }
                else
                {
                    if (src)
                    {
                        try
                        {
                            System.IO.File.Copy(srcPath, destPath, true);
                        }
                        catch (Exception)
                        {
                            hr = -1;
                        }
                    }
                    else
                    {
                        hr = AdaptFileSystem.AdtGetFile(_clientId, srcPath, destPath);
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "RenameFile", e);
            }
            if (hr < 0)
            {
                ReturnCodeRobAPI[] rcg = new ReturnCodeRobAPI[10]{ ReturnCodeRobAPI.ROB_E_TIMEOUT, 
                    ReturnCodeRobAPI.ROB_E_NOTCONNECTED, ReturnCodeRobAPI.SYS_CTRL_E_FAIL, 
                    ReturnCodeRobAPI.SYS_CTRL_E_INVALID_CID, ReturnCodeRobAPI.SYS_CTRL_E_NOT_LOGGED_ON, 
                    ReturnCodeRobAPI.SYS_CTRL_E_SYSFAIL_REJECT, ReturnCodeRobAPI.SYS_CTRL_E_UAS_REJECT, 
                    ReturnCodeRobAPI.SYS_CTRL_E_FILE_NOT_FOUND, ReturnCodeRobAPI.ROB_E_INVALIDPATH, 
                    ReturnCodeRobAPI.SYS_CTRL_E_GENERAL_FILE_ERROR
                };
                ExceptionHelp.GenerateException(this, "CopyFile", (ReturnCodeRobAPI)hr, rcg, GetLastError(_clientId, hr));
            }
        }

        /// <summary>
        /// Recursively mirrors a local directory tree. The destination is created if missing, each
        /// file is copied over any existing one, and each subdirectory is copied by a recursive
        /// call into a folder of the same name. A missing source throws before anything is created.
        /// </summary>
        private static void CopyDirectories(DirectoryInfo source, string destDirectory)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }
            if (destDirectory == null)
            {
                throw new ArgumentNullException("destDirectory");
            }
            if (!source.Exists)
            {
                throw new ArgumentNullException("Source directory not found: " + source.FullName);
            }

            DirectoryInfo destination = new DirectoryInfo(destDirectory);
            if (!destination.Exists)
            {
                destination.Create();
            }

            // Copy files
            foreach (FileInfo file in source.GetFiles())
            {
                // Files are copied before subdirectories are entered. Path.Combine builds each
                // target from the destination's full path and the item's name.
                file.CopyTo(Path.Combine(destination.FullName, file.Name), true);
            }

            // Copy sub directories
            foreach (DirectoryInfo directory in source.GetDirectories())
            {
                CopyDirectories(directory, Path.Combine(destination.FullName, directory.Name));
            }
        }

        /// <summary>
        /// This method copies a file and all it's subfolders (except some well known hidden and system folders)
        /// within the controller file system, but it does not preserves Attributes, CreationTime or LastWriteTime 
        /// to the destination file and directories.
        /// </summary>
        /// <param name="srcPath">The source directory.</param>
        /// <param name="destPath">The destination directory.</param>
        public void CopyDirectory(string srcPath, string destPath)
        {
            int hr = 0;
            if (WarmStart)
            {
                ReturnCodeRobAPI[] rcg = new ReturnCodeRobAPI[1] { ReturnCodeRobAPI.ROB_E_NOTCONNECTED };
                ExceptionHelp.GenerateException(this, "CopyDirectory", ReturnCodeRobAPI.ROB_E_NOTCONNECTED, rcg, "CopyDirectory call while warmstarting");
            }
            try
            {
                bool src = IsLocalUSB(srcPath);
                bool dst = IsLocalUSB(destPath);
                // Same routing as CopyFile, but for whole trees. AdtCopyDirectoryEx works between
                // controller paths, PutDirectory copies from USB to the controller, and
                // GetDirectory copies from the controller to USB. USB to USB uses the local
                // recursive CopyDirectories, where any exception becomes -1.
                if (!dst)
                {
                    if (!src)
                    {
                        hr = AdaptFileSystem.AdtCopyDirectoryEx(_clientId, srcPath, destPath);
                    }
                    else
                        hr = AdaptFileSystem.PutDirectory(_clientId, srcPath, destPath);
                }
                else
                {
                    if (src)
                    {
                        // USB -> USB
                        try
                        {
                            DirectoryInfo sourceDirectory = new DirectoryInfo(srcPath);
                            CopyDirectories(sourceDirectory, destPath);
                        }
                        catch (Exception)
                        {
                            hr = -1;
                        }
                    }
                    else
                    {
                        hr = AdaptFileSystem.GetDirectory(_clientId, srcPath, destPath);
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "CopyDirectory", e);
            }
            if (hr < 0)
            {
                ReturnCodeRobAPI[] rcg = new ReturnCodeRobAPI[11]{ ReturnCodeRobAPI.ROB_E_TIMEOUT, 
                    ReturnCodeRobAPI.ROB_E_NOTCONNECTED, ReturnCodeRobAPI.SYS_CTRL_E_FAIL, 
                    ReturnCodeRobAPI.SYS_CTRL_E_INVALID_CID, ReturnCodeRobAPI.SYS_CTRL_E_NOT_LOGGED_ON, 
                    ReturnCodeRobAPI.SYS_CTRL_E_SYSFAIL_REJECT, ReturnCodeRobAPI.SYS_CTRL_E_UAS_REJECT, 
                    ReturnCodeRobAPI.SYS_CTRL_E_DIR_NOT_EXIST, ReturnCodeRobAPI.ROB_E_INVALIDPATH, 
                    ReturnCodeRobAPI.SYS_CTRL_E_CREATE_DIRECTORY, ReturnCodeRobAPI.SYS_CTRL_E_GENERAL_FILE_ERROR
                };
                ExceptionHelp.GenerateException(this, "CopyDirectory", (ReturnCodeRobAPI)hr, rcg, GetLastError(_clientId, hr));
            }
        }

        private FileSystemInfo[] GetFileSystemInfos(string path, string filter)
        {
            // Starts from an empty array, so a directory that does not exist yields no entries
            // instead of an error.
            FileSystemInfo[] fsi = new FileSystemInfo[0];
            try
            {
                DirectoryInfo info = new DirectoryInfo(path);
                if (info.Exists)
                {
                    // An empty or single-space filter means every entry: both "" and " " become
                    // "*".
                    if (filter == string.Empty || (filter == " "))
                    {
                        filter = "*";
                    }
                    fsi = info.GetFileSystemInfos(filter);
                }
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "GetFileSystemInfos", e);
            }
            return fsi;
        }

        /// <summary>
        /// Lists the local directory named by the current directory and tags each entry as
        /// Directory or File from its attributes. Size and times are not filled in.
        /// </summary>
        private void GetFilesFromUSBOnDevice(string filter, out DclFileInfo[] files)
        {
            files = new DclFileInfo[0];
            try
            {
                string path = _currentDirectory.ToString();
                FileSystemInfo[] sys = GetFileSystemInfos(path, filter);
                if (sys.Length > 0)
                {
                    List<DclFileInfo> fileList = new List<DclFileInfo>(sys.Length);
                    for (int i = 0; i < sys.Length; i++)
                    {
                        FileType type = FileType.File;
                        if (IsDirectory(sys[i].Attributes))
                        {
                            type = FileType.Directory;
                        }
                        // Every entry records the listed directory, the current directory string,
                        // as its path.
                        fileList.Add(new DclFileInfo(sys[i].Name, path, type, sys[i].Attributes));
                    }
                    files = fileList.ToArray();
                }
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "GetFilesFromUSBOnDevice 1", e);
            }
        }

        /// <summary>
        /// Spaces are trimmed from each segment of the filter before the collection overload builds
        /// the entries, and the collection is returned as an array.
        /// </summary>
        private void GetFilesFromUSBOnDevice(string filter, out DclFileInfoEx[] files)
        {
            files = new DclFileInfoEx[0];
            try
            {
                filter = RemoveSpace(filter);
                DclFileInfoExCollection fic;
                GetFilesFromUSBOnDevice(filter, out fic);
                files = fic.ToArray();
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "GetFilesFromUSBOnDevice 3", ex);
            }
        }

        /// <summary>
        /// Builds full entries with sizes and times from System.IO. A file's size comes from
        /// searching the directory for its own name and taking the first match. Directories get
        /// size 0.
        /// </summary>
        private void GetFilesFromUSBOnDevice(string filter, out DclFileInfoExCollection files)
        {
            files = new DclFileInfoExCollection(0);
            try
            {
                string path = _currentDirectory.ToString();
                FileSystemInfo[] sys = GetFileSystemInfos(path, filter);
                if (sys.Length > 0)
                {
                    files = new DclFileInfoExCollection(sys.Length);
                    DirectoryInfo info = new DirectoryInfo(path); 
                    for (int i = 0; i < sys.Length; i++)
                    {
                        FileType type = FileType.File;
                        if (IsDirectory(sys[i].Attributes))
                        {
                            type = FileType.Directory;
                        }
                        DclFileInfoEx dcl = new DclFileInfoEx(sys[i].Name, path, type, sys[i].Attributes);
                        if (type != FileType.Directory)
                        {
                            FileInfo[] filesWithName = info.GetFiles(sys[i].Name);
                            dcl.Size = filesWithName[0].Length;
                        }
                        else
                        {
                            dcl.Size = 0;
                        }
                        // Times come from the FileSystemInfo entry in the listing, not from the
                        // FileInfo lookup used for the size.
                        dcl.CreationTime = sys[i].CreationTime;
                        dcl.LastAccessTime = sys[i].LastAccessTime;
                        dcl.LastWriteTime = sys[i].LastWriteTime;
                        files.Add(dcl);
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "GetFilesFromUSBOnDevice 4", e);
            }
        }

        private bool IsDirectory(FileAttributes attr)
        {
            return (attr & FileAttributes.Directory) == FileAttributes.Directory;
        }

        private bool IsHidden(FileAttributes attr)
        {
            return (attr & FileAttributes.Hidden) == FileAttributes.Hidden;
        }

        /// <summary>
        /// Lists sourcePath by switching the current directory to it and restoring the previous
        /// value in finally. The caller's directory is therefore unchanged afterwards, even when
        /// the listing fails.
        /// </summary>
        public void GetFiles(string filter, string sourcePath, out DclFileInfo[] files)
        {
            string curDir = CurrentDirectory;
            files = null;
            try
            {
                CurrentDirectory = sourcePath;
                GetFiles(filter, out files);
            }
            catch (GeneralException e)
            {
                ExceptionHelp.ReThrowException(this, "GetFiles", e);
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "GetFiles", e);
            }
            finally
            {
                CurrentDirectory = curDir;
            }
        }


        /// <summary>
        /// Holds one native entry's name, type and attributes, so GetFilesEx can gather entries
        /// into a list before building DclFileInfo objects. As a struct it compares by field
        /// values, which List.Contains relies on when it looks for an existing "." entry.
        /// </summary>
        private struct FileX
        {
            public string Name;
            public FileType Type;
            public FileAttributes Attributes;
        }


        private string RemoveSpace(string path)
        {
            string returnPath = string.Empty;
            try
            {
                string[] pathElement = path.Split(new char[] { '/' });
                string[] pathElement2 = new string[pathElement.Length];
                for (int i = 0; i < pathElement.Length; i++)
                {
                    pathElement2[i] = pathElement[i].Trim();
                }

                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < pathElement2.Length; i++)
                {
                    sb.Append(pathElement2[i]);
                    if (i != pathElement2.Length - 1)
                    {
                        sb.Append("/");
                    }
                }
                returnPath = sb.ToString();
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "RemoveSpace", e);
            }
            return returnPath.Trim();
        }

        /// <summary>
        /// This method get all file names and folder names in the specified directory witch match the given pattern. 
        /// </summary>
        /// <param name="filter">The files and subdirectories matching this pattern will be returned.</param>
        /// <param name="files">The names of the files in the current directory.</param>
        public void GetFiles(string filter, out DclFileInfo[] files)
        {
            files = null;
            int hr = 0;
            try
            {   
                filter = RemoveSpace(filter);
                string path = CreatePath(_currentDirectory.ToString(), filter);
                RobFileInfo info = new RobFileInfo();
                string cdir = _currentDirectory.ToString();
                if (!IsLocalUSB(cdir))
                {
                    // The warm-start refusal applies only to controller listings. A USB current
                    // directory is listed locally even during a warm start.
                    if (WarmStart)
                    {
                        ReturnCodeRobAPI[] rcg = new ReturnCodeRobAPI[1] { ReturnCodeRobAPI.ROB_E_NOTCONNECTED };
                        ExceptionHelp.GenerateException(this, "GetFiles", ReturnCodeRobAPI.ROB_E_NOTCONNECTED, rcg, "GetFiles call while warmstarting");
                    }

                    int numFiles = 0;
                    int itemSize = 0;
                    IntPtr p = new IntPtr(0);
                    hr = AdaptFileSystem.AdtSearch(_clientId, path, ref p, ref numFiles, ref itemSize);
                    if (hr >= 0)
                    {
                        // A successful search always produces an array, which is empty when
                        // nothing matches. files stays null when the search fails.
                        files = new DclFileInfo[numFiles];
                        if (numFiles > 0)
                        {
                            IntPtr p2 = p;
                            for (int i = 0; i < numFiles; i++)
                            {
                                info = (RobFileInfo)Marshal.PtrToStructure(p2, info.GetType());
                                string name = Marshal.PtrToStringUni(info.Name);
                                // Each entry's directory is the current directory string, and its
                                // name is copied out of native memory before AdtFreeArray releases
                                // the array after the loop.
                                files[i] = new DclFileInfo(name, _currentDirectory.ToString(), info.Type, info.Attributes);
                                p2 = NextItem(p2, itemSize);
                            }
                            AdaptFileSystem.AdtFreeArray(p, numFiles);
                        }
                    }
                }
                else
                {
                    GetFilesFromUSBOnDevice(filter, out files);
                }
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "GetFiles", e);
            }
            if (hr < 0)
            {
                ReturnCodeRobAPI[] rcg = new ReturnCodeRobAPI[6]{ ReturnCodeRobAPI.SYS_CTRL_E_FAIL,
                    ReturnCodeRobAPI.SYS_CTRL_E_UAS_REJECT, ReturnCodeRobAPI.ROB_E_REMOTE_FILE_NOT_FOUND,
                    ReturnCodeRobAPI.ROB_E_GENERAL_REMOTE_FILE_ERROR, ReturnCodeRobAPI.ROB_E_INVALIDENCODING,
                    ReturnCodeRobAPI.ROB_E_CONNECT};
                ExceptionHelp.GenerateException(this, "GetFiles", (ReturnCodeRobAPI)hr, rcg, GetLastError(_clientId, hr));
            }
        }

        public void GetFilesEx(string filter, out DclFileInfo[] files)
        {
            files = null;
            int hr = 0;
            try
            {
                filter = RemoveSpace(filter);
                string path = CreatePath(_currentDirectory.ToString(), filter);
                bool isAbsolutePath = IsAbsolutePath(filter);
                if (isAbsolutePath) 
                    path = filter;

                RobFileInfo info = new RobFileInfo();
                if (!IsLocalUSB(path))
                {
                    if (WarmStart)
                    {
                        ReturnCodeRobAPI[] rcg = new ReturnCodeRobAPI[1] { ReturnCodeRobAPI.ROB_E_NOTCONNECTED };
                        ExceptionHelp.GenerateException(this, "CopyDirectory", ReturnCodeRobAPI.ROB_E_NOTCONNECTED, rcg, "CopyDirectory call while warmstarting");
                    }

                    int numFiles = 0;
                    int itemSize = 0;
                    IntPtr p = new IntPtr(0);
                    hr = AdaptFileSystem.AdtSearch(_clientId, path, ref p, ref numFiles, ref itemSize);
                    if (hr >= 0)
                    {
                        // Both lists are sized for the native count. The FileX list may grow by
                        // two when the navigation entries are added.
                        List<DclFileInfo> fileList = new List<DclFileInfo>(numFiles);
                        List<FileX> list = new List<FileX>(numFiles);

                        if (numFiles > 0)
                        {
                            IntPtr p2 = p;
                            
                            for (int i = 0; i < numFiles; i++)
                            {
                                info = (RobFileInfo)Marshal.PtrToStructure(p2, info.GetType());
                                FileX fx = new FileX();
                                fx.Name = Marshal.PtrToStringUni(info.Name);
                                fx.Type = info.Type;
                                fx.Attributes = info.Attributes;
                                list.Add(fx);
                                p2 = NextItem(p2, itemSize);
                            }
                            // On Windows CE devices or RC controllers, "." and ".." are appended
                            // when no entry exactly equal to the "." directory came back, so
                            // callers see both navigation entries. This happens only when the
                            // search returned at least one entry.
                            if (Environment.OSVersion.Platform == PlatformID.WinCE || (DclBase.ControllerType == ControllerType.RC))
                            {
                                FileX fx = new FileX();
                                fx.Name = ".";
                                fx.Type = FileType.Directory;
                                fx.Attributes = System.IO.FileAttributes.Directory;
                                if (!list.Contains(fx))
                                {
                                    fx.Name = ".";
                                    fx.Type = FileType.Directory;
                                    fx.Attributes = System.IO.FileAttributes.Directory;
                                    list.Add(fx);
                                    fx.Name = "..";
                                    fx.Type = FileType.Directory;
                                    fx.Attributes = System.IO.FileAttributes.Directory;
                                    list.Add(fx);
                                }
                            }
                            AdaptFileSystem.AdtFreeArray(p, numFiles);

                            // The directory recorded for each entry is the current directory,
                            // unless an absolute filter was given; in that case it is derived from
                            // the filter.
                            string directoryPath = Convert.ToString(_currentDirectory);
                            if (filter != string.Empty && filter == path)
                            {
                                // A device name such as "pc:" has no slash; it is read from its start.
                                int indexOfSlash = Math.Max(path.LastIndexOf('/'), 0);
                                int lengthOfFilter = path.Length - indexOfSlash;
                                if (path.Substring(indexOfSlash, lengthOfFilter).IndexOf('.') >= 0 || path.Substring(indexOfSlash, lengthOfFilter).IndexOf('*') >= 0)
                                {
                                    directoryPath = path.Substring(0, indexOfSlash) + "/";
                                }
                                else if (path.Substring(indexOfSlash, lengthOfFilter).Length == 1)
                                {
                                    directoryPath = path;
                                }
                                else
                                {
                                    directoryPath = path + "/";
                                }
                            }
                            for (int i = 0; i < list.Count; i++)
                            {
                                DclFileInfo file = new DclFileInfo(list[i].Name, directoryPath, list[i].Type, list[i].Attributes);
                                fileList.Add(file);
                            }
                        }
                        // Collected entries are converted in order. When the search found nothing,
                        // the result is an empty array.
                        files = fileList.ToArray();
                    }
                }
                else
                {
                    GetFilesFromUSBOnDevice(filter, out files);
                }
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "GetFiles", e);
            }
            if (hr < 0)
            {
                ReturnCodeRobAPI[] rcg = new ReturnCodeRobAPI[6]{ ReturnCodeRobAPI.SYS_CTRL_E_FAIL,
                    ReturnCodeRobAPI.SYS_CTRL_E_UAS_REJECT, ReturnCodeRobAPI.ROB_E_REMOTE_FILE_NOT_FOUND,
                    ReturnCodeRobAPI.ROB_E_GENERAL_REMOTE_FILE_ERROR, ReturnCodeRobAPI.ROB_E_INVALIDENCODING,
                    ReturnCodeRobAPI.ROB_E_CONNECT};
                ExceptionHelp.GenerateException(this, "GetFiles", (ReturnCodeRobAPI)hr, rcg, GetLastError(_clientId, hr));
            }
        }

        /// <summary>
        /// This method get all file names and folder names in the specified directory witch match the given pattern. 
        /// </summary>
        /// <param name="filter">The files and subdirectories matching this pattern will be returned.</param>
        /// <param name="files">The names of the files in the current directory.</param>
        public void GetFiles(string filter, out DclFileInfoEx[] files)
        {
            files = null;
            int hr = 0;
            filter = RemoveSpace(filter);
            string path = CreatePath(_currentDirectory.ToString(), filter);
            try
            {
                RobFileInfoEx info = new RobFileInfoEx();
                string cdir = _currentDirectory.ToString();
                if (!IsLocalUSB(cdir))
                {
                    int numFiles = 0;
                    int itemSize = 0;
                    IntPtr p = new IntPtr(0);
                    // The detailed search returns entries that also carry size and time stamps.
                    // This overload has no warm-start check.
                    hr = AdaptFileSystem.AdtSearchWithDetails(_clientId, path, ref p, ref numFiles, ref itemSize);
                    if (hr >= 0)
                    {
                        files = new DclFileInfoEx[numFiles];
                        if (numFiles > 0)
                        {
                            IntPtr p2 = p;
                            for (int i = 0; i < numFiles; i++)
                            {
                                info = (RobFileInfoEx)Marshal.PtrToStructure(p2, info.GetType());
                                string name = Marshal.PtrToStringUni(info.Name);
                                files[i] = new DclFileInfoEx(name, _currentDirectory.ToString(), info.Type, info.Attributes);
                                files[i].Size = info.Size;
                                // Creation time is rebuilt to the second, while access and write
                                // times also keep milliseconds. A field outside DateTime's
                                // accepted ranges makes the constructor throw, and that exception
                                // reaches the catch below.
                                files[i].CreationTime = new DateTime(info.CreationTime.Year, info.CreationTime.Month,
                                    info.CreationTime.Day, info.CreationTime.Hour, info.CreationTime.Minute, info.CreationTime.Second);
                                files[i].LastAccessTime = new DateTime(info.LastAccessTime.Year, info.LastAccessTime.Month, info.LastAccessTime.Day,
                                    info.LastAccessTime.Hour, info.LastAccessTime.Minute, info.LastAccessTime.Second, info.LastAccessTime.MilliSecond);
                                files[i].LastWriteTime = new DateTime(info.LastWriteTime.Year, info.LastWriteTime.Month, info.LastWriteTime.Day,
                                    info.LastWriteTime.Hour, info.LastWriteTime.Minute, info.LastWriteTime.Second,
                                    info.LastWriteTime.MilliSecond);
                                p2 = NextItem(p2, itemSize);
                            }
                            // Detailed arrays are released with AdtFreeInfoArray rather than
                            // AdtFreeArray, and only after every name has been copied.
                            AdaptFileSystem.AdtFreeInfoArray(p, numFiles);
                        }
                    }
                }
                else
                {
                    GetFilesFromUSBOnDevice(filter, out files);
                }
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "GetFiles", e);
            }
            if (hr < 0)
            {
                ReturnCodeRobAPI[] rcg = new ReturnCodeRobAPI[6]{ ReturnCodeRobAPI.SYS_CTRL_E_FAIL,
                    ReturnCodeRobAPI.SYS_CTRL_E_UAS_REJECT, ReturnCodeRobAPI.ROB_E_REMOTE_FILE_NOT_FOUND,
                    ReturnCodeRobAPI.ROB_E_GENERAL_REMOTE_FILE_ERROR, ReturnCodeRobAPI.ROB_E_INVALIDENCODING,
                    ReturnCodeRobAPI.ROB_E_CONNECT};
                ExceptionHelp.GenerateException(this, "GetFiles", (ReturnCodeRobAPI)hr, rcg,GetLastError(_clientId, hr));
            }
        }

        /// <summary>
        /// This method get all file names and folder names in the specified directory witch match the given pattern. 
        /// </summary>
        /// <param name="filter">The files and subdirectories matching this pattern will be returned.</param>
        /// <param name="files">The names of the files in the current directory.</param>
        public void GetFiles(string filter, out DclFileInfoExCollection files)
        {
            files = null;
            int hr = 0;
            // This overload does not trim spaces from the filter, unlike the array overloads, so
            // the path is the current directory plus the filter exactly as given.
            string path = CreatePath(_currentDirectory.ToString(), filter);
            try
            {
                RobFileInfoEx info = new RobFileInfoEx();
                string cdir = _currentDirectory.ToString();
                if (!IsLocalUSB(cdir))
                {
                    int numFiles = 0;
                    int itemSize = 0;
                    IntPtr p = new IntPtr(0);
                    hr = AdaptFileSystem.AdtSearchWithDetails(_clientId, path, ref p, ref numFiles, ref itemSize);
                    if (hr >= 0)
                    {
                        files = new DclFileInfoExCollection(numFiles);
                        if (numFiles > 0)
                        {
                            IntPtr p2 = p;
                            for (int i = 0; i < numFiles; i++)
                            {
                                info = (RobFileInfoEx)Marshal.PtrToStructure(p2, info.GetType());
                                string name = Marshal.PtrToStringUni(info.Name);
								// An entry named exactly "INTERNAL" (case-sensitive) has its
								// attributes replaced by Hidden alone, dropping any other flags.
								// Its Type is kept.
								if (name == "INTERNAL")
								{
                                    info.Attributes = FileAttributes.Hidden;
								}
                                DclFileInfoEx dcl = new DclFileInfoEx(name, _currentDirectory.ToString(), info.Type, info.Attributes);
                                dcl.Size = info.Size;
                                dcl.CreationTime = new DateTime(info.CreationTime.Year, info.CreationTime.Month,
                                    info.CreationTime.Day, info.CreationTime.Hour, info.CreationTime.Minute, info.CreationTime.Second);
                                dcl.LastAccessTime = new DateTime(info.LastAccessTime.Year, info.LastAccessTime.Month, info.LastAccessTime.Day,
                                    info.LastAccessTime.Hour, info.LastAccessTime.Minute, info.LastAccessTime.Second, info.LastAccessTime.MilliSecond);
                                dcl.LastWriteTime = new DateTime(info.LastWriteTime.Year, info.LastWriteTime.Month, info.LastWriteTime.Day,
                                    info.LastWriteTime.Hour, info.LastWriteTime.Minute, info.LastWriteTime.Second,
                                    info.LastWriteTime.MilliSecond);
                                files.Add(dcl);
                                p2 = NextItem(p2, itemSize);
                            }
                            AdaptFileSystem.AdtFreeInfoArray(p, numFiles);
                        }
                    }
                }
                else
                {
                    GetFilesFromUSBOnDevice(filter, out files);
                }
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "GetFiles", e);
            }
            if (hr < 0)
            {
                ReturnCodeRobAPI[] rcg = new ReturnCodeRobAPI[6]{ ReturnCodeRobAPI.SYS_CTRL_E_FAIL,
                    ReturnCodeRobAPI.SYS_CTRL_E_UAS_REJECT, ReturnCodeRobAPI.ROB_E_REMOTE_FILE_NOT_FOUND,
                    ReturnCodeRobAPI.ROB_E_GENERAL_REMOTE_FILE_ERROR, ReturnCodeRobAPI.ROB_E_INVALIDENCODING,
                    ReturnCodeRobAPI.ROB_E_CONNECT};
                ExceptionHelp.GenerateException(this, "GetFiles", (ReturnCodeRobAPI)hr, rcg,GetLastError(_clientId, hr));
            }
        }


        /// <summary>
        /// This method get file information for the specified file.
        /// </summary>
        /// <param name="fileInfo">The file for wich the information should be retrieved.</param>
        /// <param name="fileInfoEx">Containing the file information.</param>
        public void GetFileInfo(DclFileInfo fileInfo, out DclFileInfoEx fileInfoEx)
        {
            int hr = 0;
            fileInfoEx = null;
            try
            {
                RobFileInfoEx info = new RobFileInfoEx();
                // The USB test uses the entry's own path. The remote lookup joins Path and Name
                // with no separator, so Path must already end with '/': for example, "pc:/A/" plus
                // "b.mod" gives "pc:/A/b.mod".
                if (!IsLocalUSB(fileInfo.Path))
                {

                    int itemSize = 0;
                    IntPtr p = new IntPtr(0);
                    hr = AdaptFileSystem.AdtGetFileInfo(_clientId, fileInfo.Path + fileInfo.Name, ref p, ref itemSize);
                    if (hr >= 0)
                    {
                        info = (RobFileInfoEx)Marshal.PtrToStructure(p, info.GetType());
                        string name = Marshal.PtrToStringUni(info.Name);

                        // The resulting entry records the current directory as its directory, not
                        // fileInfo.Path, and takes its name from the controller's reply. The
                        // native structure is freed once its fields are copied.
                        fileInfoEx = new DclFileInfoEx(name, _currentDirectory.ToString(), info.Type, info.Attributes);
                        fileInfoEx.LastAccessTime = new DateTime(info.LastAccessTime.Year, info.LastAccessTime.Month, info.LastAccessTime.Day,
                            info.LastAccessTime.Hour, info.LastAccessTime.Minute, info.LastAccessTime.Second, info.LastAccessTime.MilliSecond);
                        fileInfoEx.LastWriteTime = new DateTime(info.LastWriteTime.Year, info.LastWriteTime.Month, info.LastWriteTime.Day,
                            info.LastWriteTime.Hour, info.LastWriteTime.Minute, info.LastWriteTime.Second, info.LastWriteTime.MilliSecond);
                        fileInfoEx.CreationTime = new DateTime(info.CreationTime.Year, info.CreationTime.Month, info.CreationTime.Day,
                            info.CreationTime.Hour, info.CreationTime.Minute, info.CreationTime.Second, info.CreationTime.MilliSecond);
                        fileInfoEx.Size = info.Size;
                        AdaptFileSystem.AdtFreeInfoStructure(p);
                    }
                }
                else
                {
                    // A USB path is a local path, looked up as it stands.
                    string sDir = fileInfo.Path;
                    // DirectoryInfo.GetFiles matches only files, so a directory name or a missing
                    // file leaves fileInfoEx null without an error. When several files match the
                    // name as a pattern, the first one is used.
                    DirectoryInfo directoryInfo = new DirectoryInfo(sDir);
                    if (directoryInfo.Exists)
                    {
                        FileInfo[] matchingFiles = directoryInfo.GetFiles(fileInfo.Name);
                        if (matchingFiles.Length > 0)
                        {
                            FileType type = FileType.File;
                            if (IsDirectory(matchingFiles[0].Attributes))
                            {
                                type = FileType.Directory;
                            }
                            fileInfoEx = new DclFileInfoEx(fileInfo.Name, fileInfo.Path, type, matchingFiles[0].Attributes);
                            fileInfoEx.Size = matchingFiles[0].Length;
                            fileInfoEx.CreationTime = matchingFiles[0].CreationTime;
                            fileInfoEx.LastAccessTime = matchingFiles[0].LastAccessTime;
                            fileInfoEx.LastWriteTime = matchingFiles[0].LastWriteTime;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "GetFileInfo", e);
            }
            if (hr < 0)
            {
                ReturnCodeRobAPI[] rcg = new ReturnCodeRobAPI[6]{ ReturnCodeRobAPI.SYS_CTRL_E_FAIL,
                    ReturnCodeRobAPI.SYS_CTRL_E_UAS_REJECT, ReturnCodeRobAPI.ROB_E_REMOTE_FILE_NOT_FOUND,
                    ReturnCodeRobAPI.ROB_E_GENERAL_REMOTE_FILE_ERROR, ReturnCodeRobAPI.ROB_E_INVALIDENCODING,
                    ReturnCodeRobAPI.ROB_E_CONNECT};
                ExceptionHelp.GenerateException(this, "GetFileInfo", (ReturnCodeRobAPI)hr, rcg,GetLastError(_clientId, hr));
            }
        }


        /// <summary>
        /// Get/Set current directory and also path to the temp dir. if changing directory.
        /// </summary>
        /// <value></value>
        public string CurrentDirectory
        {
            get
            {
                string directory = null;
                try
                {
                    // A builder that was never created, as after a failed connect, makes ToString
                    // throw here, and the catch hands that to ExceptionHelp.
                    directory = _currentDirectory.ToString();
                }
                catch (Exception e)
                {
                    ExceptionHelp.GenerateException(this, "Get CurrentDirectory", e);
                }
                return directory;
            }
            set
            {
                try
                {
                    // The builder is emptied and refilled in place. An empty value, including
                    // null, since appending null adds nothing, is replaced by the first fixed
                    // device name, and a '/' is added when missing. So "pc:/A" becomes "pc:/A/",
                    // and with no fixed device "" becomes "/".
                    _currentDirectory.Remove(0, _currentDirectory.Length);
                    _currentDirectory.Append(value);
                    if (_currentDirectory.ToString() == string.Empty)
                    {
                        _currentDirectory.Append(DeviceRoot());
                    }
                    if (!_currentDirectory.ToString().EndsWith("/"))
                    {
                        _currentDirectory.Append('/');
                    }
                }
                catch (Exception e)
                {
                    ExceptionHelp.GenerateException(this, "Set CurrentDirectory", e);
                }
            }
        }


        /// <summary>
        /// Get/Set the local temp directory on the PC. This is used when copying files to and from the PC.
        /// </summary>
        /// <value></value>
        public string LocalDirectory
        {
            get
            {
                string directory = null;
                try
                {
                    directory = _localDirectory.ToString();
                }
                catch (Exception e)
                {
                    ExceptionHelp.GenerateException(this, "Get LocalDirectory", e);
                }
                return directory;
            }
            set
            {
                try
                {
                    // Same in-place rewrite as CurrentDirectory, but without the device fallback.
                    // Only '/' is checked as a terminator, so a value ending in a backslash still
                    // gets a '/' appended.
                    _localDirectory.Remove(0, _localDirectory.Length);
                    _localDirectory.Append(value);
                    if (!_localDirectory.ToString().EndsWith("/"))
                    {
                        _localDirectory.Append('/');
                    }
                }
                catch (Exception e)
                {
                    ExceptionHelp.GenerateException(this, "Set LocalDirectory", e);
                }
            }
        }

        /// <summary>
        /// Get the Storage device reference where the system directory is found.
        /// </summary>
        public string SystemStorageDevice
        {
            get
            {
                string storageDevice = string.Empty;
                try
                {
                    // Uses the SYSTEM path cached by any instance and queries the controller only
                    // while that cache is empty.
                    if (string.IsNullOrEmpty(_env_system))
					{
						_env_system = GetEnvironmentVariable("SYSTEM");
					}
                    string path = _env_system;
                    if (path != string.Empty)
                    {
                        // The first non-empty segment, split on either slash, becomes the device.
                        // A segment ending in ':' is used as it is, so "pc:/system" gives "pc:".
                        // Any other segment is wrapped in slashes, so "/D/system" gives "/D/".
                        string[] sPath = path.Split(new char[] { '\\', '/' });
                        for (int i = 0; i < sPath.Length; i++)
                        {
                            if (sPath[i] != string.Empty)
                            {
                                if (sPath[i].EndsWith(":"))
                                {
                                    storageDevice = sPath[i];
                                    break;
                                }
                                else
                                {
                                    storageDevice = "/" + sPath[i] + "/";
                                    break;
                                }
                            }
                        }
                        if (storageDevice != string.Empty)
                        {
                            // The candidate is kept only if DirectoryExists confirms it.
                            // DirectoryExists may consult the storage device list or the
                            // controller and may raise a GeneralException, which the catch below
                            // rethrows.
                            if (!DirectoryExists(storageDevice))
                            {
                                storageDevice = string.Empty;
                            }
                        }
                    }
                }
                catch (GeneralException e)
                {
                    ExceptionHelp.ReThrowException(this, "SystemStorageDevice", e);
                }
                catch (Exception e)
                {
                    ExceptionHelp.GenerateException(this, "SystemStorageDevice", e);
                }
                return storageDevice;
            }
        }


        /// <summary>
        /// This method move one directory up.
        /// </summary>
        public string MoveUp()
        {
            string currentDirectory = string.Empty;
            string root = string.Empty;
            try
            {
                string prefixAbspath = string.Empty;
                string fullPath = _currentDirectory.ToString();
                // A ":/" after the first character marks an absolute path. Its device prefix is
                // split off here and added back later: "pc:/A/B/" gives the prefix "pc:" and the
                // rest "/A/B/".
                int firstSlashInPath = fullPath.IndexOf(":/");  // check for absolute path
                if (firstSlashInPath > 0)
                {
                    // rempove first slash/ split string
                    prefixAbspath = fullPath.Substring(0, firstSlashInPath + 1);
                    fullPath = fullPath.Substring(firstSlashInPath + 1);
                }
                // Leading and trailing slashes are trimmed so that Split yields only folder names.
                fullPath = fullPath.Trim(new char[] { '/' });
                string[] dirs = fullPath.Split(new char[] { '/' });
                // With two or more segments the last one is dropped: "pc:/A/B/" is rebuilt as
                // "pc:" + "/" + "A/" = "pc:/A/", and "/D/A/" with no prefix becomes "/D/". The
                // builder is replaced by a new instance rather than edited.
                if (dirs.Length > 1)
                {
                    _currentDirectory = new StringBuilder(prefixAbspath);
                    _currentDirectory.Append("/");
                    for (int i = 0; i < dirs.Length - 1; i++)
                    {
                        if (dirs[i] != string.Empty)
                        {
                            _currentDirectory.Append(string.Format("{0}/", dirs[i]));
                        }
                    }
                    currentDirectory = _currentDirectory.ToString();
                }
                else if (dirs[0] != root && dirs[0] != string.Empty)
                {
                    // With one segment the result is the bare prefix: "pc:/A/" becomes "pc:" with
                    // no trailing slash, and "/D/" becomes an empty current directory. When no
                    // segment remains, as for "pc:/", the directory is left unchanged and an empty
                    // string is returned.
                    _currentDirectory = new StringBuilder(prefixAbspath);
                    currentDirectory = _currentDirectory.ToString();
                }
                else
                {
                    currentDirectory = string.Empty;
                }
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "MoveUp", e);
            }
            return currentDirectory;
        }


        /// <summary>
        /// This method change the current directory to the specified directory
        /// </summary>
        /// <param name="directory">The directory to go to. The directory must exist.</param>
        public void MoveDown(string directory)
        {
            try
            {
                // The name is appended without checking that it exists. Trailing '/' and '\'
                // characters are removed and one '/' is added, so current "pc:/A/" plus "B\" gives
                // "pc:/A/B/".
                string path = directory;
                path = path.TrimEnd(new char[] { '/', '\\' });
                _currentDirectory.Append(path);
                _currentDirectory.Append("/");
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "MoveDown", e);
            }
        }

        /// <summary>
        /// Adds exactly one '/' when the directory lacks one: "pc:/A" + "x" and "pc:/A/" + "x" both
        /// give "pc:/A/x". An empty name yields the directory with its slash.
        /// </summary>
        private string CreatePath(string directory, string name)
        {
            string path = string.Empty;
            try
            {
                StringBuilder dir = new StringBuilder(directory);
                if (!dir.ToString().EndsWith("/"))
                {
                    dir.Append("/");
                }
                dir.Append(name);
                path = dir.ToString();
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "CreatePath", e);
            }
            return path;
        }

        /// <summary>
        /// Advances an unmanaged pointer by a byte count through a 64-bit value, so it works for
        /// both 32-bit and 64-bit pointers. The itemSize reported by the native search is the
        /// stride between entries.
        /// </summary>
        private IntPtr NextItem(IntPtr src, int offset)
        {
            long result = src.ToInt64();
            result += offset;
            return new IntPtr(result);
        }
        #endregion Internal helpers
    }
}
