namespace CyleNor.Core.Platform.Windows
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Windows API functions used by the Windows platform
    /// </summary>
    internal static class WindowsInvoke
    {
        /// <summary>
        /// Whether the process runs under WOW64 (a 32 bit process on 64 bit Windows)
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CallingConvention = CallingConvention.Winapi)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool IsWow64Process(IntPtr p_Process, out bool p_Wow64Process);
    }
}
