/*
 * Vertical scan direction, with None meaning no direction set.
 */
namespace CyleNor.Application.RoomScan
{
  internal enum EVertScanDirection
  {
    None,
    Up,
    Between,
    Down
  }
}
