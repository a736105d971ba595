/*
 * Computes a free station: the easting, northing, height and orientation of a sensor, from the
 * horizontal directions, distances and height differences it measured to between one and ten known
 * points. CalcFreeStation turns model and sensor points into target and reduced-measurement
 * structs. It solves the plan position by iterated weighted least squares
 * (GM2_FreeStationCalculation, then GM2_fs_SolvePosnByLSQ) and then the height from that position
 * (GM2_HeightTransferCalculation). Provisional positions for the iteration come from closed-form
 * solutions on pairs or triples of observations, whose enumeration cursors live in fields that
 * carry state from one call to the next. The public wrappers CalcFreeStationIterative,
 * GetMatchingSubset and ValidateStationing rerun the solve with one point left out at a time,
 * looking for a subset with no flagged outlier or a small enough residual.
 */
using System;

namespace CyleNor.Core.GeoMath {
   /// <summary>
   /// No state is set at construction. The instance fields are the pair cursor of
   /// GM2_fs_FormDistDataSet. Most scratch matrices, candidate tables and the other enumeration
   /// cursors are static fields, so every instance of the class shares and overwrites them.
   /// </summary>
   public class CFreeStation
   {
      #region Definition of Constants
      /// <summary>
      /// Marks an unknown or missing value in every GM_* struct. Tests take the form EqualZero(x -
      /// dINVALID), which is true only within 1e-12 of -9999, so in practice it is exact equality
      /// with the sentinel.
      /// </summary>
      private const double dINVALID = -9999;
      private const double UndefinedValue = -9999.0;
      /// <summary>
      /// Sizes every scratch array and the index lists. Both calculation entry points return
      /// MAT_NoSolution when more targets than this are passed.
      /// </summary>
      private const int GM2_fs_MaxNoTiePoints = 10;
      /// <summary>
      /// Iteration cap when the weighting flag is 0. Reaching it returns MAT_TooManyIterations,
      /// even if the last correction was small.
      /// </summary>
      private const int GM2_fs_MaxNoNormalIts = 10;
      /// <summary>
      /// Iteration cap for any nonzero weighting flag. The reweighting changes W between passes, so
      /// more passes are allowed.
      /// </summary>
      private const int GM2_fs_MaxNoRobustIts = 20;
      /// <summary>
      /// Number of columns in A and the size of ATWA, ATWb and X. The column order is easting 0,
      /// northing 1, orientation 2 and scale 3 (see GM2_fs_n*Pos below).
      /// </summary>
      private const int GM2_fs_NoParas = 4;
      /// <summary>
      /// Threshold for EqualZero, and the pivot and determinant limit in GM2_fs_InvertATWA.
      /// </summary>
      private const double DoubleRPrec = 1.0e-12;
      /// <summary>
      /// Combined in quadrature with the position tolerance into dSigmashTot. For example, a
      /// tolerance of 0.01 gives sqrt(0.005² + 0.01²) = 0.01118, which sets the distance weights
      /// and the 2-sigma outlier limit of 0.02236.
      /// </summary>
      private const double sigmash = 0.005;
      /// <summary>
      /// Combined in quadrature with tolerance/distance to give the direction sigmas. With
      /// tolerance 0.01 at 20 units this gives sqrt(0.000079² + 0.0005²) = 0.000506.
      /// </summary>
      private const double sigmaHz = 0.000079;
      /// <summary>
      /// Combined with the height tolerance into dSigmaHTot. A tolerance of 0.01 gives sqrt(0.008²
      /// + 0.01²) = 0.0128.
      /// </summary>
      private const double sigmaH = 0.008;
      private const int MaxNoResults = 1;
      #endregion

      /// <summary>
      /// Solves with every point first. With more than two points, while any direction, distance or
      /// height residual is flagged as an outlier, it leaves out point 0, then point 1, and so on,
      /// and stops at the first subset with no flag. If every single-point omission still has
      /// flags, it reverts to the full solve. When a subset is kept, the residual arrays have
      /// length n-1 and follow subset order, not the caller's indexing. p_UsedMeasurements shows
      /// which point was left out.
      /// </summary>
      public EStationingResult CalcFreeStationIterative(CModelPoint[] p_SecurePoints,
                                                        CSensorPoint[] p_SensorMeasurements,
                                                        double p_Tolerance,
                                                        out CSensorLocation p_SensorLocation,
                                                        out ResidualT[] p_DirResiduals,
                                                        out ResidualT[] p_DistResiduals,
                                                        out ResidualT[] p_HeightResiduals,
                                                        out bool[] p_UsedMeasurements) {
         // This is also the final answer when there are two or fewer points: the full-set result
         // is returned with all points marked used, flagged or not.
         p_UsedMeasurements = CreateAllUsed(p_SecurePoints.Length);
         EStationingResult result = CalcFreeStation(p_SecurePoints,
                                                    p_SensorMeasurements,
                                                    p_Tolerance,
                                                    out p_SensorLocation,
                                                    out p_DirResiduals,
                                                    out p_DistResiduals,
                                                    out p_HeightResiduals);
         // Leaving one of two points out would leave a single target, so the outlier search only
         // runs from three points up.
         if (p_SecurePoints.Length > 2) {
            int i = 0;
            // These buffers are reused for every omission. The inner loop fills all n-1 slots each
            // time, so no entry from a previous attempt survives.
            CModelPoint[] subsetMPs = new CModelPoint[p_SecurePoints.Length - 1];
            CSensorPoint[] subsetSPs = new CSensorPoint[p_SecurePoints.Length - 1];
            // The condition tests the residuals of the most recent solve, so the loop ends right
            // after the first outlier-free subset and i never exceeds the point count.
            while ((HasOutlier(p_DirResiduals) ||
                    HasOutlier(p_DistResiduals) ||
                    HasOutlier(p_HeightResiduals)) &&
                   (i < p_SecurePoints.Length)) {
               int index = 0;
               for (int j = 0; j < p_SecurePoints.Length; ++j) {
                  // Copies every point except index i, keeping the original order, and records i
                  // as unused.
                  if (j != i) {
                     subsetMPs[index] = p_SecurePoints[j];
                     subsetSPs[index] = p_SensorMeasurements[j];
                     ++index;
                     p_UsedMeasurements[j] = true;
                  } else {
                     p_UsedMeasurements[j] = false;
                  }
               }
               // Each attempt overwrites result and every out parameter. Only the last attempt's
               // values reach the caller, unless the fallback below replaces them.
               result = CalcFreeStation(subsetMPs,
                                        subsetSPs,
                                        p_Tolerance,
                                        out p_SensorLocation,
                                        out p_DirResiduals,
                                        out p_DistResiduals,
                                        out p_HeightResiduals);
               ++i;
            }
            // Reached after the loop when the last tried subset (the one without the final point)
            // still had flags. Resetting the flags and re-solving makes the outputs describe the
            // full set again, with its outlier flags intact.
            if (HasOutlier(p_DirResiduals) ||
                HasOutlier(p_DistResiduals) ||
                HasOutlier(p_HeightResiduals)) {
               p_UsedMeasurements = CreateAllUsed(p_SecurePoints.Length);
               result = CalcFreeStation(p_SecurePoints,
                                        p_SensorMeasurements,
                                        p_Tolerance,
                                        out p_SensorLocation,
                                        out p_DirResiduals,
                                        out p_DistResiduals,
                                        out p_HeightResiduals);
            }
         }
         return result;
      }

      /// <summary>
      /// Accepts the full set when it gives one solution and a maximum residual strictly below the
      /// tolerance. Otherwise, with more than two points, it scores each leave-one-out subset by
      /// CalcMaxResidual and re-solves the lowest-scoring one. Any outcome other than OneSolution
      /// scores double.MaxValue. Because the comparison is &lt;=, ties go to the later index: if
      /// every subset fails, the last point is the one left out. With two or fewer failing points
      /// the result is NoSolution with a null location.
      /// </summary>
      public EStationingResult GetMatchingSubset(CModelPoint[] p_SecurePoints,
                                                 CSensorPoint[] p_SensorMeasurements,
                                                 double p_Tolerance,
                                                 out CSensorLocation p_SensorLocation,
                                                 out bool[] p_UsedMeasurements) {
         p_UsedMeasurements = CreateAllUsed(p_SecurePoints.Length);
         double residual;
         EStationingResult result = CalcMaxResidual(p_SecurePoints,
                                                    p_SensorMeasurements,
                                                    p_Tolerance,
                                                    out p_SensorLocation,
                                                    out residual);
         ResidualT[] dr;
         ResidualT[] dr2;
         ResidualT[] hr;
         // A full set whose largest residual equals the tolerance exactly is not accepted here
         // (strict <), although ValidateStationing accepts that case with <=.
         if ((result == EStationingResult.OneSolution) && (residual < p_Tolerance)) {
            result = CalcFreeStation(p_SecurePoints,
                                     p_SensorMeasurements,
                                     p_Tolerance,
                                     out p_SensorLocation,
                                     out dr,
                                     out dr2,
                                     out hr);
         } else if (p_SecurePoints.Length > 2) {
            int j;
            CModelPoint[] spSubset = new CModelPoint[p_SecurePoints.Length - 1];
            CSensorPoint[] snsSubset = new CSensorPoint[p_SecurePoints.Length - 1];
            double minResidual = double.MaxValue;
            int minResidualIndex = -1;
            for (j = 0; j < p_SecurePoints.Length; j++) {
               // Fills spSubset and snsSubset in place and returns the matching flags, so both the
               // buffers and p_UsedMeasurements hold only the most recently tried omission.
               p_UsedMeasurements = GetAllUsedButOne(j, p_SecurePoints, p_SensorMeasurements, spSubset, snsSubset);
               result = CalcMaxResidual(spSubset,
                                        snsSubset,
                                        p_Tolerance,
                                        out p_SensorLocation,
                                        out residual);
               // A TwoSolutions or NoSolution subset can never win, because double.MaxValue only
               // beats another double.MaxValue.
               if (result != EStationingResult.OneSolution) {
                  residual = double.MaxValue;
               }
               // minResidual starts at double.MaxValue and the comparison is <=, so index 0 is
               // always taken first and minResidualIndex is never left at -1 once the loop has
               // run.
               if (residual <= minResidual) {
                  minResidual = residual;
                  minResidualIndex = j;
               }
            }
            // The buffers still hold the last omission tried, so the chosen subset must be rebuilt
            // before the final solve.
            p_UsedMeasurements = GetAllUsedButOne(minResidualIndex, p_SecurePoints, p_SensorMeasurements, spSubset, snsSubset);
            result = CalcFreeStation(spSubset,
                                     snsSubset,
                                     p_Tolerance,
                                     out p_SensorLocation,
                                     out dr,
                                     out dr2,
                                     out hr);
         } else {
            // Also reached when the full set returned TwoSolutions or too large a residual with
            // only two points, so those cases report NoSolution. The used flags stay all true.
            result = EStationingResult.NoSolution;
            p_SensorLocation = null;
         }
         return result;
      }

      /// <summary>
      /// Runs the full-set residual check itself and accepts at &lt;= tolerance. Otherwise it hands
      /// over to GetMatchingSubset, which repeats that full-set check with a strict comparison
      /// before trying subsets. p_SupposedSensorLocation is set only for a OneSolution result, so a
      /// TwoSolutions result comes back with a null location.
      /// </summary>
      public EStationingResult ValidateStationing(CModelPoint[] p_SecurePoints,
                                                  CSensorPoint[] p_MesuredPoints,
                                                  double p_Tolerance,
                                                  out CSensorLocation p_SupposedSensorLocation,
                                                  out bool[] p_Used) {
         p_SupposedSensorLocation = null;
         p_Used = CreateAllUsed(p_SecurePoints.Length);
         CSensorLocation sensorLocation;
         double residual;
         EStationingResult result = CalcMaxResidual(p_SecurePoints,
                                                    p_MesuredPoints,
                                                    p_Tolerance,
                                                    out sensorLocation,
                                                    out residual);
         // Accepting the exact-tolerance case here means GetMatchingSubset is only consulted when
         // the full set really fails.
         if (result == EStationingResult.OneSolution && residual <= p_Tolerance) {
            p_SupposedSensorLocation = sensorLocation;
         } else {
            result = GetMatchingSubset(p_SecurePoints,
                                       p_MesuredPoints,
                                       p_Tolerance,
                                       out sensorLocation,
                                       out p_Used);
            // p_Used comes from GetMatchingSubset even when its result is not OneSolution, while
            // the location stays null in that case.
            if (result == EStationingResult.OneSolution) {
               p_SupposedSensorLocation = sensorLocation;
            }
         }
         return result;
      }

      /// <summary>
      /// Wraps CalcFreeStation and reduces its three residual arrays to one number per point, the
      /// 3D offset from CalcResidual. It keeps the largest. The first point with any outlier flag
      /// sets the value to double.MaxValue and stops the scan, so any flag makes the point set lose
      /// every comparison in GetMatchingSubset.
      /// </summary>
      public EStationingResult CalcMaxResidual(CModelPoint[] p_SecurePoints,
                                               CSensorPoint[] p_SensorMeasurements,
                                               double p_Tolerance,
                                               out CSensorLocation p_SensorLocation,
                                               out double p_MaxResidual) {
         ResidualT[] dr;
         ResidualT[] dr2;
         ResidualT[] hr;
         EStationingResult result = CalcFreeStation(p_SecurePoints,
                                                    p_SensorMeasurements,
                                                    p_Tolerance,
                                                    out p_SensorLocation,
                                                    out dr,
                                                    out dr2,
                                                    out hr);
         // Stays 0 for an empty point set, and starts from 0 because CalcResidual is never
         // negative.
         p_MaxResidual = 0;
         for (int i = 0; i < p_SecurePoints.Length; ++i) {
            // A flag on any of the three components counts, so an outlier in height alone
            // disqualifies the whole point set.
            bool outlier = (dr[i].Outlier || dr2[i].Outlier || hr[i].Outlier);
            if (outlier) {
               p_MaxResidual = double.MaxValue;
               break;
            }
            // Uses the measured distance as given, not the face-one copy, to turn the angular
            // residual into an offset across the line of sight.
            double residual = CalcResidual(p_SensorMeasurements[i].Dist,
                                           dr[i].Value,
                                           dr2[i].Value,
                                           hr[i].Value);
            if (residual > p_MaxResidual) {
               p_MaxResidual = residual;
            }
         }
         return result;
      }

      /// <summary>
      /// Converts a direction residual in radians into a sideways offset, Dist·sin(residual), and
      /// adds the distance residual and height residual as orthogonal components. For example, Dist
      /// 50 with a direction residual of 0.0002 gives 0.01. With a distance residual of 0.02 the
      /// horizontal offset is sqrt(0.0001 + 0.0004) = 0.02236, and a height residual of 0.01 raises
      /// the total to sqrt(0.0005 + 0.0001) = 0.02449.
      /// </summary>
      private double CalcResidual(double p_Dist,
                                  double p_DirResidual,
                                  double p_DistResidual,
                                  double p_HeightResidual) {
         double hr = p_Dist * System.Math.Sin(p_DirResidual);
         double hor = System.Math.Sqrt(hr * hr + p_DistResidual * p_DistResidual);
         return System.Math.Sqrt(hor * hor + p_HeightResidual * p_HeightResidual);
      }

      /// <summary>
      /// Returns a new array on each call, so callers can overwrite the flags freely. A length of 0
      /// gives an empty array.
      /// </summary>
      bool[] CreateAllUsed(int p_Length) {
         bool[] result = new bool[p_Length];
         for (int i = 0; i < p_Length; ++i) {
            result[i] = true;
         }
         return result;
      }

      /// <summary>
      /// Copies every pair except p_Unused into the caller's subset buffers, which must hold
      /// exactly n-1 entries, and keeps the original order. It returns a fresh flag array with
      /// false only at p_Unused.
      /// </summary>
      bool[] GetAllUsedButOne(int p_Unused,
                              CModelPoint[] p_SecurePoints,
                              CSensorPoint[] p_MeasuredPoints,
                              CModelPoint[] p_SpSubset,
                              CSensorPoint[] p_SnsSubset) {
         // Sized from the measurements, so p_SecurePoints must have at least as many entries.
         bool[] result = new bool[p_MeasuredPoints.Length];
         int index = 0;
         for (int i = 0; i < p_MeasuredPoints.Length; ++i) {
            if (i != p_Unused) {
               p_SpSubset[index] = p_SecurePoints[i];
               p_SnsSubset[index] = p_MeasuredPoints[i];
               ++index;
               result[i] = true;
            } else {
               result[i] = false;
            }
         }
         return result;
      }

      /// <summary>
      /// Builds the solver inputs: a target per model point with its height marked valid, and a
      /// reduced measurement per face-one sensor point. Easting, northing and orientation start at
      /// the sentinel, which makes the solver estimate them, while scale is preset to 1.0 and so
      /// held fixed. Height is solved only after exactly one plan solution, and only the plan
      /// return code or the height return code is mapped into EStationingResult. The residual
      /// arrays are indexed like the inputs.
      /// </summary>
      public EStationingResult CalcFreeStation(CModelPoint[] p_SecurePoints,
                                               CSensorPoint[] p_SensorMeasurements,
                                               double p_Tolerance,
                                               out CSensorLocation p_SensorLocation,
                                               out ResidualT[] p_DirResiduals,
                                               out ResidualT[] p_DistResiduals,
                                               out ResidualT[] p_HeightResiduals) {
         // The solver works only on the points returned by GetInFaceOne.
         CSensorPoint[] spsInFaceOne = TransformToFaceOne(p_SensorMeasurements);
         EObservationTypeT obsType = EObservationTypeT.OT_Reduced;
         EWeightingMethodT wm = EWeightingMethodT.WM_LeastSquare;
         // The solver matches Targets[i] with ReducedObs[i] by index, so model and sensor arrays
         // must pair up element by element and have the same length.
         GM_POINT[] Targets = new GM_POINT[p_SecurePoints.Length];
         for (int i = 0; i < p_SecurePoints.Length; ++i) {
            Targets[i] = New_POINT();
            Targets[i].dE = p_SecurePoints[i].East;
            Targets[i].dN = p_SecurePoints[i].North;
            Targets[i].dHeight = p_SecurePoints[i].H;
            Targets[i].bHeightValid = true;
         }
         // Obs is allocated but no element is filled here. The solvers read it only when the
         // observation-type flag is 0, and otherwise work from ReducedObs alone.
         GM_RAW_MEASUREMENTS[] Obs = new GM_RAW_MEASUREMENTS[spsInFaceOne.Length];
         GM_REDUCED_MEASUREMENTS[] ReducedObs = new GM_REDUCED_MEASUREMENTS[spsInFaceOne.Length];
         for (int i = 0; i < spsInFaceOne.Length; ++i) {
            ReducedObs[i] = New_REDUCED_MEASUREMENTS(spsInFaceOne[i]);
         }
         // All eight accumulators start at the sentinel. The solver reads a sentinel mean as
         // unknown, which frees that parameter, and reads any other value as fixed.
         GM_MEAN_STDDEV Easting = New_MEAN_STDDEV();
         GM_MEAN_STDDEV Northing = New_MEAN_STDDEV();
         GM_MEAN_STDDEV redundancy = New_MEAN_STDDEV();
         GM_MEAN_STDDEV Easting2 = New_MEAN_STDDEV();
         GM_MEAN_STDDEV Northing2 = New_MEAN_STDDEV();
         GM_MEAN_STDDEV Ori2 = New_MEAN_STDDEV();
         GM_MEAN_STDDEV Scale = New_MEAN_STDDEV();
         GM_MEAN_STDDEV Height = New_MEAN_STDDEV();
         // Allocated before solving so the solver can write into them by index. On early failure
         // they keep the values they were created with.
         p_DirResiduals = new ResidualT[p_SecurePoints.Length];
         p_DistResiduals = new ResidualT[p_SecurePoints.Length];
         p_HeightResiduals = new ResidualT[p_SecurePoints.Length];
         p_SensorLocation = null;
         // A scale that is not the sentinel makes GM2_FreeStationCalculation set nSFlag to 1, so
         // the scale is not estimated and the distances are used at face value.
         Scale.dMeanValue = 1.0;
         // The accumulator named redundancy is passed in the orientation slot. It leaves holding
         // the solved orientation, which is what is passed later as the second constructor
         // argument of CSensorLocation.
         EMAT_RcT retVal = GM2_FreeStationCalculation((short)obsType,
                                                      Obs,
                                                      ReducedObs,
                                                      Targets,
                                                      ref Easting,
                                                      ref Northing,
                                                      ref redundancy,
                                                      ref Easting2,
                                                      ref Northing2,
                                                      ref Ori2,
                                                      ref Scale,
                                                      p_DirResiduals,
                                                      p_DistResiduals,
                                                      p_Tolerance,
                                                      (short)wm);
         // Height needs a single plan position, so it is skipped for TwoSolutions and for any
         // error code, and p_SensorLocation then stays null.
         if (retVal == EMAT_RcT.MAT_OneSolution) {
            retVal = GM2_HeightTransferCalculation((short)obsType,
                                                   Obs,
                                                   ReducedObs,
                                                   Targets,
                                                   Easting.dMeanValue,
                                                   Northing.dMeanValue,
                                                   ref Height,
                                                   p_HeightResiduals,
                                                   p_Tolerance,
                                                   (short)wm);
            // Built before the height return code is checked. If the height solve fails, a
            // location is still produced, with Height.dMeanValue possibly still the sentinel or a
            // partly iterated value, while the returned result becomes NoSolution.
            CModelPoint mp = new CModelPoint(Easting.dMeanValue,
                                             Northing.dMeanValue,
                                             Height.dMeanValue);
            p_SensorLocation = new CSensorLocation(mp,
                                                   redundancy.dMeanValue);
         }

         // Every other code, such as too few observations, a singular matrix, too many iterations
         // or identical tie points, becomes NoSolution, so callers cannot tell those causes apart.
         if (retVal == EMAT_RcT.MAT_OneSolution)
            return EStationingResult.OneSolution;
         else if (retVal == EMAT_RcT.MAT_TwoSolutions)
            return EStationingResult.TwoSolutions;
         else
            return EStationingResult.NoSolution;
      }

      /// <summary>
      /// Short-circuits on the first flagged entry. An empty array has no outliers.
      /// </summary>
      public static bool HasOutlier(ResidualT[] p_Residuals) {
         foreach (ResidualT dr in p_Residuals) {
            if (dr.Outlier) {
               return true;
            }
         }
         return false;
      }

      #region Private functions to build new structs without declaration
      /// <summary>
      /// Setting every field to the sentinel makes each validity check downstream treat the value
      /// as not yet known.
      /// </summary>
      GM_MEAN_STDDEV New_MEAN_STDDEV() {
         GM_MEAN_STDDEV result = new GM_MEAN_STDDEV();
         result.dMeanValue = dINVALID;
         result.dStdvOfMean = dINVALID;
         result.dStdvOfAnyValue = dINVALID;
         return result;
      }
      GM_POINT New_POINT() {
         GM_POINT result = new GM_POINT();
         result.dE = dINVALID;
         result.dN = dINVALID;
         result.dHeight = dINVALID;
         return result;
      }
      /// <summary>
      /// Every field of a raw measurement starts as missing, including heights, ppm corrections and
      /// the refraction coefficient.
      /// </summary>
      GM_RAW_MEASUREMENTS New_RAW_MEASUREMENTS() {
         GM_RAW_MEASUREMENTS result = new GM_RAW_MEASUREMENTS();
         result.dDirn = dINVALID;
         result.dZenithDist = dINVALID;
         result.dSlopeDist = dINVALID;
         result.dHt = dINVALID;
         result.dHi = dINVALID;
         result.dPpmHeightReduction = dINVALID;
         result.dPpmProjection = dINVALID;
         result.dRefractionCoeff = dINVALID;
         // A flag of 0 tells GM2_fs_ComputeInitialReducedMeasurements that the ppm correction has
         // not yet been applied to dSlopeDist. That method sets it to 1 after applying it.
         result.nSlopeDistFlag = 0;
         return result;
      }
      /// <summary>
      /// Copies only the direction, zenith angle and slope distance. Instrument and target heights,
      /// ppm values and refraction stay at the sentinel.
      /// </summary>
      GM_RAW_MEASUREMENTS New_RAW_MEASUREMENTS(CSensorPoint p_SensorPoint) {
         GM_RAW_MEASUREMENTS result = New_RAW_MEASUREMENTS();
         result.dDirn = p_SensorPoint.Hz;
         result.dZenithDist = p_SensorPoint.V;
         result.dSlopeDist = p_SensorPoint.Dist;
         result.nSlopeDistFlag = 0;
         return result;
      }
      GM_REDUCED_MEASUREMENTS New_REDUCED_MEASUREMENTS() {
         GM_REDUCED_MEASUREMENTS result = new GM_REDUCED_MEASUREMENTS();
         result.dDirn = dINVALID;
         result.dHorzDist = dINVALID;
         result.dHeightDiff = dINVALID;
         return result;
      }
      /// <summary>
      /// Uses the point's own horizontal and vertical distances. Every later height step relies on
      /// dHeightDiff being set here, because with reduced observations the raw Obs is not read.
      /// </summary>
      GM_REDUCED_MEASUREMENTS New_REDUCED_MEASUREMENTS(CSensorPoint p_SensorPoint) {
         GM_REDUCED_MEASUREMENTS result = New_REDUCED_MEASUREMENTS();
         result.dDirn = p_SensorPoint.Hz;
         result.dHorzDist = p_SensorPoint.GetHorDist();
         result.dHeightDiff = p_SensorPoint.GetVertDist();
         return result;
      }
      #endregion

      /// <summary>
      /// Returns a new array in the same order, so index i still pairs with model point i.
      /// </summary>
      CSensorPoint[] TransformToFaceOne(CSensorPoint[] p_SensorPoints) {
         CSensorPoint[] result = new CSensorPoint[p_SensorPoints.Length];
         for (int i = 0; i < p_SensorPoints.Length; ++i) {
            result[i] = p_SensorPoints[i].GetInFaceOne();
         }
         return result;
      }

      /// <summary>
      /// Checks the point count (1 to 10) and the tie-point geometry, then derives the direction
      /// and distance sigmas from the tolerance and the farthest measured distance. It then
      /// converts sentinel-valued parameters into free-parameter flags and runs the least-squares
      /// solver. With weighting flag 0 and more than two targets, a robust pass runs first on a
      /// copy of the observations, and only its outlier flags are kept.
      /// </summary>
      private EMAT_RcT GM2_FreeStationCalculation(short nObsTypeFlag, GM_RAW_MEASUREMENTS[] Obs,
                                                 GM_REDUCED_MEASUREMENTS[] ReducedObs,
                                                 GM_POINT[] Targets,
                                                 ref GM_MEAN_STDDEV Easting,
                                                 ref GM_MEAN_STDDEV Northing,
                                                 ref GM_MEAN_STDDEV Ori,
                                                 ref GM_MEAN_STDDEV Easting2,
                                                 ref GM_MEAN_STDDEV Northing2,
                                                 ref GM_MEAN_STDDEV Ori2,
                                                 ref GM_MEAN_STDDEV Scale,
                                                 ResidualT[] DirnResid,
                                                 ResidualT[] DistResid,
                                                 double dPosnTolerance,
                                                 short nWeightingMethodFlag) {
         // The point count comes from Targets. ReducedObs is indexed in step with it, so it must
         // be at least this long.
         int nNoTiePoints = Targets.Length;
         int nNoDirnObs = 0, nNoDistObs = 0, nNoDirnDistObs = 0;
         short hDone = 0;
         EMAT_RcT RetVal;
         GM_PARAMETER_FLAGS ParaFlag;
         double dMaxDistance = 0.0;
         double dSigmaHor, dSigmaHzTot, dSigmashTot;
         // Fixed-size scratch for the robust pre-pass, so that pass cannot overwrite the caller's
         // residual arrays.
         GM_REDUCED_MEASUREMENTS[] SSWTargets = new GM_REDUCED_MEASUREMENTS[GM2_fs_MaxNoTiePoints];
         ResidualT[] SSWDirnResid = new ResidualT[GM2_fs_MaxNoTiePoints];
         ResidualT[] SSWDistResid = new ResidualT[GM2_fs_MaxNoTiePoints];
         // An empty target array is reported as too few observations rather than no solution.
         if (nNoTiePoints < 1)
            return EMAT_RcT.MAT_TooFewObservations;
         // More than ten targets cannot fit the fixed work arrays.
         if (nNoTiePoints > GM2_fs_MaxNoTiePoints)
            return (EMAT_RcT.MAT_NoSolution);
         // Runs before any solving, so duplicate targets and a known setup lying on a target are
         // reported with their own codes.
         RetVal = GM2_fs_CheckValidityTiePoints(Targets, ref Easting, ref Northing);
         if (RetVal != EMAT_RcT.MAT_RC_OK)
            return (RetVal);
         // With two targets a robust reweighting has too little redundancy, so the flag is forced
         // to 0. From here on, 0 selects the robust pre-pass branch below.
         if (nNoTiePoints == 2)
            nWeightingMethodFlag = 0;                /* Should not do robust estimation with only 2 targets */
         /* Establish reduced observations from Raw observations */
         if (nObsTypeFlag == 0)
            GM2_fs_ComputeInitialReducedMeasurements(ReducedObs, Obs);
         /* Assess data for checking, and determine the horizontal distance from the coord setup point to the
            farthest away target
         */
         GM2_fs_AssessPlanData(ReducedObs, Targets, ref nNoDirnObs, ref nNoDistObs,
                               ref nNoDirnDistObs, ref dMaxDistance);
         /* Establish sigmas */
         if (dMaxDistance > 0.0)
            dSigmaHor = dPosnTolerance / dMaxDistance;
         else
            dSigmaHor = 0.0;
         // dSigmaHor is the angle that the position tolerance subtends at the farthest target. For
         // example, a tolerance of 0.01 at 50 units gives 0.0002. If no distance was measured, or
         // the tolerance is zero, the floor of 1e-6 keeps the weights finite.
         if (dSigmaHor < 0.000001)
            dSigmaHor = 0.000001;

         // With sigmaHz 0.000079 and dSigmaHor 0.0002 this gives sqrt(6.241e-9 + 4e-8) = 0.000215.
         // GM2_fs_SolvePosnByLSQ replaces this value with one based on the average distance once
         // it has a provisional position.
         dSigmaHzTot = System.Math.Sqrt(SQR(sigmaHz) + SQR(dSigmaHor));
         // Unlike the direction sigma, the distance sigma uses the raw tolerance, because both are
         // lengths.
         dSigmashTot = System.Math.Sqrt(SQR(sigmash) + SQR(dPosnTolerance));
         /* Establish Flags */
         if (EqualZero(Scale.dMeanValue - dINVALID)) {
            // A flag of 1 means the parameter is fixed: GM2_fs_FixParameters later zeroes its row
            // and column so its correction is always 0. A flag of 0 means it is estimated.
            ParaFlag.nSFlag = 0;
            Scale.dMeanValue = 1.0;
         } else {
            ParaFlag.nSFlag = 1;
         }
         if (EqualZero(Ori.dMeanValue - dINVALID)) {
            ParaFlag.nOFlag = 0;
            Ori.dMeanValue = 0.0;
         } else {
            ParaFlag.nOFlag = 1;
         }
         // An unknown easting or northing sets hDone, which the solver receives as the flag to
         // compute provisional positions. With both known it skips that search.
         if (EqualZero(Easting.dMeanValue - dINVALID)) {
            ParaFlag.nEFlag = 0;
            hDone = 1;
         } else {
            ParaFlag.nEFlag = 1;
         }
         if (EqualZero(Northing.dMeanValue - dINVALID)) {
            ParaFlag.nNFlag = 0;
            hDone = 1;
         } else {
            ParaFlag.nNFlag = 1;
         }
         // Copies the first nNoTiePoints reduced observations into the scratch array that the
         // robust pre-pass iterates on.
         for (short hI = 0; hI < nNoTiePoints; hI++)
            SSWTargets[hI] = ReducedObs[hI];
         // Flag 0 with more than two targets runs two passes. Flag 0 otherwise, and flag 1, run a
         // single pass with the caller's arrays.
         if (nWeightingMethodFlag == 0) {
            if (nNoTiePoints > 2) {
               // A local copy set to 1, because the solver takes the weighting flag by ref.
               short nRobustWeighting = 1;
               RetVal = GM2_fs_SolvePosnByLSQ(SSWTargets, Targets, ref Easting, ref Northing, ref Ori,
                                              ref Easting2, ref Northing2, ref Ori2, ref Scale, SSWDirnResid,
                                              nNoDirnObs, SSWDistResid, nNoDistObs, nNoDirnDistObs,
                                              ref nRobustWeighting, ParaFlag,
                                              hDone, dSigmaHor, dSigmaHzTot,
                                              dSigmashTot, dPosnTolerance);
               // Restarts from scratch: hDone and the flags are unchanged, so the provisional
               // position is searched again and the robust pass's estimate is not reused. This
               // pass's return code and residual values are the ones returned.
               RetVal = GM2_fs_SolvePosnByLSQ(ReducedObs, Targets, ref Easting, ref Northing, ref Ori,
                                              ref Easting2, ref Northing2, ref Ori2, ref Scale, DirnResid,
                                              nNoDirnObs, DistResid, nNoDistObs, nNoDirnDistObs,
                                              ref nWeightingMethodFlag, ParaFlag,
                                              hDone, dSigmaHor, dSigmaHzTot,
                                              dSigmashTot, dPosnTolerance);
               // The final pass's residual values are kept, but its outlier decisions are replaced
               // by those of the robust pass, whose down-weighting stops a bad point from
               // spreading error across the others.
               for (short hI = 0; hI < nNoTiePoints; hI++) {
                  DirnResid[hI].Outlier = SSWDirnResid[hI].Outlier;
                  DistResid[hI].Outlier = SSWDistResid[hI].Outlier;
               }
            } else {
               RetVal = GM2_fs_SolvePosnByLSQ(ReducedObs, Targets, ref Easting, ref Northing, ref Ori,
                                              ref Easting2, ref Northing2, ref Ori2, ref Scale, DirnResid,
                                              nNoDirnObs, DistResid, nNoDistObs, nNoDirnDistObs,
                                              ref nWeightingMethodFlag, ParaFlag,
                                              hDone, dSigmaHor, dSigmaHzTot,
                                              dSigmashTot, dPosnTolerance);
            }
         } else if (nWeightingMethodFlag == 1) {
            RetVal = GM2_fs_SolvePosnByLSQ(ReducedObs, Targets, ref Easting, ref Northing, ref Ori,
                                           ref Easting2, ref Northing2, ref Ori2, ref Scale, DirnResid,
                                           nNoDirnObs, DistResid, nNoDistObs, nNoDirnDistObs,
                                           ref nWeightingMethodFlag, ParaFlag,
                                           hDone, dSigmaHor, dSigmaHzTot,
                                           dSigmashTot, dPosnTolerance);
         }
         return (RetVal);
      }

      /// <summary>
      /// Runs the same pattern as the plan solve, but for height alone. It sets the plan position,
      /// builds reduced height differences from raw data when the flag is 0, counts the usable
      /// ones, and then estimates the height, with a robust pre-pass whose outlier flags are kept.
      /// If the position were unknown, a preliminary plan solve would supply it first.
      /// </summary>
      private EMAT_RcT GM2_HeightTransferCalculation(short nObsTypeFlag, GM_RAW_MEASUREMENTS[] Obs,
                                                    GM_REDUCED_MEASUREMENTS[] ReducedObs,
                                                    GM_POINT[] Targets,
                                                    double dEasting,
                                                    double dNorthing,
                                                    ref GM_MEAN_STDDEV Height,
                                                    ResidualT[] HDiffResid,
                                                    double dHeightTolerance,
                                                    short nWeightingMethodFlag) {
         // nNoHeightDiffObs starts at 0 and is filled by GM2_fs_AssessHeightData.
         int nNoTiePoints = Targets.Length, nNoHeightDiffObs = 0;
         GM_MEAN_STDDEV Easting = new GM_MEAN_STDDEV();
         GM_MEAN_STDDEV Northing = new GM_MEAN_STDDEV();
         GM_MEAN_STDDEV pOri = new GM_MEAN_STDDEV();
         GM_MEAN_STDDEV pEasting2 = new GM_MEAN_STDDEV();
         GM_MEAN_STDDEV pNorthing2 = new GM_MEAN_STDDEV();
         GM_MEAN_STDDEV pOri2 = new GM_MEAN_STDDEV();
         GM_MEAN_STDDEV pScale = new GM_MEAN_STDDEV();
         ResidualT[] CassiniDirnResid = new ResidualT[GM2_fs_MaxNoTiePoints];
         ResidualT[] CassiniDistResid = new ResidualT[GM2_fs_MaxNoTiePoints];
         double dSigmaHTot;
         EMAT_RcT RetVal;
         GM_REDUCED_MEASUREMENTS[] CassiniTargets = new GM_REDUCED_MEASUREMENTS[GM2_fs_MaxNoTiePoints];
         ResidualT[] SSWDirnResid = new ResidualT[GM2_fs_MaxNoTiePoints];
         if (nNoTiePoints < 1)
            return (EMAT_RcT.MAT_TooFewObservations);
         if (nNoTiePoints > GM2_fs_MaxNoTiePoints)
            return (EMAT_RcT.MAT_NoSolution);
         // As in the plan solve, two targets force weighting flag 0.
         if (nNoTiePoints == 2)
            nWeightingMethodFlag = 0;
         // Local accumulators carry the known position, so the caller's values are never changed
         // here.
         Easting.dMeanValue = dEasting;
         Northing.dMeanValue = dNorthing;
         // Height sigma in quadrature, for example sqrt(0.008² + 0.01²) = 0.0128 for a tolerance
         // of 0.01. Its weight and its 2-sigma outlier limit (0.0256) both come from this value.
         dSigmaHTot = System.Math.Sqrt(SQR(sigmaH) + SQR(dHeightTolerance));
         if (nObsTypeFlag == 0) {
            /* Establish reduced observations from Raw observations */
            GM2_fs_ComputeInitialReducedMeasurements(ReducedObs, Obs);
            // Height differences from raw zenith angles need plan distances, so if either
            // coordinate is still the sentinel a plan solve is run first.
            if (EqualZero(Easting.dMeanValue - dINVALID) || EqualZero(Northing.dMeanValue - dINVALID)) {
               /* Do a preliminary LSQ estimate of transformation so that we have X-Y to get height differences */
               pOri.dMeanValue = dINVALID;
               // A non-sentinel scale of 1.0 fixes the scale, and the sentinel orientation is
               // estimated, as in CalcFreeStation.
               pScale.dMeanValue = 1.0;
               // Tolerance 0.0 here only affects the sigmas of this preliminary solve. If it gives
               // anything but one solution, the reduced height differences are left as the raw
               // reduction produced them.
               if (GM2_FreeStationCalculation(nObsTypeFlag, Obs, ReducedObs, Targets,
                                              ref Easting, ref Northing, ref pOri, ref pEasting2,
                                              ref pNorthing2, ref pOri2, ref pScale,
                                              CassiniDirnResid, CassiniDistResid,
                                              0.0, /* pTolerance */
                                              nWeightingMethodFlag) == EMAT_RcT.MAT_OneSolution) {
                  // Recomputes height differences from the solved position, filling in missing
                  // horizontal distances from coordinates.
                  GM2_fs_CompReducedMeasFromKnownCoords(ReducedObs, Obs, nNoTiePoints, Targets,
                                                        Easting.dMeanValue, Northing.dMeanValue);
               }
            } else { /* X-Y are known so we can get height differences */
               // The position is known, so the height differences can come straight from the
               // coordinates and zenith angles.
               GM2_fs_CompReducedMeasFromKnownCoords(ReducedObs, Obs, nNoTiePoints, Targets,
                                                     Easting.dMeanValue, Northing.dMeanValue);
            }
         }
         /* Count the usable height difference observations */
         GM2_fs_AssessHeightData(ReducedObs, Targets, nNoTiePoints, ref nNoHeightDiffObs);
         // The pre-pass works on this copy so that the pass whose results are returned starts from
         // untouched observations.
         for (short i = 0; i < nNoTiePoints; i++)
            CassiniTargets[i] = ReducedObs[i];
         if (nWeightingMethodFlag == 0) {
            /* Do robust estimation once before least squares to get outliers out */
            if (nNoTiePoints > 2) {
               // The literal 1 makes this the robust pass, and its residuals go to a scratch
               // array. Its height estimate is discarded, because the next call re-seeds from
               // scratch.
               RetVal = GM2_fs_SolveHeightByLSQ(CassiniTargets, Targets, nNoTiePoints, ref Height,
                                                SSWDirnResid, nNoHeightDiffObs, dSigmaHTot, 1);
               RetVal = GM2_fs_SolveHeightByLSQ(ReducedObs, Targets, nNoTiePoints, ref Height,
                                                HDiffResid, nNoHeightDiffObs, dSigmaHTot, nWeightingMethodFlag);
               // Keeps the height residual values of the final pass but takes the outlier
               // decisions of the robust pass.
               for (short i = 0; i < nNoTiePoints; i++)
                  HDiffResid[i].Outlier = SSWDirnResid[i].Outlier;
            } else {
               RetVal = GM2_fs_SolveHeightByLSQ(ReducedObs, Targets, nNoTiePoints, ref Height,
                                                HDiffResid, nNoHeightDiffObs, dSigmaHTot, nWeightingMethodFlag);
            }
         } else {
             RetVal = GM2_fs_SolveHeightByLSQ(ReducedObs, Targets, nNoTiePoints, ref Height,
                                              HDiffResid, nNoHeightDiffObs, dSigmaHTot, nWeightingMethodFlag);
         }

         return (RetVal);
      }

      /// <summary>
      /// For each record, a missing horizontal distance is first computed from the target and setup
      /// coordinates. The height difference is then Hi + D·tan(π/2 − zenith) − Ht + D²(1 −
      /// refraction)/1.2756e7, where D is that distance divided by the ppm factor. If the distance,
      /// zenith angle or either height is missing, it becomes the sentinel.
      /// </summary>
      private short GM2_fs_CompReducedMeasFromKnownCoords(GM_REDUCED_MEASUREMENTS[] ReducedObs, GM_RAW_MEASUREMENTS[] Obs,
                                                         int nNoRecs,
                                                         GM_POINT[] Targets,
                                                         double dEasting, double dNorthing) {
         for (short i = 0; i < nNoRecs; i++) {
            // The distance is only filled when the target's coordinates are known. Otherwise the
            // record keeps the sentinel and gets no height difference below.
            if (EqualZero(ReducedObs[i].dHorzDist - dINVALID) &&
                !EqualZero(Targets[i].dE - dINVALID) &&
                !EqualZero(Targets[i].dN - dINVALID)) {
               ReducedObs[i].dHorzDist = System.Math.Sqrt(SQR(Targets[i].dE - dEasting) +
                                                   SQR(Targets[i].dN - dNorthing));
            }
            // Needs the distance, the zenith angle and both instrument and target heights. A
            // record missing any of them becomes unusable for height.
            if (!EqualZero(ReducedObs[i].dHorzDist - dINVALID) &&
                !EqualZero(Obs[i].dZenithDist - dINVALID) &&
                !EqualZero(Obs[i].dHi - dINVALID) &&
                !EqualZero(Obs[i].dHt - dINVALID)) {
               // Removes the combined ppm scaling, so a total of 10 ppm divides the distance by
               // 1.00001.
               double PlanarDist = ReducedObs[i].dHorzDist / (1.0 +
                                                0.000001 * (Obs[i].dPpmHeightReduction + Obs[i].dPpmProjection));
               // With a level sight (zenith π/2) the tangent term is 0. For example, D = 100, Hi =
               // 1.5, Ht = 1.7 and refraction 0 give −0.2 + 10000/1.2756e7 = −0.19922.
               ReducedObs[i].dHeightDiff = Obs[i].dHi + PlanarDist * System.Math.Tan((Math.PI / 2.0) - Obs[i].dZenithDist) - Obs[i].dHt + SQR(PlanarDist) * (1.0 - Obs[i].dRefractionCoeff) / 1.2756e7;
            } else {
               ReducedObs[i].dHeightDiff = dINVALID;
            }
         }
         return 1;
      }

      /* Solve for the station height using height difference and target data */
      private EMAT_RcT GM2_fs_SolveHeightByLSQ(GM_REDUCED_MEASUREMENTS[] ReducedObs,
                                            GM_POINT[] Targets, int nNoRecs,
                                            ref GM_MEAN_STDDEV Height,
                                            ResidualT[] HDiffResid, int nNoHeightDiffObs,
                                            double dSigmaHTot,
                                            short nWeightingMethodFlag) {
         // Solves the one-parameter model in which each usable record predicts target height minus
         // station height. Each iteration forms b = measured difference − (target height − current
         // station height) and A = −1, so the correction is X[0] = −Σ(W·b)/ΣW. For example, equal
         // weights with b values 0.02 and 0.04 move the height by −0.03. It iterates until |X[0]|
         // ≤ 0.0005, then reports the standard deviation from the inverted normal value and the
         // unit variance.
         short hI;
         short ited = 0;
         short hMaxIts;
         double dUnitVar, dRobustUnitVar, dDOF;
         // Sized for the full four-parameter layout so the shared helpers can be reused. Only
         // column 0 is ever set, so the other three parameters keep zero corrections.
         double[,] A = new double[GM2_fs_MaxNoTiePoints,GM2_fs_NoParas];
         double[,] WA = new double[GM2_fs_MaxNoTiePoints,GM2_fs_NoParas];
         double[] W = new double[GM2_fs_MaxNoTiePoints];
         double[] b = new double[GM2_fs_MaxNoTiePoints];
         double[,] ATWA = new double[GM2_fs_NoParas,GM2_fs_NoParas];
         double[] ATWb = new double[GM2_fs_NoParas];
         double[] X = new double[GM2_fs_NoParas];
         double[] pDH = new double[GM2_fs_MaxNoTiePoints];  /* pDH[nI] is defined as Targets[nI].dHeight - Height.dMeanValue */
         // Reset first, so every early return leaves the sentinel in Height.
         Height.dMeanValue = dINVALID;
         Height.dStdvOfMean = dINVALID;
         // At least one record with both a measured height difference and a known target height is
         // needed.
         if (nNoHeightDiffObs < 1) {
            return EMAT_RcT.MAT_TooFewObservations;
         }
         /* Establish provisional parameters for iteration */
         if (GM2_fs_EstablishHeightProvValues(ReducedObs, Targets, nNoRecs,
                                       ref Height, nNoHeightDiffObs, pDH) == 0) {
            // Only reached when no seed record was found. With nNoHeightDiffObs ≥ 1 that cannot
            // normally happen, so this mostly guards against inconsistent counts.
            return EMAT_RcT.MAT_NoProvisionalValues;
         }
         /* Commence iteration */
         if (nWeightingMethodFlag == 0) {
            // Flag 0 uses fixed weights and the 10-iteration cap. Any other value reweights by
            // residual and allows 20.
            hMaxIts = GM2_fs_MaxNoNormalIts; /* 10 */
         } else {
            hMaxIts = GM2_fs_MaxNoRobustIts; /* 20 */
         }
         do {
            GM2_fs_InitialiseMatrix(ATWA, GM2_fs_NoParas);
            GM2_fs_InitialiseVector(ATWb, 0.0);
            // Always true here, since zero observations returned above. ATWA and ATWb are rebuilt
            // from zero on each pass.
            if (nNoHeightDiffObs != 0) {
               GM2_fs_InitialiseMatrix(A, GM2_fs_MaxNoTiePoints);
               GM2_fs_CompHeightDiffA(nNoRecs, A, pDH);
               GM2_fs_CompHeightDiffb(ReducedObs, nNoRecs, b, pDH);
               // For height observations the sigma-array argument is ignored (type 0), so passing
               // b twice does not change the weights.
               GM2_fs_FormWeightVector(nNoHeightDiffObs, nWeightingMethodFlag,
                                       W, dSigmaHTot, b, b, 0 /* height diff obs */);
               GM2_fs_CompWA(nNoHeightDiffObs, A, W, WA);
               GM2_fs_CompATWA(nNoHeightDiffObs, A, WA, ATWA);
               GM2_fs_CompATWb(nNoHeightDiffObs, W, b, A, ATWb);
            }
            // ATWA[0,0] is the sum of the weights. It can only be zero if no rows were formed.
            if (EqualZero(ATWA[0, 0]))
               return EMAT_RcT.MAT_SingularMatrix;
            // A one-parameter normal matrix is inverted by taking the reciprocal. The other ATWA
            // entries remain zero, so GM2_fs_CalcCorrns yields only X[0]. After the loop this cell
            // holds the variance factor 1/ΣW.
            ATWA[0, 0] = 1.0 / ATWA[0, 0];
            GM2_fs_CalcCorrns(X, ATWb, ATWA);
            // Applies X[0] and recomputes every predicted difference, keeping records without data
            // at the sentinel so the next A and b stay compacted the same way.
            GM2_fs_AddHeightCorrnsToProvVals(ReducedObs, Targets, nNoRecs,
                                             ref Height, X, pDH);
            // With fixed weights the model is linear, so the second pass normally gives a
            // near-zero correction. The cap is reached only when reweighting keeps moving the
            // estimate.
            ited++;
            if (ited == hMaxIts)
               return EMAT_RcT.MAT_TooManyIterations;
         } while (GM2_fs_IterationRequired(X, 0.0) != 0);
         /* Finished iteration */
         /* Iteration complete - Determine contributions to unit variance */
         dDOF = (double)nNoHeightDiffObs - 1.0;
         // The degrees of freedom are the count minus one, for the single height parameter. Both
         // accumulators are filled from the final residuals.
         dUnitVar = dRobustUnitVar = 0.0;
         if (nNoHeightDiffObs != 0) {
            GM2_fs_CompHeightDiffb(ReducedObs, nNoRecs, b, pDH);
            GM2_fs_FormWeightVector(nNoHeightDiffObs, nWeightingMethodFlag,
                                    W, dSigmaHTot, b, b, 0 /* height obs */);
            // The least-squares sum uses the fixed weight 1/σ² for every residual, while the next
            // line uses the possibly robust weights W.
            GM2_fs_AddContributionToUnitVar(ref dUnitVar, nNoHeightDiffObs, W, 1.0 / SQR(dSigmaHTot), b, 0, b, 0 /* height obs */);
            GM2_fs_AddContributionToUnitVar(ref dRobustUnitVar, nNoHeightDiffObs, W, 1.0 / SQR(dSigmaHTot), b, 1, b, 0 /* height obs */);
         }
         // Maps the compacted b back to record positions. Records without a usable difference get
         // the sentinel value.
         GM2_fs_CopyResiduals(HDiffResid, pDH, nNoRecs, b);
         // A residual is flagged when it exceeds 2·dSigmaHTot. With 0.0128 that is 0.0256. hI
         // counts the flagged ones.
         hI = GM2_fs_CheckResiduals(HDiffResid, dSigmaHTot, nNoRecs, b, 0 /* height obs */);
         if (nWeightingMethodFlag == 1) {
            // The robust variance replaces the least-squares one only when removing the flagged
            // observations still leaves degrees of freedom and under 41 % of them are flagged. For
            // example, 1 flag out of 4 observations (DOF 3) qualifies, while 2 out of 4 does not.
            if (dDOF - hI > 0 && (double) hI / nNoHeightDiffObs < 0.41)
               dUnitVar = dRobustUnitVar;
         }

         /* Compute unit variance, store results and exit */
         if (dDOF > 0.0) {
            // With a single observation the DOF is 0, so the unit variance and the reported
            // standard deviation are 0.
            dUnitVar = dUnitVar / dDOF;
         } else {
            dUnitVar = 0.0;
         }
         // Uses the inverted normal value left by the last iteration. With DOF 0 the standard
         // deviation is exactly 0.
         Height.dStdvOfMean = System.Math.Sqrt(ATWA[0, 0] * dUnitVar);
         return EMAT_RcT.MAT_OneSolution;
      }

      /// <summary>
      /// Tries each usable record as a seed, height = target height − measured difference, and
      /// counts how many records then disagree by more than 0.5. The seeds with the fewest large
      /// disagreements win, and several winners are replaced by their median. For example,
      /// candidates 10.00, 10.02 and 12.0 give 1, 1 and 2 large disagreements, so the median of
      /// 10.00 and 10.02, which is 10.01, is used.
      /// </summary>
      private short GM2_fs_EstablishHeightProvValues(
         GM_REDUCED_MEASUREMENTS[] ReducedObs, GM_POINT[] Targets, int nNoRecs,
         ref GM_MEAN_STDDEV Height, int nNoHeightDiffObs,
         double[] pDH) {
         int nI = 0, nNoBigOCs, nMinNoOCs = 0;
         double dHeight = 0.0, dMaxOC;
         // Stored from index 1, as GM2_fs_mdian reads values from index 1. The extra slot allows
         // all ten records to tie.
         double[] HeightArray = new double[GM2_fs_MaxNoTiePoints + 1];
         short nNoMinVals = 0;
         short bInitProvHeightSearch = 1;
         double[] b = new double[GM2_fs_MaxNoTiePoints];
         short iRec;
         if (nNoHeightDiffObs > 0) {
            // The local flag starts at 1, so the static record cursor is reset at the start of
            // every call.
            while (GM2_fs_ComputeProvHeightPosn(ReducedObs, Targets, nNoRecs, ref Height, ref bInitProvHeightSearch) == 1) {
               nNoBigOCs = 0;
               nI++;
               for (iRec = 0; iRec < nNoRecs; iRec++) {
                  /* compute pDH */
                  if (!EqualZero(ReducedObs[iRec].dHeightDiff - dINVALID) && !EqualZero(Targets[iRec].dHeight - dINVALID))
                     pDH[iRec] = Targets[iRec].dHeight - Height.dMeanValue;
                  else
                     pDH[iRec] = dINVALID;
               }
               /* analyse the b vector for sum and the number of large o-c residuals */
               GM2_fs_CompHeightDiffb(ReducedObs, nNoRecs, b, pDH);
               // Fixed 0.5 limit on a height disagreement. Analyseb adds to nNoBigOCs, which is
               // reset just above for each seed.
               dMaxOC = 0.5;
               // b is a fresh local array, so entries past the usable count are 0 and never count
               // as large.
               GM2_fs_Analyseb(b, dMaxOC, ref nNoBigOCs, b, 0);
               // The first seed always starts the winner list, whatever its count.
               if (nI == 1) {
                  nMinNoOCs = nNoBigOCs;
                  dHeight = Height.dMeanValue;
                  nNoMinVals = 1;
                  HeightArray[1] = Height.dMeanValue;
               } else if (nNoBigOCs < nMinNoOCs) {
                  nMinNoOCs = nNoBigOCs;
                  dHeight = Height.dMeanValue;
                  nNoMinVals = 1;
                  HeightArray[1] = Height.dMeanValue;
               } else if (nNoBigOCs == nMinNoOCs) {
                  nNoMinVals++;
                  HeightArray[nNoMinVals] = Height.dMeanValue;
               }
            }
            // No record produced a seed, which signals failure to the caller.
            if (nI == 0)
               return 0;
            /* check for identical convergence values */
            if (nNoMinVals == 1) {
               Height.dMeanValue = dHeight;
            } else {
               // Sorts HeightArray in place. Only the first nNoMinVals entries from index 1 take
               // part.
               GM2_fs_mdian(HeightArray, nNoMinVals, ref Height.dMeanValue);
            }
            return 1;
         } else {
            return 0;
         }
      }

      /// <summary>
      /// Applies the height correction and recomputes each predicted difference, target height
      /// minus station height, only for records with both a measured difference and a target
      /// height.
      /// </summary>
      private short GM2_fs_AddHeightCorrnsToProvVals(GM_REDUCED_MEASUREMENTS[] ReducedObs, GM_POINT[] Targets, int nNoRecs,
                                                     ref GM_MEAN_STDDEV Height, double[] X, double[] pDH) {
         Height.dMeanValue += X[0];
         for (int i = 0; i < nNoRecs; i++) {
            if (!EqualZero(ReducedObs[i].dHeightDiff - dINVALID) && !EqualZero(Targets[i].dHeight - dINVALID))
               pDH[i] = Targets[i].dHeight - Height.dMeanValue;
            else
               pDH[i] = dINVALID;
         }
         return 1;
      }

      /// <summary>
      /// Returns the next seed record after the static cursor and advances it. The cursor is reset
      /// only when the caller's flag is nonzero, so successive calls walk the records once. It
      /// returns 0 when none remain.
      /// </summary>
      private short GM2_fs_ComputeProvHeightPosn(GM_REDUCED_MEASUREMENTS[] ReducedObs,
                                                       GM_POINT[] Targets,
                                                       int nNoRecs,
                                                       ref GM_MEAN_STDDEV Height,
                                                       ref short pbInitProvHeightSearch) {
         short bDone = 0;
         // The flag is cleared through ref, so the caller's next call continues from where this
         // one stopped.
         if (pbInitProvHeightSearch != 0) {
            _ComputeProvHeightPosn_i = 0;
            pbInitProvHeightSearch = 0;
         }
         // Skips records lacking a difference or a target height. The cursor moves past the record
         // it used, so no seed repeats.
         while (nNoRecs > _ComputeProvHeightPosn_i && bDone == 0) {
            if (!EqualZero(ReducedObs[_ComputeProvHeightPosn_i].dHeightDiff - dINVALID) && !EqualZero(Targets[_ComputeProvHeightPosn_i].dHeight - dINVALID)) {
               Height.dMeanValue = Targets[_ComputeProvHeightPosn_i].dHeight - ReducedObs[_ComputeProvHeightPosn_i].dHeightDiff;
               bDone = 1;
            }
            _ComputeProvHeightPosn_i++;
         }
         return bDone;
      }

      /// <summary>
      /// Counts the same records the solver uses (difference and target height both present), so A
      /// and b have exactly this many rows.
      /// </summary>
      private short GM2_fs_AssessHeightData(GM_REDUCED_MEASUREMENTS[] ReducedObs,
                                            GM_POINT[] Targets, int nNoRecs,
                                            ref int pnNoHeightDiffObs) {
         pnNoHeightDiffObs = 0;
         for (int i = 0; i < nNoRecs; i++) {
            if (!EqualZero(ReducedObs[i].dHeightDiff - dINVALID) && (!EqualZero(Targets[i].dHeight - dINVALID)))
               pnNoHeightDiffObs = pnNoHeightDiffObs + 1;
         }
         return 1;
      }

      /// <summary>
      /// Writes only column 0 of the compacted rows, in the same order as GM2_fs_CompHeightDiffb.
      /// Row k of A matches b[k].
      /// </summary>
      private short GM2_fs_CompHeightDiffA(int nNoRecs, double[,] A, double[] pDH) {
         int k = 0;
         for (int i = 0; i < nNoRecs; i++) {
            if (!EqualZero(pDH[i] - dINVALID)) {
               A[k, 0] = -1.0;
               k++;
            }
         }
         return 1;
      }

      /// <summary>
      /// A positive b means the measured difference exceeds the predicted one, which the correction
      /// removes by lowering the station height.
      /// </summary>
      private short GM2_fs_CompHeightDiffb(GM_REDUCED_MEASUREMENTS[] ReducedObs, int nNoRecs, double[] b, double[] pDH) {
         int k = 0;
         for (int i = 0; i < nNoRecs; i++) {
            if (!EqualZero(pDH[i] - dINVALID)) {
               b[k] = ReducedObs[i].dHeightDiff - pDH[i];
               k++;
            }
         }
         return 1;
      }

      /// <summary>
      /// Rejects a known setup position that lies within 1e-12 of a target, and rejects any two
      /// targets with coordinates that coincide. Either case would give a zero plan distance and a
      /// zero row in the direction or distance equations.
      /// </summary>
      private EMAT_RcT GM2_fs_CheckValidityTiePoints(GM_POINT[] Targets, ref GM_MEAN_STDDEV Easting, ref GM_MEAN_STDDEV Northing) {
         int nNoTiePoints = Targets.Length;
         bool bSetEqTiePoint = false, bIdenticalTiePoints = false;
         /* Check for coincidence of setup point with a tie point */
         if (!EqualZero(Easting.dMeanValue - dINVALID) && !EqualZero(Northing.dMeanValue - dINVALID)) {
            // Only checked when both setup coordinates are known. The free-station path never sets
            // them beforehand, so for it only the duplicate test applies.
            for (int i = 0; i < nNoTiePoints && !bSetEqTiePoint; i++) {
               if (EqualZero(Targets[i].dE - Easting.dMeanValue) && EqualZero(Targets[i].dN - Northing.dMeanValue))
                  bSetEqTiePoint = true;
            }
            if (bSetEqTiePoint)
               return EMAT_RcT.MAT_SetupEqualsTiePoint;
         }
         /* Check for coincident tie points */
         for (int i = 0; i < nNoTiePoints && !bIdenticalTiePoints; i++) {
            // Targets without coordinates are skipped as the first member of a pair. The scan
            // stops at the first coincident pair found.
            if (!EqualZero(Targets[i].dE - dINVALID) && !EqualZero(Targets[i].dN - dINVALID)) {
               for (int j = i + 1; j < nNoTiePoints && bIdenticalTiePoints == false; j++) {
                  if (EqualZero(Targets[i].dE - Targets[j].dE) && EqualZero(Targets[i].dN - Targets[j].dN))
                     bIdenticalTiePoints = true;
               }
            }
         }
         if (bIdenticalTiePoints)
            return EMAT_RcT.MAT_IdenticalTiePoints;
         return EMAT_RcT.MAT_RC_OK;
      }

      /// <summary>
      /// Reduces raw observations in place. It folds face-two zenith angles (above π), applies the
      /// ppm correction to the slope distance once, and drops vertical or zero-distance sights. It
      /// then derives the horizontal distance and height difference with curvature and refraction
      /// terms. Obs is modified as well, so calling it twice does not apply the ppm correction
      /// twice, thanks to nSlopeDistFlag.
      /// </summary>
      private short GM2_fs_ComputeInitialReducedMeasurements(
         GM_REDUCED_MEASUREMENTS[] ReducedObs, GM_RAW_MEASUREMENTS[] Obs) {
         int nNoRecs = Obs.Length;
         double dInitialPlanDist;
         double pdSkyDistance, pdSkyHorizvalue;
         for (int i = 0; i < nNoRecs; ++i) {
            // For example, a zenith of 4.0 rad becomes 2π − 4.0 = 2.283.
            if (Obs[i].dZenithDist > Math.PI) {
               Obs[i].dZenithDist = 2.0 * Math.PI - Obs[i].dZenithDist;
            }
            // Apply the ppm corrections to the slope distance
            if (Obs[i].nSlopeDistFlag == 0) {
               // Keeps the distance before correction for the curvature terms below. Only a
               // distance not yet corrected is scaled and flagged.
               dInitialPlanDist = Obs[i].dSlopeDist;
               if (!EqualZero(Obs[i].dSlopeDist - dINVALID)) {
                  Obs[i].dSlopeDist = dInitialPlanDist * (1.0 + 0.000001 * (Obs[i].dPpmHeightReduction + Obs[i].dPpmProjection));
                  Obs[i].nSlopeDistFlag = 1;
               }
            } else {
               // Already corrected, so it recovers the uncorrected distance by dividing by the
               // same ppm factor.
               dInitialPlanDist = Obs[i].dSlopeDist / (1.0 + 0.000001 * (Obs[i].dPpmHeightReduction + Obs[i].dPpmProjection));
            }
            // Disregard observations with a vertical sight or no slope distance
            if (EqualZero(Obs[i].dZenithDist) || EqualZero(Obs[i].dZenithDist - Math.PI) || EqualZero(Obs[i].dSlopeDist)) {
               // A sight at zenith 0 or π has no horizontal component, and a zero distance gives
               // no geometry, so all three values become the sentinel.
               Obs[i].dZenithDist = dINVALID;
               Obs[i].dSlopeDist = dINVALID;
               Obs[i].dDirn = dINVALID;
            }
            if (!EqualZero(Obs[i].dSlopeDist - dINVALID) && !EqualZero(Obs[i].dZenithDist - dINVALID)) {
               // Apply earth's curvature horizontally
               pdSkyDistance = dInitialPlanDist * Math.Cos((Math.PI / 2.0) - Obs[i].dZenithDist);
               // pdSkyHorizvalue feeds only the curvature term of the height difference.
               // pdSkyDistance is recomputed on the next line from the corrected distance for the
               // horizontal reduction.
               pdSkyHorizvalue = dInitialPlanDist * Math.Cos((Math.PI / 2.0) - (Obs[i].dZenithDist - pdSkyDistance * (1.0 - Obs[i].dRefractionCoeff) / 1.2756e7));
               pdSkyDistance = Obs[i].dSlopeDist * Math.Cos((Math.PI / 2.0) - (Obs[i].dZenithDist));
               /* Set reduced measures */
               ReducedObs[i].dHorzDist = Obs[i].dSlopeDist * Math.Cos((Math.PI / 2.0) - (Obs[i].dZenithDist - pdSkyDistance * (1.0 - Obs[i].dRefractionCoeff) / 1.2756e7));
               // The height difference needs both instrument and target heights. The horizontal
               // distance computed above is kept either way.
               if (!EqualZero(Obs[i].dHi - dINVALID) && !EqualZero(Obs[i].dHt - dINVALID)) {
                  // Apply earth curvature ignoring slope
                  ReducedObs[i].dHeightDiff = Obs[i].dHi + dInitialPlanDist * Math.Sin((Math.PI / 2.0) - Obs[i].dZenithDist) - Obs[i].dHt + SQR(pdSkyHorizvalue) * (1.0 - Obs[i].dRefractionCoeff) / 1.2756e7;
                  // Scales the horizontal distance by the ratio 1.2756e7/(1.2756e7 + height
                  // difference), so this must run after the height difference exists.
                  ReducedObs[i].dHorzDist = ReducedObs[i].dHorzDist * (1.0 - ReducedObs[i].dHeightDiff / (1.2756e7 + ReducedObs[i].dHeightDiff));
               } else {
                  ReducedObs[i].dHeightDiff = dINVALID;
               }
            } else {
               ReducedObs[i].dHorzDist = dINVALID;
               ReducedObs[i].dHeightDiff = dINVALID;
            }
            // Copies the direction even for dropped sights, which by then hold the sentinel.
            ReducedObs[i].dDirn = Obs[i].dDirn;
         }
         return 1;
      }

      /// <summary>
      /// Counts, among targets with coordinates, the records with a direction, with a horizontal
      /// distance, and with both. It also records the largest horizontal distance, which sets
      /// dSigmaHor in the caller. Records whose target lacks coordinates are ignored entirely.
      /// </summary>
      private short GM2_fs_AssessPlanData(GM_REDUCED_MEASUREMENTS[] ReducedObs,
                                          GM_POINT[] Targets, ref int pnNoDirnObs, ref int pnNoDistObs,
                                          ref int pnNoDirnDistObs, ref double pdMaxDistance) {
         int nNoRecs = Targets.Length;
         bool bDistFlag, bDirnFlag;
         pnNoDirnObs = 0; pnNoDistObs = 0; pnNoDirnDistObs = 0; pdMaxDistance = 0.0;
         for (int i = 0; i < nNoRecs; i++) {
            if (!EqualZero(Targets[i].dE - dINVALID) && !EqualZero(Targets[i].dN - dINVALID)) {
               bDistFlag = bDirnFlag = false;
               if (!EqualZero(ReducedObs[i].dDirn - dINVALID)) {
                  pnNoDirnObs = pnNoDirnObs + 1;
                  bDirnFlag = true;
               }
               if (!EqualZero(ReducedObs[i].dHorzDist - dINVALID)) {
                  pnNoDistObs = pnNoDistObs + 1;
                  bDistFlag = true;
                  if (ReducedObs[i].dHorzDist > pdMaxDistance)
                     pdMaxDistance = ReducedObs[i].dHorzDist;
               }
               if (bDirnFlag) {
                  if (bDistFlag) {
                     pnNoDirnDistObs = pnNoDirnDistObs + 1;
                  }
               }
            }
         }
         return 1;
      }

      /* Solve for parameters using distance, direction and target data */
      private EMAT_RcT
      GM2_fs_SolvePosnByLSQ(GM_REDUCED_MEASUREMENTS[] ReducedObs,
                            GM_POINT[] Targets,
                            ref GM_MEAN_STDDEV Easting,
                            ref GM_MEAN_STDDEV Northing,
                            ref GM_MEAN_STDDEV Ori,
                            ref GM_MEAN_STDDEV Easting2,
                            ref GM_MEAN_STDDEV Northing2,
                            ref GM_MEAN_STDDEV Ori2,
                            ref GM_MEAN_STDDEV Scale,
                            ResidualT[] DirnResid, int nNoDirnObs,
                            ResidualT[] DistResid, int nNoDistObs,
                            int nNoDirnDistObs,
                            ref short nWeightingMethodFlag,
                            GM_PARAMETER_FLAGS ParaFlag,
                            int nComputeProvValuesFlag,
                            double dSFCriteria,
                            double dSigmaHzTot, double dSigmashTot,
                            double dPosnTolerance) {
         // Iterates the four plan parameters (E, N, orientation, scale) from provisional values.
         // When the position is unknown, those values come from many closed-form candidates,
         // grouped by how many observations each one leaves more than 3 sigma off. Each pass
         // stacks direction and distance rows into one normal system, fixes the held parameters,
         // inverts, and applies the corrections until they fall below the thresholds in
         // GM2_fs_IterationRequired. It then derives the unit variances, the residuals, the
         // outlier flags and the standard deviations.
         int nNoTiePoints = Targets.Length;
         int nIted = 0;
         int nNoDOF, nD;
         double dUnitVar, dOriUnitVar, dLSQUnitVar, dRobustUnitVar, dDirnLSQUnitVar, dDirnRobustUnitVar;
         int bDirnAndDistDet = 1;
         bool bInitDistDataForHelmert, bInitDistDataForSSW, bInitDirnData;
         int nIteratedSeeded;
         int nMinOCs = 0;
         double dMinNorthing = 0.0;
         double dMinEasting = 0.0;
         bool bEnoughSolutions;
         double dOri = 0.0;
         int nMaxNoMinVals, nPossibleOutliers;
         int nNoBigOCs = 0;
         double dMaxDistOC, dMaxDirnOC;
         double dFixedOri = 0.0;
         int nValid;
         short nNoDirnOutliers, nNoDistOutliers;
         double dOrientDiff;
         double dAveDistance = 0.0;
         short hDone = 0;
         short hMaxIts;
         double[] dApproxHorzDist = new double[GM2_fs_MaxNoTiePoints];
         double[] dDirnSigma = new double[GM2_fs_MaxNoTiePoints];
         // These aliases point at static buffers, so repeated calls, including the robust pre-pass
         // and the final pass, overwrite each other's values.
         double[,] A = _SolvePosnByLSQ_A;
         double[] b = _SolvePosnByLSQ_b;
         double[] W = _SolvePosnByLSQ_W;
         double[,] WA = _SolvePosnByLSQ_WA;
         double[,] ATWA = _SolvePosnByLSQ_ATWA;
         double[] ATWb = _SolvePosnByLSQ_ATWb;
         double[] pDN = _SolvePosnByLSQ_pDN;
         double[] pDE = _SolvePosnByLSQ_pDE;
         double[] pDirn = _SolvePosnByLSQ_pDirn;
         double[] pDist = _SolvePosnByLSQ_pDist;
         double[] X = _SolvePosnByLSQ_X;
         double[,] dNorthPoss = _SolvePosnByLSQ_dNorthPoss;
         double[,] dEastPoss = _SolvePosnByLSQ_dEastPoss;
         double[,] dOrient = _SolvePosnByLSQ_dOrient;
         double[] dOrientCopy = _SolvePosnByLSQ_dOrientCopy;
         int[] nNoPossSolutions = _SolvePosnByLSQ_nNoPossSolutions;
         // Flag 0 allows 10 iterations. Any other value allows 20.
         if (nWeightingMethodFlag == 0)
            hMaxIts = GM2_fs_MaxNoNormalIts;
         else
            hMaxIts = GM2_fs_MaxNoRobustIts;
         // The candidate tables are static, so they are cleared on every call before new
         // candidates are counted.
         for (int i = 0; i < GM2_fs_MaxNoTiePoints; ++i) {
            nNoPossSolutions[i] = 0;
            for (int j = 0; j < nMaxNoSolutionsToStore; ++j) {
               dNorthPoss[i,j] = 0.0;
               dEastPoss[i,j] = 0.0;
               dOrient[i,j] = 0.0;
            }
         }
         // Largest number of large disagreements a candidate may have and still count, roughly
         // half the redundancy. For example, 4 directions and 4 distances give (8 − 1)/2 = 3. With
         // at most 20 observations this never exceeds 9, the last row of the ten-row tables.
         nPossibleOutliers = (nNoDirnObs + nNoDistObs - 1) / 2;
         Northing.dStdvOfMean = 0.0; Easting.dStdvOfMean = 0.0; Scale.dStdvOfMean = 0.0; Ori.dStdvOfMean = 0.0;
         Northing2.dStdvOfMean = 0.0; Easting2.dStdvOfMean = 0.0; Ori2.dStdvOfMean = 0.0;
         // ParaFlag is a struct passed by value, so flag changes in this method stay local. The
         // fixed orientation is saved here because the provisional search writes Ori.
         if (ParaFlag.nOFlag != 0)
            dFixedOri = Ori.dMeanValue;
         // When scale is free and distances exist, the later robust-variance test asks for zero
         // rather than one remaining degree of freedom.
         if (ParaFlag.nSFlag == 0 && nNoDistObs > 0) {
            bDirnAndDistDet = 0;
         }
         // An unknown position needs at least two directions. Exactly two directions with one
         // direction-plus-distance pair is solved in closed form and may return two positions.
         if (ParaFlag.nNFlag == 0 || ParaFlag.nEFlag == 0) {
            if (nNoDirnObs < 2) {
               return EMAT_RcT.MAT_TooFewObservations;
            } else if (nNoDirnObs == 2 && nNoDirnDistObs < 1) {
               return EMAT_RcT.MAT_TooFewObservations;
            } else if (nNoDirnObs == 2 && nNoDirnDistObs == 1) {
               // Returns straight away. The residual values are set to 0 for present observations
               // and no least-squares step runs.
               return GM2_fs_DeterminePossibleSolutions(ReducedObs, Targets, ref Easting, ref Northing, ref Ori, ref Easting2, ref Northing2, ref Ori2, DirnResid, DistResid);
            }
         }
         // A free orientation needs at least one direction.
         if (ParaFlag.nOFlag == 0 && nNoDirnObs < 1)
            return EMAT_RcT.MAT_TooFewObservations;
         // Takes one candidate per call to GM2_fs_EstablishPlanPosnValues until none remain or one
         // bucket holds 40. It scores each candidate and remembers the one with the fewest large
         // disagreements, as well as all candidates per disagreement count.
         if (nComputeProvValuesFlag != 0) {
            /* Compute provisional values and store. */
            bInitDistDataForHelmert = bInitDistDataForSSW = bInitDirnData = true;
            nIteratedSeeded = 0;
            bEnoughSolutions = false;
            // The init flags are passed by ref and cleared after the first call, so each later
            // call resumes the pair and triple enumeration where it stopped.
            while (!bEnoughSolutions &&
                   GM2_fs_EstablishPlanPosnValues(ReducedObs,
                                                  Targets,
                                                  nNoTiePoints,
                                                  ref _SolvePosnByLSQ_E,
                                                  ref _SolvePosnByLSQ_N,
                                                  ref dOri,
                                                  nNoDirnObs,
                                                  nNoDistObs,
                                                  ref bInitDistDataForHelmert,
                                                  ref bInitDistDataForSSW,
                                                  ref bInitDirnData) == 1) {
               nNoBigOCs = 0;
               ++nIteratedSeeded;
               // Predicted directions and distances for this candidate, with the average target
               // distance used for the sigmas.
               GM2_fs_EstablishProvWorkValues(ReducedObs, Targets, nNoTiePoints,
                                              ref _SolvePosnByLSQ_E, ref _SolvePosnByLSQ_N, dOri, nNoDirnObs,
                                              pDN, pDE, pDirn, pDist,
                                              dApproxHorzDist, ref dAveDistance);
               // b now holds direction discrepancies, compacted to the records that have a
               // direction.
               GM2_fs_CompDirnb(ReducedObs, b, pDirn);
               // The first candidate with a nonzero average distance fixes the direction sigma,
               // using the average distance in place of the farthest one. Per-target sigmas are
               // computed as well, so nearer targets get looser angular limits.
               if (!EqualZero(dAveDistance) && hDone == 0) {
                  hDone = 1;
                  dSigmaHzTot = Math.Sqrt(SQR(sigmaHz) + SQR(dPosnTolerance / dAveDistance));
                  GM2_fs_ComputeDirnSigmas(dDirnSigma, dApproxHorzDist, sigmaHz,
                                           dPosnTolerance);
               }
               // For direction observations Analyseb uses 3 times each per-target sigma, so this
               // limit only takes effect for other observation types.
               dMaxDirnOC = 3.0 * dSigmaHzTot;
               // FirstValues trims b to the real direction count, so stale entries beyond it are
               // not counted.
               GM2_fs_Analyseb(GM2_fs_FirstValues(b, nNoDirnObs), dMaxDirnOC, ref nNoBigOCs, dDirnSigma, 1);

               // b is reused for distances, and the count of large disagreements adds to the
               // direction count for this candidate.
               GM2_fs_CompDistb(ReducedObs, Scale.dMeanValue, b, pDist);
               dMaxDistOC = 3.0 * dSigmashTot;
               GM2_fs_Analyseb(GM2_fs_FirstValues(b, nNoDistObs), dMaxDistOC, ref nNoBigOCs, b, 0);
               // The first candidate always starts the minimum. Later ones replace it only when
               // strictly better, so ties keep the earlier candidate.
               if (nIteratedSeeded == 1) {
                  nMinOCs = nNoBigOCs;
                  dMinNorthing = _SolvePosnByLSQ_N.dMeanValue;
                  dMinEasting = _SolvePosnByLSQ_E.dMeanValue;
                  Ori.dMeanValue = dOri;
               } else if (nNoBigOCs < nMinOCs) {
                  nMinOCs = nNoBigOCs;
                  dMinNorthing = _SolvePosnByLSQ_N.dMeanValue;
                  dMinEasting = _SolvePosnByLSQ_E.dMeanValue;
                  Ori.dMeanValue = dOri;
               }
               // Only candidates with at most nPossibleOutliers large disagreements are tallied.
               // Slot 0 of each bucket stays unused because the count is incremented first, so
               // GM2_fs_mdian can read from index 1.
               if (nNoBigOCs <= nPossibleOutliers) {
                  ++nNoPossSolutions[nNoBigOCs];
                  dNorthPoss[nNoBigOCs,nNoPossSolutions[nNoBigOCs]] = _SolvePosnByLSQ_N.dMeanValue;
                  dEastPoss[nNoBigOCs,nNoPossSolutions[nNoBigOCs]] = _SolvePosnByLSQ_E.dMeanValue;
                  dOrient[nNoBigOCs,nNoPossSolutions[nNoBigOCs]] = dOri;
                  // 40 stored candidates in any bucket ends the search, so the slot index never
                  // exceeds 40 of the 41 columns.
                  if (nNoPossSolutions[nNoBigOCs] == nMaxNoSolutionsToStore - 1)
                     bEnoughSolutions = true;
               }
            }
            // No closed-form method produced a candidate.
            if (nIteratedSeeded == 0)
               return EMAT_RcT.MAT_NoProvisionalValues;
            /* Store easting, northing and orientation */
            nMaxNoMinVals = nMinOCs;
            // With several candidates and a qualifying minimum, it picks the bucket holding the
            // most candidates, keeping bucket 0 on ties. The minimum bucket has at least one
            // candidate, so the ratio below never divides by zero.
            if (nIteratedSeeded != 1 && nMinOCs <= nPossibleOutliers) {
               nMaxNoMinVals = 0;
               for (int j = 1; j <= nPossibleOutliers; ++j) {
                  if (nNoPossSolutions[j] > nNoPossSolutions[nMaxNoMinVals])
                     nMaxNoMinVals = j;
               }
               // Prefers the fewest-disagreement bucket unless another bucket has more than twice
               // as many members. For example, 3 in bucket 0 against 5 in bucket 1 gives 0.6, so
               // bucket 0 is kept.
               if (((double) nNoPossSolutions[nMinOCs] / (double) nNoPossSolutions[nMaxNoMinVals]) >= 0.5)
                  nMaxNoMinVals = nMinOCs;
               // Several candidates in the bucket are combined by median. Orientations are first
               // shifted by 2π to lie within π of the first one, so angles near 0 and near 2π do
               // not split the median.
               if (nNoPossSolutions[nMaxNoMinVals] > 1) {
                  dOrientDiff = dOrient[nMaxNoMinVals, 1];
                  for (int j = 1; j <= nNoPossSolutions[nMaxNoMinVals]; ++j) {
                     // For example, a first value of 0.1 and another of 6.2 differ by −6.1, which
                     // is below −π, so 6.2 becomes 6.2 − 2π = −0.083.
                     if (dOrientDiff - dOrient[nMaxNoMinVals,j] > Math.PI) {
                        dOrient[nMaxNoMinVals,j] = dOrient[nMaxNoMinVals,j] + 2.0 * Math.PI;
                     } else if (dOrientDiff - dOrient[nMaxNoMinVals,j] < -1.0 * Math.PI) {
                        dOrient[nMaxNoMinVals,j] = dOrient[nMaxNoMinVals,j] - 2.0 * Math.PI;
                     }
                     dOrientCopy[j] = dOrient[nMaxNoMinVals,j];
                  }
                  GM2_fs_mdian(dOrientCopy, nNoPossSolutions[nMaxNoMinVals], ref Ori.dMeanValue);
                  GM2_fs_mdian(GetVector(dEastPoss, nMaxNoMinVals), nNoPossSolutions[nMaxNoMinVals], ref dMinEasting);
                  GM2_fs_mdian(GetVector(dNorthPoss, nMaxNoMinVals), nNoPossSolutions[nMaxNoMinVals], ref dMinNorthing);
               } else {
                  // One candidate is used as it stands.
                  dMinEasting = dEastPoss[nMaxNoMinVals,1];
                  dMinNorthing = dNorthPoss[nMaxNoMinVals,1];
                  Ori.dMeanValue = dOrient[nMaxNoMinVals,1];
               }
            }
            if (nIteratedSeeded == 0)
               return EMAT_RcT.MAT_NoProvisionalValues;
            // Only unknown coordinates take the provisional values. A known coordinate keeps the
            // caller's value.
            if (ParaFlag.nNFlag == 0) {
               Northing.dMeanValue = dMinNorthing;
            }
            if (ParaFlag.nEFlag == 0) {
               Easting.dMeanValue = dMinEasting;
            }

         } else if (ParaFlag.nOFlag == 0) {
            // Position known, orientation free: each target with coordinates and a direction gives
            // its own orientation. Their median (after unwrapping around the first) or the single
            // value becomes the provisional orientation.
            nValid = 0;
            for (int i = 0; i < nNoTiePoints; ++i) {
               if (!EqualZero(Targets[i].dE - dINVALID) && !EqualZero(Targets[i].dN - dINVALID) && !EqualZero(ReducedObs[i].dDirn - dINVALID)) {
                  ++nValid;
                  // Entries are stored from index 1 so GM2_fs_mdian can use them directly.
                  dOrientCopy[nValid] = ComputeOrientation(Targets[i].dE - Easting.dMeanValue, Targets[i].dN - Northing.dMeanValue, ReducedObs[i].dDirn);
               }
            }
            if (nValid == 0) {
               return EMAT_RcT.MAT_NoProvisionalValues;
            }
            // GM2_fs_mdian is not called with a single value.
            if (nValid == 1) {
               Ori.dMeanValue = dOrientCopy[1];
            } else {
               dOrientDiff = dOrientCopy[1];
               for (int i = 1; i <= nValid; ++i) {
                  if (dOrientDiff - dOrientCopy[i] > Math.PI) {
                     dOrientCopy[i] = dOrientCopy[i] + 2.0 * Math.PI;
                  } else if (dOrientDiff - dOrientCopy[i] < -1.0 * Math.PI) {
                     dOrientCopy[i] = dOrientCopy[i] - 2.0 * Math.PI;
                  }
               }
               GM2_fs_mdian(dOrientCopy, nValid, ref Ori.dMeanValue);
            }
         }
         // Undoes any orientation written by the provisional search when the caller fixed it.
         if (ParaFlag.nOFlag != 0)
            Ori.dMeanValue = dFixedOri;
         // Working values for the first iteration, from the final provisional position and
         // orientation.
         GM2_fs_EstablishProvWorkValues(ReducedObs, Targets, nNoTiePoints,
                                        ref Easting, ref Northing, Ori.dMeanValue, nNoDirnObs,
                                        pDN, pDE, pDirn, pDist,
                                        dApproxHorzDist, ref dAveDistance);
         // Per-target direction sigmas from the provisional distances, used for the direction
         // weights and the outlier limits.
         GM2_fs_ComputeDirnSigmas(dDirnSigma, dApproxHorzDist, sigmaHz, dPosnTolerance);
         // nD counts the estimated parameters. For example, fixed scale with free orientation,
         // easting and northing gives 3. Scale without distances, or orientation without
         // directions, cannot be estimated, so they are also fixed.
         nD = 4;
         if (ParaFlag.nSFlag != 0 || nNoDistObs < 1) {
            --nD;
            ParaFlag.nSFlag = 1;
         }
         if (ParaFlag.nOFlag != 0 || nNoDirnObs == 0) {
            --nD;
            ParaFlag.nOFlag = 1;
         }
         if (ParaFlag.nNFlag != 0)
            --nD;
         if (ParaFlag.nEFlag != 0)
            --nD;

         // A Gauss-Newton loop: rebuild the normal system from the current working values, solve
         // for corrections, apply them, and repeat.
         do {
            nNoBigOCs = 0;

            /* initialise ATWA,ATWb */
            GM2_fs_InitialiseMatrix(ATWA, GM2_fs_NoParas);
            GM2_fs_InitialiseVector(ATWb, 0.0);

            // Direction rows go into ATWA and ATWb first, and distance rows are added to the same
            // sums, so both observation types shape one solution.
            if (nNoDirnObs != 0) {
               // A is a shared buffer reused for distances below, so it is cleared before each
               // block.
               GM2_fs_InitialiseMatrix(A, GM2_fs_MaxNoTiePoints);
               if (GM2_fs_CompDirnA(nNoTiePoints, A, pDN, pDE, pDirn) == 0) {
                  return (EMAT_RcT.MAT_NoSolution);
               }
               GM2_fs_CompDirnb(ReducedObs, b, pDirn);
               // Direction weights use each target's own sigma. With robust weighting, a
               // discrepancy beyond its sigma gets weight 1/b².
               GM2_fs_FormWeightVector(nNoDirnObs, nWeightingMethodFlag,
                                       W, dSigmaHzTot, dDirnSigma, b, 1 /* direction obs */);
               GM2_fs_CompWA(nNoDirnObs, A, W, WA);
               GM2_fs_CompATWA(nNoDirnObs, A, WA, ATWA);
               GM2_fs_CompATWb(nNoDirnObs, W, b, A, ATWb);
            }
            // The distance rows carry the scale derivative column, so a free scale is solved
            // jointly with the position.
            if (nNoDistObs != 0) {
               GM2_fs_InitialiseMatrix(A, GM2_fs_MaxNoTiePoints);
               if (GM2_fs_CompDistA(nNoTiePoints, Scale.dMeanValue, A, pDN, pDE, pDist) == 0) {
                  return (EMAT_RcT.MAT_NoSolution);
               }
               GM2_fs_CompDistb(ReducedObs, Scale.dMeanValue, b, pDist);
               GM2_fs_FormWeightVector(nNoDistObs, nWeightingMethodFlag,
                                       W, dSigmashTot, b, b, 0 /* distance obs */);
               GM2_fs_CompWA(nNoDistObs, A, W, WA);
               GM2_fs_CompATWA(nNoDistObs, A, WA, ATWA);
               GM2_fs_CompATWb(nNoDistObs, W, b, A, ATWb);
            }
            // Must follow the accumulation: fixed parameters get an identity row and a zero right
            // side, so their correction is 0 and the matrix stays invertible.
            GM2_fs_FixParameters(ParaFlag, ATWb, ATWA);
            // A near-zero pivot or determinant, for example all targets in one line, ends the
            // solve as singular.
            if (GM2_fs_InvertATWA(ATWA) != 0) {
               return (EMAT_RcT.MAT_SingularMatrix);
            }
            // ATWA now holds the inverse, so this product gives the corrections directly.
            GM2_fs_CalcCorrns(X, ATWb, ATWA);
            // Applies the corrections and recomputes the predicted directions and distances for
            // the next pass.
            GM2_fs_AddPlanCorrnsToProvVals(ReducedObs, Targets, nNoTiePoints, ref Easting, ref Northing, ref Ori, ref Scale, nNoDirnObs, X, pDN, pDE, pDirn, pDist);

            ++nIted;
            // Counted after applying corrections, so hitting the cap discards the last position
            // even if it was almost converged.
            if (nIted == hMaxIts)
               return (EMAT_RcT.MAT_TooManyIterations);
         } while (GM2_fs_IterationRequired(X, dSFCriteria) != 0); /* while not converged */
         // A single step into [0, 2π), assuming the iteration moved the orientation less than one
         // turn.
         if (Ori.dMeanValue >= 2.0 * Math.PI)
            Ori.dMeanValue = Ori.dMeanValue - 2.0 * Math.PI;
         if (Ori.dMeanValue < 0.0)
            Ori.dMeanValue = Ori.dMeanValue + 2.0 * Math.PI;
         /* Iteration complete - Determine contributions to unit variance 
            and OC contributions
         */
         nNoDOF = nNoDistObs + nNoDirnObs - nD;
         // The degrees of freedom are the distance and direction counts minus the estimated
         // parameters (computed above from nD). Least-squares and robust sums are kept separately
         // so the better one can be chosen after the outliers are counted.
         dRobustUnitVar = 0.0;
         dLSQUnitVar = 0.0;
         dDirnRobustUnitVar = 0.0;
         dDirnLSQUnitVar = 0.0;
         // Direction sums are also stored on their own, because the orientation standard deviation
         // uses only direction information.
         if (nNoDirnObs != 0) {
            GM2_fs_CompDirnb(ReducedObs, b, pDirn);
            GM2_fs_FormWeightVector(nNoDirnObs, nWeightingMethodFlag,
                                    W, dSigmaHzTot, dDirnSigma, b, 1 /* direction obs */);
            GM2_fs_AddContributionToUnitVar(ref dLSQUnitVar,
                                            nNoDirnObs,
                                            W, 1.0 / SQR(dSigmaHzTot),
                                            b, 0 /* robust weight flag */,
                                            dDirnSigma, 1 /* direction obs */);
            // Snapshots the direction share before the distance contributions are added to the
            // same accumulators.
            dDirnLSQUnitVar = dLSQUnitVar;
            GM2_fs_AddContributionToUnitVar(ref dRobustUnitVar,
                                            nNoDirnObs,
                                            W, 1.0 / SQR(dSigmaHzTot),
                                            b, 1 /* robust weight flag */,
                                            dDirnSigma, 1 /* direction obs */);
            dDirnRobustUnitVar = dRobustUnitVar;
         }
         // Residuals are taken from b while it still holds directions, before b is reused for
         // distances.
         GM2_fs_CopyResiduals(DirnResid, pDirn, nNoTiePoints, b);
         if (nNoDistObs != 0) {
            GM2_fs_CompDistb(ReducedObs, Scale.dMeanValue, b, pDist);
            GM2_fs_FormWeightVector(nNoDistObs, nWeightingMethodFlag,
                                    W, dSigmashTot, b, b, 0 /* dist. obs */);
            GM2_fs_AddContributionToUnitVar(ref dLSQUnitVar,
                                            nNoDistObs,
                                            W, 1.0 / SQR(dSigmashTot),
                                            b, 0 /* robust weight flag */,
                                            b, 0 /* distance obs */);
            GM2_fs_AddContributionToUnitVar(ref dRobustUnitVar,
                                            nNoDistObs,
                                            W, 1.0 / SQR(dSigmashTot),
                                            b, 1 /* robust weight flag */,
                                            b, 0 /* dist. obs */);
         }
         GM2_fs_CopyResiduals(DistResid, pDist, nNoTiePoints, b);
         // Directions are flagged beyond 2 times their own per-target sigma, distances beyond 2
         // times dSigmashTot.
         nNoDirnOutliers = GM2_fs_CheckResiduals(DirnResid, dSigmaHzTot,
                                                 nNoTiePoints, dDirnSigma, 1 /* direction obs */);
         nNoDistOutliers = GM2_fs_CheckResiduals(DistResid, dSigmashTot,
                                                 nNoTiePoints, b, 0 /* dist. obs. */);
         // The robust variance is used only under robust weighting, when the degrees of freedom
         // left after removing the flagged observations reach the required minimum and fewer than
         // 41 % of them are flagged.
         if (nWeightingMethodFlag == 1) {
            if (nNoDOF - nNoDistOutliers - nNoDirnOutliers >= bDirnAndDistDet
                && (double) (nNoDistOutliers + nNoDirnOutliers) / (double)
                     (nNoDistObs + nNoDirnObs) < 0.41) {
               dUnitVar = dRobustUnitVar;
               dOriUnitVar = dDirnRobustUnitVar;
            } else {
               dUnitVar = dLSQUnitVar;
               dOriUnitVar = dDirnLSQUnitVar;
            }
         } else {
            dUnitVar = dLSQUnitVar;
            dOriUnitVar = dDirnLSQUnitVar;
         }
         // With no redundancy both variances become 0, so all standard deviations below are
         // reported as 0.
         if (nNoDOF > 0) {
            dUnitVar = dUnitVar / nNoDOF;
            dOriUnitVar = dOriUnitVar / nNoDOF;
         } else {
            dUnitVar = 0.0;
            dOriUnitVar = 0.0;
         }
         // Standard deviations come from the diagonal of the inverse. Fixed parameters, whose
         // identity rows would give a meaningless value, report 0.
         if (ParaFlag.nEFlag != 0)
            Easting.dStdvOfMean = 0.0;
         else
            Easting.dStdvOfMean = Math.Sqrt(ATWA[0, 0] * dUnitVar);
         if (ParaFlag.nNFlag != 0)
            Northing.dStdvOfMean = 0.0;
         else
            Northing.dStdvOfMean = Math.Sqrt(ATWA[1, 1] * dUnitVar);
         if (ParaFlag.nOFlag != 0)
            Ori.dStdvOfMean = 0.0;
         else
            Ori.dStdvOfMean = Math.Sqrt(ATWA[2, 2] * dOriUnitVar);
         if (ParaFlag.nSFlag != 0)
            Scale.dStdvOfMean = 0.0;
         else
            Scale.dStdvOfMean = Math.Sqrt(ATWA[3, 3] * dUnitVar);
         /* Discard solution if the position is very poorly determined */
         if (ParaFlag.nNFlag == 0 || ParaFlag.nEFlag == 0) {
            // With two targets a solution is discarded when more than one observation is flagged
            // and the position standard deviation exceeds 50·(tolerance + 0.0001), which for a
            // tolerance of 0.01 is 0.505.
            if (nNoTiePoints == 2) {
               if (nNoDistOutliers + nNoDirnOutliers > 1
                   && (Math.Sqrt(SQR(Easting.dStdvOfMean) + SQR(Northing.dStdvOfMean)) > 50.0 * (dPosnTolerance + 0.0001))) {
                  return (EMAT_RcT.MAT_NoSolution);
               }
            }
         }
         return (EMAT_RcT.MAT_OneSolution);
      }

      /* Resection from two directions and one distance; may give two solutions */
      private EMAT_RcT GM2_fs_DeterminePossibleSolutions(GM_REDUCED_MEASUREMENTS[] ReducedObs,
                                                         GM_POINT[] Targets,
                                                         ref GM_MEAN_STDDEV Easting,
                                                         ref GM_MEAN_STDDEV Northing,
                                                         ref GM_MEAN_STDDEV Ori,
                                                         ref GM_MEAN_STDDEV Easting2,
                                                         ref GM_MEAN_STDDEV Northing2,
                                                         ref GM_MEAN_STDDEV Ori2,
                                                         ResidualT[] DirnResid,
                                                         ResidualT[] DistResid) {
         // Closed-form solve from the first direction-plus-distance record and one further
         // direction. It reports one or two positions with their orientations, and zero residuals
         // for every observation present.
         int nNoTiePoints = Targets.Length;
         short bDataSetFormed;
         short nNoSolutions;
         // Fixed three-slot buffers. The distance pair uses only the first two.
         GM_REDUCED_MEASUREMENTS[] ReducedObsSubset = new GM_REDUCED_MEASUREMENTS[3];
         GM_POINT[] TargetsSubset = new GM_POINT[3];
         // Starts a new enumeration (init flag true). It fails only when no record has both
         // direction and distance.
         bDataSetFormed = GM2_fs_FormDistDataSet(ReducedObs, Targets, nNoTiePoints,
                                                 ReducedObsSubset, TargetsSubset, 1, true);
         if (bDataSetFormed == 0)
            return EMAT_RcT.MAT_NoSolution;
         // The call takes northing first and then easting, so X means northing and Y means easting
         // here.
         nNoSolutions = GM2_fs_ssw_wss(ReducedObsSubset, TargetsSubset,
                                       ref Northing.dMeanValue, ref Easting.dMeanValue,
                                       ref Northing2.dMeanValue, ref Easting2.dMeanValue);
         // The triangle has no solution for these measurements.
         if (nNoSolutions == 0)
            return EMAT_RcT.MAT_TooFewObservations;
         // With as many unknowns as observations nothing is left over, so present observations get
         // residual 0 and are never flagged.
         for (short i = 0; i < nNoTiePoints; i++) {
            if (!EqualZero(ReducedObs[i].dDirn - dINVALID))
               DirnResid[i].Value = 0.0;
            else
               DirnResid[i].Value = dINVALID;
            DirnResid[i].Outlier = false;
         }
         for (short i = 0; i < nNoTiePoints; i++) {
            if (!EqualZero(ReducedObs[i].dHorzDist - dINVALID))
               DistResid[i].Value = 0.0;
            else
               DistResid[i].Value = dINVALID;
            DistResid[i].Outlier = false;
         }
         // Orientation is the bearing to the first subset target minus its observed direction,
         // raised into non-negative range.
         Ori.dMeanValue = Math.Atan2(TargetsSubset[0].dE - Easting.dMeanValue,
                                     TargetsSubset[0].dN - Northing.dMeanValue) - ReducedObsSubset[0].dDirn;
         while (Ori.dMeanValue < 0.0)
            Ori.dMeanValue = Ori.dMeanValue + 2.0 * Math.PI;
         if (nNoSolutions == 1)
            return EMAT_RcT.MAT_OneSolution;
         Ori2.dMeanValue = Math.Atan2(TargetsSubset[0].dE - Easting2.dMeanValue,
                                      TargetsSubset[0].dN - Northing2.dMeanValue) - ReducedObsSubset[0].dDirn;
         while (Ori2.dMeanValue < 0.0)
            Ori2.dMeanValue = Ori2.dMeanValue + 2.0 * Math.PI;
         return EMAT_RcT.MAT_TwoSolutions;
      }

      /* Position from two directions and the distance to the first target */
      private short GM2_fs_ssw_wss(GM_REDUCED_MEASUREMENTS[] ReducedObs, GM_POINT[] Targets,
                                   ref double pdXn1, ref double pdYn1,
                                   ref double pdXn2, ref double pdYn2) {
         // Solves the triangle station–target0–target1 from the base between the targets, the
         // angle at the station and the distance to target 0, using the law of sines. For example,
         // targets at (E 0, N 0) and (E 0, N 10) with an angle of π/2 and distance 6 give a ratio
         // of 0.6, angles 0.6435 and 0.9273, and the station at (E 4.8, N 3.6), 8 from target 1.
         // It returns 2 when the distance exceeds the base, because then two triangles fit.
         double dAngle1 = 0.0, dAngle2 = 0.0;
         double dSide1 = 0.0, dSide2 = 0.0, dBase;
         double dAngle, dDE, dDN, dBearing, dRatio, dSinAngle;
         short nCase, nNoSolutions;
         // The direction difference, whose sign tells which side of the base the station lies on.
         dAngle = ReducedObs[1].dDirn - ReducedObs[0].dDirn;
         dDE = Targets[1].dE - Targets[0].dE;
         dDN = Targets[1].dN - Targets[0].dN;
         // Bearing from target 0 to target 1, measured from north towards east.
         dBearing = Math.Atan2(dDE, dDN);
         dBase = Math.Sqrt(SQR(dDE) + SQR(dDN));
         // Case 1 is a difference in (0, π) or, equivalently, in (−2π, −π). For example, −4.0
         // equals +2.28. Exact 0, ±π and ±2π all fall into case 2, so only dSide2 is set for the
         // special cases below.
         if ((dAngle > -2.0 * Math.PI && dAngle < -Math.PI) || (dAngle > 0.0 && dAngle < Math.PI)) {
            nCase = 1;
            dSide1 = ReducedObs[0].dHorzDist;
         } else {
            nCase = 2;
            dSide2 = ReducedObs[0].dHorzDist;
         }
         // Folds to the interior angle in [0, π].
         dAngle = Math.Abs(dAngle);
         if (dAngle > Math.PI)
            dAngle = 2.0 * Math.PI - dAngle;
         // A known side at least as long as the base cannot face an obtuse station angle, because
         // the angle opposite the longest side would then not be the largest.
         if (nCase == 1) {
            if (dSide1 >= dBase && dAngle > Math.PI / 2.0)
               return 0;
         } else if (dSide2 >= dBase && dAngle > Math.PI / 2.0) {
            return 0;
         }
         dSinAngle = Math.Sin(dAngle);
         // Both targets lie on one line of sight. If target 1 was measured farther away than
         // target 0, the station lies on the side of target 0 away from target 1, so the bearing
         // is reversed.
         if (EqualZero(dAngle)) {
            if (EqualZero(ReducedObs[1].dHorzDist - dINVALID))
               return 0;
            // A missing distance to target 1 returned 0 just above, so this comparison always has
            // both distances.
            if (ReducedObs[1].dHorzDist > ReducedObs[0].dHorzDist)
               dBearing += Math.PI;
            if (nCase == 1) {
               pdYn1 = Targets[0].dE + dSide1 * Math.Sin(dBearing);
               pdXn1 = Targets[0].dN + dSide1 * Math.Cos(dBearing);
            } else {
               pdYn1 = Targets[0].dE + dSide2 * Math.Sin(dBearing);
               pdXn1 = Targets[0].dN + dSide2 * Math.Cos(dBearing);
            }
            return 1;
         }
         // The targets are on opposite sides of the station, which lies on the base line at the
         // measured distance from target 0 towards target 1.
         if (EqualZero(dAngle - Math.PI)) {
            if (nCase == 1) {
               pdYn1 = Targets[0].dE + dSide1 * Math.Sin(dBearing);
               pdXn1 = Targets[0].dN + dSide1 * Math.Cos(dBearing);
            } else {
               pdYn1 = Targets[0].dE + dSide2 * Math.Sin(dBearing);
               pdXn1 = Targets[0].dN + dSide2 * Math.Cos(dBearing);
            }
            return 1;
         }
         // If side·sin(angle) exceeds the base, the sine of the remaining angle would exceed 1, so
         // no triangle exists.
         if (nCase == 1) {
            if (dSide1 * dSinAngle > dBase)
               return 0;
            dRatio = dSide1 * dSinAngle / dBase;
            dAngle1 = Math.Asin(dRatio);
            dAngle2 = Math.PI - (dAngle1 + dAngle);
         } else {
            if (dSide2 * dSinAngle > dBase)
               return 0;
            dRatio = dSide2 * dSinAngle / dBase;
            dAngle2 = Math.Asin(dRatio);
            dAngle1 = Math.PI - (dAngle2 + dAngle);
         }
         // Only a known side longer than the base allows both the acute and the obtuse solution
         // for the angle found by asin.
         if (nCase == 1) {
            if (dSide1 > dBase)
               nNoSolutions = 2;
            else
               nNoSolutions = 1;
         } else if (dSide2 > dBase) {
            nNoSolutions = 2;
         } else {
            nNoSolutions = 1;
         }
         // The station sits at the measured distance from target 0, rotated off the base bearing
         // by the angle at target 0, in opposite directions for the two cases.
         if (nCase == 1) {
            pdYn1 = Targets[0].dE + dSide1 * Math.Sin(dBearing + dAngle2);
            pdXn1 = Targets[0].dN + dSide1 * Math.Cos(dBearing + dAngle2);
         } else {
            pdYn1 = Targets[0].dE + dSide2 * Math.Sin(dBearing - dAngle1);
            pdXn1 = Targets[0].dN + dSide2 * Math.Cos(dBearing - dAngle1);
         }
         // The second output gets the sentinel so callers can see that only one position exists.
         if (nNoSolutions == 1) {
            pdYn2 = dINVALID;
            pdXn2 = dINVALID;
            return 1;
         }
         // The second solution uses the obtuse alternative π − asin and then recomputes the third
         // angle.
         if (nCase == 1) {
            dAngle1 = Math.PI - dAngle1;
            dAngle2 = Math.PI - (dAngle1 + dAngle);
            pdYn2 = Targets[0].dE + dSide1 * Math.Sin(dBearing + dAngle2);
            pdXn2 = Targets[0].dN + dSide1 * Math.Cos(dBearing + dAngle2);
         } else {
            dAngle2 = Math.PI - dAngle2;
            dAngle1 = Math.PI - (dAngle2 + dAngle);
            pdYn2 = Targets[0].dE + dSide2 * Math.Sin(dBearing - dAngle1);
            pdXn2 = Targets[0].dN + dSide2 * Math.Cos(dBearing - dAngle1);
         }
         return 2;
      }

      /* Forms the next pair of observations; the first one always has a distance */
      private short GM2_fs_FormDistDataSet(GM_REDUCED_MEASUREMENTS[] ReducedObs,
                                           GM_POINT[] Targets, int nNoRecs,
                                           GM_REDUCED_MEASUREMENTS[] ReducedObsSubset,
                                           GM_POINT[] TargetsSubset,
                                           int nNoRequiredDistDirns,
                                           bool bInitialiseFlag) {
         // Enumerates pairs of records for the closed-form solvers. The first member always has
         // direction and distance, and the second is any directed record, with
         // direction-plus-distance records listed first. The cursor lives in instance fields, so
         // each call without init moves to the next pair. It returns 1 for a new pair, 0 when
         // exhausted or when a two-distance pair lacks the second distance, and 2 for a reversed
         // two-distance pair.
         short i;
         short nNoObs = 0;
         // Rebuilds the index list from scratch. Records without target coordinates are never
         // used.
         if (bInitialiseFlag) {
            /* Observations with direction and distance first */
            for (i = 0; i < nNoRecs; i++) {
               if (!EqualZero(ReducedObs[i].dDirn - dINVALID) && !EqualZero(ReducedObs[i].dHorzDist - dINVALID) &&
                   !EqualZero(Targets[i].dE - dINVALID) && !EqualZero(Targets[i].dN - dINVALID)) {
                  _FormDistDataset_Index[nNoObs] = i;
                  nNoObs++;
               }
            }
            // Too few records with both direction and distance ends the enumeration straight away.
            _FormDistDataset_nNoDistDirnObs = nNoObs;
            if (_FormDistDataset_nNoDistDirnObs < nNoRequiredDistDirns)
               return 0;
            /* Then observations with direction only */
            for (i = 0; i < nNoRecs; i++) {
               if (!EqualZero(ReducedObs[i].dDirn - dINVALID) && EqualZero(ReducedObs[i].dHorzDist - dINVALID) &&
                   !EqualZero(Targets[i].dE - dINVALID) && !EqualZero(Targets[i].dN - dINVALID)) {
                  _FormDistDataset_Index[nNoObs] = i;
                  nNoObs++;
               }
            }
            // The first pair is (0, 1). Later calls advance the second index and then the first.
            // For example, with three combined records the order runs (0,1), (0,2), (1,0), (1,2),
            // (2,0), (2,1).
            _FormDistDataset_nNoDirnOnlyObs = nNoObs - _FormDistDataset_nNoDistDirnObs;
            _FormDistDataset_nTotalNoDirnObs = nNoObs;
            _FormDistDataset_nObsIndex1 = 0;
            _FormDistDataset_nObsIndex2 = 1;
         } else {
            // The second index runs over every directed record, while the first only runs over
            // records that have a distance.
            if (_FormDistDataset_nObsIndex2 < _FormDistDataset_nTotalNoDirnObs - 1) {
               _FormDistDataset_nObsIndex2++;
            } else if (_FormDistDataset_nObsIndex1 < _FormDistDataset_nNoDistDirnObs - 1) {
               _FormDistDataset_nObsIndex1++;
               _FormDistDataset_nObsIndex2 = 0;
            } else {
               return 0;
            }
            // A record is never paired with itself, so an equal index is skipped once more.
            if (_FormDistDataset_nObsIndex2 == _FormDistDataset_nObsIndex1) {
               if (_FormDistDataset_nObsIndex2 < _FormDistDataset_nTotalNoDirnObs - 1) {
                  _FormDistDataset_nObsIndex2++;
               } else if (_FormDistDataset_nObsIndex1 < _FormDistDataset_nNoDistDirnObs - 1) {
                  _FormDistDataset_nObsIndex1++;
                  _FormDistDataset_nObsIndex2 = 0;
               } else {
                  return 0;
               }
            }
         }
         // When both distances are required, a pair whose first index is larger mirrors one
         // already returned. The return value 2 also ends the loop in
         // GM2_fs_EstablishPlanPosnValues that tests for 1.
         if (nNoRequiredDistDirns > 1 && _FormDistDataset_nObsIndex1 > _FormDistDataset_nObsIndex2)
            return 2;
         ReducedObsSubset[0].dDirn = ReducedObs[_FormDistDataset_Index[_FormDistDataset_nObsIndex1]].dDirn;
         ReducedObsSubset[0].dHorzDist = ReducedObs[_FormDistDataset_Index[_FormDistDataset_nObsIndex1]].dHorzDist;
         ReducedObsSubset[1].dDirn = ReducedObs[_FormDistDataset_Index[_FormDistDataset_nObsIndex2]].dDirn;
         ReducedObsSubset[1].dHorzDist = ReducedObs[_FormDistDataset_Index[_FormDistDataset_nObsIndex2]].dHorzDist;
         // The pair-of-distances method needs a distance on the second record as well.
         if (EqualZero(ReducedObsSubset[1].dHorzDist - dINVALID) && nNoRequiredDistDirns > 1)
            return 0;
         TargetsSubset[0].dN = Targets[_FormDistDataset_Index[_FormDistDataset_nObsIndex1]].dN;
         TargetsSubset[1].dN = Targets[_FormDistDataset_Index[_FormDistDataset_nObsIndex2]].dN;
         TargetsSubset[0].dE = Targets[_FormDistDataset_Index[_FormDistDataset_nObsIndex1]].dE;
         TargetsSubset[1].dE = Targets[_FormDistDataset_Index[_FormDistDataset_nObsIndex2]].dE;
         return 1;
      }

      /* Forms the next combination of three direction observations */
      private short GM2_fs_FormDirnDataSet(GM_REDUCED_MEASUREMENTS[] ReducedObs,
                                           GM_POINT[] Targets, int nNoRecs,
                                           GM_REDUCED_MEASUREMENTS[] ReducedObsSubset,
                                           GM_POINT[] TargetsSubset,
                                           int nNoDirnObs,
                                           bool bInitialiseFlag) {
         // Enumerates triples of directed records in lexicographic order, with the cursor in
         // static fields. For example, four records give (0,1,2), (0,1,3), (0,2,3) and (1,2,3),
         // and then 0. Only directions and target coordinates are copied into the subset.
         int nNoObs = 0;
         if (bInitialiseFlag) {
            for (int i = 0; i < nNoRecs; i++) {
               if (!EqualZero(ReducedObs[i].dDirn - dINVALID) &&
                   !EqualZero(Targets[i].dE - dINVALID) && !EqualZero(Targets[i].dN - dINVALID)) {
                  _FormDirnDataSet_Index[nNoObs] = i;
                  nNoObs++;
               }
            }
            if (nNoObs < 3)
               return 0;
            // Fewer than three directed records returns 0 above, so the first triple always
            // exists.
            _FormDirnDataSet_nObsIndex1 = 0;
            _FormDirnDataSet_nObsIndex2 = 1;
            _FormDirnDataSet_nObsIndex3 = 2;
         } else if (_FormDirnDataSet_nObsIndex3 < nNoDirnObs - 1) {
            _FormDirnDataSet_nObsIndex3++;
         } else if (_FormDirnDataSet_nObsIndex2 < nNoDirnObs - 2) {
            _FormDirnDataSet_nObsIndex2++;
            _FormDirnDataSet_nObsIndex3 = _FormDirnDataSet_nObsIndex2 + 1;
         } else if (_FormDirnDataSet_nObsIndex1 < nNoDirnObs - 3) {
            _FormDirnDataSet_nObsIndex1++;
            _FormDirnDataSet_nObsIndex2 = _FormDirnDataSet_nObsIndex1 + 1;
            _FormDirnDataSet_nObsIndex3 = _FormDirnDataSet_nObsIndex1 + 2;
         } else {
            return 0;
         }
         // Only directions are copied. The subset's distance fields keep whatever an earlier
         // enumeration wrote there.
         ReducedObsSubset[0].dDirn = ReducedObs[_FormDirnDataSet_Index[_FormDirnDataSet_nObsIndex1]].dDirn;
         ReducedObsSubset[1].dDirn = ReducedObs[_FormDirnDataSet_Index[_FormDirnDataSet_nObsIndex2]].dDirn;
         ReducedObsSubset[2].dDirn = ReducedObs[_FormDirnDataSet_Index[_FormDirnDataSet_nObsIndex3]].dDirn;
         TargetsSubset[0].dN = Targets[_FormDirnDataSet_Index[_FormDirnDataSet_nObsIndex1]].dN;
         TargetsSubset[1].dN = Targets[_FormDirnDataSet_Index[_FormDirnDataSet_nObsIndex2]].dN;
         TargetsSubset[2].dN = Targets[_FormDirnDataSet_Index[_FormDirnDataSet_nObsIndex3]].dN;
         TargetsSubset[0].dE = Targets[_FormDirnDataSet_Index[_FormDirnDataSet_nObsIndex1]].dE;
         TargetsSubset[1].dE = Targets[_FormDirnDataSet_Index[_FormDirnDataSet_nObsIndex2]].dE;
         TargetsSubset[2].dE = Targets[_FormDirnDataSet_Index[_FormDirnDataSet_nObsIndex3]].dE;
         return 1;
      }

      /* Forms the observation weights; robust weighting down-weights large discrepancies */
      private short GM2_fs_FormWeightVector(int nNoObs, short nMethodFlag, double[] W, double dSigma,
                                            double[] dDirnSigmas, double[] b, short nObsType) {
         // With flag 0 every observation gets 1/σ², directions using their own per-target sigma.
         // With any other flag, a discrepancy within its sigma keeps that weight and a larger one
         // gets 1/b², so its weighted square is 1. For example, a distance σ of 0.0112 and b of
         // 0.05 give weight 400 instead of 8000.
         short i;
         double dWeight = 1.0 / SQR(dSigma);
         if (nMethodFlag == 0) {
            for (i = 0; i < nNoObs; i++) {
               if (nObsType == 1)
                  W[i] = 1.0 / SQR(dDirnSigmas[i]);
               else
                  W[i] = dWeight;
            }
         } else {
            // The robust weights depend on the current b, so they change from one iteration to the
            // next.
            for (i = 0; i < nNoObs; i++) {
               if (nObsType == 1) {
                  dWeight = 1.0 / SQR(dDirnSigmas[i]);
                  if (Math.Abs(b[i]) < dDirnSigmas[i])
                     W[i] = dWeight;
                  else
                     W[i] = 1.0 / SQR(b[i]);
               } else if (Math.Abs(b[i]) < dSigma) {
                  W[i] = dWeight;
               } else {
                  W[i] = 1.0 / SQR(b[i]);
               }
            }
         }
         return 0;
      }

      private int GM2_fs_EstablishPlanPosnValues(GM_REDUCED_MEASUREMENTS[] ReducedObs,
                                                 GM_POINT[] Targets, int nNoRecs,
                                                 ref GM_MEAN_STDDEV Easting,
                                                 ref GM_MEAN_STDDEV Northing,
                                                 ref double pdOri,
                                                 int nNoDirnObs, int nNoDistObs,
                                                 ref bool pbInitDistDataForHelmert,
                                                 ref bool pbInitDistDataForSSW,
                                                 ref bool pbInitDirnData) {
         // Produces one provisional position per call, trying in turn pairs with two distances
         // (GM2_fs_helmert, needs at least two distances), a distance plus a direction
         // (GM2_fs_ssw_wss, needs one distance) and triples of directions (GM2_fs_cassini, needs
         // at least three). It then derives the orientation from the dataset that gave the
         // position. It returns 0 once every enumeration is exhausted.
         short rc = 0;
         int nIted = 0;
         // Static flags keep each enumeration's "still running" state across calls. The init flags
         // reset them for a new search.
         if (pbInitDistDataForHelmert)
            _EstablishPlanPosnValues_bHelmertDataSetFormed = 1;
         if (pbInitDistDataForSSW)
            _EstablishPlanPosnValues_bSSWDataSetFormed = 1;
         if (pbInitDirnData)
            _EstablishPlanPosnValues_bCassiniDataSetFormed = 1;
         // Only this block needs a second distance. The loop ends once the enumeration stops
         // returning 1 or a candidate has been found.
         if (nNoDistObs > 1) {
            /* Helmert */
            while (_EstablishPlanPosnValues_bHelmertDataSetFormed == 1 && nIted < 1) {
               _EstablishPlanPosnValues_bHelmertDataSetFormed = GM2_fs_FormDistDataSet(ReducedObs,
                                                                                Targets, nNoRecs,
                                                                                _EstablishPlanPosnValues_ReducedObsSubset,
                                                                                _EstablishPlanPosnValues_TargetsSubset, 2, pbInitDistDataForHelmert);
               // Later calls continue the same enumeration instead of restarting it.
               pbInitDistDataForHelmert = false;
               if (_EstablishPlanPosnValues_bHelmertDataSetFormed == 1) {
                  if (GM2_fs_helmert(_EstablishPlanPosnValues_ReducedObsSubset, _EstablishPlanPosnValues_TargetsSubset,
                                     ref Northing.dMeanValue, ref Easting.dMeanValue) != 0) {
                     rc = 1;
                     nIted++;
                     _EstablishPlanPosnValues_dEasting[nIted] = Easting.dMeanValue;
                     _EstablishPlanPosnValues_dNorthing[nIted] = Northing.dMeanValue;
                  }
               }
            }
         }
         // The pair-of-distances and distance-plus-direction enumerations share the instance
         // cursor fields. This block runs only after the first enumeration has stopped returning
         // 1, and the init flag restarts the cursor for it.
         if (nNoDistObs > 0) {
            /* SSW */
            while (_EstablishPlanPosnValues_bSSWDataSetFormed == 1 && nIted < 1) {
               _EstablishPlanPosnValues_bSSWDataSetFormed = GM2_fs_FormDistDataSet(ReducedObs, Targets, nNoRecs,
                                                                            _EstablishPlanPosnValues_ReducedObsSubset,
                                                                            _EstablishPlanPosnValues_TargetsSubset, 1, pbInitDistDataForSSW);
               pbInitDistDataForSSW = false;
               if (_EstablishPlanPosnValues_bSSWDataSetFormed == 1) {
                  // Only the first solution is kept as a candidate. A second one goes to the
                  // static Northing2/Easting2 fields.
                  short nSSWSolns = GM2_fs_ssw_wss(_EstablishPlanPosnValues_ReducedObsSubset,
                                                 _EstablishPlanPosnValues_TargetsSubset,
                                                 ref Northing.dMeanValue, ref Easting.dMeanValue,
                                                 ref _EstablishPlanPosnValues_Northing2.dMeanValue,
                                                 ref _EstablishPlanPosnValues_Easting2.dMeanValue);

                  switch (nSSWSolns) {
                  case 1:
                  default:
                     rc = 1;
                     break;
                  case 2:
                     rc = 1;
                     break;
                  }
                  if (rc != 0) {
                     nIted++;
                     _EstablishPlanPosnValues_dEasting[nIted] = Easting.dMeanValue;
                     _EstablishPlanPosnValues_dNorthing[nIted] = Northing.dMeanValue;
                  }
               }
            }
         }
         // Reached only when the two distance-based enumerations gave no candidate in this call.
         if (nNoDirnObs > 2) {
            /* Cassini Method */
            _EstablishPlanPosnValues_bCassiniDataSetFormed = 1;
            while (_EstablishPlanPosnValues_bCassiniDataSetFormed == 1 && nIted < 1) {
               _EstablishPlanPosnValues_bCassiniDataSetFormed = GM2_fs_FormDirnDataSet(ReducedObs, Targets, nNoRecs,
                                                                                _EstablishPlanPosnValues_ReducedObsSubset,
                                                                                _EstablishPlanPosnValues_TargetsSubset,
                                                                                nNoDirnObs, pbInitDirnData);
               pbInitDirnData = false;
               if (_EstablishPlanPosnValues_bCassiniDataSetFormed == 1) {
                  if (GM2_fs_cassini(_EstablishPlanPosnValues_ReducedObsSubset,
                                     _EstablishPlanPosnValues_TargetsSubset,
                                     ref Northing.dMeanValue,
                                     ref Easting.dMeanValue) != 0) {
                     rc = 1;
                     nIted++;
                     _EstablishPlanPosnValues_dEasting[nIted] = Easting.dMeanValue;
                     _EstablishPlanPosnValues_dNorthing[nIted] = Northing.dMeanValue;
                  }
               }
            }
         }
         // No method gave a candidate in this call, which ends the caller's loop.
         if (nIted < 1)
            return 0;
         if (nIted == 1) {
            Easting.dMeanValue = _EstablishPlanPosnValues_dEasting[nIted];
            Northing.dMeanValue = _EstablishPlanPosnValues_dNorthing[nIted];
         } else {
            GM2_fs_mdian(_EstablishPlanPosnValues_dEasting, nIted, ref Easting.dMeanValue);
            GM2_fs_mdian(_EstablishPlanPosnValues_dNorthing, nIted, ref Northing.dMeanValue);
         }
         // The subset arrays still hold the dataset that produced this candidate, because every
         // loop stops after its first success, so the orientation comes from that dataset's first
         // target.
         pdOri = ComputeOrientation(_EstablishPlanPosnValues_TargetsSubset[0].dE - Easting.dMeanValue,
                                    _EstablishPlanPosnValues_TargetsSubset[0].dN - Northing.dMeanValue,
										 _EstablishPlanPosnValues_ReducedObsSubset[0].dDirn);
         return 1;
      }

      /* Compute provisional working values from prov. Plan posn, scale and orientation */
      private short GM2_fs_EstablishProvWorkValues(GM_REDUCED_MEASUREMENTS[] ReducedObs,
                                                   GM_POINT[] Targets, int nNoRecs,
                                                   ref GM_MEAN_STDDEV Easting,
                                                   ref GM_MEAN_STDDEV Northing,
                                                   double dOri, int nNoDirnObs,
                                                   double[] pDN, double[] pDE,
                                                   double[] pDirn, double[] pDist,
                                                   double[] dApproxHorzDist,
                                                   ref double dAveDistance) {
         // For each target with coordinates it computes the offsets from the provisional station,
         // the predicted direction (bearing minus orientation, moved into [0, 2π] and then
         // unwrapped towards the observed direction), the unscaled predicted distance where a
         // distance was measured, and the approximate distance. Records without data keep the
         // sentinel, so the later A and b skip them.
         short i;
         short bNoValidTargs = 0;
         dAveDistance = 0.0;
         for (i = 0; i < nNoRecs; i++) {
            if (EqualZero(Targets[i].dE - dINVALID) || EqualZero(Targets[i].dN - dINVALID)) {
               pDN[i] = dINVALID;
               pDE[i] = dINVALID;
               pDirn[i] = dINVALID;
               pDist[i] = dINVALID;
            } else {
               pDN[i] = Targets[i].dN - Northing.dMeanValue;
               pDE[i] = Targets[i].dE - Easting.dMeanValue;
               if (!EqualZero(ReducedObs[i].dDirn - dINVALID)) {
                  // For example, a bearing of 0.5 and an orientation of 1.0 give −0.5, which the
                  // loop below turns into 5.783.
                  pDirn[i] = Math.Atan2(pDE[i], pDN[i]) - dOri;
                  while (pDirn[i] > 2.0 * Math.PI)
                     pDirn[i] = pDirn[i] - 2.0 * Math.PI;
                  while (pDirn[i] < 0.0)
                     pDirn[i] = pDirn[i] + 2.0 * Math.PI;
               } else {
                  pDirn[i] = dINVALID;
               }
               // Scale is not applied here. GM2_fs_CompDistb multiplies by it when forming b.
               if (!EqualZero(ReducedObs[i].dHorzDist - dINVALID)) {
                  pDist[i] = Math.Sqrt(SQR(pDE[i]) + SQR(pDN[i]));
               } else {
                  pDist[i] = dINVALID;
               }
               // Filled for every target with coordinates, with or without a measured distance, so
               // the direction sigmas have a distance for every target.
               dApproxHorzDist[i] = Math.Sqrt(SQR(pDE[i]) + SQR(pDN[i]));
               dAveDistance = dAveDistance + dApproxHorzDist[i];
               ++bNoValidTargs;
            }
         }
         // Averaged over targets with coordinates only.
         dAveDistance = dAveDistance / bNoValidTargs;
         // Unwrapping keeps each direction discrepancy within ±π.
         if (nNoDirnObs != 0)
            GM2_fs_SortDirections(ReducedObs, nNoRecs, pDirn);
         return 1;
      }

      private short GM2_fs_helmert(GM_REDUCED_MEASUREMENTS[] ReducedObs,
                                   GM_POINT[] Targets,
                                   ref double pdXn, ref double pdYn) {
         // Places each observed target in a local frame (cos component as northing, sin as
         // easting), compares the local vector between the two targets with the known one to get a
         // scale and a rotation, and places the station by scaling and rotating back from target
         // 0. For example, observations (10, 0) and (10, π/2) to targets at N 10 and E 10 give
         // scale 1, rotation 0 and the station at the origin.
         double dSinTh1dr = ReducedObs[0].dHorzDist * Math.Sin(ReducedObs[0].dDirn),
                dSinTh2dr = ReducedObs[1].dHorzDist * Math.Sin(ReducedObs[1].dDirn),
                dCosTh1dr = ReducedObs[0].dHorzDist * Math.Cos(ReducedObs[0].dDirn),
                dCosTh2dr = ReducedObs[1].dHorzDist * Math.Cos(ReducedObs[1].dDirn),
                dN1dN2 = Targets[0].dN, dE1dE2 = Targets[0].dE,
                dN2dN1 = Targets[1].dN, dE2dE1 = Targets[1].dE,
                dTargetDist = Math.Sqrt(SQR(dN2dN1 - dN1dN2) + SQR(dE2dE1 - dE1dE2)),
                dObsDist = Math.Sqrt(SQR(dCosTh2dr - dCosTh1dr) + SQR(dSinTh2dr - dSinTh1dr)),
                dMul, dD;
         // Two observations at the same local point give no baseline, so no scale can be found.
         if (EqualZero(dObsDist))
            return (0);
         // The scale factor brings the observed distances onto the map, so distances that are too
         // short by 1 % give 1.0101.
         dMul = dTargetDist / dObsDist;
         // The rotation between the observed baseline and the known baseline, which is the
         // orientation of the local frame.
         dD = Math.Atan2(dE2dE1 - dE1dE2, dN2dN1 - dN1dN2) - Math.Atan2(dSinTh2dr - dSinTh1dr, dCosTh2dr - dCosTh1dr);
         // The station lies at target 0 minus its observation vector after scaling and rotating
         // into map axes.
         pdXn = dN1dN2 - dMul * ReducedObs[0].dHorzDist * Math.Cos(ReducedObs[0].dDirn + dD);
         pdYn = dE1dE2 - dMul * ReducedObs[0].dHorzDist * Math.Sin(ReducedObs[0].dDirn + dD);
         return (1);
      }

      /// <summary>
      /// Convergence needs easting and northing corrections of at most 0.0005, orientation at most
      /// 0.00001 rad, and scale at most dSFCriteria. A fixed scale has correction 0, so with a
      /// criterion of 0.0 or more it never keeps the loop running.
      /// </summary>
      private short GM2_fs_IterationRequired(double[] X, double dSFCriteria) {
         if (Math.Abs(X[0]) > 0.0005)
            return (1);
         if (Math.Abs(X[1]) > 0.0005)
            return (1);
         if (Math.Abs(X[2]) > 0.00001)
            return (1);
         // In the plan solve the criterion is dSigmaHor, at least 1e-6. In the height solve it is
         // 0.0, and X[3] stays 0 there.
         if (Math.Abs(X[3]) > dSFCriteria)
            return (1);
         return (0);
      }

      /// <summary>
      /// Finds the station from three directions by intersection, taking the middle observation as
      /// reference. When a direction difference is a whole multiple of π/2, where cotangent terms
      /// become zero or infinite, the middle direction is moved by 5e-8 rad. A zero denominator
      /// triggers one rotation of the three observations. If both differences fall below 0.01 the
      /// geometry is treated as undetermined and 0 is returned.
      /// </summary>
      private short GM2_fs_cassini(GM_REDUCED_MEASUREMENTS[] ReducedObs, GM_POINT[] Targets, ref double pdXn, ref double pdYn) {
         short bInterchangeObs = 0, bFormOrdinaryIntersection = 0;
         double dA, dB, dC, dD, dE, dF, dG;
         for (int i = 0; i < 3; i++) {
            _Cassini_RObs[i] = ReducedObs[i];
            _Cassini_Tar[i] = Targets[i];
         }
         // Static copies are used so the reordering below never changes the caller's subset.
         dA = _Cassini_RObs[2].dDirn - _Cassini_RObs[1].dDirn;
         dB = _Cassini_RObs[0].dDirn - _Cassini_RObs[1].dDirn;
         // True when dA divided by π/2 is within 1e-12 of an integer, including a zero angle.
         if (EqualZero(dA / (Math.PI / 2.0) - Math.Ceiling(dA / (Math.PI / 2.0))) || EqualZero(dA / (Math.PI / 2.0) - Math.Floor(dA / (Math.PI / 2.0))))
            bInterchangeObs = 1;
         if (EqualZero(dB / (Math.PI / 2.0) - Math.Ceiling(dB / (Math.PI / 2.0))) || EqualZero(dB / (Math.PI / 2.0) - Math.Floor(dB / (Math.PI / 2.0))))
            bFormOrdinaryIntersection = 1;
         // Both differences share the middle direction, so one nudge fixes either degenerate case.
         if (bInterchangeObs != 0 || bFormOrdinaryIntersection != 0) {
            _Cassini_RObs[1].dDirn = _Cassini_RObs[1].dDirn + 0.00000005;
            dA = _Cassini_RObs[2].dDirn - _Cassini_RObs[1].dDirn;
            dB = _Cassini_RObs[0].dDirn - _Cassini_RObs[1].dDirn;
         }
         // dC, dD, dE and dF are coordinate combinations relative to target 1, built with the
         // cotangent of each direction difference.
         dC = _Cassini_Tar[2].dN - _Cassini_Tar[1].dN -
				(_Cassini_Tar[2].dE - _Cassini_Tar[1].dE) * (1.0 / Math.Tan(dA));
         dD = _Cassini_Tar[2].dE - _Cassini_Tar[1].dE +
				(_Cassini_Tar[2].dN - _Cassini_Tar[1].dN) * (1.0 / Math.Tan(dA));
         dE = _Cassini_Tar[0].dE - _Cassini_Tar[1].dE +
				(_Cassini_Tar[0].dN - _Cassini_Tar[1].dN) * (1.0 / Math.Tan(dB));
         dF = _Cassini_Tar[0].dN - _Cassini_Tar[1].dN -
				(_Cassini_Tar[0].dE - _Cassini_Tar[1].dE) * (1.0 / Math.Tan(dB));
         // A zero denominator in dG is avoided by rotating the triple once (2→0, 1→2, 0→1) and
         // recomputing. If that is still zero, it gives up.
         if (EqualZero(dF - dC)) {
            _Cassini_RObsCopy = _Cassini_RObs[2];
            _Cassini_TarCopy = _Cassini_Tar[2];
            _Cassini_RObs[2] = _Cassini_RObs[1];
            _Cassini_Tar[2] = _Cassini_Tar[1];
            _Cassini_RObs[1] = _Cassini_RObs[0];
            _Cassini_Tar[1] = _Cassini_Tar[0];
            _Cassini_RObs[0] = _Cassini_RObsCopy;
            _Cassini_Tar[0] = _Cassini_TarCopy;
            dA = _Cassini_RObs[2].dDirn - _Cassini_RObs[1].dDirn;
            dB = _Cassini_RObs[0].dDirn - _Cassini_RObs[1].dDirn;
            dC = _Cassini_Tar[2].dN - _Cassini_Tar[1].dN -
					(_Cassini_Tar[2].dE - _Cassini_Tar[1].dE) * (1.0 / Math.Tan(dA));
            dD = _Cassini_Tar[2].dE - _Cassini_Tar[1].dE +
					(_Cassini_Tar[2].dN - _Cassini_Tar[1].dN) * (1.0 / Math.Tan(dA));
            dE = _Cassini_Tar[0].dE - _Cassini_Tar[1].dE +
					(_Cassini_Tar[0].dN - _Cassini_Tar[1].dN) * (1.0 / Math.Tan(dB));
            dF = _Cassini_Tar[0].dN - _Cassini_Tar[1].dN -
					(_Cassini_Tar[0].dE - _Cassini_Tar[1].dE) * (1.0 / Math.Tan(dB));
            if (EqualZero(dF - dC)) {
               return 0;
            }
         }
         // When both differences are below 0.01 the intersection is too poorly defined to use.
         if (Math.Abs(dE - dD) < 0.01 && Math.Abs(dF - dC) < 0.01) {
            return 0;
         }
         // dG is the slope that places the station relative to target 1, giving easting first and
         // then northing.
         dG = (dE - dD) / (dF - dC);
         pdYn = (dD - dC * dG) / (1.0 + SQR(dG)) + _Cassini_Tar[1].dE;
         pdXn = -1.0 * (pdYn - _Cassini_Tar[1].dE) * dG + _Cassini_Tar[1].dN;
         return 1;
      }

      private short GM2_fs_AddContributionToUnitVar(ref double pdUnitVar,
                                                   int nNoObs,
                                                   double[] W, double dWeight,
                                                   double[] b, short nRobustWeightFlag,
                                                   double[] dDirnSigma, short nObsType) {
         // Adds Σ w·b² for the first nNoObs discrepancies. The robust sum uses the weights in W.
         // The least-squares sum uses 1/σ² per target for directions and the fixed weight for
         // other types, so both can be compared after the outliers are counted.
         if (nRobustWeightFlag == 1) {
            for (int i = 0; i < nNoObs; i++) {
               pdUnitVar += -b[i] * W[i] * -b[i];
            }
         } else {
            for (int i = 0; i < nNoObs; i++) {
               if (nObsType == 1)
                  pdUnitVar += -b[i] * (1.0 / SQR(dDirnSigma[i])) * -b[i];
               else
                  pdUnitVar += -b[i] * dWeight * -b[i];
            }
         }
         return 1;
      }

      /// <summary>
      /// Sorts x in place from index 1 and returns the middle value, or the mean of the two middle
      /// values for an even count. For example, n = 3 gives x[2], and n = 4 gives (x[2] + x[3])/2.
      /// x[0] is ignored and the array must hold n + 1 entries. Callers pass at least two values.
      /// </summary>
      private void GM2_fs_mdian(double[] x, int nNoValues, ref double pdXmed) {
         GM2_fs_sort(nNoValues, x);
         int i;
         // For odd counts the index is n/2 + 1 because the values start at 1.
         pdXmed = (nNoValues % 2) != 0 ? x[i = nNoValues / 2 + 1] : 0.5 * (x[(i = nNoValues / 2)] + x[i + 1]);
      }

      /* Get target directions modulo p_rDirn1 from p_rDirn2 */
      private short GM2_fs_SortDirections(GM_REDUCED_MEASUREMENTS[] ReducedObs, int nNoRecs, double[] pDirn) {
         // Shifts each predicted direction by 2π when it lies more than π from the observed one.
         // For example, observed 0.05 and predicted 6.25 differ by −6.2, so the prediction becomes
         // −0.033 and the discrepancy 0.083 instead of −6.2.
         for (short i = 0; i < nNoRecs; i++) {
            if (!EqualZero(pDirn[i] - dINVALID)) {
               if (ReducedObs[i].dDirn - pDirn[i] > Math.PI) {
                  pDirn[i] = pDirn[i] + 2.0 * Math.PI;
               } else if (ReducedObs[i].dDirn - pDirn[i] < -1.0 * Math.PI) {
                  pDirn[i] = pDirn[i] - 2.0 * Math.PI;
               }
            }
         }
         return 1;
      }

      /// <summary>
      /// In-place ascending heapsort of ra[1..nNoValues]. First a heap is built by sifting from the
      /// middle down to index 1, then the maximum is moved to the end repeatedly.
      /// </summary>
      private void GM2_fs_sort(int nNoValues, double[] ra) {
         int l = (nNoValues >> 1) + 1, ir = nNoValues, i, j;
         double hRra;
         while (true) {
            // While l > 1 the heap is still being built. After that, each pass moves the top
            // element to position ir and shrinks the heap.
            if (l > 1) {
               hRra = ra[--l];
            } else {
               hRra = ra[ir];
               ra[ir] = ra[1];
               if (--ir == 1) {
                  ra[1] = hRra;
                  return;
               }
            }
            i = l;
            j = l << 1;
            // Sifts hRra down, always following the larger child, until no child is larger.
            while (j <= ir) {
               if (j < ir && ra[j] < ra[j + 1])
                  ++j;
               if (hRra < ra[j]) {
                  ra[i] = ra[j];
                  j += i = j;
               } else
                  j = ir + 1;
            }
            ra[i] = hRra;
         }
      }

      /* Fixes parameters p_nSFlag,p_nOFlag,p_nNFlag,p_nEFlag */
      /* Called within Iteration loop because matrices are initialised
			within loop
		*/
      private short GM2_fs_FixParameters(GM_PARAMETER_FLAGS ParaFlag, double[] ATWb, double[,] ATWA) {
         // A nonzero flag means the parameter is held fixed, so its row and column are replaced
         // before inversion.
         if (ParaFlag.nSFlag != 0)
            GM2_fs_FixParameter(GM2_fs_nScalePos, ATWb, ATWA);
         if (ParaFlag.nOFlag != 0)
            GM2_fs_FixParameter(GM2_fs_nOriPos, ATWb, ATWA);
         if (ParaFlag.nNFlag != 0)
            GM2_fs_FixParameter(GM2_fs_nNorthingPos, ATWb, ATWA);
         if (ParaFlag.nEFlag != 0)
            GM2_fs_FixParameter(GM2_fs_nEastingPos, ATWb, ATWA);
         return 1;
      }


      /* Fixes parameter p_nIndex */
      private short GM2_fs_FixParameter(int nIndex, double[] ATWb, double[,] ATWA) {
         // Clearing the row and column removes the parameter from the coupled equations. A
         // diagonal of 1 with right side 0 then gives a correction of exactly 0.
         for (short i = 0; i < GM2_fs_NoParas; i++) {
            ATWA[i, nIndex] = 0.0;
            ATWA[nIndex, i] = 0.0;
         }
         ATWA[nIndex, nIndex] = 1.0;
         ATWb[nIndex] = 0.0;
         return 1;
      }

      /* Compute direction discrepancies for plan positioning */
      private int GM2_fs_CompDirnb(GM_REDUCED_MEASUREMENTS[] ReducedObs, double[] b, double[] pDirn) {
         // b = observed − predicted for each record with a predicted direction, written compactly,
         // so b[k] matches row k of GM2_fs_CompDirnA.
         int nNoRecs = ReducedObs.Length;
         short nI, nK = 0;
         for (nI = 0; nI < nNoRecs; ++nI) {
            if (!EqualZero(pDirn[nI] - dINVALID)) {
               b[nK] = ReducedObs[nI].dDirn - pDirn[nI];
               ++nK;
            }
         }
         return 1;
      }

      /* Compute distance discrepancies for plan position */
      private short GM2_fs_CompDistb(GM_REDUCED_MEASUREMENTS[] ReducedObs, double dScale, double[] b, double[] pDist) {
         // b = observed horizontal distance − scale × predicted distance, compacted the same way
         // as GM2_fs_CompDistA's rows.
         int nNoRecs = ReducedObs.Length;
         int nI, nJ = 0;
         for (nI = 0; nI < nNoRecs; nI++) {
            if (!EqualZero(pDist[nI] - dINVALID)) {
               b[nJ] = ReducedObs[nI].dHorzDist - dScale * pDist[nI];
               ++nJ;
            }
         }
         return 1;
      }

      /// <summary>
      /// Multiplies each of the first nNumObs rows of A by its weight.
      /// </summary>
      private short GM2_fs_CompWA(int nNumObs, double[,] A, double[] W, double[,] WA) {
         for (short i = 0; i < nNumObs; i++) {
            for (short j = 0; j < GM2_fs_NoParas; j++) {
               WA[i, j] = W[i] * A[i, j];
            }
         }
         return 1;
      }

      /// <summary>
      /// Adds AᵀWA for this block to ATWA without clearing it, so the direction and distance blocks
      /// add up within one iteration.
      /// </summary>
      private short GM2_fs_CompATWA(int nNumObs, double[,] A, double[,] WA, double[,] ATWA) {
         for (int i = 0; i < GM2_fs_NoParas; i++) {
            for (int j = 0; j < GM2_fs_NoParas; j++) {
               double dSum = 0.0;
               for (int k = 0; k < nNumObs; k++) {
                  dSum = dSum + A[k, i] * WA[k, j];
               }
               ATWA[i, j] = ATWA[i, j] + dSum;
            }
         }
         return 1;
      }

      private short GM2_fs_CompATWb(int nNumObs, double[] W, double[] b,
                                    double[,] A, double[] ATWb) {
         // Adds AᵀWb for this block to the running right side.
         for (int i = 0; i < GM2_fs_NoParas; i++) {
            double dSum = 0.0;
            for (int k = 0; k < nNumObs; k++) {
               dSum = dSum + A[k, i] * b[k] * W[k];
            }
            ATWb[i] = ATWb[i] + dSum;
         }
         return 1;
      }

      /// <summary>
      /// One row per record with a predicted distance: easting −pDE/(d·s), northing −pDN/(d·s),
      /// orientation 0, scale d/s². A target at zero distance returns 0, and the caller then ends
      /// with NoSolution.
      /// </summary>
      private short GM2_fs_CompDistA(int nNoRecs, double dScale, double[,] A, double[] pDN,
												 double[] pDE, double[] pDist) {
         short bI, bJ = 0;
         for (bI = 0; bI < nNoRecs; bI++) {
            if (!EqualZero(pDist[bI] - dINVALID)) {
               double dTemp = Math.Sqrt(SQR(pDN[bI]) + SQR(pDE[bI]));
               if (EqualZero(dTemp))
                  return 0;          /* fail */
               A[bJ, GM2_fs_nEastingPos] = -1.0 * pDE[bI] / (dTemp * dScale);
               A[bJ, GM2_fs_nNorthingPos] = -1.0 * pDN[bI] / (dTemp * dScale);
               A[bJ, GM2_fs_nOriPos] = 0.0;
               A[bJ, GM2_fs_nScalePos] = dTemp / SQR(dScale);
               ++bJ;
            }
         }
         return 1;
      }

      /// <summary>
      /// Inverts the 4×4 normal matrix in place. It factors it into a lower triangle, tracking the
      /// running product of squared pivots, which equals the determinant. It then inverts the
      /// triangle and multiplies out the full symmetric inverse. It returns 0 on success. A first
      /// pivot below 1e-12 returns 1, and a later pivot or determinant below 1e-12 returns the
      /// index of that row.
      /// </summary>
      private short GM2_fs_InvertATWA(double[,] ATWA) {
         bool bIsNearZero;
         double d, d2;
         int nI, nJ, nK, nN;
         double dTemp = ATWA[0, 0];
         // The factorisation reads only the lower triangle, which is symmetric with the upper
         // triangle.
         bIsNearZero = dTemp < DoubleRPrec;
         if (bIsNearZero == false) {
            nN = GM2_fs_NoParas;
            ATWA[0, 0] = Math.Sqrt(ATWA[0, 0]);
            for (nI = 1; nI < nN; nI++)
               ATWA[nI, 0] = ATWA[nI, 0] / ATWA[0, 0];
            for (nI = 1; nI < nN; nI++) {
               d = 0.0;
               // Subtracts the squares of earlier factor entries in this row. The remainder d2 is
               // the squared pivot.
               for (nK = 0; nK <= nI - 1; nK++)
                  d = d + SQR(ATWA[nI, nK]);
               d2 = ATWA[nI, nI] - d;
               dTemp = dTemp * d2;
               // Also fails when the whole product gets too small, even if each pivot alone
               // passes.
               bIsNearZero = d2 < DoubleRPrec || Math.Abs(dTemp) < DoubleRPrec;
               if (!bIsNearZero) {
                  ATWA[nI, nI] = Math.Sqrt(d2);
                  if (nI < nN - 1) {
                     for (nJ = nI + 1; nJ <= nN - 1; nJ++) {
                        d = 0;
                        for (nK = 0; nK <= nI - 1; nK++) {
                           d = d + ATWA[nJ, nK] * ATWA[nI, nK];
                        }
                        ATWA[nJ, nI] = (ATWA[nJ, nI] - d) / ATWA[nI, nI];
                     }
                  }
               } else {
                  // The matrix is left partly factored. Callers stop on any nonzero return and do
                  // not read it.
                  return (short)(nI);
               }
            }
         } else {
            // The first diagonal is already near zero, for example when no rows reached the
            // easting parameter.
            return 1;
         }
         if (!bIsNearZero) {
            // Inverting the triangle starts from the diagonal, then fills each column below it by
            // forward substitution.
            for (nK = 0; nK < nN; nK++)
               ATWA[nK, nK] = 1.0 / ATWA[nK, nK];
            // After this the lower triangle holds the inverse factor L⁻¹.
            for (nK = 0; nK < nN - 1; nK++) {
               for (nJ = nK + 1; nJ < nN; nJ++) {
                  d = 0.0;
                  for (nI = nK; nI <= nJ - 1; nI++) {
                     d = d + ATWA[nJ, nI] * ATWA[nI, nK];
                  }
                  ATWA[nJ, nK] = -1.0 * ATWA[nJ, nJ] * d;
               }
            }
            // Forms (L⁻¹)ᵀL⁻¹ one column at a time, mirroring into the upper triangle so the full
            // symmetric inverse is stored.
            for (nK = 0; nK < nN; nK++) {
               if (nK > 0) {
                  for (nJ = 0; nJ <= nK - 1; nJ++) {
                     ATWA[nJ, nK] = ATWA[nK, nJ];
                  }
               }
               for (nJ = nK; nJ < nN; nJ++) {
                  d = 0.0;
                  for (nI = nJ; nI < nN; nI++) {
                     d = d + ATWA[nI, nJ] * ATWA[nI, nK];
                  }
                  ATWA[nJ, nK] = d;
               }
            }
         }
         if (!bIsNearZero)
            return (0);
         return (1);
      }

      /* Computes P(inverse).B using cholesky factors */
      private short GM2_fs_CalcCorrns(double[] X, double[] ATWb, double[,] ATWA) {
         // Multiplies the inverse by the right side. Fixed parameters have zero rows and columns
         // apart from a 1 on the diagonal, with right side 0, so their X entries come out as 0.
         for (int nI = 0; nI < GM2_fs_NoParas; nI++) {
            double d = 0.0;
            for (int nJ = 0; nJ < GM2_fs_NoParas; nJ++) {
               d = d + ATWA[nI, nJ] * ATWb[nJ];
            }
            X[nI] = d;
         }
         return 1;
      }

      /// <summary>
      /// Adds all four corrections, where fixed ones are 0, then recomputes offsets, predicted
      /// directions and unscaled distances. Directions and distances are only recomputed where they
      /// were valid before, so the sentinel pattern stays the same between iterations.
      /// </summary>
      private short GM2_fs_AddPlanCorrnsToProvVals(
         GM_REDUCED_MEASUREMENTS[] ReducedObs, GM_POINT[] Targets, int nNoRecs,
         ref GM_MEAN_STDDEV Easting, ref GM_MEAN_STDDEV Northing, ref GM_MEAN_STDDEV Ori,
         ref GM_MEAN_STDDEV Scale, int nNoDirnObs, 
			double[] X, double[] pDN, double[] pDE, double[] pDirn, double[] pDist) {
         // X follows the A column order from the GM2_fs_n*Pos constants.
         Easting.dMeanValue += X[GM2_fs_nEastingPos];
         Northing.dMeanValue += X[GM2_fs_nNorthingPos];
         Ori.dMeanValue += X[GM2_fs_nOriPos];
         Scale.dMeanValue += X[GM2_fs_nScalePos];
         for (short i = 0; i < nNoRecs; ++i) {
            pDN[i] = Targets[i].dN - Northing.dMeanValue;
            pDE[i] = Targets[i].dE - Easting.dMeanValue;
            // The same normalisation and unwrapping as the initial working values, so
            // discrepancies stay within ±π from one iteration to the next.
            if (!EqualZero(pDirn[i] - dINVALID)) {
               pDirn[i] = Math.Atan2(pDE[i], pDN[i]) - Ori.dMeanValue;
               while (pDirn[i] > 2.0 * Math.PI)
                  pDirn[i] = pDirn[i] - 2.0 * Math.PI;
               while (pDirn[i] < 0.0)
                  pDirn[i] = pDirn[i] + 2.0 * Math.PI;
            }
            if (!EqualZero(pDist[i] - dINVALID)) {
               pDist[i] = Math.Sqrt(SQR(pDE[i]) + SQR(pDN[i]));
            }
         }
         // Without directions every pDirn entry is the sentinel, so the unwrapping is skipped.
         if (nNoDirnObs != 0)
            GM2_fs_SortDirections(ReducedObs, nNoRecs, pDirn);
         return 1;
      }

      /// <summary>
      /// One row per record with a predicted direction: easting −pDN/d², northing pDE/d²,
      /// orientation −1, scale 0. A zero distance returns 0, which the caller reports as
      /// NoSolution.
      /// </summary>
      private short GM2_fs_CompDirnA(int nNoRecs, double[,] A, double[] pDN, double[] pDE, double[] pDirn) {
         short bI, bIact = 0;
         for (bI = 0; bI < nNoRecs; bI++) {
            if (!EqualZero(pDirn[bI] - dINVALID)) {
               double dPlanDist = SQR(pDN[bI]) + SQR(pDE[bI]);
               if (EqualZero(dPlanDist))
                  return 0;          /* Fail */
               A[bIact, GM2_fs_nEastingPos] = -1.0 * pDN[bI] / dPlanDist;
               A[bIact, GM2_fs_nNorthingPos] = pDE[bI] / dPlanDist;
               A[bIact, GM2_fs_nOriPos] = -1.0;
               A[bIact, GM2_fs_nScalePos] = 0.0;
               ++bIact;
            }
         }
         return 1;
      }

      /// <summary>
      /// Per-target direction sigma sqrt(σHz² + (tolerance/distance)²). The tolerance as an angle
      /// grows for near targets: at 20 units with tolerance 0.01 it is 0.0005, giving a total of
      /// 0.000506.
      /// </summary>
      private int GM2_fs_ComputeDirnSigmas(double[] dDirnSigma, double[] dApproxHorzDist, double dSigmaHz, double dPosnTolerance) {
         int nNoObs = dDirnSigma.Length;
         int nI;
         for (nI = 0; nI < nNoObs; ++nI) {
            dDirnSigma[nI] = Math.Sqrt(SQR(dSigmaHz) + SQR(dPosnTolerance / dApproxHorzDist[nI]));
         }
         return 1;
      }

      /// <summary>
      /// Orientation = bearing to the target minus the observed direction, raised once by 2π if
      /// negative. For example, bearing 0.5 and direction 1.0 give 5.783. A zero offset has bearing
      /// 0.
      /// </summary>
      private double ComputeOrientation(double dDE, double dDN, double dDirn1) {
         double dOrient = ComputeBg(dDE, dDN) - dDirn1;
         if (dOrient < 0.0)
            dOrient += 2.0 * Math.PI;
         return (dOrient);
      }

      /// <summary>
      /// Adds to pnNoLargeOCs, without resetting it, the number of discrepancies beyond the limit:
      /// 3 per-target sigmas for directions, dMaxOC otherwise. It returns the mean absolute value
      /// of the rest, or 0 if every entry was large. The whole length of b is scanned, so callers
      /// trim it or rely on zero padding.
      /// </summary>
      private double GM2_fs_Analyseb(double[] b, double dMaxOC, ref int pnNoLargeOCs,
                                    double[] dDirnSigma, short nObsType) {
         int nNoObs = b.Length;
         short nI;
         double dSum = 0.0;
         for (nI = 0; nI < nNoObs; nI++) {
            double dLimit;
            if (nObsType == 1)
               dLimit = 3.0 * dDirnSigma[nI];
            else
               dLimit = dMaxOC;
            if (Math.Abs(b[nI]) > dLimit) {
               ++pnNoLargeOCs;
            } else {
               dSum = dSum + Math.Abs(b[nI]);
            }
         }
         // The returned mean is not used by the shown callers, which only read the count.
         if (nNoObs - pnNoLargeOCs > 0)
            return (dSum / (nNoObs - pnNoLargeOCs));
         return (0.0);
      }

      /// <summary>
      /// Copies the first nNoValues entries into a new array so Analyseb sees only real
      /// discrepancies.
      /// </summary>
      private double[] GM2_fs_FirstValues(double[] a, int nNoValues) {
         double[] result = new double[nNoValues];
         Array.Copy(a, result, nNoValues);
         return result;
      }

      /// <summary>
      /// Spreads the compacted b back to record indices, following the sentinel pattern of obs. For
      /// example, if record 1 has no direction, records 0 and 2 get b[0] and b[1], and record 1
      /// gets the sentinel.
      /// </summary>
      private short GM2_fs_CopyResiduals(ResidualT[] Resid, double[] obs,
                                        int nNoRecs, double[] b) {
         int nJ = 0;
         for (int i = 0; i < nNoRecs; ++i) {
            if (!EqualZero(obs[i] - dINVALID)) {
               Resid[i].Value = b[nJ];
					++nJ;
            } else {
               Resid[i].Value = dINVALID;
            }
         }
         return 1;
      }

      /// <summary>
      /// Flags a residual beyond 2 sigmas, using per-record sigmas for directions and the single
      /// sigma otherwise. Residuals holding the sentinel are never flagged. It returns the number
      /// of flags.
      /// </summary>
      private short GM2_fs_CheckResiduals(ResidualT[] Resid, double dSigma, int nNoRecs,
                                         double[] dDirnSigma, short nObsType) {
         int nI = 0;
         double dNoOfSigmas;
         for (int i = 0; i < nNoRecs; i++) {
            if (nObsType == 1)
               dNoOfSigmas = dDirnSigma[i];
            else
               dNoOfSigmas = dSigma;
            if (EqualZero(Resid[i].Value - dINVALID)) {
               Resid[i].Outlier = false;
            } else if (Math.Abs(Resid[i].Value) > 2.0 * dNoOfSigmas) {
               Resid[i].Outlier = true;
               ++nI;
            } else {
               Resid[i].Outlier = false;
            }
         }
         return (short)(nI);
      }

      /// <summary>
      /// Clears nNoRows rows across all four parameter columns.
      /// </summary>
      private short GM2_fs_InitialiseMatrix(double[,] a, int nNoRows) {
         for (int i = 0; i < nNoRows; i++) {
            for (int j = 0; j < GM2_fs_NoParas; j++) {
               a[i, j] = 0.0;
            }
         }
         return 1;
      }

      private short GM2_fs_InitialiseVector(double[] a, double dInitialValue) {
         for (int i = 0; i < a.Length; i++) {
            a[i] = dInitialValue;
         }
         return 1;
      }

      /// <summary>
      /// Bearing measured from north towards east in [0, 2π), through Atan2(east, north). A zero
      /// offset gives 0 rather than Atan2's result.
      /// </summary>
      double ComputeBg(double dDE, double dDN) {
         double dResult;
         if (EqualZero(dDN) && EqualZero(dDE)) {
            dResult = 0.0;
         } else {
            dResult = Math.Atan2(dDE, dDN);
            if (dResult < 0.0)
               dResult = dResult + 2.0 * Math.PI;
         }
         return dResult;
      }

      double SQR(double x) {
         return x * x;
      }

      /// <summary>
      /// Tolerance test used for every zero and sentinel comparison in the class.
      /// </summary>
      bool EqualZero(double dValue) {
         return Math.Abs(dValue) < DoubleRPrec;
      }

      /// <summary>
      /// Copies one row of a candidate table. The columns are slots, so the row length is 41 and
      /// GM2_fs_mdian reads it from index 1.
      /// </summary>
      private double[] GetVector(double[,] p_Matrix, int p_Index) {
         double[] result = new double[p_Matrix.GetLength(1)];
         for (int i = 0; i < result.Length; i++) {
            result[i] = p_Matrix[p_Index, i];
         }
         return result;
      }

      #region Constants
      /// <summary>
      /// Column positions in A, ATWA and X. Every helper indexes parameters only through these.
      /// </summary>
      private const int GM2_fs_nEastingPos = 0;
      private const int GM2_fs_nNorthingPos = 1;
      private const int GM2_fs_nOriPos = 2;
      private const int GM2_fs_nScalePos = 3;
      /// <summary>
      /// Columns per candidate row: slot 0 stays unused and slots 1 to 40 hold candidates, matching
      /// the stop at 40 in GM2_fs_SolvePosnByLSQ.
      /// </summary>
      private const int nMaxNoSolutionsToStore = 41;
      #endregion
      /// <summary>
      /// Holds the most recent provisional candidate position. It is static, so it outlives each
      /// call.
      /// </summary>
      private static GM_MEAN_STDDEV _SolvePosnByLSQ_E;
      private static GM_MEAN_STDDEV _SolvePosnByLSQ_N;
      /// <summary>
      /// Work buffers for GM2_fs_SolvePosnByLSQ, allocated once and shared by every instance and
      /// every call, including the two passes of one solve.
      /// </summary>
      private static double[,] _SolvePosnByLSQ_A = new double[GM2_fs_MaxNoTiePoints,GM2_fs_NoParas];
      private static double[] _SolvePosnByLSQ_b = new double[GM2_fs_MaxNoTiePoints];
      private static double[] _SolvePosnByLSQ_W = new double[GM2_fs_MaxNoTiePoints];
      private static double[,] _SolvePosnByLSQ_WA = new double[GM2_fs_MaxNoTiePoints,GM2_fs_NoParas];
      private static double[,] _SolvePosnByLSQ_ATWA = new double[GM2_fs_NoParas,GM2_fs_NoParas];
      private static double[] _SolvePosnByLSQ_ATWb = new double[GM2_fs_NoParas];
      private static double[] _SolvePosnByLSQ_pDN = new double[GM2_fs_MaxNoTiePoints];
      private static double[] _SolvePosnByLSQ_pDE = new double[GM2_fs_MaxNoTiePoints];
      private static double[] _SolvePosnByLSQ_pDirn = new double[GM2_fs_MaxNoTiePoints];
      private static double[] _SolvePosnByLSQ_pDist = new double[GM2_fs_MaxNoTiePoints];
      private static double[] _SolvePosnByLSQ_X = new double[GM2_fs_NoParas];
      private static double[,] _SolvePosnByLSQ_A1 = new double[GM2_fs_MaxNoTiePoints,GM2_fs_NoParas];
      private static double[,] _SolvePosnByLSQ_A2 = new double[GM2_fs_MaxNoTiePoints,GM2_fs_NoParas];
      private static double[] _SolvePosnByLSQ_Cv = new double[2 * GM2_fs_MaxNoTiePoints];
      private static double[] _SolvePosnByLSQ_DirnStdResid = new double[GM2_fs_MaxNoTiePoints];
      private static double[] _SolvePosnByLSQ_DistStdResid = new double[GM2_fs_MaxNoTiePoints];
      private static double[,] _SolvePosnByLSQ_dNorthPoss = new double[GM2_fs_MaxNoTiePoints,nMaxNoSolutionsToStore];
      private static double[,] _SolvePosnByLSQ_dEastPoss = new double[GM2_fs_MaxNoTiePoints,nMaxNoSolutionsToStore];
      private static double[,] _SolvePosnByLSQ_dOrient = new double[GM2_fs_MaxNoTiePoints,nMaxNoSolutionsToStore];
      private static double[] _SolvePosnByLSQ_dOrientCopy = new double[nMaxNoSolutionsToStore];
      private static int[] _SolvePosnByLSQ_nNoPossSolutions = new int[GM2_fs_MaxNoTiePoints];
      /// <summary>
      /// Pair cursor for GM2_fs_FormDistDataSet, kept per instance and shared by its two
      /// enumerations, which run one after the other.
      /// </summary>
      private int _FormDistDataset_nObsIndex1;
      private int _FormDistDataset_nObsIndex2;
      /// <summary>
      /// Record indices in enumeration order: direction-plus-distance records first, then
      /// direction-only records.
      /// </summary>
      private int[] _FormDistDataset_Index = new int[GM2_fs_MaxNoTiePoints];
      private int _FormDistDataset_nNoDistDirnObs;
      private int _FormDistDataset_nNoDirnOnlyObs;
      private int _FormDistDataset_nTotalNoDirnObs;
      /// <summary>
      /// Running state (1 = still running) of the three provisional-value enumerations. It is reset
      /// only through the init flags passed to GM2_fs_EstablishPlanPosnValues.
      /// </summary>
      private static short _EstablishPlanPosnValues_bHelmertDataSetFormed = 1;
      private static short _EstablishPlanPosnValues_bSSWDataSetFormed = 1;
      private static short _EstablishPlanPosnValues_bCassiniDataSetFormed = 1;
      /// <summary>
      /// Indexed from 1 so the median helper could read it. Only slot 1 is written, because at most
      /// one candidate is produced per call.
      /// </summary>
      private static double[] _EstablishPlanPosnValues_dEasting = new double[2];
      private static double[] _EstablishPlanPosnValues_dNorthing = new double[2];
      private static GM_REDUCED_MEASUREMENTS[] _EstablishPlanPosnValues_ReducedObsSubset = new GM_REDUCED_MEASUREMENTS[3];
      private static GM_POINT[] _EstablishPlanPosnValues_TargetsSubset = new GM_POINT[3];
      private static GM_MEAN_STDDEV _EstablishPlanPosnValues_Northing2;
      private static GM_MEAN_STDDEV _EstablishPlanPosnValues_Easting2;
      /// <summary>
      /// Scratch copy for GM2_fs_cassini, which reorders these without touching the caller's
      /// subset.
      /// </summary>
      private static GM_REDUCED_MEASUREMENTS[] _Cassini_RObs = new GM_REDUCED_MEASUREMENTS[3];
      private static GM_POINT[] _Cassini_Tar = new GM_POINT[3];
      private static GM_REDUCED_MEASUREMENTS _Cassini_RObsCopy;
      private static GM_POINT _Cassini_TarCopy;
      /// <summary>
      /// Index list and triple cursor for GM2_fs_FormDirnDataSet, static and so shared by every
      /// instance.
      /// </summary>
      private static int[] _FormDirnDataSet_Index = new int[GM2_fs_MaxNoTiePoints];
      private static int _FormDirnDataSet_nObsIndex1;
      private static int _FormDirnDataSet_nObsIndex2;
      private static int _FormDirnDataSet_nObsIndex3;
      /// <summary>
      /// Record cursor for the height seed search. It persists across calls and is reset by the
      /// init flag at the start of each search.
      /// </summary>
      private static short _ComputeProvHeightPosn_i = 0;
   }
}
