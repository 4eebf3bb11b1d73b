/*
 * Declares the entry points into one native wireless library for device enumeration, creating,
 * selecting, reading and deleting profiles, access point scans, connection and radio state, power
 * settings and TCP/IP toggling. Every entry except Terminate returns bool. SetLastError lets a
 * caller read the native error with Marshal.GetLastWin32Error after a false result. List results
 * come back as an unmanaged pointer plus a count, and the caller must marshal that memory itself.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace CyreZo
{
    public class SEBRING_API
    {
        /// <summary>
        /// Attribute arguments must be compile-time constants, so every DllImport here names the
        /// library through this const, and changing it retargets all of them at once.
        /// </summary>
        public const string STR_WLAN_DLL_NAME = "CTW010P.dll";

        /// <summary>
        /// The count is passed by reference, so the native side can both read it and update it.
        /// </summary>
        [DllImport(STR_WLAN_DLL_NAME, SetLastError = true)]
        public static extern bool EnumerateDevices(out IntPtr devList, ref uint devCount);
        [DllImport(STR_WLAN_DLL_NAME, SetLastError = true)]
        public static extern bool SetProfile(string profileName);
        [DllImport(STR_WLAN_DLL_NAME, SetLastError = true)]
        public static extern bool Disassociate(string profileName);
        [DllImport(STR_WLAN_DLL_NAME, SetLastError = true)]
        public static extern bool GetAPInfo(ref SEBRING_WLAN_APINFO apList);
        [DllImport(STR_WLAN_DLL_NAME, SetLastError = true)]
        public static extern bool GetConnectionInfo(ref SEBRING_WLAN_CONNECTIONINFO conInfo);
        [DllImport(STR_WLAN_DLL_NAME, SetLastError = true)]
        public static extern bool GetRadioState(ref byte radioOn);
        [DllImport(STR_WLAN_DLL_NAME, SetLastError = true)]
        public static extern bool GetProfileList(out IntPtr profileList, ref uint profileCount);
        /// <summary>
        /// The native code writes into the builder's buffer, so its capacity must be set large
        /// enough before the call.
        /// </summary>
        [DllImport(STR_WLAN_DLL_NAME, SetLastError = true)]
        public static extern bool GetProfileName(StringBuilder curProfileName);
        [DllImport(STR_WLAN_DLL_NAME, SetLastError = true)]
        public static extern bool GetProfile(ref SEBRING_WLAN_PROFILE_V1 currentProfile);
        [DllImport(STR_WLAN_DLL_NAME, SetLastError = true)]
        public static extern bool ScanAPList(out IntPtr apList, ref uint apCount);
        /// <summary>
        /// The profile is passed by value, so the native side works on a copy and its changes are
        /// not seen by the caller.
        /// </summary>
        [DllImport(STR_WLAN_DLL_NAME, SetLastError = true)]
        public static extern bool CreateNewProfile(SEBRING_WLAN_PROFILE_V1 profile);
        [DllImport(STR_WLAN_DLL_NAME, SetLastError = true)]
        public static extern bool DeleteProfile(string profileName);
        /// <summary>
        /// The enum is marshalled by reference as its underlying integer, so the native side can
        /// read and write the setting.
        /// </summary>
        [DllImport(STR_WLAN_DLL_NAME, SetLastError = true)]
        public static extern bool Pwrmode(ref ePwrMgmnt pwrManagement);
        [DllImport(STR_WLAN_DLL_NAME, SetLastError = true)]
        public static extern bool Pwrlevel(ref eTransmitPwr pwrLevel);
        [DllImport(STR_WLAN_DLL_NAME, SetLastError = true)]
        public static extern bool LoadSebringAPI();
        [DllImport(STR_WLAN_DLL_NAME, SetLastError = true)]
        public static extern void Terminate();
        [DllImport(STR_WLAN_DLL_NAME, SetLastError = true)]
        public static extern bool SetRadioState(byte radioOn);
        [DllImport(STR_WLAN_DLL_NAME, SetLastError = true)]
        public static extern bool EnableTcpip();
        [DllImport(STR_WLAN_DLL_NAME, SetLastError = true)]
        public static extern bool DisableTcpip();
    }
}
