using System;

namespace Skywalker.Core.Windows
{
    /// <summary>
    /// Sets the system date/time
    /// </summary>
    public class CSetDateTime
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public CSetDateTime() { }

        #region Public methods

        /// <summary>
        /// Set the system Date Time
        /// New time is provided by the parameter
        /// </summary>
        /// <param name="p_NewTime">New datetime</param>
        public void SetOsTime(DateTime p_NewTime)
        {
            WindowsTime dt = new WindowsTime();

            dt.Year = (short)p_NewTime.Year;
            dt.Month = (short)p_NewTime.Month;
            dt.DayInWeek = (short)p_NewTime.DayOfWeek;
            dt.Day = (short)p_NewTime.Day;
            dt.Hour = (short)p_NewTime.Hour;
            dt.Minute = (short)p_NewTime.Minute;
            dt.Second = (short)p_NewTime.Second;
            dt.Millisecond = (short)p_NewTime.Millisecond;

            if (!WindowHandles.SetSystemTime(ref dt))
                throw new InvalidOperationException("The system date/time could not be set.");
        }

        #endregion

    }
}
