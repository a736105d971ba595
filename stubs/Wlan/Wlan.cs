// Stand-in for the Windows Native Wifi API wrapper (Wlan): the types and calls CPlatformWindowsNet uses, no native API behind them.
using System;
using System.ComponentModel;
using System.Text;

namespace CyleNor.Core.Platform.Windows
{
    public static class Wlan
    {
        public enum WlanInterfaceState
        {
            NotReady = 0,
            Connected = 1,
            AdHocNetworkFormed = 2,
            Disconnecting = 3,
            Disconnected = 4,
            Associating = 5,
            Discovering = 6,
            Authenticating = 7
        }

        [Flags]
        public enum WlanGetAvailableNetworkFlags
        {
            IncludeAllAdhocProfiles = 0x00000001,
            IncludeAllManualHiddenProfiles = 0x00000002
        }

        [Flags]
        public enum WlanProfileFlags
        {
            AllUser = 0,
            GroupPolicy = 1,
            User = 2
        }

        public enum Dot11BssType
        {
            Infrastructure = 1,
            Independent = 2,
            Any = 3
        }

        public enum WlanReasonCode
        {
            Success = 0,
            UNKNOWN = 0x10001
        }

        public struct Dot11Ssid
        {
            public uint SSIDLength;
            public byte[] SSID;
        }

        public struct WlanAvailableNetwork
        {
            public string profileName;
            public Dot11Ssid dot11Ssid;
            public Dot11BssType dot11BssType;
            public bool networkConnectable;
            public WlanReasonCode wlanNotConnectableReason;
        }

        public struct WlanAssociationAttributes
        {
            public Dot11Ssid dot11Ssid;
            public Dot11BssType dot11BssType;
        }

        public struct WlanConnectionAttributes
        {
            public WlanInterfaceState isState;
            public string profileName;
            public WlanAssociationAttributes wlanAssociationAttributes;
        }

        public struct WlanNotificationData
        {
            public Guid interfaceGuid;
            public int notificationCode;
        }

        public struct WlanProfileInfo
        {
            public string profileName;
            public WlanProfileFlags profileFlags;
        }

        /// <summary>Writes the name of the reason code into the buffer; returns 0 (ERROR_SUCCESS).</summary>
        public static int WlanReasonCodeToString(WlanReasonCode p_ReasonCode, int p_BufferSize, StringBuilder p_StringBuffer, IntPtr p_Reserved)
        {
            // p_BufferSize is ignored and the enum name is appended, whereas the Windows function
            // writes a readable description within the buffer size; a code without a member here,
            // such as 5, comes out as "5".
            p_StringBuffer.Append(p_ReasonCode.ToString());
            return 0;
        }

        /// <summary>Throws a Win32Exception when the win32 error code is not 0.</summary>
        public static void ThrowIfError(int p_Win32ErrorCode)
        {
            if (p_Win32ErrorCode != 0)
            {
                throw new Win32Exception(p_Win32ErrorCode);
            }
        }
    }
}
