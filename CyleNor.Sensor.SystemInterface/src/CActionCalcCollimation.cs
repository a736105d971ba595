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
    /// Action that executes an <see cref="EKey.CALC_COLLIMATION"/> sensor command.
    /// </summary>
    internal class CActionCalcCollimation : Action
    {
        #region constants

        /// <summary>
        /// Action identifier of action class.
        /// </summary>
        public const uint ActionID = 40;

        #endregion

        #region fields
        /// <summary>
        /// RawHz of property for the module _RawHz_ to be computed.
        /// </summary>
        private double _RawHz;

        /// <summary>
        /// RawV of property for the module _RawV_ to be computed.
        /// </summary>
        private double _RawV;

        /// <summary>
        ///  RawHz2 Property for the module _RawHz2_ to be computed.
        /// </summary>
        private double _RawHz2;


        /// <summary>
        /// CollTK Property for the module _CollTK_ to be computed.
        /// </summary>
        private double _CollTk;
        #endregion


        #region constructor
        /// <summary>
        /// Constructor of <see cref="CActionCalcCollimation"/> class.
        /// </summary>
        /// <param name="p_Context">Interface to state machine engine.</param>
        public CActionCalcCollimation(StateMachineContext p_Context)
            : base(ActionID, p_Context)
        {
        } // end of constructor CActionCalcCollimation
        #endregion


        #region properties
        /// <summary>
        /// Raw Hz value to be used. This property is mandatory
        /// for this action.
        /// </summary>
        public double RawHz
        {
            get { return _RawHz; }
            set { _RawHz = value; }
        } // end of property RawHz

        /// <summary>
        /// Raw V value to be used. This property is mandatory
        /// for this action.
        /// </summary>
        public double RawV
        {
            get { return _RawV; }
            set { _RawV = value; }
        } // end of property RawV

        /// <summary>
        /// RawHz2 value to be used. This property is mandatory
        /// for this action.
        /// </summary>
        public double RawHz2
        {
            get { return _RawHz2; }
            set { _RawHz2 = value; }
        } // end of property RawHz2

        /// <summary>
        /// CollTk value to be used. This property is mandatory
        /// for this action.
        /// </summary>
        public double CollTk
        {
            get { return _CollTk; }
            set { _CollTk = value; }
        } // end of property CollTk

        #endregion


        #region methods
        /// <summary>
        /// Executes action that executes an <see cref="EKey.CALC_COLLIMATION"/> sensor command.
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
                return commIfc.CommandInterpreter.CalcCollimation(this.RawHz, this.RawV, this.RawHz2, this.CollTk);
            }
            catch (CExceptionCommandInterface exception)
            {
                // - create cleanup stop exception
                throw new ExceptionCleanupStop("CyleNor.Sensor.SystemInterface", ID.IdeCalcCollimation, exception);
            } // end of catch
        } // end of method ExecuteAction

        #endregion

    } // end of class CActionCalcCollimation
    #endregion
} // end of namespace CyleNor.Sensor.SystemInterface
