using System;
using System.Globalization;
using System.Collections.Generic;
using System.Text;

namespace Skywalker.Core.Windows
{
    /// <summary>
    /// Defines the state of the Skywalker start
    /// </summary>
    public enum EStartState
    {
        Launch,
        Initialization,
        Skywalker,          // skywalker.exe loaded
        Subsystems,         // skywalker initialized Queue, SM, SMInstaller, Config
        ExceptionManager,   // Exception manager started in skywalker.exe
        Configuration,      // configuration loaded to memory
        LicenseManager,     // LicenseManager started in skywalker.exe
        LocalizationManager,// LocalizationManager started in skywalker.exe
        Messaging,          // Messaging started in skywalker.exe
        MainApplication,     // skywalker loaded everything, application started
        Completed,          // GUI and actions are working
    }

    /// <summary>
    /// Provides registry access methods to read and store data concerning the startup
    /// </summary>
    public static class CStarterCommunication
    {
        /// <summary>
        /// Constants
        /// </summary>
        const string REG_KEY_INITIALIZATION = "Initialization";
        const string REGVALUE_PB_MILISECOND_INCREMENT = "Increment";
        const string REGVALUE_PB_PERCENTS = "Percents";
        const string REG_KEY_STARTSTATE = "StartState";
        const string REGVALUE_PB_CURRENT = "Current";
        const string REGVALUE_PB_LAUNCH = "Launch";

        /// <summary>
        /// Stores the start state in the registry
        /// </summary>
        public static void SetState(EStartState p_State)
        {
            CRegistryAccess.SetStringRegistryValue(REGVALUE_PB_CURRENT, p_State.ToString());
            if (p_State == EStartState.Launch)
            {
              // store information about launch time
              string time = DateTime.UtcNow.ToString(DateTimeFormatInfo.InvariantInfo);
              CRegistryAccess.SetStringRegistryValue(REGVALUE_PB_LAUNCH, time);
            }
        }

        /// <summary>
        /// Loades the current state from the registry
        /// </summary>
        public static EStartState GetState()
        {
            string valueStr = CRegistryAccess.GetStringRegistryValue(REGVALUE_PB_CURRENT, EStartState.Initialization.ToString());
            return (EStartState)Enum.Parse(typeof(EStartState), valueStr);
        }

        /// <summary>
        /// Returns the time when the Skywalker.exe process was launched 
        /// </summary>
        public static DateTime GetLaunchTime()
        {
          string nowStr = DateTime.UtcNow.ToString(DateTimeFormatInfo.InvariantInfo);
          string timeStr = CRegistryAccess.GetStringRegistryValue(REGVALUE_PB_LAUNCH, nowStr);
          return DateTime.Parse(timeStr, DateTimeFormatInfo.InvariantInfo);
        }

        /// <summary>
        /// Reads time increments in registry
        /// </summary>
        public static bool ReadIncrements(out double p_TimerInterval, out List<double> p_CompletionFractions)
        {
            p_CompletionFractions = new List<double>();

            // read timer interval
            string intervalString = CRegistryAccess.GetStringRegistryValue(REGVALUE_PB_MILISECOND_INCREMENT, "0.0015");
            double interval;
            if (double.TryParse(intervalString, NumberStyles.Float, NumberFormatInfo.InvariantInfo, out interval))
            {
                p_TimerInterval = interval;
            }
            else
            {
                p_TimerInterval = 0.0015d;   // fallback when the old record is not present
            }

            // read the end point times
            string percentsString = CRegistryAccess.GetStringRegistryValue(REGVALUE_PB_PERCENTS, "");
            if (percentsString != "")
            {
                string[] percents = percentsString.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                foreach (string percentString in percents)
                {
                    double percent;
                    if (double.TryParse(percentString, NumberStyles.Float, NumberFormatInfo.InvariantInfo, out percent))
                    {
                        p_CompletionFractions.Add(percent);
                    }
                    else
                    {
                        p_CompletionFractions.Add(1);  // fallback value
                    }
                }
                return false;
            }

            // no fallback values, measured times are not available yet
            return true;
        }

        /// <summary>
        /// Stores the measured time increments in registry, so that hey can be read next time
        /// </summary>
        public static void StoreIncrements(int p_ActualTicks, double p_ElapsedMs, List<double> p_ActualTimes)
        {
            // store end point times
            StringBuilder builder = new StringBuilder();
            for (int i = 0; i < p_ActualTimes.Count; i++)
            {
                builder.Append((p_ActualTimes[i] / p_ElapsedMs).ToString("0.####", NumberFormatInfo.InvariantInfo) + " ");
            }
            CRegistryAccess.SetStringRegistryValue(REGVALUE_PB_PERCENTS, builder.ToString());

            // store interval length
            double newInterval = 1.0 / p_ActualTicks;
            CRegistryAccess.SetStringRegistryValue(REGVALUE_PB_MILISECOND_INCREMENT, newInterval.ToString("#.000000", NumberFormatInfo.InvariantInfo));
        }


    }
}
