// Stand-in for the host program's services: logging, the MTU registry settings, the Zero Config
// service and what Windows tells the host about the adapter, which here the card stand-in answers.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace BugsHandler
{
    public enum LogInfoLevel { Information, Error }

    /// <summary>Writes each log line to standard error.</summary>
    public class BugsHandler
    {
        public static BugsHandler Instance { get; } = new BugsHandler();

        public void Log(LogInfoLevel level, string message, string source)
        {
            Console.Error.WriteLine(level + " [" + source + "] " + message);
        }

        public void Log(Exception error, string source)
        {
            Console.Error.WriteLine("Exception [" + source + "] " + error);
        }
    }
}

namespace ZMMTU
{
    /// <summary>Keeps each adapter's MTU for the whole process, as the registry would.</summary>
    public class MTUSettings
    {
        private static readonly Dictionary<string, int> mtus = new Dictionary<string, int>();

        public string GetMTU(string adapterName)
        {
            lock (mtus)
                return mtus.TryGetValue(adapterName, out int mtu) ? mtu.ToString() : "0";
        }

        public bool SetMtu(string adapterName, int mtu)
        {
            lock (mtus)
                mtus[adapterName] = mtu;
            return true;
        }
    }
}

namespace ZMNotify
{
    public static class ZeroConfigSettings
    {
        public static void StopService(string serviceName)
        {
            BugsHandler.BugsHandler.Instance.Log(BugsHandler.LogInfoLevel.Information, "Stopping service " + serviceName, "ZeroConfig");
        }
    }
}

namespace Utilities
{
    /// <summary>The card stand-in's answers to what Windows would tell the host.</summary>
    public static class CardQueries
    {
        [DllImport("CTW010P.dll")]
        public static extern bool GetAssociatedBSSID(StringBuilder bssid);
        [DllImport("CTW010P.dll")]
        public static extern bool GetDhcpAddress(StringBuilder address);
        [DllImport("CTW010P.dll")]
        public static extern bool IsInternetReachable();
    }
}

namespace ZMUtilities
{
    public static class DevicesUtil
    {
        public static bool isInternetConnected()
        {
            return Utilities.CardQueries.IsInternetReachable();
        }

        public static void getDHCPData(string adapterName, out bool isEnabled, out string ipSubnet, out string ipAddress)
        {
            StringBuilder address = new StringBuilder(16);
            Utilities.CardQueries.GetDhcpAddress(address);
            isEnabled = true;
            ipSubnet = "";
            ipAddress = address.ToString();
        }

        /// <summary>The associated access point's BSSID as "00:1A:2B:3C:4D:5E", "" when not associated.</summary>
        public static string getAPMacAddress(string adapterClassGuid)
        {
            StringBuilder bssid = new StringBuilder(13);
            Utilities.CardQueries.GetAssociatedBSSID(bssid);
            StringBuilder formatted = new StringBuilder();
            for (int i = 0; i < bssid.Length; i += 2)
                formatted.Append(i == 0 ? "" : ":").Append(bssid.ToString(i, 2).ToUpper());
            return formatted.ToString();
        }
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct MIB_IFROW
    {
        public uint dwInUcastPkts;
        public uint dwOutUcastPkts;
        public uint dwOutNUcastPkts;
        public uint dwOutErrors;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
        public byte[] bDescr;
    }

    public static class Win32Lib
    {
        /// <summary>A 32-bit row count followed by the rows; a null or short buffer gets the size it needs.</summary>
        [DllImport("CTW010P.dll")]
        public static extern uint GetIfTable(IntPtr pIfTable, ref uint pdwSize, bool bOrder);
    }
}
