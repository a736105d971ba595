/*
 * Declares the callback type for controller model changes and the VIndex calibration controller's
 * states.
 */
namespace CyleNor.Application.UserCalibration
{
    public delegate void ModelChangedHandler(CCalibrationControllerBase p_Sender);

    internal enum EVIndexCalibrationControllerState
    {
        Ready,
        WaitingForFace1,
        WaitingForFace2,
        Completing
    };
}
