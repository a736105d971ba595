/*
 * Eight 16-bit fields in sequential layout, passed by reference to the native SetSystemTime call,
 * so field order matters.
 */
using System.Runtime.InteropServices;

namespace Skywalker.Core.Windows
{
    [StructLayout(LayoutKind.Sequential)]
    public struct WindowsTime
    {
        public short Year;
        public short Month;
        public short DayInWeek;
        public short Day;
        public short Hour;
        public short Minute;
        public short Second;
        public short Millisecond;
    } 
}
