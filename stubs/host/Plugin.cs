// Stand-in for the host program's plug-in contract: the base class, the interfaces and the
// delegates that the connection manager declares, with only what the plug-in uses.
using System;

namespace ZMUtilities
{
    public delegate void StateChangedDelegate(NetworkType type, int code, string message);
    public delegate void NetworkStateChangedDelegate(NetworkType type, int code, string message, BaseNetwork.NetworkStateType newState);
    public delegate void TrafficOccurredDelegate(NetworkType type, int sent, int received);
    public delegate void NetworksAutoScannedDelegate(NetworkType type, Network[] networks, int code, string message);
    public delegate void SignalStrengthDelegate(NetworkType type, SignalStrengthType strength);
    public delegate void RadioStatusDelegate(NetworkType type, bool enabled);

    public abstract class DevicePlugin
    {
        protected HardwareDevice device;
        protected string pluginId;
        protected bool isReady;
        protected bool enabled;
        protected bool isCriticalActRunning;
        protected string profileName;
        protected Profile zmProfile;

        /// <summary>The adapter that the host hands in before it opens the device.</summary>
        public HardwareDevice Device
        {
            get { return device; }
            set { device = value; }
        }

        public abstract event StateChangedDelegate DeviceInitialized;
        public abstract bool OpenDevice();
        public abstract bool CloseDevice();
        public abstract bool PauseProcess();
        public abstract bool ResumeProcess();
        public abstract void RefreshDeviceData();
    }

    public interface IConnection
    {
        CurrentConnectionInfo ConnectInfo { get; }
        event StateChangedDelegate ConnectionStateChanged;
        bool Disconnect();
        bool AbortConnection();
        bool Connect(Profile[] profiles, out Profile connectedProfile);
    }

    public interface IWirelessNetworkState
    {
        event SignalStrengthDelegate SignalStrengthChanged;
        event TrafficOccurredDelegate TrafficOccurred;
    }

    public interface INetworkState
    {
        BaseNetwork.NetworkStateType ActiveState { get; set; }
        event NetworkStateChangedDelegate NetworkStateChanged;
    }

    public interface INetworkSelection
    {
        Network[] ScanForNetworks();
        event StateChangedDelegate NetworkSelected;
        Network Selected { get; }
        NetworkSelectionMode ModeOfSelection { get; set; }
        bool SelectNetwork(Network newNetwork);
    }

    public interface IAutoscanNetworks
    {
        event NetworksAutoScannedDelegate NetworksAutoScanned;
    }

    public interface IRadio
    {
        bool Enabled { get; set; }
        bool LANOperational { get; set; }
        event RadioStatusDelegate RadioStatusChanged;
    }

    public interface IRadio2
    {
    }

    public interface IConnectionExtension
    {
    }

    public interface IHibernationStandBy
    {
        bool IsCallFromHibernate { get; set; }
        bool SetHibernateStandByVariables();
    }

    public class NetworkSelectionException : Exception
    {
        public NetworkSelectionException(int code, string message) : base(message)
        {
            Code = code;
        }

        public int Code { get; }
    }
}
