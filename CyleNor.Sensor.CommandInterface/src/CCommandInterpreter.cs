#region Using Directives

using System;
using System.Globalization;
using System.Text;
using log4net;
using CyleNor.Core.Communication;
using CyleNor.Core.Configuration;
using CyleNor.Core.ExceptionManagement;
using CyleNor.Core.GeoMath;
using CyleNor.Sensor.HardwareInterface;
using CyleNor.Core.AsyncSubsystem;
#endregion

namespace CyleNor.Sensor.CommandInterface
{
    /// <summary>
    /// Client part of command interface. Forwards commands to the LTD
    /// and decodes the responses.
    /// </summary>
    public class CCommandInterpreter
    {
        #region Variables

        private readonly ILog _Logger;

        private string _ConnectionName;
        private IForwarder _Forwarder;
        private IReceiver _Receiver;
        private CParser _Parser;
        #endregion

        #region Properties

        /// <summary>
        /// Gets the name of the LTD connection or the name of the RAC connection.
        /// </summary>
        public string ConnectionName
        {
            get { return _ConnectionName; }
        }
        #endregion

        #region Private Methods

        private CCommandInterpreter(ILog p_Logger, string p_ConnectionName, ICommandFactory p_CommandFactory)
        {
            CExceptionManager.Instance.RegisterTable(CInternalErrorMessageTable.Instance);
            _ConnectionName = p_ConnectionName;
            _Parser = new CParser(p_CommandFactory);
            _Logger = p_Logger;
        }
        #endregion
        
        #region Public Methods

        /// <summary>
        /// Sets the command interpreter as a client
        /// </summary>
        public CCommandInterpreter(ILog p_Logger, string p_ConnectionName, CConnector p_Connector, ICommandFactory p_CommandFactory)
            : this(p_Logger, p_ConnectionName, p_CommandFactory)
        {
            _Forwarder = new CTcpForwarder(p_Logger, p_Connector);
            _Receiver = new CTcpReceiver(p_Logger, p_ConnectionName, p_Connector);
        }


        /// <summary>
        /// Sets the command interpreter as a server
        /// </summary>
        public CCommandInterpreter(ILog p_Logger, string p_ConnectionName, CTcpListener p_Listener, ICommandFactory p_CommandFactory)
            : this(p_Logger, p_ConnectionName, p_CommandFactory)
        {
            _Forwarder = new CTcpForwarder(p_Logger, p_Listener);
            _Receiver = new CTcpReceiver(p_Logger, p_ConnectionName, p_Listener);
            _Receiver.MessageReceived += OnMessageReceived;
        }


        /// <summary>
        /// Stops and deletes the associated threads, closes the connection to the peer.
        /// Only needs to be called once, even when used as client and server.
        /// </summary>
        public void Dispose()
        {
            _Receiver.Dispose();
            _Receiver.MessageReceived -= OnMessageReceived;
            CExceptionManager.Instance.UnregisterTable(CInternalErrorMessageTable.Instance);
        }

        /// <summary>
        /// Set the level mode.
        /// </summary>
        public SyncObject<CMessage> SetLevelMode(ELevelMode p_LevelMode)
        {
            CMessage command = Marshal(p_LevelMode);
            return Exec(command);
        }

      
        /// <summary>
        /// Set the laser mode.
        /// </summary>
        public SyncObject<CMessage> SetLaserMode(ELaserMode p_LaserMode)
        {
            CMessage command = Marshal(p_LaserMode);
            return Exec(command);
        }

        /// <summary>
        /// Set the live image mode.
        /// </summary>
        public SyncObject<CMessage> SetImageMode(EImageMode p_LiveImageMode)
        {
            CMessage command = Marshal(p_LiveImageMode);
            return Exec(command);
        }


        /// <summary>
        /// Sets the image brightness.
        /// </summary>
        public SyncObject<CMessage> SetImageBrightness(EImageBrightness p_ImageBrightness)
        {
            CMessage command = Marshal(p_ImageBrightness);
            return Exec(command);
        }

        

        /// <summary>
        /// Sets the image zoom.
        /// </summary>
        public SyncObject<CMessage> SetImageZoom(EImageZoom p_ImageZoom)
        {
            CMessage command = Marshal(p_ImageZoom);
            return Exec(command);
        }


        /// <summary>
        /// Captures an image.
        /// </summary>
        public SyncObject<CMessage> ImageLevel(EImageResolution p_Resolution)
        {
            CMessage command = Marshal("il", p_Resolution);
            return Exec(command);
        }

        /// <summary>
        /// Captures an image.
        /// </summary>
        public SyncObject<CMessage> ImageSnap(EImageResolution p_Resolution)
        {
            CMessage command = Marshal("is", p_Resolution);
            return Exec(command);
        }

        /// <summary>
        /// Gets a value from the LTD.
        /// </summary>
        public SyncObject<CMessage> GetValue(EDataIdentifier p_Id)
        {
            StringBuilder stb = new StringBuilder("get ");
            CMessage command = Marshal(stb, p_Id);
            return Exec(command);
        }
        private void Marshal(StringBuilder p_sb, double p_Value, EDataIdentifier p_eDataIdentifier, bool p_AppendSpace)
        {
            p_sb.Append(((int)p_eDataIdentifier).ToString());
            p_sb.Append(":");
            p_sb.Append(p_Value.ToString("e", CultureInfo.InvariantCulture));
            if (double.IsNaN(p_Value))
            {
                string errorMsg = p_sb.ToString();
                throw new CExceptionCommandInterface(ID.IdeInvalidParameterValue, errorMsg, errorMsg.Length);
            }
            if (p_AppendSpace)
            {
                p_sb.Append(" ");
            }
        }
        /// <summary>
        /// calculat the colimation value
        /// </summary>
        public SyncObject<CMessage> CalcCollimation(double p_RawHz, double p_RawV, double p_RawHz2, double p_CollTk)
        {
            StringBuilder stb = new StringBuilder("cc ");
            Marshal(stb, p_RawHz, EDataIdentifier.HzRaw, true);
            Marshal(stb, p_RawV, EDataIdentifier.VRaw, true);
            Marshal(stb, p_RawHz2, EDataIdentifier.HzRaw2, true);
            Marshal(stb, p_CollTk, EDataIdentifier.CollTk, false);
            CMessage command = new CMessage(stb.ToString(), _ConnectionName);
            return Exec(command);
        }

        /// <summary>
        /// calculat the altitude index value
        /// </summary>
        public SyncObject<CMessage> CalcHeightIndex(double p_RawV, double p_RawV2, double p_VIndTk)
        {
            StringBuilder stb = new StringBuilder("ci ");
            Marshal(stb, p_RawV, EDataIdentifier.VRaw, true);
            Marshal(stb, p_RawV2, EDataIdentifier.VRaw2, true);
            Marshal(stb, p_VIndTk, EDataIdentifier.VIndTk, false);
            CMessage command = new CMessage(stb.ToString(), _ConnectionName);
            return Exec(command);
        }

        /// <summary>
        /// calculat the tilt axis
        /// </summary>
        public SyncObject<CMessage> CalcTiltAxis(double p_RawHz, double p_V, double p_RawHz2, double p_V2, double p_Coll20, double p_CollTk)
        {
            StringBuilder stb = new StringBuilder("ct ");
            Marshal(stb, p_RawHz, EDataIdentifier.HzRaw, true);
            Marshal(stb, p_V, EDataIdentifier.V, true);
            Marshal(stb, p_RawHz2, EDataIdentifier.HzRaw2, true);
            Marshal(stb, p_V2, EDataIdentifier.V2, true);
            Marshal(stb, p_Coll20, EDataIdentifier.Coll20, true);
            Marshal(stb, p_CollTk, EDataIdentifier.CollTk, false);
            CMessage command = new CMessage(stb.ToString(), _ConnectionName);
            return Exec(command);
        }

        /// <summary>
        /// Turns the instrument.
        /// </summary>
        public SyncObject<CMessage> ChangeFace()
        {
            CMessage command = new CMessage("cf", _ConnectionName);
            return Exec(command);
        }

        /// <summary>
        /// Returns the actual face
        /// </summary>
        public SyncObject<CMessage> GetFace()
        {
            CMessage command = new CMessage("gf", _ConnectionName);
            return Exec(command);
        }

        /// <summary>
        /// Centers the inclinometers around zero.
        /// </summary>
        public SyncObject<CMessage> ImageCenter()
        {
            CMessage command = new CMessage("ic", _ConnectionName);
            return Exec(command);
        }


        /// <summary>
        /// Measures the inclination in correct orientation, run image center first.
        /// </summary>
        public SyncObject<CMessage> MeasureIncline()
        {
            CMessage command = new CMessage("mi", _ConnectionName);
            return Exec(command);
        }


        /// <summary>
        /// Measures the raw inclination, run image center first.
        /// </summary>
        public SyncObject<CMessage> MeasureRawIncline(EMeasureRawInclineMode p_Mode)
        {
            CMessage command = Marshal("mri", p_Mode);
            return Exec(command);
        }


        /// <summary>
        /// Measures the angles.
        /// </summary>
        public SyncObject<CMessage> MeasureAngle()
        {
            CMessage command = new CMessage("ma", _ConnectionName);
            return Exec(command);
        }


        /// <summary>
        /// Measures the raw angles (position encoder values).
        /// </summary>
        public SyncObject<CMessage> MeasureRawAngle()
        {
            CMessage command = new CMessage("mra", _ConnectionName);
            return Exec(command);
        }

        
        /// <summary>
        /// Measures the polar coordinates.
        /// </summary>
        public SyncObject<CMessage> MeasurePolar()
        {
            CMessage command = new CMessage("mp", _ConnectionName);
            return Exec(command);
        }
        

        /// <summary>
        /// Measures the raw distance.
        /// </summary>
        public SyncObject<CMessage> MeasureRawDistance()
        {
            CMessage command = new CMessage("mrd", _ConnectionName);
            return Exec(command);
        }
        

        /// <summary>
        /// Acts on PIN.
        /// </summary>
        public SyncObject<CMessage> Pin(EPinAction p_Action, int p_Pin)
        {
            CMessage command = Marshal(p_Action, p_Pin);
            return Exec(command);
        }


        /// <summary>
        /// Acts on PUK.
        /// </summary>
        public SyncObject<CMessage> Puk(EPukAction p_Action, int p_Puk)
        {
            CMessage command = Marshal(p_Action, p_Puk);
            return Exec(command);
        }

        /// <summary>
        /// Sets the position direction (plunge or azimuth) for motorized rotation.
        /// </summary>
        public SyncObject<CMessage> SetPositionDirection(EPositionAxis p_Axis, EPositionDirection p_Direction)
        {
            CMessage command = Marshal(p_Axis, p_Direction);
            return Exec(command);
        }

        /// <summary>
        /// Sets the position velocity (plunge or azimuth) for motorized rotation.
        /// </summary>
        public SyncObject<CMessage> SetPositionVelocity(EPositionAxis p_Axis, int p_Velocity)
        {
            CMessage command = Marshal(p_Axis, p_Velocity);
            return Exec(command);
        }
        

        /// <summary>
        /// Start to turn (in plunge or azimuth direction).
        /// </summary>
        public SyncObject<CMessage> PositionGo(EPositionAxis p_Axis)
        {
            CMessage command = new CMessage("pg " + (char)p_Axis, _ConnectionName);
            return Exec(command);
        }


        /// <summary>
        /// Stop turning.
        /// </summary>
        public SyncObject<CMessage> PositionStop(EPositionAxis p_Axis)
        {
            CMessage command = new CMessage("ps " + (char)p_Axis, _ConnectionName);
            return Exec(command);
        }

        /// <summary>
        /// Gets the motor status.
        /// </summary>
        public SyncObject<CMessage> GetMotorStatus(EPositionAxis p_Axis)
        {
            StringBuilder stb = new StringBuilder("gms ");
            CMessage command = Marshal(stb, p_Axis);
            return Exec(command);
        }

        

        /// <summary>
        /// Gets the battery state.
        /// </summary>
        public SyncObject<CMessage> GetBatteryState()
        {
            CMessage command = new CMessage("gb", _ConnectionName);
            return Exec(command);
        }

        

        /// <summary>
        /// Gets all temperatures (camera, compensator, maximum SPT temperature).
        /// </summary>
        public SyncObject<CMessage> GetTemperatures()
        {
            CMessage command = new CMessage("gt", _ConnectionName);
            return Exec(command);
        }

        

        /// <summary>
        /// Absolute position.
        /// </summary>
        public SyncObject<CMessage> PositionAbsolute(EPositionAxis p_Axis, double p_Angle, EPositionAngle p_AngleType)
        {
            CMessage command = Marshal("pa", p_Axis, p_Angle, p_AngleType);
            return Exec(command);
        }

        /// <summary>
        /// Absolute position.
        /// </summary>
        public SyncObject<CMessage> PositionAbsolute(double p_HzAngle, double p_VAngle, EPositionAngle p_AngleType)
        {
            CMessage command = Marshal("pa", p_HzAngle, p_VAngle, p_AngleType);
            return Exec(command);
        }


        /// <summary>
        /// Relative position.
        /// </summary>
        public SyncObject<CMessage> PositionRelative(EPositionAxis p_Axis, double p_Angle, EPositionAngle p_AngleType)
        {
            CMessage command = Marshal("pr", p_Axis, p_Angle, p_AngleType);
            return Exec(command);
        }


        /// <summary>
        /// Relative position.
        /// </summary>
        public SyncObject<CMessage> PositionRelative(double p_HzAngle, double p_VAngle, EPositionAngle p_AngleType)
        {
            CMessage command = Marshal("pr", p_HzAngle, p_VAngle, p_AngleType);
            return Exec(command);
        }
        

        /// <summary>
        /// Aborts command interpreter's receiver and forwarder.
        /// </summary>
        public void Abort()
        {
            _Forwarder.Abort();
            _Receiver.Abort();
            _Logger.Warn("command interpreter aborted");
        }


        /// <summary>
        /// Analyses the camera image in the given mode.
        /// </summary>
        public SyncObject<CMessage> AnalyseCameraImage(int p_Mode)
        {
            CMessage command = Marshal(new StringBuilder("aci "), p_Mode);
            return Exec(command);
        }


        /// <summary>
        /// Just returns "OK", the command can be used to test the connection.
        /// </summary>
        public SyncObject<CMessage> Ping()
        {
            CMessage command = new CMessage("a", _ConnectionName);
            return Exec(command);
        }

        /// <summary>
        /// Marshals the power off instruction.
        /// </summary>
        public SyncObject<CMessage> PowerOff()
        {
            CMessage command = new CMessage("b", _ConnectionName);
            return Exec(command);
        }


        /// <summary>
        /// Executes the specified service command.
        /// </summary>
        public SyncObject<CMessage> SrvExec(string p_Command)
        {
            CMessage command = new CMessage(p_Command, _ConnectionName);
            return Exec(command);
        }

        /// <summary>
        /// Sets a value to the LTD.
        /// </summary>
        public SyncObject<CMessage> SetValue<T>(EDataIdentifier p_Id, T p_Data)
        {
            StringBuilder stb = new StringBuilder("set ");
            CMessage command = Marshal(stb, p_Id, p_Data);
            return Exec(command);
        }

        /// <summary>
        /// Saves the values in the LTDs backup memory.
        /// </summary>
        public SyncObject<CMessage> SaveValues(ESensorSubsystem p_Subsystem)
        {
            StringBuilder stb = new StringBuilder("sa ");
            CMessage command = Marshal(stb, p_Subsystem);
            return Exec(command);
        }

        /// <summary>
        /// Saves the user calibration of the LTD in the LTDs backup memory.
        /// </summary>
        public SyncObject<CMessage> SaveUserCalibration(ESensorSubsystem p_Subsystem)
        {
            StringBuilder stb = new StringBuilder("suc ");
            CMessage command = Marshal(stb, p_Subsystem);
            return Exec(command);
        }

        /// <summary>
        /// Resets the user calibration of the LTD.
        /// </summary>
        public SyncObject<CMessage> ResetUserCalibration(ESensorSubsystem p_Subsystem)
        {
            StringBuilder stb = new StringBuilder("ruc ");
            CMessage command = Marshal(stb, p_Subsystem);
            return Exec(command);
        }

        /// <summary>
        /// Translates the received message into a command response. Used by the client.
        /// </summary>
        /// <param name="p_Response">The response message.</param>
        /// <returns>The translated command response.</returns>
        public CResponse Translate(SyncObject<CMessage> p_Response)
        {
            CMessage response = p_Response.Result;
            return (CResponse)_Parser.Translate(response.Payload);
        }


      
        /// <summary>
        /// Translates the message into a command. Used by the server.
        /// </summary>
        public CCmd Translate(CMessage p_Command)
        {
            return (CCmd)_Parser.Translate(p_Command.Payload);
        }


        /// <summary>
        /// Receives one message from the client, executes the command and forwards
        /// the response to the client. Used by the server.
        /// </summary>
        public SyncObject ExecMessageReceived(StateMachineContext p_Context)
        {
            CMessage response;
            CMessage command = _Receiver.ReceiveMsg();
            try
            {
                CCmd cmd = Translate(command);
                response = cmd.Execute(p_Context);
            }
            catch (CExceptionCommandInterface ex)
            {
                response = GetErrorResponse(command, ex);
            }

            response.ChannelName = _ConnectionName;

            return _Forwarder.AsyncSendMsg(_ConnectionName, response);
        }

        private CMessage GetErrorResponse(CMessage p_Command, CExceptionCommandInterface p_Error)
        {
            StringBuilder sb = new StringBuilder();
            string cmd = "???";
            try
            {
                cmd = _Parser.GetCommand(p_Command.Payload);
            }
            catch (CExceptionCommandInterface)
            {
                string[] cmdSplit = p_Command.Payload.Split(new char[] { ' ' }, 2);
                if (cmdSplit.Length > 0)
                {
                    cmd = cmdSplit[0];
                }
                // else don't touch!
            } 
            finally 
            {
                sb.Append(cmd);
                sb.Append(": @E");
                sb.Append(p_Error.ExceptionID.ToString());
            }
            
            // theoretically it is possible, that the error has a message;  we do not handle it by now
            return new CMessage(sb.ToString(), _ConnectionName);
        }

        /// <summary>
        /// Has to be connected to the Receiver.MessageReceived event and handles a received message.
        /// </summary>
        public void OnMessageReceived(object p_Sender, CMessage p_Message)
        {
            CMessage response;
            try
            {
                CCmd cmd = Translate(p_Message);
                response = cmd.Execute(null);
            }
            catch (CExceptionCommandInterface ex)
            {
                response = GetErrorResponse(p_Message, ex);
            }
            response.ChannelName = _ConnectionName;

            _Forwarder.SendMsg(_ConnectionName, response);
        }
        #endregion

        #region Private Methods:


        /// <summary>
        /// Forwards a command and receives the response.
        /// </summary>
        private SyncObject<CMessage> Exec(CMessage p_Command)
        {
            _Forwarder.SendMsg(p_Command.ChannelName, p_Command);
            return _Receiver.AsncReceiveMsg();
        }

        
        /// <summary>
        /// Marshals the instruction to act on PIN.
        /// </summary>
        private CMessage Marshal(EPinAction p_Action, int p_Pin)
        {
            StringBuilder stb = new StringBuilder("pin ");
            stb.Append((char)p_Action);

            if ((p_Action == EPinAction.Set) || (p_Action == EPinAction.Check))
            {
                stb.Append(" ");
                stb.Append(string.Format("{0:0000}", p_Pin));
            }

            return new CMessage(stb.ToString(), _ConnectionName);
        }


        /// <summary>
        /// Marshals the instruction to act on PUK.
        /// </summary>
        private CMessage Marshal(EPukAction p_Action, int p_Puk)
        {
            StringBuilder stb = new StringBuilder("puk ");
            stb.Append((char)p_Action);

            if ((p_Action == EPukAction.Set) || (p_Action == EPukAction.Check))
            {
                stb.Append(" ");
                stb.Append(string.Format("{0:00000000}", p_Puk));
            }

            return new CMessage(stb.ToString(), _ConnectionName);
        }
        
        private CMessage Marshal(StringBuilder p_sb, EPositionAxis p_Axis)
        {
            char axis = (char)p_Axis;
            p_sb.Append(axis);

            return new CMessage(p_sb.ToString(), _ConnectionName);
        }
        /// <summary>
        /// Marshals the instruction to set the subsystem.
        /// </summary>
        private CMessage Marshal(StringBuilder p_sb, ESensorSubsystem p_Subsystem)
        {
            string subsystem = ((int)p_Subsystem).ToString();
            p_sb.Append(subsystem);

            return new CMessage(p_sb.ToString(), _ConnectionName);
        }


        /// <summary>
        /// Marshals an instruction with an integer mode.
        /// </summary>
        private CMessage Marshal(StringBuilder p_sb, int p_Mode)
        {
            string coll = p_Mode.ToString();
            p_sb.Append(coll);

            return new CMessage(p_sb.ToString(), _ConnectionName);
        }

        /// <summary>
        /// Marshals the command to set the level mode.
        /// </summary>
        private CMessage Marshal(ELevelMode p_LevelMode)
        {
            string command = "lm ";
            command += (char)p_LevelMode;
            return new CMessage(command, _ConnectionName);
        }

        /// <summary>
        /// Marshals the instruction to measure the raw inclination.
        /// </summary>
        private CMessage Marshal(string p_CommandPrefix, EMeasureRawInclineMode p_Mode)
        {
            string command = p_CommandPrefix + " ";
            command += (char)p_Mode;
            return new CMessage(command, _ConnectionName);
        }
        /// <summary>
        /// Marshals the instruction to capture an image.
        /// </summary>
        private CMessage Marshal(string p_CommandPrefix, EImageResolution p_Resolution)
        {
            string command = p_CommandPrefix + " ";
            command += (char)p_Resolution;
            return new CMessage(command, _ConnectionName);
        }

        /// <summary>
        /// Marshals the command to set the laser mode.
        /// </summary>
        private CMessage Marshal(ELaserMode p_LaserMode)
        {
            string command = "la ";
            command += (char)p_LaserMode;
            return new CMessage(command, _ConnectionName);
        }


        /// <summary>
        /// Marshals the command to set the live image mode.
        /// </summary>
        private CMessage Marshal(EImageMode p_LiveImageMode)
        {
            string command = "im ";
            command += (char)p_LiveImageMode;
            return new CMessage(command, _ConnectionName);
        }
               

        /// <summary>
        /// Marshals the command to set the image zoom.
        /// </summary>
        private CMessage Marshal(EImageZoom p_ImageZoom)
        {
            string command = "iz ";
            command += (char)p_ImageZoom;
            return new CMessage(command, _ConnectionName);
        }
        

        /// <summary>
        /// Marshals the command to set the image brightness.
        /// </summary>
        private CMessage Marshal(EImageBrightness p_ImageBrightness)
        {
            string command = "ib ";
            command += (char)p_ImageBrightness;
            return new CMessage(command, _ConnectionName);
        }

        /// <summary>
        /// Marshals the instruction to set the position direction (plunge or azimuth)
        /// for motorized rotation.
        /// </summary>
        private CMessage Marshal(EPositionAxis p_Axis, EPositionDirection p_Direction)
        {
            string command = "pd ";
            command = command + (char)p_Axis + " " + (char)p_Direction;
            return new CMessage(command, _ConnectionName);
        }

        /// <summary>
        /// Marshals the instruction to set the position velocity (plunge or azimuth)
        /// for motorized rotation.
        /// </summary>
        private CMessage Marshal(EPositionAxis p_Axis, int p_Velocity)
        {
            string command = "pv ";
            command = command + (char)p_Axis + " " + p_Velocity.ToString();
            return new CMessage(command, _ConnectionName);
        }


        /// <summary>
        /// Marshals once angle for the position command.
        /// </summary>
        private CMessage Marshal(string p_CmdPrefix, EPositionAxis p_Axis, double p_Angle, EPositionAngle p_AngleType)
        {
            StringBuilder stb = new StringBuilder(p_CmdPrefix);
            stb.Append(" ");

            _AppendAngleId(p_Axis, p_AngleType, stb);
            stb.Append(":");

            if (double.IsNaN(p_Angle))
            {
                stb.Append("NaN");
                string errorMsg = stb.ToString();
                throw new CExceptionCommandInterface(ID.IdeInvalidParameterValue, errorMsg, errorMsg.Length);
            }
            stb.Append(p_Angle.ToString("e", CultureInfo.InvariantCulture));

            return new CMessage(stb.ToString(), _ConnectionName);
        }

        /// <summary>
        /// Gets the angle id as it is need in the position command.
        /// </summary>
        private void _AppendAngleId(EPositionAxis p_Axis, EPositionAngle p_AngleType, StringBuilder p_StringBuilder)
        {
            switch (p_Axis)
            {
                case EPositionAxis.Horizontal:
                    if (p_AngleType == EPositionAngle.Corrected)
                    {
                        p_StringBuilder.Append(((int)EDataIdentifier.Hz).ToString());
                    }
                    else
                    {
                        p_StringBuilder.Append(((int)EDataIdentifier.NiHz).ToString());
                    }
                    break;

                case EPositionAxis.Vertical:
                    if (p_AngleType == EPositionAngle.Corrected)
                    {
                        p_StringBuilder.Append(((int)EDataIdentifier.V).ToString());
                    }
                    else
                    {
                        p_StringBuilder.Append(((int)EDataIdentifier.NiV).ToString());
                    }
                    break;
            }
        }


        /// <summary>
        /// Marshals two angles for the position command.
        /// </summary>
        private CMessage Marshal(string p_CmdPrefix, double p_HzAngle, double p_VAngle, EPositionAngle p_AngleType)
        {
            StringBuilder stb = new StringBuilder(p_CmdPrefix);
            stb.Append(" ");

            _AppendAngleId(EPositionAxis.Horizontal, p_AngleType, stb);
            stb.Append(":");

            if (double.IsNaN(p_HzAngle))
            {
                stb.Append("NaN");
                string errorMsg = stb.ToString();
                throw new CExceptionCommandInterface(ID.IdeInvalidParameterValue, errorMsg, errorMsg.Length);
            }
            stb.Append(p_HzAngle.ToString("e", CultureInfo.InvariantCulture));
            stb.Append(" ");

            _AppendAngleId(EPositionAxis.Vertical, p_AngleType, stb);
            stb.Append(":");

            if (double.IsNaN(p_VAngle))
            {
                stb.Append("NaN");
                string errorMsg = stb.ToString();
                throw new CExceptionCommandInterface(ID.IdeInvalidParameterValue, errorMsg, errorMsg.Length);
            }
            stb.Append(p_VAngle.ToString("e", CultureInfo.InvariantCulture));

            return new CMessage(stb.ToString(), _ConnectionName);
        }

        /// <summary>
        /// Marshals the instruction to get value command.
        /// </summary>
        private CMessage Marshal(StringBuilder p_Builder, EDataIdentifier p_Id)
        {
            string value = ((int)p_Id).ToString();
            p_Builder.Append(value);

            return new CMessage(p_Builder.ToString(), _ConnectionName);
        }


        /// <summary>
        /// Marshals the instruction to set value command.
        /// </summary>
        private CMessage Marshal<T>(StringBuilder p_Builder, EDataIdentifier p_Id, T p_Data)
        {
            string value = ((int)p_Id).ToString();
            p_Builder.Append(value);
            p_Builder.Append(":");

            if (p_Data is int)
            {
                p_Builder.Append(p_Data.ToString());
            }
            else if (p_Data is double)
            {
                string digitString = p_Data.ToString();
                double digit = Double.Parse(digitString);
                if (double.IsNaN(digit))
                {
                    string errorMsg = p_Builder.ToString();
                    throw new CExceptionCommandInterface(ID.IdeInvalidParameterValue, errorMsg, errorMsg.Length);
                }
                p_Builder.Append(digit.ToString("e", CultureInfo.InvariantCulture));
            }
            else if (p_Data is string)
            {
                string text = p_Data as string;
                p_Builder.Append("#");
                p_Builder.Append(text);
            }
            else
            {
                throw new NotSupportedException("invalid data type for " + Enum.GetName(typeof(EDataIdentifier), p_Id));
            }

            return new CMessage(p_Builder.ToString(), _ConnectionName);
        }
        #endregion

        #region Test Access Methods

        /// <summary>
        /// Test data access method. Simulates the forwarding of a response.
        /// </summary>
        /// <param name="p_Response">Response message.</param>
        public void SetResponse(string p_Response)
        {
            _Forwarder.SendMsg(_ConnectionName, new CMessage(p_Response, _ConnectionName));
            _Receiver.ReceiveMsg();
        }
        #endregion
    }
}
