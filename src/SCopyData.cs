/*
 * Fields keep their declared order for native marshalling, and lpData crosses as a pointer to a
 * null-terminated ANSI string.
 */
using System;
using System.Runtime.InteropServices;

// structure for form receiving commands
    [StructLayoutAttribute(LayoutKind.Sequential)]
    struct SCopyData
    {
        public System.IntPtr dwData;
        public int cbData;
        [MarshalAs(UnmanagedType.LPStr)]
        public string lpData;
    }
