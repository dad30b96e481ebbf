using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace DRAVEVIO.Robotics.Tps.Windows.Forms
{
	/// <summary>
	/// Detects whether the code runs inside a designer process.
	/// </summary>
	public abstract class WINAPIProcess
	{
		private static bool _designmode;
		private static bool _designmodeinitialized;

		[DllImport("KERNEL32.DLL")]
		private static extern int CreateToolhelp32Snapshot(uint flags, int processid);
		[DllImport("KERNEL32.DLL")]
		private static extern int Process32First(int handle, ref ProcessEntry32 pe);
		[DllImport("KERNEL32.DLL")]
		private static extern int Process32Next(int handle, ref ProcessEntry32 pe);
		[DllImport("KERNEL32.DLL")]
		private static extern int CloseHandle(int handle);

		static WINAPIProcess()
		{
		}

		private static string FindProcessNameById(int id)
		{
			// Flag 2 requests a process snapshot, and process id 0 means the whole system.
			int snapshot = CreateToolhelp32Snapshot(2, 0);
			ProcessEntry32 entry = new ProcessEntry32();
			// The size must be set before enumeration: the size this struct marshals to, 296 bytes
			// in a 32-bit process.
			entry.dwSize = (uint)Marshal.SizeOf(typeof(ProcessEntry32));
			string name = string.Empty;
			// Enumeration starts with Process32Next, so the first entry of the snapshot is never
			// examined.
			while (Process32Next(snapshot, ref entry) != 0)
			{
				name = entry.szExeFile.ToString();
				if (entry.th32ProcessID == id)
				{
					// The snapshot handle is closed on both exit paths.
					CloseHandle(snapshot);
					return name;
				}
			}
			CloseHandle(snapshot);
			return string.Empty;
		}

		public static bool DesignMode
		{
			get
			{
				// The check runs once per process; later calls return the cached result.
				if (!_designmodeinitialized)
				{
					// The snapshot API is not used on Windows CE, so design mode there is always
					// false.
					if (Environment.OSVersion.Platform != PlatformID.WinCE)
					{
						Process process = Process.GetCurrentProcess();
						string name = FindProcessNameById(process.Id);
						// The match is case-insensitive on the executable name only, so any
						// process with one of these names counts as a designer.
						if (name.ToLower().Equals("devenv.exe") || name.ToLower().Equals("robotstudio.exe"))
						{
							_designmode = true;
						}
					}
					_designmodeinitialized = true;
				}
				return _designmode;
			}
		}

		private struct ProcessEntry32
		{
			public uint dwSize;
			public uint cntUsage;
			public uint th32ProcessID;
			public IntPtr th32DefaultHeapID;
			public uint th32ModuleID;
			public uint cntThreads;
			public uint th32ParentProcessID;
			public int pcPriClassBase;
			public uint dwFlags;
			/// <summary>
			/// ByValTStr with 260 (MAX_PATH) chars must match the native fixed buffer, or the
			/// offsets of later reads will drift.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
			public string szExeFile;
		}
	}
}
