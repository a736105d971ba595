using System;
using System.Collections.Generic;
using CyleNor.Core.GeoMath;
using CyleNor.Core.Messaging;

namespace CyleNor.GeoModel.Common
{
    public abstract class CCadBuilder : CMeasurementBuilder
    {
        #region Constants

        /// <summary>
        /// A constructed point is never farther than this distance from the measured point or the point
        /// that has been constructed on.
        /// </summary>
        public const double MaxConstructedPointDistance = 100.0;
        
        /// <summary>
        /// Whether this builder has been modified after last getting the new measurements list 
        /// </summary>
        private bool _Modified;
        
        #endregion
        
        #region Constructors

        protected CCadBuilder() : base(DateTime.UtcNow)
        {
        }

        #endregion
        
        #region Methods

        /// <summary>
        /// Calls to get whether the builder has been modified since last update
        /// Resets the modified flag as it is not possible to reset it when it is implicitly modified
        /// </summary>
        public bool GetAndResetModified()
        {
            var result = _Modified;
            _Modified = false;
            return result;
        }

        /// <summary>
        /// Sets the modified flag 
        /// </summary>
        protected void SetModified()
        {
            _Modified = true;
        }

        /// <summary>
        /// Returns the given portion of the vector of the line.
        /// </summary>
        public static CVector GetLinePortion(CLine p_Line, double p_Portion)
        {
            if (double.IsNaN(p_Portion) || p_Line == null)
            {
                return null;
            }

            var lineVector = new CVector(p_Line.StartPoint.ModelPoint, p_Line.EndPoint.ModelPoint);
            return p_Portion * lineVector;
        }


        /// <summary>
        /// Returns whether the builder depends on the given measurement.
        /// </summary>
        public abstract override bool Contains(CMeasurement p_Measurement);

        /// <summary>
        /// Returns the measurements list that must be added to the measurement file.
        /// Called when the user presses the "Add measurements " button
        /// Added because both measurements that are automatically updated and these must implement the CMeasurement interface
        /// </summary>
        public abstract IList<CMeasurement> ToMeasurements(CMeasurementFile p_MeasurementFile);


        /// <summary>
        /// Returns whether the action that the builder represents makes sense with the points
        /// in the measurement file
        /// For example a perpendicular measurement is not possible if the entities of the measurements file to perform the
        /// perpendicular are not contained in a permitted configuration. 
        /// A footing point cannot be done on a line measured from right to left, or when a line extension
        /// exceeds the extremes of a line.
        /// </summary>
        public abstract bool ConsistencyCheck(CMeasurementCollection p_Context);

        #endregion

    }
}
