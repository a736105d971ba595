/*
 * Kinds of scan, where None is explicitly zero and the rest count upward.
 */
namespace CyleNor.Application.RoomScan
{
	internal enum EScanType : int
	{
      None     = 0,
	  Horizontal,
	  Vertical,
	  Slope,
	  Surface,
	  SurfaceSpeed,
	}
}
