/*
 * Reports memory and storage capacity as CapacityInfo values. On WinCE the figures come from the
 * coredll functions and on other platforms from the kernel32 functions. The platform check in each
 * method makes every call go to one set of imports, and P/Invoke binds an import only when it is
 * first called, so the other library is never loaded. Any exception is rethrown as a plain
 * Exception whose message holds the method name and the text of the original exception.
 */
using System;
using System.Runtime.InteropServices;

namespace DRAVEVIO.Robotics.Diagnostics
{
    public abstract class FlexPendant
    {

        /// <summary>
        /// Field order and widths follow the Win32 MEMORYSTATUS layout, which the native call fills
        /// in place, so the fields must not be reordered or resized.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct MEMORYSTATUS
        {
            public UInt32 dwLength; 
            public UInt32 dwMemoryLoad; 
            public UInt32 dwTotalPhys; 
            public UInt32 dwAvailPhys; 
            public UInt32 dwTotalPageFile; 
            public UInt32 dwAvailPageFile; 
            public UInt32 dwTotalVirtual; 
            public UInt32 dwAvailVirtual;
        }

        /// <summary>
        /// Two 32-bit fields and seven 64-bit fields add up to 64 bytes, which is the size written
        /// into dwLength before the call.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct MEMORYSTATUSEX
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
        
        [DllImport("coredll", EntryPoint = "GlobalMemoryStatus")]
        private static extern void GlobalMemoryStatusCE(ref MEMORYSTATUS buf);
        [DllImport("kernel32")]
        private static extern void GlobalMemoryStatusEx(ref MEMORYSTATUSEX buf);

        /// <summary>
        /// MemoryInfo
        /// </summary>
        /// <returns>CapacityInfo</returns>
        public static CapacityInfo GetMemoryInfo()
        {
            try
            {
                // The local is declared without new, so every field must be assigned on each
                // branch before it can be returned.
                CapacityInfo memoryInfo;

                if(Environment.OSVersion.Platform == PlatformID.WinCE)
                {
                    #region Unload一FP-3.1
                    MEMORYSTATUS memoryStatus = new MEMORYSTATUS();
                    GlobalMemoryStatusCE(ref memoryStatus);
                    // Physical RAM figures. Used is total minus available, so 256 MB total with
                    // 100 MB available gives 156 MB used.
                    memoryInfo.TotalCapacity = memoryStatus.dwTotalPhys;
                    memoryInfo.AvailableCapacity = memoryStatus.dwAvailPhys;
                    memoryInfo.UsedCapacity = memoryStatus.dwTotalPhys - memoryStatus.dwAvailPhys;
                    #endregion
                }
                else
                {
                    #region Unload一PC、FP-4.0(and later)
                    MEMORYSTATUSEX memoryStatus = new MEMORYSTATUSEX();
                    // The native function reads the structure size from dwLength before it fills
                    // in the rest.
                    memoryStatus.dwLength = 64;
                    GlobalMemoryStatusEx(ref memoryStatus);
                    // This branch reports page-file totals, not physical memory.
                    memoryInfo.TotalCapacity = memoryStatus.ullTotalPageFile;
                    memoryInfo.AvailableCapacity = memoryStatus.ullAvailPageFile;
                    memoryInfo.UsedCapacity = memoryStatus.ullTotalPageFile - memoryStatus.ullAvailPageFile;
                    #endregion
                }

                return memoryInfo;
            }
            catch(Exception ex)
            {
                // The original exception is not kept as InnerException; only its text survives,
                // inside the new message.
                throw new Exception("Exception in DRAVEVIO.Robotics.Diagnostics::GetMemoryInfo(),error:" + ex.ToString());
            }
        }

        [DllImport("coredll.dll")]
        private static extern int GetSystemMemoryDivision(out uint lpdwStorePages, out uint lpdwRamPages, out uint lpdwPageSize);

        [DllImport("coredll", EntryPoint = "GetDiskFreeSpaceEx")]
        private static extern bool GetDiskFreeSpaceExCE(string lpDirectoryName, out UInt64 lpFreeBytesAvailable, out UInt64 lpTotalNumberOfBytes, out UInt64 lpTotalNumberOfFreeBytes);

        [DllImport("kernel32")]
        private static extern bool GetDiskFreeSpaceEx(string lpDirectoryName, out UInt64 lpFreeBytesAvailable, out UInt64 lpTotalNumberOfBytes, out UInt64 lpTotalNumberOfFreeBytes);

        /// <summary>
        /// DiskInfo
        /// </summary>
        /// <returns>CapacityInfo</returns>
        public static CapacityInfo GetDiskInfo()
        {
            try
            {
                CapacityInfo diskInfo;
                
                if(Environment.OSVersion.Platform == PlatformID.WinCE)
                {
                    uint storePages, ramPages, pageSize;
                    ulong freeBytesAvailable, totalNumberOfBytes, totalNumberOfFreeBytes;
                    // Total storage is the object-store page count times the page size, and free
                    // bytes come from GetDiskFreeSpaceEx. For example, 4096 pages of 4096 bytes
                    // give 16 MB total, and with 6 MB free that leaves 10 MB used.
                    GetSystemMemoryDivision(out storePages, out ramPages, out pageSize);
                    GetDiskFreeSpaceExCE(null, out freeBytesAvailable, out totalNumberOfBytes, out totalNumberOfFreeBytes);
                    diskInfo.TotalCapacity = storePages * pageSize;
                    diskInfo.UsedCapacity = storePages * pageSize - totalNumberOfFreeBytes;
                    diskInfo.AvailableCapacity = totalNumberOfFreeBytes;
                }
                else
                {
                    ulong freeBytesAvailable, totalNumberOfBytes, totalNumberOfFreeBytes;
                    // A null directory name makes the Win32 call report on the root of the current
                    // disk.
                    GetDiskFreeSpaceEx(null, out freeBytesAvailable, out totalNumberOfBytes, out totalNumberOfFreeBytes);

                    // Used space is total bytes minus total free bytes, not minus the bytes
                    // available to the caller.
                    diskInfo.TotalCapacity = totalNumberOfBytes;
                    diskInfo.UsedCapacity = totalNumberOfBytes - totalNumberOfFreeBytes;
                    diskInfo.AvailableCapacity = totalNumberOfFreeBytes;
                }
                return diskInfo;
            }
            catch(Exception ex)
            {
                throw new Exception("Exception in DRAVEVIO.Robotics.Diagnostics::GetDiskInfo(),error:" + ex.ToString());
            }
        }
    }

}
