/*
 * Connects the GSI serial command interface to the main controller. The constructor reads the port
 * name, baud rate and parity from the system settings, creates and initialises the interface, and
 * attaches OnStartGsiApplication as its PowerOn handler. ExitInstance undoes this: it detaches the
 * handler, shuts the interface down and drops it. On a power-on command, the handler starts the
 * GSI application when GSI is not already current, a connected sensor exists and GSI is licensed,
 * and then sends a response back to the sender.
 */
using System;
using System.IO.Ports;

using CyleNor.Application.Common;
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.Configuration;
using CyleNor.Core.LicenseManager;
using CyleNor.Core.Messaging;
using CyleNor.Gsi.CommandInterface;
using CyleNor.Sensor.HardwareInterface;

namespace CyleNor.Application.MainController
{
    class CGsiActivatorController
    {
        private CMainController _Parent;
        private CGsiCommandInterface _GsiInterface;

        /// <summary>
        /// Becomes null after ExitInstance.
        /// </summary>
        public CGsiCommandInterface GsiInterface { get { return _GsiInterface; } }


        public
        CGsiActivatorController(
            CMainController p_Parent)
        {
            _Parent = p_Parent;

            // create communication interface
            String portName   = CConfiguration.Instance.SystemSettings.GsiPortName;
            Int32 baudRate    = CConfiguration.Instance.SystemSettings.GsiBaudRate;
            Parity parity     = CConfiguration.Instance.SystemSettings.GsiParity;
            _GsiInterface     = new CGsiCommandInterface(portName, baudRate, parity);

            _GsiInterface.InitInstance();

            _GsiInterface.PowerOn = OnStartGsiApplication;
        }

        internal
        void
        ExitInstance()
        {
            // The handler is detached before shutdown, so commands arriving later no longer reach
            // OnStartGsiApplication.
            _GsiInterface.PowerOn = null;
            _GsiInterface.ExitInstance();
            _GsiInterface = null;
        }


        private void
        OnStartGsiApplication(
            CGsiCommandInterface p_Sender,
            CGsiCommand p_Command)
        {
            // Only PowerOn and PowerOnSilent are answered; any other command kind is only logged
            // as a warning and gets no response.
            if (p_Command.Kind == EGsiCommand.PowerOn ||
                p_Command.Kind == EGsiCommand.PowerOnSilent)
            {
                // The default Ok response is kept when GSI is already current, no sensor exists or
                // the sensor is disconnected, so these cases report Ok without starting anything.
                CGsiResponse response = new CGsiResponse(EGsiReturnCode.Ok, ECodeType.Ok, p_Command);

                if (!_Parent.IsCurrentApplication("GSI") &&
                    (_Parent.Sensor != null) &&
                     _Parent.Sensor.SensorData.State != ESensorState.Disconnected)
                {
                    // Any license type other than eNotLicensed allows the start.
                    if (CLicenseManager.Instance.IsLicensedApplication("GSI") != ELicenseType.eNotLicensed)
                    {
                        // Passes true for PowerOn and false for PowerOnSilent.
                        _Parent.StartGsiApplication(p_Command.Kind == EGsiCommand.PowerOn);
                        response = new CGsiResponse(p_Command);
                    }
                    else
                    {
                        // When unlicensed, the demo-mode-end advice is queued on the parent's work
                        // item queue and the command is answered with a general error.
                        CPopupHelper.ShowAdviceAsync(_Parent.WorkItemQueue, this, CPopupId.Advice_DemoModeEnd);
                        response = new CGsiResponse(EGsiReturnCode.GeneralError, ECodeType.Error, p_Command);
                    }
                }
                _Parent.Logger.Info(String.Format("send response {0} for command {1}", response.ToString(), p_Command.ToString()));
                // The response goes back through the interface that raised the command.
                p_Sender.SendResponse(response).Synchronize();
            }
            else
            {
                _Parent.Logger.Warn(String.Format("bad command received: {0}", p_Command.ToString()));
            }
        }

    }
}
