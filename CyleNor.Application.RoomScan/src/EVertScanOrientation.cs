/*
 * Vertical scan orientation choices, with None meaning no orientation set.
 */
namespace CyleNor.Application.RoomScan
{
	internal enum EVertScanOrientation
	{
		None,
		WallRectangular,
		Free
	}
}
