// Stand-in for the Windows Native Wifi API wrapper (WlanClient): a machine without WLAN, it has no interfaces.
using System;

namespace CyleNor.Core.Platform.Windows
{
    public class WlanClient
    {
        public class WlanInterface
        {
            public delegate void WlanReasonNotificationEventHandler(Wlan.WlanNotificationData p_NotifyData, Wlan.WlanReasonCode p_ReasonCode);

            public event WlanReasonNotificationEventHandler WlanReasonNotification;

            private readonly string _Name;
            private readonly string _Description;

            internal WlanInterface(string p_Name, string p_Description)
            {
                _Name = p_Name;
                _Description = p_Description;
            }

            public string InterfaceName
            {
                get { return _Name; }
            }

            public string InterfaceDescription
            {
                get { return _Description; }
            }

            public Wlan.WlanInterfaceState InterfaceState
            {
                // Fixed here; the wrapper queries the interface's state.
                get { return Wlan.WlanInterfaceState.Disconnected; }
            }

            public Wlan.WlanConnectionAttributes CurrentConnection
            {
                get { return new Wlan.WlanConnectionAttributes(); }
            }

            public Wlan.WlanAvailableNetwork[] GetAvailableNetworkList(Wlan.WlanGetAvailableNetworkFlags p_Flags)
            {
                return new Wlan.WlanAvailableNetwork[0];
            }

            public Wlan.WlanProfileInfo[] GetProfiles()
            {
                return new Wlan.WlanProfileInfo[0];
            }

            public string GetProfileXml(string p_ProfileName)
            {
                return null;
            }

            public Wlan.WlanReasonCode SetProfile(Wlan.WlanProfileFlags p_Flags, string p_ProfileXml, bool p_Overwrite)
            {
                return Wlan.WlanReasonCode.Success;
            }

            public void Disconnect()
            {
            }
        }

        /// <summary>
        /// Always empty, whereas the wrapper lists the machine's WLAN interfaces from the Native
        /// Wifi API, so code here never gets a WlanInterface.
        /// </summary>
        private readonly WlanInterface[] _Interfaces = new WlanInterface[0];

        public WlanInterface[] Interfaces
        {
            get { return _Interfaces; }
        }
    }
}
