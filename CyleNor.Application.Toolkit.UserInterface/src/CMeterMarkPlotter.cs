/*
 * Draws a side-view meter-mark plot: the sensor, a reference-height marker at the first line's end
 * point, one elevation marker per distinct height among the other lines, a vertical arrow for the
 * active mark and the measured points. Heights are labelled relative to the controller's reference
 * height.
 */
using System;
using System.Collections.Generic;
using CyleNor.Core.GeoMath;
using CyleNor.Core.Localization;

namespace CyleNor.Application.Toolkit.UserInterface
{
	internal class CMeterMarkPlotter : CToolPlotter
	{
		internal CMeterMarkPlotter()
		{
		}

		#region paint

		/// <summary>
		/// Does nothing until Initialize has set a zoom. The controller must be a
		/// CMeterMarkController or the cast throws. Points are drawn last so they sit on top of the
		/// markers and the active line.
		/// </summary>
		public override void Paint(CToolController p_Controller)
		{
			if (ZoomFactor > 0.0)
			{
				CMeterMarkController controller = (CMeterMarkController)p_Controller;
				IList<CSensorPointLine> lines = controller.TargetedPoints;
				CSensorPoint activePoint = controller.ActivePoint;
				CPoint2D sensorLocation = controller.SensorLocation;
				double referenceHeight = controller.ReferenceHeight;
				CSensorPoint referencePoint = controller.ReferencePoint;

				if ((lines != null ) && (lines.Count > 0) && (activePoint != null))
				{
					PlotSensor(sensorLocation, false);

					// lines[0] is the reference line; marks start at index 1 in the helpers below.
					PlotReferencePointAdornment(lines[0], referenceHeight);
					PlotElevationAdornments(lines, referencePoint, referenceHeight);

                    PlotElevationHeight(lines, activePoint);

					PlotElevationPoints(lines, activePoint);

                    PlotPoint(lines[0].EndPt2D, false);
				}
			}
		}


		private void PlotElevationPoints(IList<CSensorPointLine> p_Lines, CSensorPoint p_ActivePoint)
		{
			for (int i = 1; i < p_Lines.Count; i++)
			{
				CSensorPointLine line = p_Lines[i];
				PlotPoint(line.EndPt2D, line.EndPt == p_ActivePoint);
			}
		}

        private void PlotElevationHeight(IList<CSensorPointLine> p_Lines, CSensorPoint p_ActivePoint)
        {
            for (int i = 1; i < p_Lines.Count; i++)
            {
                CSensorPointLine line = p_Lines[i];
                if (line.EndPt == p_ActivePoint)
                {
                    PlotElevationLine(line);
                    break;
                }
            }
        }


		private void PlotReferencePointAdornment(CSensorPointLine p_ReferenceHeightLine, double p_ReferenceHeight)
		{
			// adornment for reference height
			string text = CLocalization.Instance.GetLocalizedReferenceHeight(p_ReferenceHeight, false);
			PlotReferenceHeight(p_ReferenceHeightLine.EndPt2D, text, false);

		}

		/// <summary>
		/// Ends whose Y lies within 0.002 of an already labelled end are skipped so labels do not
		/// stack. The label is the end's Y minus the reference point's vertical distance plus the
		/// reference height: Y 1.25, distance 1.0 and reference 100 give 100.25.
		/// </summary>
		private void PlotElevationAdornments(IList<CSensorPointLine> p_Lines, CSensorPoint p_ReferencePoint, double p_ReferenceHeight)
		{
			List<CPoint2D> list = new List<CPoint2D>(p_Lines.Count);

			for (int i = 1; i < p_Lines.Count; i++)
			{
				CPoint2D elevationPt = p_Lines[i].EndPt2D;

				CPoint2D coincidingPt = list.Find((delegate (CPoint2D pt)
				{ return (Math.Abs(pt.Y - elevationPt.Y) < 0.002); }));

				if (coincidingPt == null)
				{
					list.Add(elevationPt);

					// adornment for elevation
					string text = CLocalization.Instance.GetLocalizedReferenceHeight(elevationPt.Y - p_ReferencePoint.GetVertDist() + p_ReferenceHeight, false);
					PlotElevation(elevationPt, text);
				}

			}
		}

		/// <summary>
		/// Draws a vertical active line at the end point's X from the start point's height to the
		/// end point, so the arrowhead lands on the mark.
		/// </summary>
		private void PlotElevationLine(CSensorPointLine p_ActiveLine)
		{
			CPoint2D pt1 = new CPoint2D(p_ActiveLine.EndPt2D.X, p_ActiveLine.StartPt2D.Y);

			PlotLine(pt1, p_ActiveLine.EndPt2D, true);
			
		}
		#endregion

		#region overrides
		/// <summary>
		/// The combined extent is passed to CreateHorCenteredDimension with the sensor's X; without
		/// a sensor location the base extent is used unchanged.
		/// </summary>
		public override CDimension2D GetDimension(IList<CSensorPointLine> p_Lines, CPoint2D p_SensorLocation)
		{
			CDimension2D dimension = base.GetDimension(p_Lines, p_SensorLocation);
			if (p_SensorLocation != null)
			{
				return CDimension2D.CreateHorCenteredDimension(dimension, p_SensorLocation.X);
			}
			return dimension;
		}
		#endregion
	}
}
