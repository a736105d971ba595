/*
 * Message texts whose names match the ID error codes, listed in the same order.
 */
namespace CyleNor.Targeting.PointFinder
{
	public class InternalErrorMessages
	{
		public const string TimeoutError				="timeout occured";
		public const string PositionSensorError			="failed to position sensor";
		public const string MeasurePolarError			="cannot measure polar";
		public const string PointNotFoundError			="point not found";
		public const string SlopeTooSmallError			="slope too small";
	}
}
