/*
 * Test harness for the plug-in. The static constructor points the SEBRING_AIR environment variable
 * at a temp file once per process, before any instance exists. Each Host then writes its air lines
 * to that file, hands the plug-in its adapter, and records every event as a short "Name detail"
 * string in a concurrent queue, because the monitor thread raises events off the test thread.
 * Tests rewrite the air with Air and poll for events with WaitFor.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using CyreZo;
using Xunit;
using ZMUtilities;

// The tests share one card stand-in, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SebringTests
{
    /// <summary>Plays the host: hands the plug-in its adapter, records every event, closes it at the end.</summary>
    public sealed class Host : IDisposable
    {
        /// <summary>
        /// Equals the name on AdapterLine and the Adapter's DescriptiveName; opening uses only the
        /// adapter whose air line carries this name.
        /// </summary>
        public const string AdapterName = "Intel(R) PRO/Wireless 2100 Network Connection";
        /// <summary>
        /// Fields after the tag: the name, twelve MAC hex digits, the firmware and the driver.
        /// </summary>
        public const string AdapterLine = "adapter|" + AdapterName + "|0013CE0A1B2C|1.2.3.4|5.6.7.8";
        /// <summary>
        /// Fields after the tag: SSID, BSSID hex digits, channel, signal level, protocol letter,
        /// infra or adhoc, WEP key, IP address and the hidden flag.
        /// </summary>
        public const string HomeNet = "ap|HomeNet|001A2B3C4D5E|6|-48|g|infra||192.0.2.23|";
        public const string Office = "ap|Office|00AA11BB22CC|11|-77|b|adhoc|0123456789||";

        /// <summary>
        /// The GUID in the file name keeps separate test runs apart, while every Host in one
        /// process shares this single file.
        /// </summary>
        private static readonly string airPath = Path.Combine(Path.GetTempPath(), "sebring-air-" + Guid.NewGuid() + ".txt");
        public readonly NetworkAdapter Adapter = new NetworkAdapter { DescriptiveName = AdapterName, Name = "{7D1B4C5E-0000-4000-8000-000000000001}" };
        public readonly SebringPlugin Plugin = new SebringPlugin();
        public readonly ConcurrentQueue<string> Events = new ConcurrentQueue<string>();

        /// <summary>
        /// Runs before the first Host is built, so the variable is set before any plug-in call
        /// reads the air.
        /// </summary>
        static Host()
        {
            Environment.SetEnvironmentVariable("SEBRING_AIR", airPath);
        }

        public Host(params string[] air)
        {
            // The air is written before the device is handed over, so the first OpenDevice already
            // sees it.
            Air(air);
            Plugin.Device = Adapter;
            Plugin.DeviceInitialized += (type, code, message) => Events.Enqueue("DeviceInitialized " + code);
            Plugin.ConnectionStateChanged += (type, code, message) => Events.Enqueue("ConnectionStateChanged " + code);
            Plugin.NetworkSelected += (type, code, message) => Events.Enqueue("NetworkSelected");
            Plugin.NetworkStateChanged += (type, code, message, state) => Events.Enqueue("NetworkStateChanged " + code + " " + state);
            Plugin.NetworksAutoScanned += (type, networks, code, message) => Events.Enqueue("NetworksAutoScanned " + (networks == null ? "null" : networks.Length.ToString()));
            Plugin.SignalStrengthChanged += (type, strength) => Events.Enqueue("SignalStrengthChanged " + strength);
            Plugin.TrafficOccurred += (type, sent, received) => Events.Enqueue("TrafficOccurred " + sent + " " + received);
            Plugin.RadioStatusChanged += (type, enabled) => Events.Enqueue("RadioStatusChanged " + enabled);
        }

        /// <summary>Writes the air file that the card stand-in reads on every call.</summary>
        public static void Air(params string[] lines)
        {
            File.WriteAllLines(airPath, lines);
        }

        public static WLANProfile Profile(string ssid, string wepKey = null)
        {
            WLANProfile profile = new WLANProfile { WEPKey = wepKey };
            profile.GeneralInformation.SSID = ssid;
            return profile;
        }

        /// <summary>Waits for the event, as the monitor thread raises it some seconds later.</summary>
        public bool WaitFor(string expected, int seconds = 20)
        {
            // Polls every 100 ms, at most seconds times ten times. Contains enumerates a snapshot
            // of the queue, so enqueues from the monitor thread do not disturb it. The final check
            // catches an event that arrived during the last sleep.
            for (int i = 0; i < seconds * 10 && !Events.Contains(expected); i++)
                Thread.Sleep(100);
            return Events.Contains(expected);
        }

        public void Dispose()
        {
            // In the close test this runs after a second OpenDevice and closes that second session
            // as well.
            Plugin.CloseDevice();
        }
    }
}
