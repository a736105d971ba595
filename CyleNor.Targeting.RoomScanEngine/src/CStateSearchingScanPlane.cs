namespace CyleNor.Targeting.RoomScanEngine
{
	/// <summary>
	/// Base state of the Room Scan Engine while searching the scan plane.
	/// </summary>
	internal abstract class CStateSearchingScanPlane : CStateProcessing
	{
	}
}
