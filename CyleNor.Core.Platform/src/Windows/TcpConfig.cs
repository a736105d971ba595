/*
 * Reads the DHCP flag, IP addresses and subnet masks from a WMI network adapter configuration
 * object when constructed, logs them, and can later restore that state through ResetConfig. Static
 * helpers do the rest of the work. They compare IPv4 addresses by their first three bytes, pick
 * the next host address, and apply static addresses and gateways by invoking WMI methods. They
 * also check the adapter's default gateways and test the dotted IPv4 form. WMI return codes 0 and
 * 1 count as success.
 */
namespace CyleNor.Core.Platform.Windows
{
    using System;
    using System.Collections.Generic;
    using System.Management;
    using System.Net;
    using CyleNor.Core.ExceptionManagement;
    using System.Text.RegularExpressions;
    using System.Threading;
    using log4net;

    using _IpAddress = System.String;
    using _SubnetMask = System.String;

    /// <summary>
    /// Parsing results from Win32_NetworkAdapterConfiguration's ManagementObject
    /// interpreting the following properties:
    /// - DHCPEnabled
    /// - IPAddress
    /// - IPSubnet
    /// </summary>
    class TcpConfig
    {
        /// <summary>
        /// The logger is named after the EPackages.Platform enum member.
        /// </summary>
        protected static readonly ILog Logger = LogManager.GetLogger(Enum.GetName(typeof(EPackages), EPackages.Platform));

        /// <summary>
        /// Used by GetNextIp to rebuild a dotted address from its four bytes.
        /// </summary>
        public const string IpAddressFormat = "{0}.{1}.{2}.{3}";
        /// <summary>
        /// A /24 mask, the same three-byte prefix that SubnetMatch compares.
        /// </summary>
        public const string SubnetMask = "255.255.255.0";

        /// <summary>
        /// A snapshot taken at construction; ResetConfig applies it back to the same adapter.
        /// </summary>
        readonly ManagementObject _NetworkInterface;
        readonly _IpAddress[] _IpAddresses;
        readonly _SubnetMask[] _SubnetMasks;
        readonly bool _DhcpEnabled;

        /// <summary>
        /// Four groups of one to three digits joined by dots, anchored at both ends, for example
        /// 192.168.1.10.
        /// </summary>
        const string _Ip4Pattern = @"^(?:[0-9]{1,3}\.){3}[0-9]{1,3}$";

        public TcpConfig(ManagementObject p_NetworkInterface)
        {
            _NetworkInterface = p_NetworkInterface;

            _DhcpEnabled = (bool)p_NetworkInterface["DHCPEnabled"];
            // These WMI array properties may be null; LogItems and IsInSameSubnet both allow for
            // that.
            _IpAddresses = (string[])p_NetworkInterface["IPAddress"];
            _SubnetMasks = (string[])p_NetworkInterface["IPSubnet"];

            LogSettings();
        }

        private void LogSettings()
        {
            Logger.Info("Current Tcp settings");

            Logger.Info(string.Format("DHCP Enabled: {0}", _DhcpEnabled));
            LogItems("IP-Addresses", _IpAddresses);
            LogItems("Subnet Masks", _SubnetMasks);
        }

        private void LogItems(string p_Title, IEnumerable<string> p_Items)
        {
            Logger.Info(p_Title);

            // A null array logs only its title.
            if (p_Items == null)
            {
                return;
            }

            foreach (string mask in p_Items)
            {
                Logger.Info("  " + mask);
            }
        }

        public bool IsInSubnet(string p_IpAddress, out string p_Address)
        {
            return IsInSameSubnet(p_IpAddress, _IpAddresses, out p_Address);
        }

        internal static bool IsInSameSubnet(string p_IpAddress, string[] p_IpAddresses, out string p_Address)
        {
            if (p_IpAddresses != null && p_IpAddresses.Length > 0)
            {
                foreach (_IpAddress address in p_IpAddresses)
                {
                    if (SubnetMatch(address, p_IpAddress))
                    {
                        p_Address = address;
                        return true;
                    }
                }
            }

            p_Address = string.Empty;
            return false;
        }

        /// <summary>
        /// Restores the captured mode: DHCP if it was on, otherwise the captured static addresses
        /// and masks with no gateway. Null address arrays throw inside SetIp's try and yield false.
        /// </summary>
        public bool ResetConfig()
        {
            if (_DhcpEnabled)
            {
                return SetDhcpEnabled(_NetworkInterface);
            }
            else
            {
                return SetIp(_NetworkInterface, _IpAddresses, _SubnetMasks, null);
            }
        }

        private static bool SetDhcpEnabled(ManagementObject p_WlanAdapter)
        {
            Logger.Warn("Set DHCP mode on adapter " + p_WlanAdapter);

            try
            {
                // EnableDHCP takes no arguments; a result of 0 or 1 is accepted as success.
                uint result = Convert.ToUInt32(p_WlanAdapter.InvokeMethod("EnableDHCP", new object[] { }));
                if (result <= 1)
                {
                    return true;
                }
                Logger.Error("Enabling DHCP failed with code " + result);
            }
            catch (Exception ex)
            {
                Logger.Error("Enabling DHCP failed", ex);
            }

            return false;
        }

        /// <summary>
        /// checks the ip4 addresses to be identical up to the last byte
        /// </summary>
        /// <returns>Returns true when both objects have same ip4 subnet.</returns>
        public static bool SubnetMatch(string p_Address1, string p_Address2)
        {
            // Parse throws on malformed text; it is not caught here and reaches the caller.
            IPAddress ip1 = IPAddress.Parse(p_Address1);
            byte[] byte1 = ip1.GetAddressBytes();
            IPAddress ip2 = IPAddress.Parse(p_Address2);
            byte[] byte2 = ip2.GetAddressBytes();

            // IPv6 addresses give 16 bytes, so any non-IPv4 input returns false rather than
            // comparing prefixes.
            if ((byte1.Length != 4) || (byte2.Length != 4))
            {
                return false;
            }

            for (int ii = 0; ii < 3; ++ii)
            {
                if (byte1[ii] != byte2[ii])
                {
                    return false;
                }
            }

            return true;
        }

        public static bool SetIp(ManagementObject p_NetworkInterface, string[] p_IpAddresses, string[] p_SubnetMasks, string[] p_DefaultGateways)
        {
            try
            {
                // Null or empty arrays fail at this indexing; the catch turns that into false.
                Logger.Warn("Set static ip=" + p_IpAddresses[0] + " subnet=" + p_SubnetMasks[0]);

                // Invoke method EnableStatic
                var setIP = p_NetworkInterface.GetMethodParameters("EnableStatic");
                // The whole arrays are passed, so several addresses can be set in one call.
                setIP["IPAddress"] = p_IpAddresses;
                setIP["SubnetMask"] = p_SubnetMasks;
                var staticResult = p_NetworkInterface.InvokeMethod("EnableStatic", setIP, null);
                if (Convert.ToUInt32(staticResult["ReturnValue"]) > 1)
                {
                    Logger.Error("EnableStatic failed with code " + staticResult["ReturnValue"]);
                    return false;
                }

                // A null or empty gateway list skips SetGateways, which is the path ResetConfig
                // takes.
                if (p_DefaultGateways != null && p_DefaultGateways.Length > 0)
                {
                    Logger.Info("set default gateway=" + p_DefaultGateways[0]);
                    // Invoke method SetGateways
                    var setGateway = p_NetworkInterface.GetMethodParameters("SetGateways");
                    setGateway["DefaultIPGateway"] = p_DefaultGateways;
                    // A single metric of 1 is supplied, however many gateways are given.
                    setGateway["GatewayCostMetric"] = new int[] { 1 };
                    var gatewayResult = p_NetworkInterface.InvokeMethod("SetGateways", setGateway, null);
                    if (Convert.ToUInt32(gatewayResult["ReturnValue"]) > 1)
                    {
                        Logger.Error("SetGateways failed with code " + gatewayResult["ReturnValue"]);
                        return false;
                    }
                }

                // A successful call returns only after a fixed two-second pause.
                Thread.Sleep(2000);
            }
            catch (Exception ex)
            {
                Logger.Error("Setting IP addresses failed", ex);
                return false;
            }

            return true;
        }

        public static string GetNextIp(string p_IpAddress, string p_AddressToBeExcluded)
        {
            string ip;
            // parse IP
            IPAddress address = IPAddress.Parse(p_IpAddress);
            byte[] addressBytes = address.GetAddressBytes();

            do
            {
                // always inc last byte till != excluded ip address 
                if (addressBytes[3] >= 254)
                {
                    throw new ArgumentException(string.Format("Invalid byte {0} in ip address {1}", addressBytes[3], p_IpAddress));
                }

                ++addressBytes[3];
                // The exclusion test is an exact string comparison, so the excluded address must
                // be in plain dotted form with no leading zeros.
                ip = string.Format(IpAddressFormat, addressBytes[0], addressBytes[1], addressBytes[2], addressBytes[3]);
            } while (ip == p_AddressToBeExcluded);

            return ip;
        }

        public static bool CheckDefaultGateway(ManagementObject p_NetworkInterface, string p_GatewayIp)
        {
            Logger.Info("check default gateway to match " + p_GatewayIp + "...");

            // A null array gives false. Otherwise the method returns true only if some entry has
            // dotted IPv4 form and exactly equals p_GatewayIp.
            var defaultGateways = (string[])p_NetworkInterface["DefaultIPGateway"];

            if (defaultGateways != null)
            {
                foreach (var defaultGateway in defaultGateways)
                {
                    if (IsValidIp4(defaultGateway) && defaultGateway == p_GatewayIp)
                    {
                        Logger.Info("...match");
                        return true;
                    }
                }
            }

            Logger.Info("...no match!");
            return false;
        }

        public static bool IsValidIp4(string p_Addr)
        {
            if (string.IsNullOrEmpty(p_Addr))
            {
                return false;
            }

            // A new Regex is built on each call.
            Regex regex = new Regex(_Ip4Pattern);
            return regex.IsMatch(p_Addr, 0);
        }        
    }
}
