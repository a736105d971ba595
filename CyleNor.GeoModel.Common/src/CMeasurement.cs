using System;
using System.Collections.Generic;
using CyleNor.Core.Configuration;
using CyleNor.Core.GeoMath;
using CyleNor.Core.Messaging;


// ReSharper disable SuggestBaseTypeForParameter
namespace CyleNor.GeoModel.Common
{

    /// <summary>
    /// 	Represents a measurement of the <see cref="CMeasurementFile" /> component.
    /// </summary>
    public abstract class CMeasurement
    {
        #region Fields

        private string _Id;
        private DateTime _TimeStamp;
        private bool _Deleted;
        private EMeasurementKind _MeasurementKind;
        private string _ApplicationId;

        #endregion Fields

        #region Constructors

        protected CMeasurement()
        {
            // needs to be exposed for serialization
        }

        /// <summary>
        ///     The creation Time is used to set the TimeStamp. 
        /// milliseconds are set to zero as it is done for every measurement
        ///     </summary>
        protected CMeasurement(DateTime p_CreationTime)
        {
            // truncate milliseconds
            _TimeStamp = p_CreationTime.AddTicks(-(p_CreationTime.Ticks % TimeSpan.TicksPerSecond));
            _Id = GetID(_TimeStamp, GetTypeSpecificId());
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// 	Gets or protected sets the measurement ID. The ID consists of 
        /// the timestamp and a type specific ID. 
        /// </summary>
        public virtual string Id
        {
            get { return _Id; }
            protected set { _Id = value; }
        }

        /// <summary>
        /// 	Gets or protected sets the timestamp.
        /// </summary>
        public virtual DateTime TimeStamp
        {
            get { return _TimeStamp; }
            protected set { _TimeStamp = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether deleted.
        /// </summary>
        public virtual bool Deleted
        {
            get { return _Deleted; }
            set { _Deleted = value; }
        }

        /// <summary>
        /// Gets or sets the application ID.
        /// </summary>
        public virtual string ApplicationID
        {
            get { return _ApplicationId; }
            set { _ApplicationId = value; }
        }

        /// <summary>
        /// Gets whether the measurement has been measured using an automatic measurement
        /// technology.
        /// </summary>
        public virtual bool IsAutomaticMeasurement
        {
            get { return _MeasurementKind == EMeasurementKind.Automatic; }
        }

        /// <summary>
        /// Gets or sets the kind of the measurement.
        /// </summary>
        public virtual EMeasurementKind MeasurementKind
        {
            get { return _MeasurementKind; }
            set { _MeasurementKind = value; }
        }
        #endregion Properties

        #region Methods
        /// <summary>
        /// 	Builds the measurement ID from the timestamp, formatted with the
        /// configured timestamp format, followed by the specific part.
        ///     </summary>
        protected string GetID(DateTime p_TimeStamp, string p_Specific)
        {
            return p_TimeStamp.ToString(CConfiguration.Instance.SystemSettings.TimeStampFormat) + p_Specific;
        }


        /// <summary>
        /// 	At creation, incremental ID is reset, with the current value of the max ID of the opened Measurement File. 
        /// </summary>
        public abstract void SetTypeSpecificCounter(int p_Value);
     

        /// <summary>
        /// 	Gets a specific ID within a Measurement File, containing also the type.
        /// </summary>
        protected abstract string GetTypeSpecificId();

        /// <summary>
        /// 	Returns true if the measurement is projected onto the current
        /// projection surface.
        /// </summary>
        public abstract bool IsInProjection(ITransformation3DTo2D p_Projection, CMeasurementCollection p_Measurements);

        public virtual bool IsSame(CMeasurement p_Measurement)
        {
            return Equals(p_Measurement) && GetType() == p_Measurement.GetType() && _Deleted == p_Measurement._Deleted &&
                   _MeasurementKind == p_Measurement._MeasurementKind;
        }

        /// <summary>
        /// 	Returns the measurement number by returning the last number of the ID.
        /// </summary>
        public virtual string GetMeasurementNumber()
        {
            var input = Id.Substring(Id.LastIndexOf('_') + 1);
            var i = 0;
            for (; i < input.Length; ++i)
            {
                if (input[i] != '0')
                {
                    break;
                }
            }
            input = input.Substring(i);
            return input;
        }

        /// <summary>
        /// 	Returns the list of all results derived from the current measurement.
        /// </summary>
        /// <param name = "p_Context">    
        /// Used in case the results depend (completely or partially) on another point or line or plane contained in the point collection.
        /// </param>
        /// <param name = "p_Projection"> 
        /// The projection, used when a measurement contains 2D results.
        /// </param>
        public virtual List<CResult> GetResults(CMeasurementCollection p_Context, ITransformation3DTo2D p_Projection)
        {
            var resultList = new List<CResult>();
            return resultList;
        }

        public virtual void AddClone(CMeasurementCollection p_Measurements)
        {
            var clone = (CMeasurement)MemberwiseClone();

            clone.AdjustNestedMeasurements(p_Measurements);

            var index = p_Measurements.IndexOf(clone);
            if (index < 0)
            {
                p_Measurements.Add(clone);
            }
            else
            {
                p_Measurements[index] = clone;
            }
        }


        /// <summary>
        /// Overriden by inherited classes that contain nested measurements, like a line
        /// or a projection set out.
        /// </summary>
        public virtual void AdjustNestedMeasurements(CMeasurementCollection p_Measurements)
        {            
          
        }

        public virtual bool Contains(CMeasurement p_Measurement)
        {
            return false;
        }

        /// <summary>
        /// Returns the dimension in 2d of a measurement.
        /// </summary>
        public virtual CDimension2D GetDimension2D(ITransformation3DTo2D p_Transformation)
        {
            throw new NotImplementedException("GetDimension has to be overriden by the concrete class");
        }

        /// <summary>
        /// Returns the dimensions the point, used to zoom on the measurement.
        /// </summary>
        public virtual CDimension3D GetDimension()
        {
            throw new NotImplementedException("GetDimension has to be overriden by the concrete class");
        }

        /// <summary>
        /// 	Frees any unmanaged resources that are used.
        /// </summary>
        public virtual void Dispose()
        {
        }

        /// <summary>
        /// 	Determines whether the specified object is equal to the current
        /// object.
        /// </summary>
        /// <param name = "p_Obj"> The object to compare with the current object. </param>
        /// <returns> True if the specified object is equal to the current object, otherwise false. </returns>
        public override bool Equals(object p_Obj)
        {
            if (p_Obj == null)
            {
                return false;
            }
            var pointPair = p_Obj as CMeasurement;
            if (pointPair == null)
            {
                return false;
            }
            else
            {
                return _Id.Equals(pointPair._Id);
            }
        }

        /// <summary>
        /// 	Determines whether the specified measurement is equal to the current
        /// measurement.
        /// </summary>
        /// <param name = "p_Measurement">
        /// The measurement to compare with the current measurement.
        /// </param>
        /// <returns>
        /// True if the specified measurement is equa to the current measurement, otherwise false.
        /// </returns>
        public virtual bool Equals(CMeasurement p_Measurement)
        {
            if (p_Measurement == null)
            {
                return false;
            }
            else
            {
                return _Id.Equals(p_Measurement._Id);
            }
        }

        /// <summary>
        /// 	Gets the has code of the instance.
        /// </summary>
        /// <returns> Returns the hash code. </returns>
        public override int GetHashCode()
        {
            return _Id.GetHashCode();
        }

        /// <summary>
        /// 	Returns a string representing the instance.
        /// </summary>
        /// <returns> Returns a string representing the instance. </returns>
        public override string ToString()
        {
            if (_Deleted)
            {
                return "(" + _Id + ")";
            }
            else
            {
                return _Id;
            }
        }

        /// <summary>
        /// 	Tries to find a measurement in a list given a measurement ID.
        /// </summary>
        /// <param name = "p_MeasurementID">    
        /// ID of the measurement to be searched
        /// </param>
        /// <param name = "p_List">             
        /// List we want to search in
        /// </param>
        /// <returns>
        /// A measurement contained in the list that match the specified 
        /// measurement id or null if no measurement was found.
        /// </returns>
        public static CMeasurement FindInList(string p_MeasurementID, IList<CMeasurement> p_List)
        {
            CMeasurement measurementFound = null;

            foreach (var measurement in p_List)
            {
                // ID, not equals
                if (measurement._Id == p_MeasurementID)
                {
                    measurementFound = measurement;
                    break;
                }
            }

            return measurementFound;
        }

        public virtual void SetMeasurementFile(string p_MeasurementFileName)
        {
            var lastSlashIndex = _Id.LastIndexOf('/');
            if (lastSlashIndex  >= 0)
            {
                _Id = p_MeasurementFileName + _Id.Substring(lastSlashIndex);
            }
            else
            {
                _Id = p_MeasurementFileName + "/" + _Id;   
            }
        }

        public virtual int GetTypeSpecificIndex()
        {
            return CMeasurementCounterHelper.GetTypeSpecificIndex(_Id);   
        }

        public virtual string GetTypeSpecificIndexString()
        {
            return CMeasurementCounterHelper.GetTypeSpecificIndexString(_Id);
        }

        /// <summary>
        /// Removes the portion containing the name of the measurement file, returning just
        /// the index of the file.
        /// These short Ids are used when displaying the measurement in the log, to give a shorter name
        /// to the measurements.
        /// </summary>
        public virtual string GetShortId()
        {
            var lastSlashIndex = _Id.LastIndexOf('/') + 1;
            if (lastSlashIndex > 0
                && lastSlashIndex < _Id.Length - 1)
            {
                return _Id.Substring(lastSlashIndex);
            } 
            else
            {
                return _Id;
            }
        }
        
        #endregion Methods
    }
}
