using System;
using CyleNor.Core.Messaging;

// ReSharper disable SuggestBaseTypeForParameter

namespace CyleNor.GeoModel.Common
{
    /// <summary>
    /// 	Abstract class containing methods to deal with different 
    ///     measurement instruments. E.g. robot, scanner, RTK
    /// </summary>
    public abstract class CMeasurementBuilder : CMeasurement
    {
        #region Constructors

        /// <summary>
        /// Initializes a new CMeasurementBuilder, the creation time is mandatory
        /// </summary>
        protected CMeasurementBuilder(DateTime p_CreationTime) : base(p_CreationTime)
        {
           
        }

        #endregion

        #region Methods

        public override bool IsSame(CMeasurement p_Measurement)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
