using System;
using CyleNor.Core.AsyncSubsystem;
using Action = CyleNor.Core.AsyncSubsystem.Action;
using CyleNor.Core.Communication;
using CyleNor.Sensor.CommandInterface;
using CyleNor.Sensor.HardwareInterface;
using log4net;

namespace CyleNor.Sensor.SystemInterface
{
    #region class definition
    /// <summary>
    /// Action that releases the TCP/IP command channel.
    /// </summary>
    internal class CActionDisconnectCommandChannel : Action
    {
        #region constants

        /// <summary>
        /// Action identifier of action class.
        /// </summary>
        public const uint ActionID = 24;

        #endregion


        #region constructor
        /// <summary>
        /// Constructor of <see cref="CActionDisconnectCommandChannel"/> class.
        /// </summary>
        /// <param name="p_Context">Interface to state machine engine.</param>
        public CActionDisconnectCommandChannel(StateMachineContext p_Context)
            : base(ActionID, p_Context)
        {
        } // end of constructor CActionDisconnectCommandChannel
        #endregion


        #region methods

        /// <summary>
        /// Executes action that disconnects the TCP/IP command channel.
        /// </summary>
        /// <returns>
        /// Synchronisation object that is used to asynchronously receive the connection disconnection result.
        /// </returns>
        protected override SyncObject ExecuteAction()
        {
            // - cast to Sensor-specific communication interface
            CSensorImplementation commIfc = (CSensorImplementation)_Context;
            SyncObject resultSyncObj;
            string hostName = commIfc.CommandChannel;
            commIfc.Logger.Info(String.Format("disconnecting {0} ...", hostName));
            // - check if there is a active connection
            if (commIfc.Connector.HasConnection(hostName))
            {
                // - we want to obtain feed-back from the connection disconnection attempt ...
                resultSyncObj = commIfc.Connector.AsyncRemoveConnection(hostName);
            }
            else
            {
                // - disconnection has completed
                resultSyncObj = new SyncObject(true);
            }
            return resultSyncObj;
        } // end of method ExecuteAction

        #endregion

    } // end of class CActionDisconnectCommandChannel
    #endregion
} // end of namespace CyleNor.Sensor.SystemInterface
