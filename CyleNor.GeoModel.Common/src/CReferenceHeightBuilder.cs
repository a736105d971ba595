/*
 * Collects the inputs for a reference height and can derive the model point from a sensor
 * location, then turns them into a CReferenceHeight through ToReferenceHeight. Until then it acts
 * as a measurement itself, with the same model-point geometry as CReferenceHeight. Its ids use a
 * "_RHB_" prefix and a static counter that is separate from CReferenceHeight's.
 */
using System;
using CyleNor.Core.GeoMath;
using CyleNor.Core.Localization;
using CyleNor.Core.Tools;

namespace CyleNor.GeoModel.Common
{
    /// <summary>
    /// <summary>The sensorpoint referenceheight will be measured</summary>
    /// </summary>
    public class CReferenceHeightBuilder : CMeasurementBuilder
    {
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
        /// Shared by all builders and independent of CReferenceHeight's counter, so builder ids and
        /// measurement ids number separately.
        /// </summary>
        private static int _ReferenceHeightBuilderCounter;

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

        /// <summary>
        /// Parameter order differs from CReferenceHeight's constructor: the reference height comes
        /// before the kind and the offset.
        /// </summary>
        public CReferenceHeightBuilder(CSensorPoint p_SensorPoint, CSensorLocation p_SensorLocation, double p_ReferenceHeight, EMeasurementKind p_MeasurementKind, double p_Offset)
            : base(DateTime.UtcNow)
        {
            _ReferenceHeight = p_ReferenceHeight;
            _SensorPoint = p_SensorPoint;
            MeasurementKind = p_MeasurementKind;
            _Offset = p_Offset;
            // Without a sensor location, ModelPoint stays null until it is set through the
            // property, and the geometry methods need it.
            if (p_SensorLocation != null)
                _ModelPoint = new CModelPoint(p_SensorPoint, p_SensorLocation);
        }

        public override void SetTypeSpecificCounter(int p_Value)
        {
            _ReferenceHeightBuilderCounter = p_Value;
        }

        protected override string GetTypeSpecificId()
        {
            // Pre-increments like CReferenceHeight, so after SetTypeSpecificCounter(0) the first
            // id is "_RHB_0001".
            return "_RHB_" + (++_ReferenceHeightBuilderCounter).ToString("0000");
        }

        public override CDimension3D GetDimension()
        {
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

        public CReferenceHeight ToReferenceHeight()
        {
            // The new measurement takes its time stamp from its own constructor, at conversion
            // time and not at the builder's creation; it receives the same sensor point and model
            // point references.
            return new CReferenceHeight(_SensorPoint, _ModelPoint, MeasurementKind, _Offset, _ReferenceHeight);
        }

        public virtual double GetSensorHeight()
        {
            // Same calculation as CReferenceHeight.GetSensorHeight; a null SensorPoint raises
            // NullReferenceException.
            return _ReferenceHeight - _SensorPoint.GetVertDist();
        }


        internal static void SetCounter(int p_Value)
        {
            _ReferenceHeightBuilderCounter = p_Value;
        }
    }
}
