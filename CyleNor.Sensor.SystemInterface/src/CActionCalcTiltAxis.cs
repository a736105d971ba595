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
    /// Action that executes an <see cref="EKey.CALC_TILTAXIS"/> sensor command.
    /// </summary>
    internal class CActionCalcTiltAxis : Action
    {
        #region constants

        /// <summary>
        /// Action identifier of action class.
        /// </summary>
        public const uint ActionID = 42;

        #endregion

        #region fields
        /// <summary>
        /// RawHz of property for the module _RawHz_ to be computed.
        /// </summary>
        private double _RawHz;

        /// <summary>
        ///  V of property for the module _V_ to be computed.
        /// </summary>
        private double _V;

        /// <summary>
        ///  RawHz2 Property for the module _RawHz2_ to be computed.
        /// </summary>
        private double _RawHz2;

        /// <summary>
        /// V2 Property for the module _V2_ to be computed.
        /// </summary>
        private double _V2;

        /// <summary>
        /// Coll20 Property for the module _Coll20 to be computed.
        /// </summary>
        private double _Coll20;

        /// <summary>
        /// CollTK Property for the module _CollTK_ to be computed.
        /// </summary>
        private double _CollTk;
        #endregion


        #region constructor
        /// <summary>
        /// Constructor of <see cref="CActionCalcTiltAxis"/> class.
        /// </summary>
        /// <param name="p_Context">Interface to state machine engine.</param>
        public CActionCalcTiltAxis(StateMachineContext p_Context)
            : base(ActionID, p_Context)
        {
        } // end of constructor CActionCalcTiltAxis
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
        /// V value to be used. This property is mandatory
        /// for this action.
        /// </summary>
        public double V
        {
            get { return _V; }
            set { _V = value; }
        } // end of property V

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
        /// V2 value to be used. This property is mandatory
        /// for this action.
        /// </summary>
        public double V2
        {
            get { return _V2; }
            set { _V2 = value; }
        } // end of property V2

        /// <summary>
        /// Coll20 value to be used. This property is mandatory
        /// for this action.
        /// </summary>
        public double Coll20
        {
            get { return _Coll20; }
            set { _Coll20 = value; }
        } // end of property Coll20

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
        /// Executes action that executes an <see cref="EKey.CALC_TILTAXIS"/> sensor command.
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
                return commIfc.CommandInterpreter.CalcTiltAxis(this.RawHz, this.V, this.RawHz2, this.V2, this.Coll20, this.CollTk);
            }
            catch (CExceptionCommandInterface exception)
            {
                // - create cleanup stop exception
                throw new ExceptionCleanupStop("CyleNor.Sensor.SystemInterface", ID.IdeCalcTiltAxis, exception);
            } // end of catch
        } // end of method ExecuteAction

        #endregion

    } // end of class CActionCalcTiltAxis
    #endregion
} // end of namespace CyleNor.Sensor.SystemInterface
