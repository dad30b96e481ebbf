using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

namespace DRAVEVIO.Robotics.BootServer {
	/// <summary>
	/// Groups the native declarations for AdaptBoot.dll. It is abstract and has only static
	/// members, so it is never instantiated. The library is loaded on the first call, not at
	/// startup. If the DLL cannot be found, that first call throws DllNotFoundException. If an
	/// export name below does not match the library, the call throws EntryPointNotFoundException.
	/// </summary>
	internal abstract class AdaptFileSystem {

		/// <summary>
		/// Connect to ADAPT file system interface.
		/// <param name="Url">An URL specifying the device to connect to, for example rfc2217://10.51.1.117:2000</param>
		/// <param name="ClientID">Identification of the connecting process a unique number is generated through
		/// the Robot Communication Database(RCD value)</param> 
		/// <param name="client">A pointer to an integer. The integer will
		/// be filled with the connection information. This should be assigned to NULL before connecting. If client
		/// points to an integer > 0 an attempt is made to reconnect.</param>
		/// <returns>0 OK
		///		  <0 error </returns>
		/// </summary>
		[System.Runtime.InteropServices.DllImport("AdaptBoot.dll", EntryPoint = "AdaptFileSystemConnect", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		internal static extern Int32 AdtConnect(System.String Url, System.UInt32 clientID, ref Int32 client);

		/// <summary>
		/// Disconnect from ADAPT file system interface.
		/// </summary >
		/// <param name="client">the connection to disconnect.</param>
		[System.Runtime.InteropServices.DllImport("AdaptBoot.dll", EntryPoint = "AdaptFileSystemDisconnect")]
		internal static extern void AdtDisconnect(System.Int32 client);

		/// <summary>
		/// Aborts work on one connection. This overload and the one without arguments differ only
		/// in their parameter list, so each C# call binds to its own export. Choose the overload
		/// carefully: the two are not interchangeable.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("AdaptBoot.dll", EntryPoint = "Abort", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		internal static extern System.Int32 Abort(System.Int32 client);

		/// <summary>
		/// Binds to the separate export "AbortX" and takes no connection handle. Its scope comes
		/// from the native library, not from any argument passed here.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("AdaptBoot.dll", EntryPoint = "AbortX", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		internal static extern System.Int32 Abort();

		/// <summary>
		/// Return the current remote working directory.
		/// </summary >
		/// <param name="client">the connection to use.</param>
		/// <param name="data">Pointer to location where remote directory will be returned.</param>
		/// <returns>0 OK
		///		  <0 error </returns>
		[DllImport("AdaptBoot.dll", EntryPoint = "GetCurrentRemoteDirectory")]
		internal static extern Int32 AdtGetCurrentDirectory(System.Int32 client, ref IntPtr path);

		/// <summary>
		/// Create a directory.
		/// </summary >
		/// <param name="client">the connection to use.</param>
		/// <param name="path">a path (URI) to the directory to create.</param>
		/// <returns>0 OK
		///		  <0 error </returns>
		[System.Runtime.InteropServices.DllImport("AdaptBoot.dll", EntryPoint = "CreateDir", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		[return: MarshalAs(System.Runtime.InteropServices.UnmanagedType.I4)]
		internal static extern Int32 AdtCreateDirectory(System.Int32 client, System.String path);

		/// <summary>
		/// Remove a directory. Directory must be empty if recursive equals false.
		/// </summary >
		/// <param name="client">the connection to use.</param>
		/// <param name="path">a path (URI) to the directory to remove.</param>
		/// <param name="recursive">Should files and sub directories also be removed</param>
		/// <returns>0 OK
		///		  <0 error </returns>
		[System.Runtime.InteropServices.DllImport("AdaptBoot.dll", EntryPoint = "RemoveDir", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		[return: MarshalAs(System.Runtime.InteropServices.UnmanagedType.I4)]
		internal static extern Int32 AdtRemoveDirectory(System.Int32 client, System.String path, System.Boolean recursive);

		/// <summary>
		/// Remove a file.
		/// </summary >
		/// <param name="client">the connection to use.</param>
		/// <param name="path">a path (URI) to the file to remove.</param>
		/// <returns>0 OK
		///		  <0 error </returns>
		[System.Runtime.InteropServices.DllImport("AdaptBoot.dll", EntryPoint = "DelFile", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		[return: MarshalAs(System.Runtime.InteropServices.UnmanagedType.I4)]
		internal static extern Int32 AdtRemoveFile(System.Int32 client, System.String path);

		/// <summary>
		/// Rename a file or a directory.
		/// </summary >
		/// <param name="client">the connection to use.</param>
		/// <param name="srcPath">a path (URI) to the file or directory to rename.</param>
		/// <param name="newPath">a path (URI) to the new name.</param>
		/// <returns>0 OK
		///		  <0 error </returns>
		[System.Runtime.InteropServices.DllImport("AdaptBoot.dll", EntryPoint = "Rename", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		[return: MarshalAs(System.Runtime.InteropServices.UnmanagedType.I4)]
		internal static extern Int32 AdtRenameFile(System.Int32 client, System.String srcPath, System.String newPath);

		/// <summary>
		/// Copy a file.
		/// </summary >
		/// <param name="client">the connection to use.</param>
		/// <param name="srcPath">a path (URI) to the file to copy from.</param>
		/// <param name="newPath">a path (URI) to the file to copy to.</param>
		/// <returns>0 OK, <0 error </returns>
		[DllImport("AdaptBoot.dll", EntryPoint = "CopyFileExx", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		internal static extern Int32 AdtCopyFileEx(System.Int32 client, System.String srcPath, System.String newPath);

		/// <summary>
		/// Copy a directory.
		/// </summary >
		/// <param name="client">the connection to use.</param>
		/// <param name="srcPath">a path (URI) to the file to copy from.</param>
		/// <param name="newPath">a path (URI) to the file to copy to.</param>
		/// <returns>0 OK, <0 error </returns>
		[DllImport("AdaptBoot.dll", EntryPoint = "CopyDirectoryEx", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		internal static extern Int32 AdtCopyDirectoryEx(System.Int32 client, System.String srcPath, System.String newPath);

		/// <summary>
		/// Put a file onto the robot
		/// <param name="client">the connection to use.</param>
		/// <param name="srcPath">a path (URI) to the file to put.</param>
		/// <param name="destPath">a path (URI) to the destination.</param> 
		/// <returns>0 OK
		///		  <0 error </returns>
		/// </summary>
		[System.Runtime.InteropServices.DllImport("AdaptBoot.dll", EntryPoint = "PutFile", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		[return: MarshalAs(System.Runtime.InteropServices.UnmanagedType.I4)]
		internal static extern Int32 AdtPutFile(System.Int32 client, System.String srcPath, System.String destPath);

		/// <summary>
		/// Get a file from the robot.
		/// <param name="client">the connection to use.</param>
		/// <param name="srcPath">a path (URI) to the file to put.</param>
		/// <param name="destPath">a path (URI) to the destination.</param>
		/// <returns>0 OK
		///		  <0 error </returns>
		/// </summary>
		[System.Runtime.InteropServices.DllImport("AdaptBoot.dll", EntryPoint = "GetFile", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		[return: MarshalAs(System.Runtime.InteropServices.UnmanagedType.I4)]
		internal static extern Int32 AdtGetFile(System.Int32 client, System.String srcPath, System.String destPath);

		/// <summary>
		/// Search for files.
		/// <param name="client">the connection to use.</param>
		/// <param name="filter">string of files to look for, can contain wild card character '*'.</param>
		/// <param name="fileList">string where directory listing is returned</param>
		/// <param name="noOfItems">number of files stored in fileList</param>
		/// <param name="size">size of string fileList</param>
		/// <returns>0 OK
		///		  <0 error </returns>
		/// </summary>
		[DllImport("AdaptBoot.dll", EntryPoint = "Search", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		internal static extern Int32 AdtSearch(
			Int32 client, String filter, ref IntPtr result, ref Int32 noOfItems, ref Int32 size);

		/// <summary>
		/// Search for files (returning extended information about the files).
		/// <param name="client">the connection to use.</param>
		/// <param name="filter">string of files to look for, can contain wild card character '*'.</param>
		/// <param name="fileList">string where directory listing is returned</param>
		/// <param name="noOfItems">number of files stored in fileList</param>
		/// <param name="size">size of string fileList</param>
		/// <returns>0 OK
		///		  <0 error </returns>
		/// </summary>
		[DllImport("AdaptBoot.dll", EntryPoint = "SearchWithDetails", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		internal static extern Int32 AdtSearchWithDetails(
			Int32 client, String filter, ref IntPtr result, ref Int32 noOfItems, ref Int32 size);

		/// <summary>
		/// Return information about a file.
		/// <param name="client">the connection to use.</param>
		/// <param name="path">path to the file of which info should be given.</param>
		/// <param name="info">Structure where info is to be stored</param>
		/// <param name="size">size of string fileList</param>
		/// <returns>0 OK
		///		  <0 error </returns>
		/// </summary>
		[DllImport("AdaptBoot.dll", EntryPoint = "GetFileInfo", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		internal static extern Int32 AdtGetFileInfo(Int32 client, String path, ref System.IntPtr info, ref Int32 size);

		/// <summary>
		/// Resolves expression with environment variables inside for instance "$(HOME)" to "HOME" environment value
		/// Requires an IOModule of version 6.02 or later
		/// <param name="client">the connection to use.</param>
		/// <param name="path">expression with variables</param>
		/// <param name="info">resulting expression</param>
		/// <returns>0 OK
		///		  <0 error </returns>
		/// </summary>
		[DllImport("AdaptBoot.dll", EntryPoint = "HandleEnvironmentVariable", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		internal static extern Int32 AdtHandleEnvironmentVariable(Int32 client, String path, out System.IntPtr info);

		/// <summary>
		/// Check if some directory exists.
		/// <param name="client">the connection to use.</param>
		/// <param name="path">path to the directory being checked.</param>
		/// <param name="bExist">the out value:
		/// TRUE - such directory exists
		/// FALSE - passed path isn't directory</param>
		/// <returns>0 OK
		///		  <0 error </returns>
		/// </summary>
		[DllImport("AdaptBoot.dll", EntryPoint = "DirectoryExists", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		internal static extern Int32 AdtDirectoryExists(Int32 client, String path, ref Int32 bExist);

		/// <summary>
		/// Set timeout for this client
		/// <param name="client">the connection to use.</param>
		/// <param name="timeout">timeout in milli seconds.</param>
		/// <returns>0 OK
		///		  <0 error </returns>
		/// </summary>
		[DllImport("AdaptBoot.dll", EntryPoint = "AdaptFileSystemSetTimeout")]
		[return: MarshalAs(System.Runtime.InteropServices.UnmanagedType.I4)]
		internal static extern Int32 SetTimeout(Int32 client, uint time);

		/// <summary>
		/// Free string data that has been allocated inside the library.
		/// <param name="str">data to free</param>
		/// <returns>void</returns>
		/// </summary>
		[DllImport("AdaptBoot.dll", EntryPoint = "FreeString")]
		internal static extern void AdtFreeString(IntPtr str);

		/// <summary>
		/// Free array of strings data that has been allocated inside the library.
		/// <param name="data">data to free</param>
		/// <param name="nFiles">number of entries</param>
		/// <returns>void</returns>
		/// </summary>
		[DllImport("AdaptBoot.dll", EntryPoint = "FreeArray")]
		internal static extern void AdtFreeArray(IntPtr data, Int32 nFiles);

		/// <summary>
		/// Free info data that has been allocated inside the library.
		/// <param name="data">data to free</param>
		/// <param name="nFiles">number of entries</param>
		/// <returns>void</returns>
		/// </summary>
		[DllImport("AdaptBoot.dll", EntryPoint = "FreeInfoArray")]
		internal static extern void AdtFreeInfoArray(IntPtr data, Int32 nFiles);

		/// <summary>
		/// Free info data that has been allocated inside the library.
		/// <param name="data">data to free</param>
		/// <returns>void</returns>
		/// </summary>
		[DllImport("AdaptBoot.dll", EntryPoint = "FreeInfoStructure")]
		internal static extern void AdtFreeInfoStructure(IntPtr data);

		/// <summary>
		/// Return error information that can be retrieved from the library.
		/// This is controller dependent.
		/// <param name="Robot client id or 0 for non connection specific error msgs.</param>
		/// <param name="Error details</param>
		/// <returns>0 OK
		///		  <0 error </returns>
		/// </summary>
		[DllImport("AdaptBoot.dll", EntryPoint = "AdaptFileSystemGetLastErrorInfo")]
		internal static extern Int32 GetLastErrorInfo(Int32 client, ref IntPtr refName);

		/// <summary>
		/// Return general error information that can be retrieved from the library.
		/// <param name="Error details</param>
		/// <returns>0 OK
		///		  <0 error </returns>
		/// </summary>
		[DllImport("AdaptBoot.dll", EntryPoint = "AdaptFileSystemGetLastErrorInfoGeneral")]
		internal static extern Int32 GetLastErrorInfoGeneral(ref IntPtr refName);

		/// <summary>
		/// Get a directory from the robot (FTP only)
		/// </summary >
		/// <param name="client">the connection to use.</param>
		/// <param name="remoteName">the remote directory</param>
		/// <param name="localName">the local directory</param>
		/// <returns>0 OK
		///		  <0 error </returns>
		[System.Runtime.InteropServices.DllImport("AdaptBoot.dll", EntryPoint = "GetDirectory", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		[return: MarshalAs(System.Runtime.InteropServices.UnmanagedType.I4)]
		internal static extern Int32 GetDirectory(Int32 client, String remoteName, String localName);

		/// <summary>
		/// Put a directory onto the robot (FTP only)
		/// </summary >
		/// <param name="client">the connection to use.</param>
		/// <param name="localName">the local directory</param>
		/// <param name="remoteName">the remote directory</param>
		/// <returns>0 OK
		///		  <0 error </returns>
		[System.Runtime.InteropServices.DllImport("AdaptBoot.dll", EntryPoint = "PutDirectory", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		internal static extern Int32 PutDirectory(Int32 client, String localName, String remoteName);

	}


	/// <summary>
	/// Holds the basic details of one remote file. C# structs default to sequential layout. If
	/// values of this type are read from memory the library fills in, keep the field order and
	/// types unchanged, or the fields will be read at the wrong offsets.
	/// </summary>
	internal struct RobFileInfo {

		/// <summary>
		/// Points to a string the library owns, not a managed string. Read it before the matching
		/// free call runs; afterwards the pointer dangles.
		/// </summary>
		public System.IntPtr Name;

		/// <summary>
		/// An enum field, so it takes the size of that enum's underlying type. Changing that type
		/// shifts every field after it.
		/// </summary>
		public FileType Type;

		/// <summary>
		/// System.IO.FileAttributes has an int underlying type, so this field takes four bytes in
		/// the layout.
		/// </summary>
		public FileAttributes Attributes;

		/// <summary>
		/// Copies the fields one by one. Name is copied as a raw pointer, so the copy and the
		/// source refer to the same native string. Freeing it through one leaves the other
		/// dangling.
		/// </summary>
		private RobFileInfo(RobFileInfo fInfo)
		{
			// Copies the address only, not the characters it points to.
			this.Name = fInfo.Name;
			this.Type = fInfo.Type;
			this.Attributes = fInfo.Attributes;
		}

	}
	/// <summary>
	/// A remote file time as the native library writes it: seven 32-bit fields in this order.
	/// </summary>
	internal struct RobSystemTime {

		public int Year;

		public int Month;

		public int Day;

		public int Hour;

		public int Minute;

		public int Second;

		public int MilliSecond;

	}
	/// <summary>
	/// Extended details of one remote file, as returned with the richer search. The first three
	/// fields match RobFileInfo in the same order. The same layout rule applies: do not reorder,
	/// insert or retype fields while native memory is read into this struct.
	/// </summary>
	internal struct RobFileInfoEx {

		/// <summary>
		/// A library-owned string pointer, as in RobFileInfo. It becomes invalid once the data
		/// holding it has been freed.
		/// </summary>
		public System.IntPtr Name;

		public FileType Type;

		public FileAttributes Attributes;

		/// <summary>
		/// The three time fields share one type and keep a fixed order: creation, last access, last
		/// write. Swapping any two silently mixes up the timestamps rather than failing.
		/// </summary>
		public RobSystemTime CreationTime;

		public RobSystemTime LastAccessTime;

		public RobSystemTime LastWriteTime;

		/// <summary>
		/// Stored as a 64-bit value, so sizes above 2 GB fit. For example, 3 GB is 3221225472
		/// bytes, which would overflow an Int32. Narrowing this field would also shift the layout.
		/// </summary>
		public long Size;

		/// <summary>
		/// Copies every field. As with RobFileInfo, Name is copied as a pointer, so both structs
		/// share one native string with a single owner.
		/// </summary>
		private RobFileInfoEx(RobFileInfoEx robInfo)
		{
			// Copies the address only. Whatever frees the original also invalidates this copy's
			// Name.
			this.Name = robInfo.Name;
			this.Type = robInfo.Type;
			this.Attributes = robInfo.Attributes;
			// RobSystemTime values are copied as whole struct values, so the copy keeps its own
			// timestamps rather than a reference to the source's.
			this.CreationTime = robInfo.CreationTime;
			this.LastAccessTime = robInfo.LastAccessTime;
			this.LastWriteTime = robInfo.LastWriteTime;
			this.Size = robInfo.Size;
		}

	}
}
