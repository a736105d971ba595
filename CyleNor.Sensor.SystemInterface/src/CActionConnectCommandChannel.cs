using System;
using System.Net.Sockets;
using CyleNor.Core.AsyncSubsystem;
using Action = CyleNor.Core.AsyncSubsystem.Action;
using CyleNor.Core.Communication;
using CyleNor.Core.Configuration;
using CyleNor.Core.ExceptionManagement;
using CyleNor.Sensor.CommandInterface;
using CyleNor.Sensor.HardwareInterface;
using log4net;

namespace CyleNor.Sensor.SystemInterface
{
    #region class definition
    /// <summary>
    /// Action that initialises the TCP/IP command channel.
    /// </summary>
    internal class CActionConnectCommandChannel : Action
    {
        #region constants

        /// <summary>
        /// Action identifier of action class.
        /// </summary>
        public const uint ActionID = 23;

        #endregion

        #region fields

        /// <summary>
        /// The kind of network access that should be used.
        /// </summary>
        private ENetworkAccess _NetworkAccess;

        #endregion


        #region constructor
        /// <summary>
        /// Constructor of <see cref="CActionConnectCommandChannel"/> class.
        /// </summary>
        /// <param name="p_Context">Interface to state machine engine.</param>
        public CActionConnectCommandChannel(StateMachineContext p_Context)
            : base(ActionID, p_Context)
        {
        } // end of constructor CActionConnectCommandChannel
        #endregion


        #region properties

        /// <summary>
        /// The kind of network access that should be used. This property is mandatory
        /// for this action.
        /// </summary>
        public ENetworkAccess NetworkAccess
        {
            get { return _NetworkAccess; }
            set { _NetworkAccess = value; }
        } // end of property NetworkAccess

        #endregion


        #region methods

        /// <summary>
        /// Executes action that connects the TCP/IP command channel.
        /// </summary>
        /// <returns>
        /// Synchronisation object that is used to asynchronously receive the connection establishment result.
        /// </returns>
        protected override SyncObject ExecuteAction()
        {
            // - cast to Sensor-specific communication interface
            CSensorImplementation commIfc = (CSensorImplementation)_Context;
            string ipAddress   = (this.NetworkAccess == ENetworkAccess.Wlan) ? CConfiguration.Instance.SystemSettings.IPAddrEther : CConfiguration.Instance.SystemSettings.IPAddrRNDIS;
            int tcpCommandPort = CConfiguration.Instance.SystemSettings.TcpCmdPort;
            commIfc.Logger.Info(String.Format("connecting {0} to {1} port {2} ...", commIfc.CommandChannel, ipAddress, tcpCommandPort));
            // - we want to obtain feed-back from the connection establishment attempt ...
            SyncObject resultSyncObj = commIfc.Connector.CreateConnection(commIfc.CommandChannel, AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp, ipAddress, tcpCommandPort);
            return resultSyncObj;
        } // end of method ExecuteAction

        /// <summary>
        /// Cancels this action.
        /// </summary>
        /// <param name="p_CleanupException">
        /// Cleanup exception, containing additional cancel informations.
        /// </param>
        public override void Cancel(ExceptionCleanup p_CleanupException)
        {
            // - attach cleanup exception to command-specific synchronisation object
            if (_ServerSyncObj != null)
            {
                _ServerSyncObj.AttachException(p_CleanupException);
                _ServerSyncObj = null;
            }
        } // end of method Cancel

        #endregion

    } // end of class CActionConnectCommandChannel
    #endregion
} // end of namespace CyleNor.Sensor.SystemInterface
