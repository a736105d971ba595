using System;
using System.Runtime.InteropServices;

namespace Skywalker.Core.Windows
{
    /// <summary>
    /// Encapsulates Windows API functions
    /// </summary>
    public class WindowHandles
    {
        #region Working with Windows

        /// <summary>
        /// Brings a child window to a parent window
        /// </summary>
        [DllImport("user32.dll")]
        public static extern Int32 SetParent(IntPtr hWndChild, IntPtr hWndNewParent);

        #endregion

        #region Working with Memory

        /// <summary>
        /// Copy a memory area to another part of memory
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint="RtlMoveMemory")]
        public static extern Int32 RtlMoveMemory(IntPtr p_Dst, IntPtr p_Src, Int64 p_Len);

        #endregion

        #region Clock related

        /// <summary>
        /// Changes of the system time
        /// </summary>
        [DllImport("kernel32.dll", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
        public static extern bool SetSystemTime(ref WindowsTime p_newTime);

        #endregion

    }
}
