/*
 * Declares the enums and structs that carry adapter, access-point, connection and profile data
 * across a native call boundary, plus a global alias that lets every file in the project write
 * NetworkStateType for the nested BaseNetwork enum. The structs use sequential layout, so field
 * order is the native memory order. Their strings are ANSI and marshalled as fixed inline buffers
 * whose lengths come from SebringConstants. Enum members take their numbers from declaration order
 * unless a value is set explicitly.
 */
global using NetworkStateType = ZMUtilities.BaseNetwork.NetworkStateType;

using System.Runtime.InteropServices;

namespace CyreZo
{
    /// <summary>
    /// The values run from 0 to 4 in declaration order, so inserting or reordering members changes
    /// the numbers passed to and read from native code.
    /// </summary>
    public enum eProtoType
    {
        e_Proto_802_11A,
        e_Proto_802_11B,
        e_Proto_802_11G_CCK,
        e_Proto_802_11G_Mixed,
        e_Proto_802_11G_OFDM
    }

    public enum OPER_MODE
    {
        OM_INFRASTRUCTURE,
        OM_ADHOC
    }

    public enum eSigQuality
    {
        /// <summary>
        /// Only the value 1 is named, but the marshaller does not check enum values, so other
        /// numbers can still arrive in dwSignalQuality.
        /// </summary>
        eSigQuality_OutOfRange = 1
    }

    public enum NET_ENCRYPTION_TYPE
    {
        ET_OPEN,
        ET_WEP
    }

    public enum PM_WEP_ALGORITHM
    {
        PM_WEP_NONE,
        PM_WEP_64BIT,
        PM_WEP_128BIT
    }

    public enum ePwrMgmnt
    {
    }

    public enum eTransmitPwr
    {
    }

    /// <summary>
    /// Each ByValTStr field is an inline buffer of SizeConst ANSI characters that includes the
    /// terminating null, so it holds at most SizeConst minus one characters and a longer string is
    /// cut short when marshalled.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct SEBRING_WLAN_ADAPTERINFO
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = SebringConstants.SEBRING_MAX_ADAP_STR_LEN)]
        public string szAdapterName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = SebringConstants.SEBRING_MAX_MAC_STR_LEN)]
        public string szAdapterMacAddress;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = SebringConstants.SEBRING_MAX_STR_LEN)]
        public string szFirmwareVersion;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = SebringConstants.SEBRING_MAX_STR_LEN)]
        public string szDriverVersion;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct SEBRING_WLAN_APINFO
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = SebringConstants.SEBRING_MAX_STR_LEN)]
        public string szAPName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = SebringConstants.SEBRING_MAX_MAC_STR_LEN)]
        public string szAPMACAddress;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = SebringConstants.SEBRING_MAX_STR_LEN)]
        public string szChannel;
        public uint dwSignalStrengthPercent;
        /// <summary>
        /// With no MarshalAs attribute, bool fields in a marshalled struct take four bytes each, as
        /// a Win32 BOOL does, and enum fields take the size of int.
        /// </summary>
        public bool bSecurityON;
        public bool bAssociated;
        public eProtoType ProtocolType;
        public OPER_MODE enOpMode;
    }

    /// <summary>
    /// Holds no strings, so it needs no CharSet.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct SEBRING_WLAN_CONNECTIONINFO
    {
        public uint dwSignalStrengthPercent;
        public eSigQuality dwSignalQuality;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct SEBRING_WLAN_PROFILE_V1
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = SebringConstants.SEBRING_MAX_STR_LEN)]
        public string szProfileName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = SebringConstants.SEBRING_MAX_STR_LEN)]
        public string szSSID;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = SebringConstants.SEBRING_MAX_WEP_STR_LEN)]
        public string szWEPKey;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = SebringConstants.SEBRING_MAX_BIG_STR_LEN)]
        public string sz1xRoamingUsername;
        public bool bAutoDNSEnabled;
        public bool bDHCPEnabled;
        public bool bSSOAvailable;
        public NET_ENCRYPTION_TYPE EncryMethod;
        public PM_WEP_ALGORITHM WepAlgorithm;
        public OPER_MODE enOpMode;
    }
}
