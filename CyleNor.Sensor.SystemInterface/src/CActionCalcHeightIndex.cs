using System;
using CyleNor.Core.AsyncSubsystem;
using Action = CyleNor.Core.AsyncSubsystem.Action;
using CyleNor.Core.Communication;
using CyleNor.Core.ExceptionManagement;
using CyleNor.Sensor.CommandInterface;
using CyleNor.Sensor.HardwareInterface;
using log4net;

namespace CyleNor.Sensor.SystemInterface
{
    #region class definition
    /// <summary>
    /// Action that executes an <see cref="EKey.CALC_HEIGHT_INDEX"/> sensor command.
    /// </summary>
    internal class CActionCalcHeightIndex : Action
    {
        #region constants

        /// <summary>
        /// Action identifier of action class.
        /// </summary>
        public const uint ActionID = 41;

        #endregion

        #region fields
        /// <summary>
        /// 1st Raw V-value to be used. This property is mandatory
        /// for this action.
        /// </summary>
        private double _RawV;

        /// <summary>
        /// 2nd Raw V-value to be used. This property is mandatory
        /// for this action.
        /// </summary>
        private double _RawV2;

        /// <summary>
        /// VIndTk V-indextolerance to be used. This property is mandatory
        /// for this action.
        /// </summary>
        private double _VIndTk;
        #endregion


        #region constructor
        /// <summary>
        /// Constructor of <see cref="CActionCalcHeightIndex"/> class.
        /// </summary>
        /// <param name="p_Context">Interface to state machine engine.</param>
        public CActionCalcHeightIndex(StateMachineContext p_Context)
            : base(ActionID, p_Context)
        {
        } // end of constructor CActionCalcHeightIndex
        #endregion


        #region properties
        /// <summary>
        /// 1st Raw V value to be used. This property is mandatory
        /// for this action.
        /// </summary>
        public double RawV
        {
            get { return _RawV; }
            set { _RawV = value; }
        } // end of property RawV

        /// <summary>
        /// 2nd Raw V value to be used. This property is mandatory
        /// for this action.
        /// </summary>
        public double RawV2
        {
            get { return _RawV2; }
            set { _RawV2 = value; }
        } // end of property RawV2

        /// <summary>
        /// VIndTk value to be used. This property is mandatory
        /// for this action.
        /// </summary>
        public double VIndTk
        {
            get { return _VIndTk; }
            set { _VIndTk = value; }
        } // end of property VIndTk

        #endregion


        #region methods
        /// <summary>
        /// Executes action that executes an <see cref="EKey.CALC_HEIGHT_INDEX"/> sensor command.
        /// </summary>
        /// <returns>
        /// Synchronisation object that is used to asynchronously receive the command execution result.
        /// </returns>
        protected override SyncObject ExecuteAction()
        {
            // - cast to Sensor-specific communication interface
            CSensorImplementation commIfc = (CSensorImplementation)_Context;
            // - execute sensor command

            try
            {
                return commIfc.CommandInterpreter.CalcHeightIndex(this.RawV, this.RawV2, this.VIndTk);
            }
            catch (CExceptionCommandInterface exception)
            {
                // - create cleanup stop exception
                throw new ExceptionCleanupStop("CyleNor.Sensor.SystemInterface", ID.IdeCalcHeightIndex, exception);
            } // end of catch
        } // end of method ExecuteAction

        #endregion

    } // end of class CActionCalcHeightIndex
    #endregion
} // end of namespace CyleNor.Sensor.SystemInterface
