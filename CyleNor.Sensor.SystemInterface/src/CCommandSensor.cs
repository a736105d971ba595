using CyleNor.Core.AsyncSubsystem;
using CyleNor.Sensor.CommandInterface;
using CyleNor.Sensor.HardwareInterface;
using log4net;

namespace CyleNor.Sensor.SystemInterface
{
    /// <summary>
    /// Super class for all Sensor specific commands.
    /// </summary>
    internal abstract class CCommandSensor : Command
    {
        #region properties

        /// <summary>
        /// Property for the mandatory module _Response_.
        /// </summary>
        private CResponse _Response;

        /// <summary>
        /// Synchronisation object that returns the result of the command execution.
        /// </summary>
        private SyncObject<IResponse> _ResultSyncObject;

        /// <summary>
        /// Property for the mandatory module _Response_.
        /// </summary>
        protected IResponse Response
        {
            get { return _Response; }
        } // end of property Response

        #endregion


        #region constructor
        /// <summary>
        /// Constructor of <see cref="CCommandSensor"/> class.
        /// </summary>
        /// <param name="p_Context">Interface to state machine engine.</param>
        protected CCommandSensor(StateMachineContext p_Context)
            : base(p_Context)
        {
        } // end of constructor CCommandSensor
        #endregion


        #region methods 

        #region base class implementation

        /// <summary>
        /// Signals completion of command execution. This method will be invoke by the
        /// the state machine engine after the command has been executed and all necessary
        /// processing has been run.
        /// </summary>
        public override void SignalCompletion()
        {
            CSensorStateMachineEngine engine = (CSensorStateMachineEngine)_Context.GetStateMachineEngine();

            // - remove synchronisation objects from engine that didn't signal since they have no longer any meaning
            engine.ClearLevelChangedSyncObj(_SyncObjArray);
            engine.ClearCalibrationSyncObj(_SyncObjArray);
            engine.ClearStopSyncObjs(_SyncObjArray);
            engine.ClearClientSyncObj(_SyncObjArray);

            // - we have to signal on all synchronisation objects even if there is no response
            foreach (SyncObject _SyncObj in _SyncObjArray)
            {
                if (_Response != null)
                {
                    _SyncObj.SignalCompletion(_Response);
                }
                else
                {
                    _SyncObj.SignalCompletion();
                }
            } // end of foreach

            // - flag the response as processed
            _Response = null;

        } // end of method SignalCompletion

        /// <summary>
        /// Assembles the command response from the Sensor automatic response
        /// and attaches the result to the result response object.
        /// </summary>
        /// <param name="p_Response">Sensor receiver response. </param>
        public virtual void AssembleResult(CResponse p_Response)
        {
            if (_Response != null)
            {
                CResponse response = _Response;

                // - On error response.
                if ((response != null) && (response.IsError) && (!p_Response.IsError))
                {
                    p_Response.ErrorCode = response.ErrorCode;
                }
            }
            // - attach _Response to command response
            _Response = p_Response;
        } // end of method AssembleResult 

        /// <summary>
        /// Create command specific synchronisation objects.
        /// </summary>
        /// <remarks>this method needs to create the synchronisation object for result</remarks>
        protected override void CreateCommandSyncObjects()
        {
            // - create synchronisation object for command execution
            _ResultSyncObject = new SyncObject<IResponse>();
            // - add command specific synchronisation object to overall command separate synchronisation object
            _SyncObjArray.Add(_ResultSyncObject);

        }  // end of method CreateCommandSyncObjects

        #endregion


        #region public methods

        /// <summary>
        /// Returns the synchronisation object for result of command execution.
        /// </summary>
        /// <returns>Synchronisation object for result of command execution</returns>
        public SyncObject<IResponse> GetResultSyncObject()
        {
            return _ResultSyncObject;
        }
        #endregion

        #endregion

    } // end of class CCommandSensor
}
