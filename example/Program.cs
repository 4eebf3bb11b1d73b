// The host's part and no more: creates the adapter and the plug-in, hands the adapter in,
// prints every event that the plug-in raises and runs one command a line from standard input.
using System;
using System.Linq;
using System.Threading;
using CyreZo;
using ZMProfileExtension;
using ZMUtilities;

namespace SebringExample
{
    /// <summary>
    /// Holds no state of its own; Main builds the adapter and plug-in as locals and hands both to
    /// Run for every command, so each command acts on the same plug-in.
    /// </summary>
    internal static class Program
    {
        private static void Main()
        {
            // ToString("B") writes the new GUID inside braces and ToUpper makes its hex digits
            // upper-case, so Name differs on each run while DescriptiveName stays fixed.
            NetworkAdapter adapter = new NetworkAdapter
            {
                DescriptiveName = "Intel(R) PRO/Wireless 2100 Network Connection",
                Name = Guid.NewGuid().ToString("B").ToUpper(),
                ClassGUID = "{4D36E972-E325-11CE-BFC1-08002BE10318}"
            };
            // Device is set before any command runs; the tests expect OpenDevice to fill in this
            // same adapter's MAC, firmware, driver and manufacturer.
            SebringPlugin plugin = new SebringPlugin { Device = adapter };

            // Every handler is attached before the first command is read, so events raised during
            // the first open are printed too; each handler ignores the NetworkType argument.
            plugin.DeviceInitialized += (type, code, message) => Print("DeviceInitialized", code, message);
            plugin.ConnectionStateChanged += (type, code, message) => Print("ConnectionStateChanged", code, message);
            plugin.NetworkSelected += (type, code, message) => Print("NetworkSelected", code, message);
            plugin.NetworkStateChanged += (type, code, message, state) => Print("NetworkStateChanged", code, message + " " + state);
            // The networks argument can be null, and the tests expect a null list after
            // CloseDevice, so this prints "(no list)" instead of a count.
            plugin.NetworksAutoScanned += (type, networks, code, message) =>
                Print("NetworksAutoScanned", code, message + (networks == null ? " (no list)" : " (" + networks.Length + " networks)"));
            // These three events carry no code or message, so they bypass Print.
            plugin.SignalStrengthChanged += (type, strength) => Console.WriteLine("event SignalStrengthChanged " + strength);
            plugin.TrafficOccurred += (type, sent, received) => Console.WriteLine("event TrafficOccurred sent " + sent + " received " + received);
            plugin.RadioStatusChanged += (type, enabled) => Console.WriteLine("event RadioStatusChanged " + (enabled ? "on" : "off"));

            string line;
            // ReadLine returns null at the end of input, which ends the loop just as quit does.
            while ((line = Console.ReadLine()) != null)
            {
                // Only spaces separate words, and RemoveEmptyEntries drops the gaps left by
                // repeated spaces; a line of nothing but spaces gives no words and is skipped.
                string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0)
                    continue;
                // quit is tested before the echo, so it is never echoed.
                if (words[0] == "quit")
                    break;
                Console.WriteLine("> " + line.Trim());
                Run(plugin, adapter, words);
            }
        }

        private static void Print(string name, int code, string message)
        {
            Console.WriteLine("event " + name + " " + code + " " + message);
        }

        /// <summary>
        /// Dispatches on the first word; only connect, radio and wait look at later words, and the
        /// other commands ignore them.
        /// </summary>
        private static void Run(SebringPlugin plugin, NetworkAdapter adapter, string[] words)
        {
            switch (words[0])
            {
                case "open":
                    // Concatenation is evaluated left to right, so OpenDevice runs before the
                    // adapter's fields are read and the line shows what opening filled in.
                    Console.WriteLine("open: " + plugin.OpenDevice() + ", MAC " + adapter.MACAddress + ", firmware " + adapter.Firmware
                        + ", driver " + adapter.Driver + ", manufacturer " + adapter.Manufacturer);
                    break;
                case "close":
                    Console.WriteLine("close: " + plugin.CloseDevice());
                    break;
                case "scan":
                    // A null scan result becomes an empty array, and the foreach casts each
                    // Network to WLANNetwork, so an element of another type would throw
                    // InvalidCastException. The last column is the first of a, b and g, in enum
                    // order, that the network supports, and a when it supports none, since
                    // FirstOrDefault then returns the enum's default.
                    foreach (WLANNetwork network in plugin.ScanForNetworks() ?? new Network[0])
                        Console.WriteLine("network '" + network.SSID + "' " + network.MACAddress + " channel " + network.Channel + " "
                            + network.SignalStrength + " " + network.DataEncryption + " " + network.OperatingMode + " "
                            + Enum.GetValues(typeof(WLANNetworkType)).Cast<WLANNetworkType>().FirstOrDefault(network.SupportedNetworks.getSupport));
                    break;
                case "connect":
                    // Each word after connect becomes one profile, in order, with Priority 1, 2
                    // and so on from its position: "connect HomeNet Office:0123456789" gives
                    // HomeNet at priority 1 with no key and Office at priority 2 with key
                    // 0123456789. connect alone passes an empty array.
                    Profile[] profiles = words.Skip(1).Select((word, i) =>
                    {
                        WLANProfile profile = new WLANProfile { Extension = new ProfileExtension1 { Priority = i + 1 } };
                        // Splitting into at most two parts cuts only at the first colon, so a key
                        // may itself contain colons.
                        string[] parts = word.Split(new[] { ':' }, 2);
                        profile.GeneralInformation.SSID = parts[0];
                        profile.WEPKey = parts.Length > 1 ? parts[1] : null;
                        return (Profile)profile;
                    }).ToArray();
                    // The tests expect the out parameter to be the very profile object that was
                    // passed in, which is what makes the cast to WLANProfile below hold.
                    bool connected = plugin.Connect(profiles, out Profile connectedProfile);
                    // The conditional operator evaluates only the chosen branch, so the cast is
                    // not tried when nothing connected.
                    Console.WriteLine(connected ? "connected with " + ((WLANProfile)connectedProfile).GeneralInformation.SSID : "no profile connected");
                    break;
                case "disconnect":
                    Console.WriteLine("disconnect: " + plugin.Disconnect());
                    break;
                case "abort":
                    Console.WriteLine("abort: " + plugin.AbortConnection());
                    break;
                case "select":
                    try
                    {
                        // Selects the currently selected network again. A
                        // NetworkSelectionException is printed with its code, while any other
                        // exception is not caught and ends the program.
                        Console.WriteLine("select: " + plugin.SelectNetwork(plugin.Selected));
                    }
                    catch (NetworkSelectionException xp)
                    {
                        Console.WriteLine("select: " + xp.Code + " " + xp.Message);
                    }
                    break;
                case "radio":
                    // Any word other than on, or no word at all, switches the radio off; the next
                    // line reads Enabled back rather than echoing the request.
                    plugin.Enabled = words.Length > 1 && words[1] == "on";
                    Console.WriteLine("radio: " + (plugin.Enabled ? "on" : "off"));
                    break;
                case "state":
                    // Casting null to WLANNetwork gives null, so with nothing selected this prints
                    // none.
                    WLANNetwork selected = (WLANNetwork)plugin.Selected;
                    Console.WriteLine("state: " + plugin.ActiveState + ", selected " + (selected == null ? "none" : selected.SSID + " " + selected.MACAddress)
                        + ", IP '" + plugin.ConnectInfo.IPAddress + "', radio " + (plugin.Enabled ? "on" : "off"));
                    break;
                case "hibernate":
                    // The flag is set before SetHibernateStandByVariables is called; the tests
                    // expect that call to leave the state Disconnected with no network selected.
                    plugin.IsCallFromHibernate = true;
                    Console.WriteLine("hibernate: " + plugin.SetHibernateStandByVariables());
                    break;
                case "pause":
                    Console.WriteLine("pause: " + plugin.PauseProcess());
                    break;
                case "resume":
                    Console.WriteLine("resume: " + plugin.ResumeProcess());
                    break;
                case "wait":
                    // Sleeps for the given number of seconds, or one second when no number is
                    // given; a word that is not an integer makes int.Parse throw FormatException,
                    // which nothing here catches.
                    Thread.Sleep(1000 * (words.Length > 1 ? int.Parse(words[1]) : 1));
                    break;
                default:
                    Console.WriteLine("unknown command: " + words[0]);
                    break;
            }
        }
    }
}
