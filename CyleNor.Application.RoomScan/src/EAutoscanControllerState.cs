/*
 * Steps of the autoscan controller, with fixed integer values from Ready through Completing.
 */
namespace CyleNor.Application.RoomScan
{
	internal enum EAutoscanControllerState
	{
		Ready = 0,
		Starting = 1,
		WaitingForStartPoint = 2,
		WaitingForEndPoint = 3,
		WaitingForOppositePoint = 4,
		ScanRunning = 5,
		ScanCancelled = 6,
		ScanStopped = 7,
		EditingScan = 8,
		Completing = 9
	}
}
