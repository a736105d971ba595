/*
 * Lists the internal states of the crosshair calibration controller.
 */
namespace CyleNor.Application.UserCalibration
{
    internal enum ECrosshairCalibrationControllerState
    {
        Ready,
        WaitingForPointWithLaser,
        WaitingForNewCrosshairPosition,
        Completing
    };
}
