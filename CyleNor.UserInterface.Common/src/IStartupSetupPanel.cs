/*
 * One panel of the startup setup that is shown on a cold start (language and units, touch
 * calibration, connection). The setup panel shows one at a time and passes level, clock and
 * language changes on to them.
 */
namespace CyleNor.UserInterface.Common
{
    /// <summary>
    /// A panel of the startup setup.
    /// </summary>
    public interface IStartupSetupPanel
    {
        /// <summary>
        /// Shows the panel and lets it accept input.
        /// </summary>
        void Activate();

        /// <summary>
        /// Hides the panel and stops its input.
        /// </summary>
        void Deactivate();

        /// <summary>
        /// Called when the sensor becomes leveled or not leveled.
        /// </summary>
        /// <param name="p_SensorLeveled">true, if the sensor is leveled</param>
        void SensorLevelChanged(bool p_SensorLeveled);

        /// <summary>
        /// Called after the date or time has been set.
        /// </summary>
        void DateTimeSet();

        /// <summary>
        /// Called after the language has changed.
        /// </summary>
        void HandleLanguageChanged();
    }
}
