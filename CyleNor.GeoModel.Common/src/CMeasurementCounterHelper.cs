/*
 * Keeps the static per-type id counters of measurements in step with a measurement file.
 * ResetAllMeasurementCounters sets each listed counter to zero, except the secure point counter,
 * which takes the given last number only when it is above -1 and is otherwise left as it was.
 * SetAllMeasurementCounters resets first, then walks the file's measurements in collection order
 * and sets the matching type's counter to each measurement's index. The string helpers pull the
 * numeric suffix after the last underscore of an id.
 */
using System;

namespace CyleNor.GeoModel.Common
{
	/// <summary>
	/// Helper class for handling different measurement's internal static counters.
	/// </summary>
	public static class CMeasurementCounterHelper
	{
		/// <summary>
		/// Resets all measurement counters.
		/// </summary>
		/// <param name="p_LastSecurePointNumber">The last secure point number.</param>
		public static void ResetAllMeasurementCounters(int p_LastSecurePointNumber)
		{
			CPoint.SetCounter(0);
			CLine.SetCounter(0);
			CSequence.SetCounter(0);
            CSnapshot.SetCounter(0);
			CCircle.SetCounter(0);
			CMeasurementError.SetCounter(0);
			CReferenceHeight.SetCounter(0);
			CScan.SetCounter(0);
            CStationing.SetCounter(0);
		    CAreaVol.SetCounter(0);
			// A value of -1 or less leaves the secure point counter unchanged rather than zeroing
			// it.
			if (p_LastSecurePointNumber > -1)
			{
				CSecurePoint.SetCounter(p_LastSecurePointNumber);
			}
			CProjectionSurface.SetCounter(0);
			CAlignment.SetCounter(0);
			CProjectionSetOut.SetCounter(0);

			CHiddenPointBuilder.SetCounter(0);
			CReferenceHeightBuilder.SetCounter(0);
			CSequenceBuilder.SetCounter(0);
			CScanBuilder.SetCounter(0);
			COutlineBuilder.SetCounter(0);
			CAlignmentBuilder.SetCounter(0);
			CProjectionSetOutBuilder.SetCounter(0);
		}

	    /// <summary>
	    /// Sets all measurements counters according to the given measurement file.
	    /// Note: All counters are already reset before setting the values.
	    /// </summary>
	    /// <param name="p_MeasurementFile">The measurement file.</param>
	    /// <param name="p_LastSecurePointNumber">The last secure point number.</param>
	    public static void SetAllMeasurementCounters(CMeasurementFile p_MeasurementFile, int p_LastSecurePointNumber)
	    {
	        // Resetting first means a type with no measurement in the file starts again from zero,
	        // and a null file leaves only the reset values.
	        ResetAllMeasurementCounters(p_LastSecurePointNumber);
	        if (p_MeasurementFile != null)
	        {
	            foreach (CMeasurement measurement in p_MeasurementFile.Measurements)
	            {
	                // Each SetCounter call overwrites the previous value, so a counter ends at the
	                // index of the last measurement of its type in collection order, not
	                // necessarily the largest; indexes 3 then 7 leave 7, but 7 then 3 leave 3.
	                int typeSpecificIndex = measurement.GetTypeSpecificIndex();
	                // Only the first matching branch runs, so a measurement whose type derives
	                // from a type tested earlier updates that earlier type's counter instead of
	                // its own.
	                if (measurement is CPoint)
	                {
	                    CPoint.SetCounter(typeSpecificIndex);
	                }
	                else if (measurement is CLine)
	                {
	                    CLine.SetCounter(typeSpecificIndex);
	                }
					else if (measurement is CSequence)
					{
						CSequence.SetCounter(typeSpecificIndex);
					}
                    else if (measurement is CSnapshot)
                    {
                        CSnapshot.SetCounter(typeSpecificIndex);
                    }
                    else if (measurement is CCircle)
                    {
                        CCircle.SetCounter(typeSpecificIndex);
                    }
					else if (measurement is CMeasurementError)
                    {
                        CMeasurementError.SetCounter(typeSpecificIndex);
                    }
					else if (measurement is CReferenceHeight)
                    {
                        CReferenceHeight.SetCounter(typeSpecificIndex);
                    }
                    else if (measurement is CScan)
                    {
                        CScan.SetCounter(typeSpecificIndex);
                    }
                    else if (measurement is CStationing)
                    {
                        CStationing.SetCounter(typeSpecificIndex);
                    }
					else if (measurement is CAreaVol)
					{
						CAreaVol.SetCounter(typeSpecificIndex);
					}
                    else if (measurement is CSecurePoint)
					{
						// The secure point counter moves only for indexes above the given last
						// number; with last number 5, indexes 4, 8 and 6 in that order leave 6.
						if (p_LastSecurePointNumber > -1 && typeSpecificIndex > p_LastSecurePointNumber)
						{
							CSecurePoint.SetCounter(typeSpecificIndex);
						}
					}
					else if (measurement is CProjectionSurface)
					{
						CProjectionSurface.SetCounter(typeSpecificIndex);
					}
					else if (measurement is CAlignment)
					{
						CAlignment.SetCounter(typeSpecificIndex);
					}
					else if (measurement is CProjectionSetOut)
					{
						CProjectionSetOut.SetCounter(typeSpecificIndex);
					}

					else if (measurement is CHiddenPointBuilder)
					{
						CHiddenPointBuilder.SetCounter(typeSpecificIndex);
					}
					else if (measurement is CReferenceHeightBuilder)
					{
						CReferenceHeightBuilder.SetCounter(typeSpecificIndex);
					}
					else if (measurement is CSequenceBuilder)
					{
						CSequenceBuilder.SetCounter(typeSpecificIndex);
					}
					else if (measurement is CScanBuilder)
					{
						CScanBuilder.SetCounter(typeSpecificIndex);
					}
					else if (measurement is COutlineBuilder)
					{
						COutlineBuilder.SetCounter(typeSpecificIndex);
					}
					else if (measurement is CAlignmentBuilder)
					{
						CAlignmentBuilder.SetCounter(typeSpecificIndex);
					}
					else if (measurement is CProjectionSetOutBuilder)
					{
						CProjectionSetOutBuilder.SetCounter(typeSpecificIndex);
					}
	            }
	        }
	    }

		/// <summary>
		/// Gets the type specific index string using an underscore and filling gap in the set of numbers with zeroes.
		/// </summary>
		/// <param name="p_Id">The p_ id.</param>
		/// <returns></returns>
		public static string GetTypeSpecificIndexString(string p_Id)
		{
			// LastIndexOf gives -1 when there is no underscore, so the position becomes 0 and the
			// whole id is kept; "_L_0042" yields "42".
			int position = p_Id.LastIndexOf('_') + 1;
			return p_Id.Substring(position).TrimStart(new char[]{'0'});
		}

		/// <summary>
		/// Gets the type specific index.
		/// </summary>
		/// <param name="p_Id">The p_ id.</param>
		/// <returns></returns>
		public static int GetTypeSpecificIndex(string p_Id)
		{
			// An all-zero suffix trims to an empty string and any non-digit suffix fails, so
			// int.Parse throws a FormatException for those ids.
			return int.Parse(GetTypeSpecificIndexString(p_Id));
		}
	}
}
