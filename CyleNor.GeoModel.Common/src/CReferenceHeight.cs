/*
 * Represents a measured reference height that links a sensor point to a model point, with an
 * offset and a measurement kind, and supplies the geometry and identity behaviour that the
 * CMeasurement base works with. Position, 2D extent and projection membership all come from the
 * model point, so those calls need a non-null ModelPoint. Ids come from one static counter shared
 * by every instance, which GetTypeSpecificId advances and the two setter methods overwrite.
 */
using System;
using CyleNor.Core.GeoMath;
using CyleNor.Core.Localization;
using CyleNor.Core.Tools;

namespace CyleNor.GeoModel.Common
{
    /// <summary>
    /// <summary>The distance between the sensorpoint and the model point stored in the model is realising the referenceheight.</summary>
    /// </summary>
    public class CReferenceHeight : CMeasurement, IPoint
    {
        /// <summary>
        /// Measured reference height; GetSensorHeight subtracts the sensor point's vertical
        /// distance from it, while Offset plays no part there.
        /// </summary>
        private double _ReferenceHeight;
        /// <summary>
        /// <summary>The sensorpoint of the referenceheight</summary>
        /// </summary>
        private CSensorPoint _SensorPoint;

        /// <summary>
        /// <summary>The modelpoint</summary>
        /// </summary>
        private CModelPoint _ModelPoint;

        /// <summary>
        /// <summary>additional offset added to the modelHeight. Usually =0</summary>
        /// </summary>
        private double _Offset;

        /// <summary>
        /// One counter for all CReferenceHeight instances; SetTypeSpecificCounter and SetCounter
        /// both overwrite it directly.
        /// </summary>
        private static int _ReferenceHeightCounter;

        #region Properties
        public virtual double ReferenceHeight
        {
            get
            {
                return _ReferenceHeight;
            }
            protected set
            {
                _ReferenceHeight = value;
            }
        }

        public virtual CSensorPoint SensorPoint
        {
            get
            {
                return _SensorPoint;
            }
            protected set
            {
                _SensorPoint = value;
            }
        }

        public virtual CModelPoint ModelPoint
        {
            get
            {
                return _ModelPoint;
            }
            set
            {
                _ModelPoint = value;
            }
        }

        public virtual double Offset
        {
            get
            {
                return _Offset;
            }
            set
            {
                _Offset = value;
            }
        }
        #endregion

        /// <summary>
        /// Leaves every field at its default, so ModelPoint and SensorPoint are null until they are
        /// assigned.
        /// </summary>
        protected CReferenceHeight()
            : base()
        {

        }

        /// <summary>
        /// Time stamps the measurement with the current UTC time through the base; offset comes
        /// before the reference height here, unlike in the builder's constructor.
        /// </summary>
        public CReferenceHeight(CSensorPoint p_SensorPoint, CModelPoint p_ModelPoint, EMeasurementKind p_MeasurementKind, double p_Offset, double p_ReferenceHeight)
            : base(DateTime.UtcNow)
        {
            _ReferenceHeight = p_ReferenceHeight;
            _SensorPoint = p_SensorPoint;
            _Offset = p_Offset;
            MeasurementKind = p_MeasurementKind;
            _ModelPoint = p_ModelPoint;
        }

        public override void SetTypeSpecificCounter(int p_Value)
        {
            _ReferenceHeightCounter = p_Value;
        }

        protected override string GetTypeSpecificId()
        {
            // Pre-increments, so after SetTypeSpecificCounter(0) the first id is "_RH_0001";
            // "0000" only pads, so 12345 gives "_RH_12345".
            return "_RH_" + (++_ReferenceHeightCounter).ToString("0000");
        }

        public override bool IsSame(CMeasurement p_Measurement)
        {
            CReferenceHeight l_ReferenceHeight = p_Measurement as CReferenceHeight;
            // False if the other object is not a CReferenceHeight, the base check fails, the
            // heights differ exactly, or either point is null on just one side or unequal on both;
            // Offset is not compared.
            if (l_ReferenceHeight == null || !base.IsSame(p_Measurement) || _ReferenceHeight != l_ReferenceHeight._ReferenceHeight || (_ModelPoint == null) ^ (l_ReferenceHeight._ModelPoint == null) || (_ModelPoint != null && l_ReferenceHeight._ModelPoint != null && !_ModelPoint.Equals(l_ReferenceHeight._ModelPoint) || ((_SensorPoint == null) ^ (l_ReferenceHeight._SensorPoint == null)) || (_SensorPoint != null && l_ReferenceHeight._SensorPoint != null && !_SensorPoint.Equals(l_ReferenceHeight._SensorPoint))))
                return false;
            return true;
        }

        public override CDimension3D GetDimension()
        {
            // Point-sized box with zero extents at the model point; a null ModelPoint raises
            // NullReferenceException.
            return new CDimension3D(_ModelPoint.East, _ModelPoint.North, _ModelPoint.H, 0, 0, 0);
        }

        public override CDimension2D GetDimension2D(ITransformation3DTo2D p_Transformation)
        {
            return _ModelPoint.ToPoint2D(p_Transformation).GetDimension();
        }

        public override bool IsInProjection(ITransformation3DTo2D p_Projection, CMeasurementCollection p_Measurements)
        {
            return p_Projection.IsInProjection(_ModelPoint);
        }

        public virtual double GetSensorHeight()
        {
            // Example: a reference height of 1.50 and a vertical distance of 0.20 give 1.30.
            return _ReferenceHeight - _SensorPoint.GetVertDist();
        }

        internal static void SetCounter(int p_Value)
        {
            _ReferenceHeightCounter = p_Value;
        }
    }
}
