/*
 * Mirrors the Win32 COPYDATASTRUCT so WM_COPYDATA payloads can be read, with lpdata marshalled as
 * an ANSI string.
 */
using System;
using System.Runtime.InteropServices;

namespace DragFileProcessHelper
{
    public struct COPYDATASTRUCT
    {
        public IntPtr dwData;
        public int cbData;
        [MarshalAs(UnmanagedType.LPStr)]
        public string lpdata;
    }
}
