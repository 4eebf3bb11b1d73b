/*
 * Checks opening, scanning, the radio and closing against air lines written by Host. Opening is
 * expected to pick the adapter whose name matches Host.AdapterName, fill in its details and store
 * an MTU of 1496 for it, and closing is expected to store 1500 again. A private monitor thread,
 * read through reflection, is expected to stay unstarted when no matching adapter is in the air,
 * and otherwise to notice air changes such as a radio line.
 */
using System.Linq;
using System.Reflection;
using System.Threading;
using CyreZo;
using Xunit;
using ZMMTU;
using ZMUtilities;

namespace SebringTests
{
    public class DeviceTests
    {
        [Fact]
        public void OpenFindsThe2100AdapterAndLowersTheMtu()
        {
            // The first adapter line has a different name and is passed over, so the details
            // checked below come from the second line.
            using (Host host = new Host("adapter|Other Adapter|001122334455|9|9", Host.AdapterLine))
            {
                Assert.True(host.Plugin.OpenDevice());
                Assert.Contains("DeviceInitialized 10004", host.Events);
                Assert.Equal("00:13:CE:0A:1B:2C", host.Adapter.MACAddress);
                Assert.Equal("1.2.3.4", host.Adapter.Firmware);
                Assert.Equal("5.6.7.8", host.Adapter.Driver);
                Assert.Equal("Intel", host.Adapter.Manufacturer);
                // MTUSettings keeps its values in a static dictionary, so a new instance reads
                // what opening stored under the adapter's name.
                Assert.Equal("1496", new MTUSettings().GetMTU(Host.AdapterName));
            }
        }

        [Fact]
        public void OpenWithoutA2100AdapterStartsNoMonitorThread()
        {
            using (Host host = new Host("adapter|Other Adapter|001122334455|9|9"))
            {
                Assert.True(host.Plugin.OpenDevice());
                // Reflection reads the private thrdSebring field, and renaming that field would
                // make GetField return null and this line throw NullReferenceException. Masking
                // with Unstarted tests that one flag and ignores the other ThreadState bits.
                Thread monitor = (Thread)typeof(SebringPlugin).GetField("thrdSebring", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(host.Plugin);
                Assert.Equal(ThreadState.Unstarted, monitor.ThreadState & ThreadState.Unstarted);
                // With no matching adapter, the adapter's fields stay unset.
                Assert.Null(host.Adapter.MACAddress);
            }
        }

        [Fact]
        public void ScanReportsEveryAccessPoint()
        {
            // The third access point is hidden, on channel 36, with protocol a.
            using (Host host = new Host(Host.AdapterLine, Host.HomeNet, Host.Office, "ap|Hidden|0002030405A6|36|-60|a|infra||192.0.2.40|hidden"))
            {
                host.Plugin.OpenDevice();
                WLANNetwork[] networks = host.Plugin.ScanForNetworks().Cast<WLANNetwork>().ToArray();

                // The results keep the order of the air lines, and the hidden access point reports
                // an empty SSID.
                Assert.Equal(new[] { "HomeNet", "Office", "" }, networks.Select(n => n.SSID));
                Assert.Equal(new[] { "00:1A:2B:3C:4D:5E", "00:AA:11:BB:22:CC", "00:02:03:04:05:A6" }, networks.Select(n => n.MACAddress));
                Assert.Equal(new[] { 6, 11, 36 }, networks.Select(n => n.Channel));
                // The signal levels -48, -77 and -60 are expected to map to Excellent, Average and
                // Good.
                Assert.Equal(new[] { SignalStrengthType.Excellent, SignalStrengthType.Average, SignalStrengthType.Good }, networks.Select(n => n.SignalStrength).ToArray());
                // A key in the eighth field gives WEP64, and an empty field gives NoEncryption.
                Assert.Equal(new[] { WLANDataEncr.NoEncryption, WLANDataEncr.WEP64, WLANDataEncr.NoEncryption }, networks.Select(n => n.DataEncryption).ToArray());
                Assert.Equal(new[] { WLANOpMode.Infrastructure, WLANOpMode.AdHoc, WLANOpMode.Infrastructure }, networks.Select(n => n.OperatingMode).ToArray());
                Assert.True(networks[0].SupportedNetworks.getSupport(WLANNetworkType.WLAN_802_11_g));
                Assert.True(networks[1].SupportedNetworks.getSupport(WLANNetworkType.WLAN_802_11_b));
                Assert.True(networks[2].SupportedNetworks.getSupport(WLANNetworkType.WLAN_802_11_a));
            }
        }

        [Fact]
        public void RadioSwitchesOffAndOnAndTheMonitorSeesTheHardwareSwitch()
        {
            using (Host host = new Host(Host.AdapterLine, Host.HomeNet))
            {
                host.Plugin.OpenDevice();
                host.Plugin.Enabled = false;
                Assert.False(host.Plugin.Enabled);
                // With the radio off, the scan returns an empty collection rather than null, since
                // Assert.Empty needs a collection.
                Assert.Empty(host.Plugin.ScanForNetworks());
                host.Plugin.Enabled = true;
                Assert.True(host.Plugin.Enabled);
                Assert.Single(host.Plugin.ScanForNetworks());

                // The radio|off line plays the hardware switch: the monitor reports it, and
                // Enabled reads false without any setter call.
                Host.Air(Host.AdapterLine, Host.HomeNet, "radio|off");
                Assert.True(host.WaitFor("RadioStatusChanged False"));
                Assert.False(host.Plugin.Enabled);
            }
        }

        [Fact]
        public void CloseRestoresTheMtuAndClearsTheNetworks()
        {
            // No using block here, because the test disposes the host by hand after reopening the
            // device.
            Host host = new Host(Host.AdapterLine);
            host.Plugin.OpenDevice();
            Assert.True(host.Plugin.CloseDevice());
            Assert.Equal("1500", new MTUSettings().GetMTU(Host.AdapterName));
            // Closing raises NetworksAutoScanned with a null list; the test allows five seconds
            // for it.
            Assert.True(host.WaitFor("NetworksAutoScanned null", 5));

            // Opened again, the device starts a new monitor thread.
            Assert.True(host.Plugin.OpenDevice());
            Assert.DoesNotContain("DeviceInitialized 10002", host.Events);
            // Only a monitor thread started by the second open can report this change.
            Host.Air(Host.AdapterLine, "radio|off");
            Assert.True(host.WaitFor("RadioStatusChanged False"));
            host.Dispose();
        }
    }
}
