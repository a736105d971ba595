/*
 * Holds a calendar date and time as eight 16-bit fields for native interop.
 */
using System;
using System.Runtime.InteropServices;

namespace CyleNor.Core.Platform
{
	/// <summary>
	/// Sequential layout keeps fields in declared order, so reordering them changes the marshaled
	/// layout.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	internal struct WindowsTime
	{
		public Int16 Year;
		public Int16 Month;
		public Int16 DayInWeek;
		public Int16 Day;
		public Int16 Hour;
		public Int16 Minute;
		public Int16 Second;
		public Int16 Millisecond;
	}
}
