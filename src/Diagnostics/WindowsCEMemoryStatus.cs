using System;
using System.Windows.Forms;

namespace DRAVEVIO.Robotics.Diagnostics
{
	/// <summary>
	/// Structure for ex. storage cards and similar devices
	/// </summary>
	public struct CapacityInfo
	{
		public ulong TotalCapacity;
		public ulong AvailableCapacity;
		public ulong UsedCapacity;
	}

	/// <summary>
	/// This structure is the .NET Compact Framework equivalent to Windows CE MEMORYSTATUS structure
	/// </summary>
	internal struct MEMORYSTATUS
	{
		public uint dwLength;
		public uint dwMemoryLoad;
		public uint dwTotalPhys;
		public uint dwAvailPhys;
		public uint dwTotalPageFile;
		public uint dwAvailPageFile;
		public uint dwTotalVirtual;
		public uint dwAvailVirtual;
	}

	/// <summary>
	/// Two 4-byte fields followed by seven 8-byte ones give 64 bytes with no padding. Keep this
	/// order and these widths wherever the layout must match native code.
	/// </summary>
	public struct MEMORYSTATUSEX
	{
		public Int32 dwLength;
		public Int32 dwMemoryLoad;
		public UInt64 ullTotalPhys;
		public UInt64 ullAvailPhys;
		public UInt64 ullTotalPageFile;
		public UInt64 ullAvailPageFile;
		public UInt64 ullTotalVirtual;
		public UInt64 ullAvailVirtual;
		public UInt64 ullAvailExtendedVirtual;
	}

}
