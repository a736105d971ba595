/*
 * Constants naming this library and its error codes, which count up from 10500 for invalid
 * parameter value, type, length and geometry.
 */
using CyleNor.Core.ExceptionManagement;

namespace CyleNor.Core.GeoMath
{
	public class ID
	{
		public const string Id = "CyleNor.Core.GeoMath";
		
		public const uint IdeGeoMathBase = 10500;
		public const uint IdeInvalidParameterValue = IdeGeoMathBase + 0;
		public const uint IdeInvalidParameterType = IdeGeoMathBase + 1;
		public const uint IdeInvalidParameterLength = IdeGeoMathBase + 2;
		public const uint IdeInvalidGeometry = IdeGeoMathBase + 3;
	}
}
