/*
 * Finds the IDs of running processes by executable name on Windows through Toolhelp P/Invoke calls
 * into kernel32. GetPidWindows takes a process snapshot, walks its entries with Process32First and
 * then Process32Next, and collects every ID whose file name matches. It closes the snapshot handle
 * before returning.
 */
using System.Runtime.InteropServices;

namespace AuthenticationWebAPI.Util
{
    public class ProcessHelper
    {
        // Windows API used for enumerating processes with names
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern nint CreateToolhelp32Snapshot(SnapshotFlags dwFlags, uint th32ProcessID);

        [DllImport("kernel32.dll", CharSet = CharSet.Ansi, SetLastError = true)]
        private static extern bool Process32First(nint hSnapshot, ref ProcessEntry lppe);

        [DllImport("kernel32.dll", CharSet = CharSet.Ansi, SetLastError = true)]
        private static extern bool Process32Next(nint hSnapshot, ref ProcessEntry lppe);

        [DllImport("kernel32.dll")]
        private static extern bool CloseHandle(nint hObject);

        // Get the PID of processes with a specific executable name in Windows
        public static List<uint> GetPidWindows(string exeName)
        {
            List<uint> result = new List<uint>();
            // Both sides are uppercased with the invariant culture, giving an exact
            // case-insensitive match. For example, "app.exe" matches "APP.EXE" but not "app".
            exeName = exeName.ToUpperInvariant();

            nint snapshot = CreateToolhelp32Snapshot(SnapshotFlags.Process, 0);
            // A failed snapshot is signaled by InvalidHandleValue rather than zero, so this
            // comparison is the only failure check.
            if (snapshot == InvalidHandleValue)
                throw new InvalidOperationException("CreateToolhelp32Snapshot failed.");

            // dwSize must hold the marshalled struct size before the first call, otherwise the
            // native call rejects the entry.
            ProcessEntry entry = new ProcessEntry() { dwSize = (uint)Marshal.SizeOf<ProcessEntry>() };

            // If no first entry can be read, the result stays empty and the handle is still closed
            // below.
            if (Process32First(snapshot, ref entry))
            {
                do
                {
                    string exe = entry.szExeFile.ToUpperInvariant();
                    // Several running instances add several IDs, and no match yields an empty list
                    // rather than an error.
                    if (exe == exeName)
                        result.Add(entry.th32ProcessID);
                }
                while (Process32Next(snapshot, ref entry));
            }

            CloseHandle(snapshot);
            return result;
        }

        // Define the structures and flags as needed for the P/Invoke calls
        [Flags]
        private enum SnapshotFlags : uint { Process = 0x00000002 }
        private static readonly nint InvalidHandleValue = new(-1);

        /// <summary>
        /// The field order, types and sequential layout mirror the native entry so that the
        /// marshaller can fill it. Reordering or retyping the fields would corrupt every read.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct ProcessEntry
        {
            public uint dwSize;
            public uint cntUsage;
            public uint th32ProcessID;
            public nint th32DefaultHeapID;
            public uint th32ModuleID;
            public uint cntThreads;
            public uint th32ParentProcessID;
            public int pcPriClassBase;
            public uint dwFlags;
            /// <summary>
            /// The name is copied from a fixed-size inline character buffer of SizeConst
            /// characters, not from a pointer.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szExeFile;
        }
    }
}
