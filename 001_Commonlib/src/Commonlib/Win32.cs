/*
 * Declares two user32 calls for window position and size, and a POINT laid out like the native
 * struct.
 */
using System;
using System.Runtime.InteropServices;

namespace Commonlib
{
    /// <summary>
    /// user32 窗口坐标与位置接口
    /// </summary>
    public class Win32
    {
        [StructLayout(LayoutKind.Sequential)]
        public struct POINT
        {
            public int X;
            public int Y;

            /// <summary>
            /// Convert.ToInt32 rounds halves to even, so 2.5 becomes 2 and 3.5 becomes 4.
            /// </summary>
            public POINT(System.Windows.Point point)
            {
                X = Convert.ToInt32(point.X);
                Y = Convert.ToInt32(point.Y);
            }
        }

        [DllImport("user32.dll")]
        public static extern bool ClientToScreen(IntPtr hWnd, ref POINT lpPoint);

        [DllImport("user32.dll")]
        public static extern bool MoveWindow(IntPtr hWnd, int X, int Y, int nWidth, int nHeight, bool bRepaint);
    }
}
