// Stand-in for the host program's data model: adapters, networks, profiles and their enums,
// with only the members that the plug-in, the example and the tests use.
using System.Collections.Generic;

namespace ZMUtilities
{
    public enum NetworkType { WLAN }
    public enum NetworkSelectionMode { Automatic }
    public enum SignalStrengthType { None, Low, Average, Good, VeryGood, Excellent }
    public enum WLANNetworkType { WLAN_802_11_a, WLAN_802_11_b, WLAN_802_11_g }
    public enum WLANAuthMode { Open }
    public enum WLANOpMode { Infrastructure, AdHoc }
    public enum WLANDataEncr { NoEncryption, WEP64 }

    /// <summary>The kinds of network that a device or a network supports.</summary>
    public class SupportList<T>
    {
        private readonly HashSet<T> supported = new HashSet<T>();

        public void setSupport(T type, bool isSupported)
        {
            if (isSupported)
                supported.Add(type);
            else
                supported.Remove(type);
        }

        public bool getSupport(T type)
        {
            return supported.Contains(type);
        }
    }

    public class HardwareDevice
    {
        public string Name { get; set; }
        public string DescriptiveName { get; set; }
        public string Firmware { get; set; }
        public string Driver { get; set; }
        public string Manufacturer { get; set; }
        public SupportList<NetworkType> SupportedNetworks { get; } = new SupportList<NetworkType>();
    }

    public class NetworkAdapter : HardwareDevice
    {
        public string ClassGUID { get; set; }
        public string MACAddress { get; set; }
    }

    public class BaseNetwork
    {
        public enum NetworkStateType { Unknown, Available, Connecting, Connected, Disconnected }

        public NetworkStateType State { get; set; }
    }

    public class Network : BaseNetwork
    {
        public NetworkType TypeOfNetwork { get; set; }
        public string VolumeUnit { get; set; }
    }

    public class WLANNetwork : Network
    {
        public string SSID { get; set; }
        public int Channel { get; set; }
        public bool IsSecured { get; set; }
        public string MACAddress { get; set; }
        public SignalStrengthType SignalStrength { get; set; }
        public SupportList<WLANNetworkType> SupportedNetworks { get; } = new SupportList<WLANNetworkType>();
        public WLANAuthMode AuthenticationMode { get; set; }
        public WLANOpMode OperatingMode { get; set; }
        public WLANDataEncr DataEncryption { get; set; }
    }

    public class Profile
    {
        public object Extension { get; set; }
    }

    public class WLANGeneralInformation
    {
        public string SSID { get; set; }
    }

    public class WLANProfile : Profile
    {
        public WLANGeneralInformation GeneralInformation { get; } = new WLANGeneralInformation();
        /// <summary>The WEP key; null or empty for an open network.</summary>
        public string WEPKey { get; set; }
    }

    public class CurrentConnectionInfo
    {
        public string IPAddress { get; set; }
    }
}

namespace ZMProfileExtension
{
    public class ProfileExtension1
    {
        public int Priority { get; set; }
        public bool IsWindowsAuthEnabled { get; set; }
    }
}
