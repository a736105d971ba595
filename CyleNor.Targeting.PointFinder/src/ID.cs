/*
 * Identifier constants: a base code and error codes numbered consecutively after it.
 */
namespace CyleNor.Targeting.PointFinder
{
	public class ID
	{
		public const string Id = "CyleNor.Targeting.PointFinder";
		public const uint IdePointFinderBase = 11200;
		/// <summary>
		/// With the base of 11200, these run from 11201 to 11205.
		/// </summary>
		public const uint IdeTimeout = ID.IdePointFinderBase + 1;
		public const uint IdePositionSensor = ID.IdePointFinderBase + 2;
		public const uint IdeMeasurePolar = ID.IdePointFinderBase + 3;
		public const uint IdePointNotFound = ID.IdePointFinderBase + 4;
		public const uint IdeSlopeTooSmall = ID.IdePointFinderBase + 5;
	}
}
