/*
 * Horizontal scan direction, with None meaning no direction set.
 */
namespace CyleNor.Application.RoomScan
{
	internal enum EHorScanDirection
	{
		None,
		Left,
		Between,
		Right
	}
}
