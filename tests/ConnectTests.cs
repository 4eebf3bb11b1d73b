/*
 * Drives the plug-in through Host against simulated air. Each test opens the device, connects with
 * profiles built by Host.Profile, then rewrites the air file with Host.Air to change what the card
 * reports, and checks the events and state that follow. Events raised during a call are checked
 * with Assert.Contains right after it, while those the monitor thread raises later are awaited
 * with WaitFor. Every test opens the device before it connects, and disposing the host closes the
 * device.
 */
using System.Threading;
using Xunit;
using ZMUtilities;

namespace SebringTests
{
    public class ConnectTests
    {
        [Fact]
        public void ConnectsFromTheProfileListThenDisconnects()
        {
            // The air holds the adapter, two access points and a traffic line, from which the test
            // expects a traffic event with sent 103 and received 40.
            using (Host host = new Host(Host.AdapterLine, Host.HomeNet, Host.Office, "traffic|100|5|2|40"))
            {
                host.Plugin.OpenDevice();
                WLANProfile home = Host.Profile("HomeNet");
                // Office is listed first but carries a key that differs from the one on Office's
                // air line, and the test expects the later HomeNet profile back as the very same
                // object.
                Assert.True(host.Plugin.Connect(new Profile[] { Host.Profile("Office", "9999999999"), home }, out Profile connected));
                Assert.Same(home, connected);
                Assert.Contains("NetworkSelected", host.Events);
                WLANNetwork selected = (WLANNetwork)host.Plugin.Selected;
                Assert.Equal("HomeNet", selected.SSID);
                // The twelve hex digits from the air line come back upper-case, in pairs joined by
                // colons.
                Assert.Equal("00:1A:2B:3C:4D:5E", selected.MACAddress);

                // The monitor thread raises this some time after Connect returns; after it the
                // state is Connected and the IP address equals the ninth field of the HomeNet
                // line.
                Assert.True(host.WaitFor("ConnectionStateChanged 10202"));
                Assert.Equal(BaseNetwork.NetworkStateType.Connected, host.Plugin.ActiveState);
                Assert.Equal("192.0.2.23", host.Plugin.ConnectInfo.IPAddress);
                Assert.True(host.WaitFor("TrafficOccurred 103 40"));
                Assert.True(host.WaitFor("SignalStrengthChanged Excellent"));
                // Only the signal field changes, from -48 to -77, and the expected strength falls
                // from Excellent to Average.
                Host.Air(Host.AdapterLine, Host.HomeNet.Replace("-48", "-77"), Host.Office, "traffic|100|5|2|40");
                Assert.True(host.WaitFor("SignalStrengthChanged Average"));

                // The disconnect events are checked without waiting, so they must be raised before
                // Disconnect returns; Disconnect is also expected to clear Selected and the IP
                // address.
                Assert.True(host.Plugin.Disconnect());
                Assert.Contains("ConnectionStateChanged 10204", host.Events);
                Assert.Contains("NetworkStateChanged 10603 Disconnected", host.Events);
                Assert.Equal(BaseNetwork.NetworkStateType.Disconnected, host.Plugin.ActiveState);
                Assert.Null(host.Plugin.Selected);
                Assert.Equal("", host.Plugin.ConnectInfo.IPAddress);
            }
        }

        [Fact]
        public void AProfileThatIsNotInTheAirDoesNotConnect()
        {
            using (Host host = new Host(Host.AdapterLine, Host.HomeNet))
            {
                host.Plugin.OpenDevice();
                // No air line has this SSID, so Connect is expected to return false with a null
                // profile and leave nothing selected.
                Assert.False(host.Plugin.Connect(new Profile[] { Host.Profile("Elsewhere") }, out Profile connected));
                Assert.Null(connected);
                Assert.Null(host.Plugin.Selected);
            }
        }

        [Fact]
        public void WithoutAnAddressTheStateStaysConnectingUntilHibernation()
        {
            // This access point's IP field is empty.
            using (Host host = new Host(Host.AdapterLine, "ap|NoDhcp|00AA11BB22DD|3|-50|g|infra|||"))
            {
                host.Plugin.OpenDevice();
                Assert.True(host.Plugin.Connect(new Profile[] { Host.Profile("NoDhcp") }, out _));
                Assert.Contains("ConnectionStateChanged 10209", host.Events);
                // The network turns Available, yet code 10202 never arrives and the state stays
                // Connecting.
                Assert.True(host.WaitFor("NetworkStateChanged 10602 Available"));
                Assert.DoesNotContain("ConnectionStateChanged 10202", host.Events);
                Assert.Equal(BaseNetwork.NetworkStateType.Connecting, host.Plugin.ActiveState);

                // Called here without IsCallFromHibernate being set, it still ends the connecting
                // state and clears the selection.
                Assert.True(host.Plugin.SetHibernateStandByVariables());
                Assert.Equal(BaseNetwork.NetworkStateType.Disconnected, host.Plugin.ActiveState);
                Assert.Null(host.Plugin.Selected);
            }
        }

        [Fact]
        public void DisconnectsByItselfWhenTheSignalDropsOrTheAccessPointLeaves()
        {
            // The last field marks the access point as hidden; a scan reports it with an empty
            // SSID, yet the Hidden profile still connects to it further down.
            const string hidden = "ap|Hidden|0002030405A6|1|-60|g|infra||192.0.2.40|hidden";
            using (Host host = new Host(Host.AdapterLine, Host.HomeNet, hidden))
            {
                host.Plugin.OpenDevice();
                Assert.True(host.Plugin.Connect(new Profile[] { Host.Profile("HomeNet") }, out _));
                Assert.True(host.WaitFor("NetworkStateChanged 10602 Available"));

                // While hibernation is in progress a drop does not disconnect, and the monitor goes on.
                host.Plugin.IsCallFromHibernate = true;
                // The signal drops to -95 while IsCallFromHibernate is set. The loop below polls
                // every 100 ms, at most 200 times or about 20 seconds, until the monitor clears
                // the flag.
                Host.Air(Host.AdapterLine, Host.HomeNet.Replace("-48", "-95"), hidden);
                for (int i = 0; i < 200 && host.Plugin.IsCallFromHibernate; i++)
                    Thread.Sleep(100);
                Assert.False(host.Plugin.IsCallFromHibernate);
                // Draining the queue leaves only events raised after this point for the checks
                // below.
                while (host.Events.TryDequeue(out _)) { }
                // With the signal restored, the network is Available again and no disconnect was
                // recorded for the earlier drop.
                Host.Air(Host.AdapterLine, Host.HomeNet, hidden);
                Assert.True(host.WaitFor("NetworkStateChanged 10602 Available"));
                Assert.DoesNotContain("ConnectionStateChanged 10204", host.Events);

                // The same drop with the flag clear now disconnects and clears the selection.
                Host.Air(Host.AdapterLine, Host.HomeNet.Replace("-48", "-95"), hidden);
                Assert.True(host.WaitFor("ConnectionStateChanged 10204"));
                Assert.Contains("NetworkStateChanged 10603 Disconnected", host.Events);
                Assert.Null(host.Plugin.Selected);

                while (host.Events.TryDequeue(out _)) { }
                Assert.True(host.Plugin.Connect(new Profile[] { Host.Profile("Hidden") }, out _));
                Assert.Equal("Hidden", ((WLANNetwork)host.Plugin.Selected).SSID);
                // Leaving the hidden line out of the air makes its access point disappear, which
                // also disconnects.
                Host.Air(Host.AdapterLine, Host.HomeNet);
                Assert.True(host.WaitFor("ConnectionStateChanged 10204"));
                Assert.Null(host.Plugin.Selected);
            }
        }
    }
}
