using System;

namespace CyleNor.GeoModel.Common
{
	/// <summary>
	/// Type identifiers of measurements
	/// </summary>
	public static class CMeasurementTypeId
	{
		/// <summary>
		/// Identifies the CPoint class.
		/// </summary>
		public const string Point = "_";

		/// <summary>
		/// The line type id.
		/// </summary>
		public const string Line = "_L_";

		/// <summary>
		/// The circle type id.
		/// </summary>
		public const string Circle = "_C_";

		/// <summary>
		/// The grid/alignment type id.
		/// </summary>
		public const string GridAlignement = "_GA_";

		/// <summary>
		/// The error.
		/// </summary>
		public const string Error = "_E_";

		/// <summary>
		/// The projection setout
		/// </summary>
		public const string ProjectionSetout = "_PS_";

		/// <summary>
		/// The projection surface.
		/// </summary>
		public const string ProjectionSurface = "_P_";

		/// <summary>
		/// The reference height.
		/// </summary>
		public const string ReferenceHeight = "_RH_";

		/// <summary>
		/// The scan.
		/// </summary>
		public const string Scan = "_A_";

		/// <summary>
		/// The secure point type id.
		/// </summary>
		public const string SecurePoint = "_SP_";

		/// <summary>
		/// The sequence.
		/// </summary>
		public const string Sequence = "_S_";

        /// <summary>
        /// The snapshot.
        /// </summary>
		public const string Snapshot = "_SS_";

		/// <summary>
		/// The stationCheck type id.
		/// </summary>
		public const string Stationing = "_SC_";

		public const string AreaVol = "_F_";
		
		/// <summary>
		/// The alignement builder.
		/// </summary>
		public const string AlignementBuilder = "_GAB_";

		/// <summary>
		/// The hidden point builder.
		/// </summary>
		public const string HiddenPointBuilder = "_HPB_";

		/// <summary>
		/// The outline builder.
		/// </summary>
		public const string OutlineBuilder = "_FB_";

		/// <summary>
		/// The projection setout builder.
		/// </summary>
		public const string ProjectionSetoutBuilder = "_PSB_";

		/// <summary>
		/// The reference height builder.
		/// </summary>
		public const string ReferenceHeightBuilder = "_RHB_";

		/// <summary>
		/// The scan builder.
		/// </summary>
		public const string ScanBuilder = "_AB_";

		/// <summary>
		/// The sequence builder.
		/// </summary>
		public const string SequenceBuilder = "_SB_";

		/// <summary>
		/// The line extension builder.
		/// </summary>
		public const string LineExtensionBuilder = "_LEB_";

		/// <summary>
		/// The line intersection builder.
		/// </summary>
		public const string LineIntersectionBuilder = "_LIB_";

		/// <summary>
		/// The foot point builder.
		/// </summary>
		public const string FootPointBuilder = "_FPB_";

		/// <summary>
		/// The point shift builder.
		/// </summary>
		public const string PointShiftBuilder = "_PoSB_";

		/// <summary>
		/// Gets the id of the type.
		/// </summary>
		/// <param name="p_MeasurementId">The p_ measurement id.</param>
		/// <returns></returns>
		public static string GetTypeId(string p_MeasurementId)
		{
			string id = GetShortId(p_MeasurementId);
			int begin = id.IndexOf("_");
			int end = id.LastIndexOf("_");
			if (begin == end) {
				return Point;
			}
			return id.Substring(begin, end - begin + 1);
		}

		/// <summary>
		/// Gets the short id.
		/// </summary>
		/// <param name="p_MeasurementId">The p_ measurement id.</param>
		/// <returns></returns>
		public static string GetShortId(string p_MeasurementId)
		{
			int index = p_MeasurementId.LastIndexOf('/') + 1;
			if (index > 0 && index < p_MeasurementId.Length)
			{
				return p_MeasurementId.Substring(index);
			}
			return p_MeasurementId;
		}
	}
}
