/*
 * Wraps a native wireless adapter API (SEBRING_API) as a device plugin that raises state, traffic,
 * signal, radio and scan events. OpenDevice loads the API, picks the first adapter whose name
 * contains "2100", clears any association, lowers the MTU and starts runSebringProcesses. That
 * thread scans while no network is bound; while one is bound it reports traffic, AP MAC, internet
 * reachability, signal and availability. Connect writes one fixed-name profile to the card, and
 * Disconnect overwrites it with a placeholder. Public operations set isCriticalActRunning under
 * lock(this) so the thread skips native calls meanwhile; CloseDevice stops the thread, restores
 * the MTU and terminates the API.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

using ZMNotify;
using ZMProfileExtension;
using ZMUtilities;
using ZMMTU;
using BugsHandler;
using System.Text.RegularExpressions;


namespace CyreZo
{
	public partial class SebringPlugin : DevicePlugin,
		IConnection, 
		IWirelessNetworkState, 
		INetworkState, 
		INetworkSelection, 
		IAutoscanNetworks, 
		IRadio,IRadio2,
		IConnectionExtension,
		IHibernationStandBy
	{
    
		/// <summary>
		/// Name of the single profile slot on the card; Connect and Disassociate both overwrite
		/// this same profile, so at most one profile is applied at a time.
		/// </summary>
		private const string STR_INTEL_WLAN_PROFNAME = "ZMWLANProf";
		/// <summary>
		/// Profile applied by the last successful Connect; setCurrentNetwork reads its SSID for
		/// hidden networks and the monitor thread reads its extension; Disconnect and
		/// SetHibernateStandByVariables clear it.
		/// </summary>
		private Profile m_ConnectedProfile = null;
		/// <summary>
		/// Uppercase, colon-separated MAC of the AP that setCurrentNetwork matched; the monitor
		/// thread compares the live associated AP with it and only logs when they differ.
		/// </summary>
		private string m_ConnectedMAC = "";
	
		/// <summary>
		/// The constructor creates an instance that is never started; OpenDevice replaces it with a
		/// fresh started thread on each full open.
		/// </summary>
		private Thread thrdSebring;
		private bool lanOperational;
		/// <summary>
		/// Gates the inner monitoring loop; while false the thread only wakes every 5 seconds to
		/// test shutdownDevice. startThread and stopThread change it under lock(this).
		/// </summary>
		private bool continueThread;
		private BugsHandler.BugsHandler bugHandler;
		/// <summary>
		/// The network the plugin treats as bound; null puts the monitor thread into scanning mode
		/// and skips all connection checks.
		/// </summary>
		private Network currentNetwork;
		/// <summary>
		/// Plugin-level state read by ActiveState and the monitor thread; it is kept alongside
		/// currentNetwork.State and both are set together on transitions.
		/// </summary>
		private NetworkStateType curNetState;
		private NetworkSelectionMode netSelMode;
		/// <summary>
		/// Result of the last getAPList call, stored even when that scan threw partway;
		/// setCurrentNetwork falls back to it if its own scan throws.
		/// </summary>
		private Network[] foundNetworks;
		/// <summary>
		/// Signalled only by CloseDevice to end the outer loop of the monitor thread; OpenDevice
		/// creates a new one for each open because CloseDevice closes it.
		/// </summary>
		private ManualResetEvent shutdownDevice;
		private bool isHibernate;
		private bool bMultipleProfiles = false;
		private MTUSettings mtuSettings;
		/// <summary>
		/// MTU read from the adapter in OpenDevice and written back in CloseDevice.
		/// </summary>
		private int mtuValue;
		private CurrentConnectionInfo curConInfo;
		/// <summary>
		/// Makes a second OpenDevice return early; CloseDevice clears it so the next open runs the
		/// full setup.
		/// </summary>
		private bool openCalled;
		/// <summary>
		/// Result of the monitor thread's internet check; with isCurrentConnecting it selects
		/// between the Connecting and Connected transitions.
		/// </summary>
		private bool isCurrentConnected;
		private bool isCurrentConnecting;
		
		/// <summary>
		/// Called when CyreZo has successfully opened the device
		/// and the device is ready
		/// </summary>
		public override event ZMUtilities.StateChangedDelegate DeviceInitialized;

		/// <summary>
		/// Device implementation class constructor
		/// </summary>
		public SebringPlugin()
		{
			device = null;
			isCurrentConnected = isCurrentConnecting = false;
			this.pluginId = "SebringPlugin";

			//Initialize the thread and event that will be used in the device
			thrdSebring = new Thread(new ThreadStart(this.runSebringProcesses));
			// A background thread does not keep the process alive, so an unclosed device does not
			// block exit.
			thrdSebring.IsBackground = true;
			//set the boolean to continue looping the thread to false
			continueThread = false;

			//initialize the bugs handler
			bugHandler = BugsHandler.BugsHandler.Instance;
			// Starting with no bound network and Unknown state means the first monitored pass
			// scans rather than checking a connection.
			currentNetwork = null;
			curNetState = BaseNetwork.NetworkStateType.Unknown;
			netSelMode = NetworkSelectionMode.Automatic;
			foundNetworks = null;

			//The event that will terminate the thread
			shutdownDevice = new ManualResetEvent(false);

			//Load the mtu values for us to begin
			try
			{
				bugHandler.Log(BugsHandler.LogInfoLevel.Information,"Initializing MTU...", "CyreZo");
				// If MTUSettings construction throws, mtuSettings stays null; the MTU calls in
				// OpenDevice and CloseDevice then throw inside their own try blocks and are only
				// logged.
				mtuSettings = new MTUSettings();
			}
			catch(Exception xp)
			{
				bugHandler.Log(xp, "CyreZo");
		    
			}

			// IPAddress starts empty so the first onTrafficOccurred call fetches the DHCP address.
			curConInfo = new CurrentConnectionInfo();
			curConInfo.IPAddress = "";

			openCalled = false;
		}
		
		/// <summary>
		/// Monitor loop: the outer loop runs until shutdownDevice is signalled, the inner one while
		/// continueThread is true. Each inner pass polls the radio, scans when nothing is bound,
		/// and for a bound network walks traffic, AP MAC, internet check, signal strength and
		/// availability, with 500 ms sleeps and continueThread checks between steps. Every native
		/// step is skipped while isCriticalActRunning is set.
		/// </summary>
		private void runSebringProcesses()
		{
			int sent, recd;
			int mkTime = 0;
			Network[] networks;
			SignalStrengthType oldStrength, newStrength;
			bool connected, oldAvail, newAvail;
            string macAddress = "";

			newStrength = oldStrength = 0;
			recd = sent = 0;
			mkTime = 0;
			oldAvail = newAvail = false;
			//loop until unloading the application
            while (!shutdownDevice.WaitOne(5000, false))
            {
                // Locals are reset on each outer pass, so when startThread sets continueThread
                // again the comparisons start from zero and mkTime counts from the start.
                connected = false;
                newStrength = oldStrength = 0;
                recd = sent = 0;
                mkTime = 0;
                newAvail = oldAvail = false;
                // One inner pass ends with a 2 second sleep and may add up to 1.5 seconds of step
                // sleeps, so its length varies with the state.
                while (continueThread)
                {
                    // mkTime counts inner passes and picks scan passes: the third pass and then
                    // every multiple of 15 (3, 15, 30, 45 ...).
                    mkTime++;
                    if (!continueThread)
                        break;
                    if (!isCriticalActRunning)
                    {
                        // GetRadioState reports 1 for an enabled radio; only a change against the
                        // cached enabled raises RadioStatusChanged.
                        byte isEnabled = 0;
                        SEBRING_API.GetRadioState(ref isEnabled);
                        connected = isEnabled == 1;
                        if (connected != enabled)
                        {
                            enabled = connected;
                            onRadioStatusChanged(connected);
                        }
                    }

                    if (isReady && enabled)
                    {
                        // Scanning is skipped during a critical action even on a scan pass, and is
                        // not retried until the next multiple of 15.
                        if (!isCriticalActRunning)
                            if (mkTime == 3 || mkTime % 15 == 0)
                            { //This will run only for 2 seconds after the thread loads
                                //and then every minute afterwards

                                if (currentNetwork == null)
                                {
                                    bugHandler.Log(BugsHandler.LogInfoLevel.Information, "Not connected, scanning for networks...", "CyreZo");
                                    //if we have already found networks, continue scanning and
                                    //updating when the signal strength changes
                                    if (sent > 0 || recd > 0 || oldAvail != true)
                                    {
                                        //Reset the signal strength and current traffic
                                        //of the device
                                        oldStrength = newStrength = 0;
                                        // Clearing oldAvail means the next bound pass that finds
                                        // the network available raises the 10602 availability
                                        // event again.
                                        oldAvail = false;
                                        sent = recd = 0;
                                    }
                                    // getAPList leaves networks untouched when the native list is
                                    // absent, so clearing it first makes a failed scan report
                                    // null.
                                    networks = null;

                                    // Listeners get a start notice with a null list, then the
                                    // completion notice with the scanned list.
                                    onNetworksAutoScanned(null, 11002, "Auto scanning of networks started.");
                                    getAPList(ref networks);
                                    // When the plugin is still flagged connected but nothing is
                                    // bound, setCurrentNetwork rescans and may rebind by the
                                    // stored MAC; it raises its own completion event when it
                                    // matches.
                                    if (isCurrentConnected)
                                       setCurrentNetwork(m_ConnectedMAC);
                                    onNetworksAutoScanned(networks, 11003, "Auto scanning of networks completed.");
                                }
                                // Each continueThread check lets stopThread end the inner loop
                                // between steps instead of only at the end of a pass.
                                if (!continueThread)
                                {
                                    break;
                                }
                                Thread.Sleep(500);
                            }

                        if (currentNetwork != null)
                        {
                            // A bound network in Disconnected or Available state skips all checks
                            // below, so nothing moves it forward until Connect or the scan path
                            // changes the state.
                            if (curNetState == BaseNetwork.NetworkStateType.Connected ||curNetState == BaseNetwork.NetworkStateType.Connecting)
                            {

                                // Traffic is only read in the Connected state, not while
                                // Connecting.
                                if (!isCriticalActRunning && curNetState == BaseNetwork.NetworkStateType.Connected)
                                {
                                    getNetworkTraffic(ref sent, ref recd);
                                    onTrafficOccurred(sent, recd);
                                }

                                if (!continueThread)
                                {
                                    break;
                                }
                                Thread.Sleep(500);

                                if (!isCriticalActRunning)
                                {
                                    // Reset before each lookup because GetConnectedAPAddress
                                    // leaves the string untouched on success paths only through
                                    // its own assignment.
                                    macAddress = "";
                                    getAssociatedAP(ref macAddress);
                                    // An empty MAC means the adapter is no longer associated;
                                    // Disconnect then runs on this thread, including its 4 second
                                    // sleep.
                                    if (macAddress.Trim() == "")
                                    {
                                        bugHandler.Log(LogInfoLevel.Error, "Unable to found MAC Address ", "CyreZo");
                                        Disconnect();
                                    }
                                    else
                                    {
                                        // A changed AP MAC is only logged; m_ConnectedMAC and
                                        // currentNetwork are not updated.
                                        if (macAddress != m_ConnectedMAC)
                                        {
                                           bugHandler.Log(LogInfoLevel.Error, "Associated MAC Address is changed After connection.","CyreZo");
                                           bugHandler.Log(LogInfoLevel.Error, "Starting MAC Address " + m_ConnectedMAC, "CyreZo");
                                           bugHandler.Log(LogInfoLevel.Error, "Current  MAC Address " + macAddress, "CyreZo");
                                          
                                        }
                                        lock (this) //do not check internetConnectivity during critical action
                                        {
                                            if (!isCurrentConnected)
                                                bugHandler.Log(LogInfoLevel.Error, "Checking Internet connectivity.", "CyreZo");
                                            // The internet check overwrites isCurrentConnected on
                                            // every pass, so a single failed check after Connected
                                            // leads the branch below back into Connecting.
                                            isCurrentConnected = DevicesUtil.isInternetConnected();
                                        }

                                    }
                                    // Transitions: connected and connecting gives Connected with
                                    // code 10202; neither gives Connecting with code 10209;
                                    // connected but not connecting (already Connected) and
                                    // connecting but not yet reachable change nothing. A lost
                                    // check after Connected therefore raises 10209, then 10202
                                    // once reachable again.
                                    if (isCurrentConnected && isCurrentConnecting)
                                    {
                                        // currentNetwork can be cleared by Disconnect on another
                                        // thread between the outer check and here, which leaves
                                        // only the plugin state set to Disconnected.
                                        if (currentNetwork != null)
                                        {
                                            isCurrentConnecting = false;
                                            bugHandler.Log(LogInfoLevel.Error, "Sebring retrieved internet connected with MAC " + macAddress, "CyreZo");
                                            curNetState = BaseNetwork.NetworkStateType.Connected;
                                            currentNetwork.State = BaseNetwork.NetworkStateType.Connected;
                                            onConnectionStateChanged(10202, "WLAN connect.<<" + macAddress + ">>");

                                            try
                                            {
                                                // Any exception from the cast, a null
                                                // m_ConnectedProfile or a null extension is
                                                // swallowed, so the Connected transition above
                                                // stands either way.
                                                if (((ProfileExtension1)m_ConnectedProfile.Extension).IsWindowsAuthEnabled)
                                                {
                                                    bugHandler.Log(LogInfoLevel.Information, "Stopping Zero Config Service....", "CyreZo");
                                                    ZeroConfigSettings.StopService("WZCSVC");
                                                }
                                            }
                                            catch (Exception)
                                            { }
                                        }
                                        else
                                            curNetState = BaseNetwork.NetworkStateType.Disconnected;
                                    }
                                    else
                                        if (!isCurrentConnected && !isCurrentConnecting)
                                        {
                                            // Same recheck as above: if the network was unbound
                                            // meanwhile only curNetState changes and no event is
                                            // raised.
                                            if (currentNetwork != null)
                                            {
                                                isCurrentConnecting = true;
                                                curNetState = BaseNetwork.NetworkStateType.Connecting;
                                                currentNetwork.State = BaseNetwork.NetworkStateType.Connecting;
                                                onConnectionStateChanged(10209, "WLAN connect.<<" + macAddress + ">>");
                                            }
                                            else // Network = null
                                                curNetState = BaseNetwork.NetworkStateType.Disconnected;
                                        }
                                }

                                if (!isCriticalActRunning)
                                {
                                    // getSignalStrength returns None on failure, which also counts
                                    // as a change and is reported.
                                    getSignalStrength(ref newStrength);
                                    bugHandler.Log(LogInfoLevel.Information, "Signal Strength: " + newStrength.ToString(), "CyreZo");
                                    if (oldStrength != newStrength)
                                    {
                                        oldStrength = newStrength;
                                        onSignalStrengthChanged(oldStrength);
                                    }

                                }

                                if (!continueThread)
                                {
                                    break;
                                }
                                Thread.Sleep(500);

                                if (!isCriticalActRunning)
                                {
                                    // oldAvail starts false on each outer pass, so the first
                                    // available reading always raises 10602.
                                    bugHandler.Log(LogInfoLevel.Information, "Current availability" + oldAvail.ToString(), "CyreZo");
                                    newAvail = isNetworkAvailable();
                                    bugHandler.Log(LogInfoLevel.Information, "New availability " + newAvail.ToString(), "CyreZo");

                                    // Only edges are acted on: available to unavailable
                                    // disconnects, unavailable to available raises 10602.
                                    if (oldAvail != newAvail)
                                    {
                                        oldAvail = newAvail;
                                        if (!oldAvail)
                                        {
                                            // A drop while not connected only records the new
                                            // availability without any event.
                                            if (this.isCurrentConnected)
                                            {
                                                // Do not disconnect if in hibernation is in progress
                                                if (IsCallFromHibernate)
                                                {
                                                    // The flag is cleared here, so only the first drop
                                                    // after hibernation is ignored; continue skips the
                                                    // rest of the pass including the 2 second sleep.
                                                    IsCallFromHibernate = false;
                                                    continue;
                                                }
                                                bugHandler.Log(LogInfoLevel.Information, "Firing disconnection when no signal", "CyreZo");
                                                onNetworkStateChanged(10603, "Signal quality dropped significantly, network unavailable.", BaseNetwork.NetworkStateType.Disconnected);
                                                // The 10603 event is raised here and Disconnect
                                                // raises its own 10603 afterwards.
                                                Disconnect();
                                            }
                                        }
                                        else
                                            onNetworkStateChanged(10602, "WLAN network available.", BaseNetwork.NetworkStateType.Available);
                                    }

                                }

                                if (!continueThread)
                                {
                                    break;
                                }
                            }
                        }
                    }
                    // Also runs on passes where the device is not ready or the radio is off, so
                    // those idle at 2 second intervals.
                    System.Threading.Thread.Sleep(2000);
                }
			}
		}
		
		/// <summary>
		/// Only clears the flag; the thread leaves the inner loop at its next check and then keeps
		/// waiting on shutdownDevice until CloseDevice signals it.
		/// </summary>
		private void stopThread()
		{
			try
			{
				//we need to sync this to let the loop finish before exiting
				lock(this)
					this.continueThread = false;
			}
			catch (Exception xp)
			{
				bugHandler.Log(xp, "CyreZo");
			}
            finally { }
        }
		
		/// <summary>
		/// OpenDevice calls this before creating and starting the thread, so the new thread finds
		/// continueThread true on its first pass.
		/// </summary>
		private void startThread()
		{
			try
			{
				lock(this)
					continueThread = true;
			}
			catch(Exception xp)
			{
				bugHandler.Log(xp, "CyreZo");
			}
            finally { }
		}

		
		/// <summary>
		/// Handlers run synchronously on the caller's thread; the network type is always WLAN.
		/// </summary>
		private void onDeviceInitialized(int code, string message)
		{
			if(DeviceInitialized != null)
				DeviceInitialized(NetworkType.WLAN, code, message);
        }

        /// <summary>
        /// Inserts a colon after each pair of letters or digits, uppercases, then drops the last
        /// character. Example: "0012ab34cd56" becomes "00:12:ab:34:cd:56:", then
        /// "00:12:AB:34:CD:56". Input is expected to be an even number of alphanumerics; a null
        /// input throws inside and is returned unchanged.
        /// </summary>
        public string formatMACAddress(string macAddr)
        {
            try
            {
                macAddr = Regex.Replace(macAddr, "([a-zA-Z0-9][a-zA-Z0-9])", "$1:").ToUpper();
                if (macAddr.Length > 1)
                    macAddr = macAddr.Substring(0, macAddr.Length - 1);
            }
            catch (Exception xp)
            {
                bugHandler.Log(xp, "CyreZo");
            }
            finally
            {

            }
            return macAddr;
        }

		/// <summary>
		/// Rescans and binds the AP whose MAC equals connectedMAC ignoring case, or unbinds when
		/// none matches. The match's state follows the connection flags and listeners receive the
		/// fresh list.
		/// </summary>
		private void setCurrentNetwork(string connectedMAC)
		{
            Network[] nets;
            int i;
            try
            {
                nets = null;
                getAPList(ref nets);
            }
            catch (Exception xp)
            {
                // Falls back to the last cached scan when the fresh scan throws.
                nets = foundNetworks;
                bugHandler.Log(xp, "CyreZo");
            }
            finally
            {

            }
			if(nets != null)
			{
				// Entries are cast to WLANNetwork, which is the only type getAPList creates.
				for(i = 0; i < nets.Length; i++)
					if(((WLANNetwork)nets[i]).MACAddress.ToUpper() == connectedMAC.ToUpper())
					{   
                        bugHandler.Log(LogInfoLevel.Error,"After Scanning in connected MAC is matched." + connectedMAC, "CyreZo");
                        // Stores the uppercase form so the monitor thread's comparison with
                        // formatMACAddress output, which is uppercase, matches.
                        m_ConnectedMAC = connectedMAC.ToUpper();

                        // An AP broadcasting no SSID gets the SSID of m_ConnectedProfile, which
                        // Connect assigns before calling this.
                        if (((WLANNetwork)nets[i]).SSID == "")
                        {
                            bugHandler.Log(LogInfoLevel.Error , "Non broadcast ssid " + ((WLANProfile)m_ConnectedProfile).GeneralInformation.SSID, "CyreZo");
                            ((WLANNetwork)nets[i]).SSID = ((WLANProfile)m_ConnectedProfile).GeneralInformation.SSID;
                        }
                        // With neither flag set the matched entry keeps the Available state from
                        // the scan.
                        if (isCurrentConnected)
                        {
                            nets[i].State = NetworkStateType.Connected;
                            curNetState = NetworkStateType.Connected;                            
                        }
                        else if (!isCurrentConnected && isCurrentConnecting)
                        {
                            nets[i].State = NetworkStateType.Connecting;
                            curNetState = NetworkStateType.Connecting;                            
                        }


						// Binds the scanned instance itself, so later State changes on
						// currentNetwork also show in the list sent to listeners.
						currentNetwork = nets[i];
						onNetworksAutoScanned(nets, 11003, "Auto scanning of networks completed.");
						return;
						
					}
				// Reached only when the loop ran to the end without a match, which unbinds the
				// plugin.
				if(i >= nets.Length)
                {
					currentNetwork = null;
                }
			}
			else
			{
				currentNetwork = null;
            } 
		}
        
        

		//converts the intel signal type to our own,
		//handling each case
		private void intelRssiToZMRssi(int shIntelRssi, ref SignalStrengthType enNewStrength)
		{
			
			// Thresholds are in dBm, checked from strongest down. Example: -60 fails -51 and -56
			// but passes -74, giving Good; -95 falls through to None.
			if(shIntelRssi >= -51)
				enNewStrength = SignalStrengthType.Excellent;
			else if(shIntelRssi >= -56)
				enNewStrength = SignalStrengthType.VeryGood;
			else if(shIntelRssi >= -74)
				enNewStrength = SignalStrengthType.Good;
			else if(shIntelRssi >= -79)
				enNewStrength = SignalStrengthType.Average;
			else if(shIntelRssi >= -89)
				enNewStrength = SignalStrengthType.Low;
			else
				enNewStrength = SignalStrengthType.None;
		
			
		}
		
		/// <summary>
		/// Calls ScanAPList and walks the returned contiguous array of SEBRING_WLAN_APINFO,
		/// building one WLANNetwork per entry. The ref array is replaced only when the native
		/// pointer is non-null. Whatever the array holds when the method ends, including a partly
		/// filled one after an exception, is stored in foundNetworks.
		/// </summary>
		private void getAPList(ref Network[] networks)
		{
			try
			{

				IntPtr pAPList = IntPtr.Zero,
					pCur;
				SEBRING_WLAN_APINFO stAPInfo;
				SignalStrengthType st = 0;
				uint apCount= 0;

				// The native return value is not checked; a null list pointer alone decides
				// whether any networks are built.
				SEBRING_API.ScanAPList(out pAPList, ref apCount);
				if(pAPList != IntPtr.Zero)
				{
					// The array is sized from the count the native side returned in apCount.
					networks = new WLANNetwork[apCount];
					pCur = pAPList;
					for(int i = 0; i < apCount; i++)
					{
						//Marshal the new Data from the native side.
						stAPInfo = (SEBRING_WLAN_APINFO)Marshal.PtrToStructure(pCur,
							typeof(SEBRING_WLAN_APINFO));

						// Channel is parsed with Int32.Parse, so non-numeric channel text throws,
						// ends the loop in the catch block and leaves the remaining slots null.
						networks[i] = new WLANNetwork();
						((WLANNetwork)networks[i]).SSID = stAPInfo.szAPName;

						
						((WLANNetwork)networks[i]).Channel = Int32.Parse(stAPInfo.szChannel);
						((WLANNetwork)networks[i]).IsSecured = stAPInfo.bSecurityON;
						((WLANNetwork)networks[i]).MACAddress = formatMACAddress(stAPInfo.szAPMACAddress);
						// Reset for each entry before the conversion. Example: 80 percent gives 80
						// / 2 - 100 = -60 dBm, which maps to Good; 10 percent gives -95 dBm, None.
						st = 0;
						// The entry gives a 0-100 percentage; 0 stands for -100 dBm and 100 for -50 dBm.
						intelRssiToZMRssi((int)stAPInfo.dwSignalStrengthPercent / 2 - 100, ref st);
						((WLANNetwork)networks[i]).SignalStrength = st;
						
						//Sebring does not provide an enum for the network types they support,
						//so we just give one that fits the most information that we can listen to
						//from the api
						if(stAPInfo.ProtocolType == eProtoType.e_Proto_802_11A)
							((WLANNetwork)networks[i]).SupportedNetworks.setSupport(WLANNetworkType.WLAN_802_11_a,true);
						else if(stAPInfo.ProtocolType == eProtoType.e_Proto_802_11B)
							((WLANNetwork)networks[i]).SupportedNetworks.setSupport(WLANNetworkType.WLAN_802_11_b,true);
						else if(stAPInfo.ProtocolType == eProtoType.e_Proto_802_11G_CCK || stAPInfo.ProtocolType == eProtoType.e_Proto_802_11G_Mixed || stAPInfo.ProtocolType == eProtoType.e_Proto_802_11G_OFDM)
							((WLANNetwork)networks[i]).SupportedNetworks.setSupport(WLANNetworkType.WLAN_802_11_g,true);
						
						//set other paramters
						((WLANNetwork)networks[i]).State = NetworkStateType.Available;
						((WLANNetwork)networks[i]).TypeOfNetwork = NetworkType.WLAN;
						((WLANNetwork)networks[i]).VolumeUnit = "Packets";

						//we do not get this information from the sebring api
						((WLANNetwork)networks[i]).AuthenticationMode = WLANAuthMode.Open;

						// Modes other than ad hoc and infrastructure are reported as
						// infrastructure.
						switch(stAPInfo.enOpMode)
						{
							case OPER_MODE.OM_INFRASTRUCTURE:
                                ((WLANNetwork)networks[i]).OperatingMode = WLANOpMode.Infrastructure;
								break;
							case OPER_MODE.OM_ADHOC:
                                ((WLANNetwork)networks[i]).OperatingMode = WLANOpMode.AdHoc;
								break;
							default:
                                ((WLANNetwork)networks[i]).OperatingMode = WLANOpMode.Infrastructure;
								break;
						}
						
						// The native entry has only a security flag, so every secured AP is
						// reported as WEP64.
						if(stAPInfo.bSecurityON)
							((WLANNetwork)networks[i]).DataEncryption = WLANDataEncr.WEP64;
						else
							((WLANNetwork)networks[i]).DataEncryption = WLANDataEncr.NoEncryption;


						//We would need to marshal this by hand since we are creating free memory space over at the c# area,
						//so we would need to free it.
						Marshal.DestroyStructure(pCur, typeof(SEBRING_WLAN_APINFO));
						// Advances by the managed marshalled size, which must equal the native
						// stride for the next entry to be read correctly.
						pCur = (IntPtr)((long)pCur + Marshal.SizeOf(stAPInfo));

					}
				}
			}
			catch(Exception xp)
			{
				bugHandler.Log(xp, "CyreZo");
			}
            finally
            {
                // Runs even after an exception, so foundNetworks reflects the latest attempt, not
                // the last complete scan.
                foundNetworks = networks;
            }
		}

        /// <summary>
        /// Finds the interface row by the device's descriptive name; on any failure sent and recd
        /// keep their previous values. The uint counters are cast unchecked, so counts above
        /// 2147483647 become negative.
        /// </summary>
        private void getNetworkTraffic(ref int sent, ref int recd)
        {

            try
            {

                uint uintSent, uintRecd;

                getIfTable(device.DescriptiveName, out uintSent, out uintRecd);
                sent = (int)uintSent;
                recd = (int)uintRecd;

            }
            catch (Exception xp)
            {
                bugHandler.Log(xp, "CyreZo");
            }
        }
        //retrieve traffic trough windows API
		private void getIfTable(string strPattern, out uint uintSent, out uint uintRecd)
		{
				
			// Two-call pattern of the Win32 GetIfTable: the first call with a null buffer writes
			// the required size into iSize, the second fills the buffer.
			uint iSize = 0;
			uintSent = uintRecd = 0;
			try
			{
				Win32Lib.GetIfTable(IntPtr.Zero, ref iSize,false);

				IntPtr pBuff = Marshal.AllocHGlobal((int)iSize);
				
				Win32Lib.GetIfTable(pBuff, ref iSize, false);
				
				// The buffer starts with a 32-bit row count followed by that many MIB_IFROW
				// structures, so reading starts 4 bytes in.
				int shEntries = Marshal.ReadInt32(pBuff);
				long shCurPos = (long)pBuff + 4;

				MIB_IFROW[] IfRows = new MIB_IFROW[shEntries];
				ASCIIEncoding enc = new ASCIIEncoding();
				// If no row matches, both counters stay 0.
				uintRecd = uintSent = 0;
				for(int i = 0; i < shEntries; i++)
				{
					IfRows[i] = (MIB_IFROW)Marshal.PtrToStructure(new IntPtr(shCurPos),typeof(MIB_IFROW));
					
					// The description bytes are decoded as ASCII and the first row containing the
					// pattern wins. Sent is outbound unicast plus non-unicast minus outbound
					// errors (100 + 20 - 5 = 115); received counts inbound unicast only.
					if(enc.GetString(IfRows[i].bDescr,0,IfRows[i].bDescr.Length).IndexOf(strPattern) >=0)
					{
						uintSent = IfRows[i].dwOutUcastPkts + IfRows[i].dwOutNUcastPkts - IfRows[i].dwOutErrors;
						uintRecd = IfRows[i].dwInUcastPkts;
						break;
					}
						
						// Only rows before the match pass through here; the matching row is left
						// by the break.
						Marshal.DestroyStructure(new IntPtr(shCurPos),typeof(MIB_IFROW));
						shCurPos += Marshal.SizeOf(typeof(MIB_IFROW));
				}
				// Releases the buffer from AllocHGlobal on the normal path.
				Marshal.FreeHGlobal(pBuff);
				IfRows = null;
			}
			catch(Exception xp)
			{
				bugHandler.Log(xp, "CyreZo");
			}
			
		}
        

		/// <summary>
		/// Starts from true and reports false for an out-of-range or zero signal quality, or when
		/// the native call throws; the return value of GetConnectionInfo itself is not checked.
		/// </summary>
		private bool isNetworkAvailable()
		{
			SEBRING_WLAN_CONNECTIONINFO conInfo;
			bool retVal = true;
			try
			{
			
				conInfo = new SEBRING_WLAN_CONNECTIONINFO();
				SEBRING_API.GetConnectionInfo(ref conInfo);

                if (conInfo.dwSignalQuality == eSigQuality.eSigQuality_OutOfRange || conInfo.dwSignalQuality == 0)
                    retVal = false;
				
			}
			catch(Exception xp)
			{
				bugHandler.Log(xp, "CyreZo");
				retVal = false;
			}
			finally
			{
				
			}
			return retVal;
		}
		
        
		/// <summary>
		/// Looks up the associated AP MAC for the adapter through its ClassGUID; any exception
		/// yields an empty string, which callers read as not associated.
		/// </summary>
		private void GetConnectedAPAddress(ref string strMacAddr)
		{
			try
            {
                strMacAddr = DevicesUtil.getAPMacAddress(((NetworkAdapter)device).ClassGUID); 
            }
			catch(Exception xp)
			{
				strMacAddr = "";
				bugHandler.Log(xp, "CyreZo");
			}
		}

       //Check whether devicename is connected to sebring or not
		private bool isConnected(string ssid)
		{
			// The trimmed AP name must equal ssid exactly, case included, and the native record
			// must report association.
			bool bRetVal = false;
			SEBRING_WLAN_APINFO pAPInfo;
				
			try
			{
				pAPInfo = new SEBRING_WLAN_APINFO();
				SEBRING_API.GetAPInfo(ref pAPInfo);
			
				bRetVal = pAPInfo.szAPName.Trim() == ssid  &&
					pAPInfo.bAssociated == true;
			}
			catch(Exception xp)

			{
				bugHandler.Log(xp, "CyreZo");
			}

			return bRetVal;
		}
        /// <summary>
        /// True only when a non-empty AP MAC is returned, which is also handed back through
        /// macAddress for Connect to bind by.
        /// </summary>
        private bool isConnectedCommand(string ssid, ref string macAddress)
        {
            bool retVal;
            try
            {
                retVal = true;
                getAssociatedAP(ref macAddress);
                if (macAddress == "")
                    retVal = false;
            }
            catch (Exception)
            {
                macAddress = "";
                retVal = false;
            }
            return retVal;
        }

		/// <summary>
		/// GetConnectedAPAddress already catches its own exceptions, so this outer handler only
		/// logs what escapes it.
		/// </summary>
		private void getAssociatedAP(ref string macAddress)
		{
			try
			{
				GetConnectedAPAddress(ref macAddress);
			}
			catch(Exception xp)
			{
				bugHandler.Log(xp, "CyreZo");

			}
		}
		
		/// <summary>
		/// Maps the connection's percent to buckets: above 80 Excellent, 61-80 VeryGood, 51-60
		/// Good, 41-50 Average, else Low. Example: 55 gives Good. None is kept when the native call
		/// returns false or throws.
		/// </summary>
		private void getSignalStrength(ref SignalStrengthType enNewStrength)
		{
			SEBRING_WLAN_CONNECTIONINFO conInfo;
			enNewStrength = SignalStrengthType.None;
			try
			{
				conInfo = new SEBRING_WLAN_CONNECTIONINFO();
				if (SEBRING_API.GetConnectionInfo(ref conInfo))
				{
					if (conInfo.dwSignalStrengthPercent > 80)
						enNewStrength = SignalStrengthType.Excellent;
					else if (conInfo.dwSignalStrengthPercent > 60)
						enNewStrength = SignalStrengthType.VeryGood;
					else if (conInfo.dwSignalStrengthPercent > 50)
						enNewStrength = SignalStrengthType.Good;
					else if (conInfo.dwSignalStrengthPercent > 40)
						enNewStrength = SignalStrengthType.Average;
					else
						enNewStrength = SignalStrengthType.Low;
				}
			}
			catch(Exception xp)
			{
				bugHandler.Log(xp, "CyreZo");

			}
			finally
			{ }
			
		}

		/// <summary>
		/// Handlers run synchronously in order; an exception in one stops the remaining ones and is
		/// logged.
		/// </summary>
		private void onNetworkSelected(int code, string message)
		{
            try
            {
                if (NetworkSelected != null)
                {
                    foreach (StateChangedDelegate del in NetworkSelected.GetInvocationList())
                        del(NetworkType.WLAN, code, message);
                }
            }
            catch (Exception xp)
            {
                bugHandler.Log(xp, "CyreZo");
            }
            finally { }
			
		}
		
		/// <summary>
		/// Fetches the DHCP address lazily whenever none is stored, then raises TrafficOccurred on
		/// thread-pool threads through BeginInvoke so the monitor thread does not wait for
		/// listeners.
		/// </summary>
		private void onTrafficOccurred(int sent, int recd)
		{
            try
            {

                if (curConInfo.IPAddress.Length == 0 || curConInfo.IPAddress == "0.0.0.0")
                {
                    bool isEnabled;
                    string ipAddress;
                    string ipSubnet;

                    DevicesUtil.getDHCPData(device.Name, out isEnabled, out ipSubnet, out ipAddress);
                    curConInfo.IPAddress = ipAddress;
                }


                if (TrafficOccurred != null)
                {
                    foreach (TrafficOccurredDelegate del in TrafficOccurred.GetInvocationList())
                        del.BeginInvoke(NetworkType.WLAN, sent, recd, null, null);
                }
            }
            catch (Exception xp)
            {
                bugHandler.Log(xp, "CyreZo");

            }
		}
        //Onnetworkstate changed event Handler call
		private void onNetworkStateChanged(int code, string message, BaseNetwork.NetworkStateType newState)
		{
            try
            {
                if (NetworkStateChanged != null)
                {
                    foreach (ZMUtilities.NetworkStateChangedDelegate del in NetworkStateChanged.GetInvocationList())
                        del(NetworkType.WLAN, code, message, newState);
                }
            }
            catch (Exception xp)
            {
                bugHandler.Log(xp, "CyreZo");

            }
            finally { }
		}

		/// <summary>
		/// Each handler is invoked asynchronously; a null list means no networks or a stop notice.
		/// </summary>
		private void onNetworksAutoScanned(Network[] networks, int code, string message)
		{

            try
            {
                if (NetworksAutoScanned != null)
                {
                    foreach (NetworksAutoScannedDelegate del in NetworksAutoScanned.GetInvocationList())
                        del.BeginInvoke(NetworkType.WLAN, networks, code, message, null, null);
                }
            }
            catch (Exception xp)
            {
                bugHandler.Log(xp, "CyreZo");

            }
            finally { }
		}

		/// <summary>
		/// Asynchronous through BeginInvoke, so listeners may see strength changes out of order
		/// relative to other events.
		/// </summary>
		private void onSignalStrengthChanged(SignalStrengthType enNewRssi)
		{
            try
            {


                if (SignalStrengthChanged != null)
                {
                    foreach (SignalStrengthDelegate del in SignalStrengthChanged.GetInvocationList())
                        del.BeginInvoke(NetworkType.WLAN, enNewRssi, null, null);
                }
            }
            catch (Exception xp)
            {
                bugHandler.Log(xp, "CyreZo");

            }
            finally { }
		}

		/// <summary>
		/// Asynchronous like the other monitor events.
		/// </summary>
		private void onRadioStatusChanged(bool enNewRadioStatus)
		{
            try
            {
                if (RadioStatusChanged != null)
                {
                    foreach (RadioStatusDelegate del in RadioStatusChanged.GetInvocationList())
                        del.BeginInvoke(NetworkType.WLAN, enNewRadioStatus, null, null);
                }
            }
            catch (Exception xp)
            {
                bugHandler.Log(xp, "CyreZo");

            }
            finally { }
		}
        //OnConnection State Changed Event Handler call
		private void onConnectionStateChanged(int code, string message)
		{
            // Any code except 10202 clears the IP, profileName and zmProfile before handlers run;
            // 10202 fetches the DHCP address first so handlers see it in ConnectInfo.
            try
            {
                if (code != 10202)
                {
                    curConInfo.IPAddress = "";
                    this.profileName = "";
                    this.zmProfile = null;
                }
                else if (code == 10202)
                {
                    bool isEnabled;
                    string ipAddress;
                    string ipSubnet;

                    DevicesUtil.getDHCPData(device.Name, out isEnabled, out ipSubnet, out ipAddress);
                    curConInfo.IPAddress = ipAddress;
                }

                if (ConnectionStateChanged != null)
                {
                    foreach (StateChangedDelegate del in ConnectionStateChanged.GetInvocationList())
                        del(NetworkType.WLAN, code, message);
                }

            }
            catch (Exception xp)
            {
                bugHandler.Log(xp, "CyreZo");

            }
		}
		
		/// <summary>
		/// Clears the cache and sends listeners a null list; CloseDevice uses it before stopping
		/// the thread.
		/// </summary>
		private void SetNetworksNull()
		{
			foundNetworks = null;
			onNetworksAutoScanned(foundNetworks, 11003, "Device Closed");
		}
		/// <summary>
		/// Overwrites the fixed-name profile with an open placeholder profile and applies it; only
		/// if both native calls succeed are the connection flags cleared and the network unbound.
		/// It sets isCriticalActRunning and leaves it set, so each caller resets it in its own
		/// finally.
		/// </summary>
		private bool Disassociate()
		{
			bool bRetVal = false;
			SEBRING_WLAN_PROFILE_V1 pProfile;
			pProfile = new SEBRING_WLAN_PROFILE_V1();
            try
            {
                lock (this)
                {
                    isCriticalActRunning = true;
                }
                pProfile.szProfileName = STR_INTEL_WLAN_PROFNAME;
                // Placeholder SSID so the applied profile no longer names the previous network.
                pProfile.szSSID = "00";

                pProfile.bAutoDNSEnabled = true;
                pProfile.bDHCPEnabled = true;
                pProfile.bSSOAvailable = true;

                //Added for WEP implementation
                pProfile.EncryMethod = NET_ENCRYPTION_TYPE.ET_OPEN;

                //Added for PEAP
                pProfile.sz1xRoamingUsername = "anonymous@roaming.example";

                pProfile.WepAlgorithm = PM_WEP_ALGORITHM.PM_WEP_NONE;
                pProfile.enOpMode = OPER_MODE.OM_INFRASTRUCTURE;

                // SetProfile is attempted only after CreateNewProfile succeeds.
                if (SEBRING_API.CreateNewProfile(pProfile))
                {
                    if (SEBRING_API.SetProfile(STR_INTEL_WLAN_PROFNAME))
                    {
                        isCurrentConnected = isCurrentConnecting = false;
                        bRetVal = true;
                        currentNetwork = null;
                        curNetState = NetworkStateType.Disconnected;

                    }
                }
            }
            catch (Exception xp)
            {
                bugHandler.Log(xp, "CyreZo");
            }
			return bRetVal;
		}
		
		#region IDevice Members

		/// <summary>
		/// Does nothing and never throws.
		/// </summary>
		public override void RefreshDeviceData()
		{

            try
            {
            }
            catch (Exception xp)
            {
                bugHandler.Log(xp, "CyreZo");
            }
		}

		
		/// <summary>
		/// Initialize and begin resources needed to maintain a connection
		/// </summary>
		public override bool OpenDevice()
		{
            // OpenDevice returns true whenever no exception escapes, even if the API failed to
            // load or no matching adapter was found, since retVal is overwritten below.
            bool retVal = false;
			int i;
			IntPtr pAdapter;
			uint devCount;
			SEBRING_WLAN_ADAPTERINFO adapterInfo;
			try
			{
                // A repeated open only marks the device ready; the thread and MTU are left as they
                // are.
                if (openCalled)
                {
                    bugHandler.Log(LogInfoLevel.Error, "Device already opened.", "CyreZo");
                    isReady = true;
                    return true;
                }
                // The critical flag keeps any running monitor thread away from the native API
                // until the finally block clears it.
                lock (this)
                {
                    isCriticalActRunning = true;
                    openCalled = true;
                }
                //Load the Sebring Api.
                retVal = SEBRING_API.LoadSebringAPI();
                //Enumerate the devices
                devCount = 0;

                // devCount receives the adapter count and pAdapter points to a contiguous array of
                // SEBRING_WLAN_ADAPTERINFO.
                retVal = SEBRING_API.EnumerateDevices(out pAdapter, ref devCount);

                // With no adapter list, no thread is started and the device is still marked ready
                // below.
                if (pAdapter != IntPtr.Zero)
                {
                    i = 0;
                    adapterInfo = new SEBRING_WLAN_ADAPTERINFO();

                    // Stops at the first adapter whose name contains "2100". When none matches, i
                    // ends equal to devCount.
                    while (i < devCount)
                    {
                        //Marshal the new Data from the native side.
                        adapterInfo = (SEBRING_WLAN_ADAPTERINFO)Marshal.PtrToStructure(pAdapter, typeof(SEBRING_WLAN_ADAPTERINFO));
                        // Search for the Sebring Adapter, (it says intel cause it's based on intel's wifi) 
                        if (adapterInfo.szAdapterName.IndexOf("2100") >= 0)
                        {
                            break;

                        }
                        i++;
                        //We would need to marshal this by hand since we are creating free memory space over at the c# area,
                        //so we would need to free it.
                        Marshal.DestroyStructure(pAdapter,typeof(SEBRING_WLAN_ADAPTERINFO));
                        // Same stride rule as in getAPList; the matched entry is left undestroyed
                        // because its fields are read after the loop.
                        pAdapter = (IntPtr)((Int64)pAdapter + Marshal.SizeOf(adapterInfo));
                         

                    }
                    //if the adapter was found
                    if (i < devCount)
                    {
                        ((NetworkAdapter)device).MACAddress = formatMACAddress(adapterInfo.szAdapterMacAddress);
                        // Copies firmware and driver strings from the adapter entry found by the
                        // loop.
                        device.Firmware = adapterInfo.szFirmwareVersion;
                        device.Driver = adapterInfo.szDriverVersion;
                        device.SupportedNetworks.setSupport(NetworkType.WLAN, true);
                        device.Manufacturer = "Intel";
                        // GetRadioState reports 1 for on; SetRadioState(0) is the value the
                        // Enabled setter sends to turn the radio on, so an off radio is switched
                        // on here and then re-read.
                        byte isEnabled = 0;
                        SEBRING_API.GetRadioState(ref isEnabled);
                        enabled = isEnabled == 1;

                        if (!enabled)
                            SEBRING_API.SetRadioState(0);
                        
                        SEBRING_API.GetRadioState(ref isEnabled);
                        enabled = isEnabled == 1;
                        
                        // Clears any association from earlier use; failure is only logged and
                        // opening continues.
                        if (Disassociate())
                        { }
                        else
                            bugHandler.Log(LogInfoLevel.Information, "Unable  to disassociate any existing connections.", "CyreZo");

						//Start the thread that will maintain datat ...
						bugHandler.Log(LogInfoLevel.Information, "Initializing thread...", "CyreZo");
						// Sets continueThread before the thread exists so its first pass starts
						// monitoring.
						startThread();
                        bugHandler.Log(LogInfoLevel.Information, "Beginning thread...", "CyreZo");
                        // CloseDevice ends the thread and closes its event, so each open starts new ones.
                        shutdownDevice = new ManualResetEvent(false);
                        thrdSebring = new Thread(new ThreadStart(this.runSebringProcesses));
                        thrdSebring.IsBackground = true;
                        thrdSebring.Start();
                        
                        
						
                    }

                    
                }

                // Marks the device ready and the open successful regardless of the native results
                // above.
                isReady = retVal = true;

                
                try
                {
                    bugHandler.Log(LogInfoLevel.Information, "Retrieving current MTU of " + device.DescriptiveName,"CyreZo");
                    // If the read or parse throws, the 1496 setting is skipped and mtuValue keeps
                    // its earlier value, which CloseDevice writes back.
                    mtuValue = Int32.Parse(mtuSettings.GetMTU(device.DescriptiveName));
                    bugHandler.Log(LogInfoLevel.Information, "MTU = " + mtuValue.ToString(), "CyreZo");
                    // A reported 0 is replaced by 1500 so CloseDevice never writes back zero.
                    if (mtuValue == 0)
                        mtuValue = 1500;
                    if (mtuSettings.SetMtu(device.DescriptiveName, 1496))
                        bugHandler.Log(LogInfoLevel.Information, "Successfully changed MTU settings(1496).", "CyreZo");
                    else
                        bugHandler.Log(LogInfoLevel.Information, "Fail to changed MTU settings(1496).", "CyreZo");
                }
                catch (Exception xp)
                {
                    bugHandler.Log(xp, "CyreZo");
                }

                bugHandler.Log(LogInfoLevel.Information, "Sebring device successfully opened.", "CyreZo");
                // Listeners are told the open succeeded; the catch path sends 10002 instead.
                onDeviceInitialized(10004, "Device successfully opened.");

			}
			catch(Exception xp)
			{
				bugHandler.Log(xp, "CyreZo");
				onDeviceInitialized(10002,"Unable to open device.");
			}
			finally
			{
                // Ready is set even after a failed open, and the critical flag is always cleared
                // so the thread can run.
                lock (this)
                {
                    isCriticalActRunning = false;
                    isReady = true;
                }
			}
			return retVal;
		}
		/// <summary>
		/// Stop resources ans shut down processes needed to maintain a connection
		/// </summary>
		public override bool CloseDevice()
		{
		
			// True once cleanup reaches SEBRING_API.Terminate without an exception; thread and MTU
			// errors are logged in their own blocks and do not change it.
			bool retVal;
			retVal = false;
			try
			{
                // Held for the whole close so the monitor thread makes no native calls while
                // things are torn down.
                lock (this)
                {
                    isCriticalActRunning = true;
                }
                try
                {
                    //If we are connected to a wireless network, disconnect from
                    //this connection
                    if(isCurrentConnected)
                        Disconnect();
		
                    // Listeners hear the empty list before the thread stops. ThreadState.Running
                    // is zero, so the mask test below is always zero and stopThread always runs
                    // before the thread is signalled.
                    SetNetworksNull();

                    //shut down and end the thread
                    if( (thrdSebring.ThreadState & (ThreadState.Running)) == 0)
                        stopThread();
                    //if the thread has been started, let it die
                    if( (thrdSebring.ThreadState & ThreadState.Unstarted) != ThreadState.Unstarted)
                    {
                        //signal the thread to shut itself down
                        shutdownDevice.Set();
                        //wait for the thread to stop, abort it if it
                        //does not stop in time
                        if (!thrdSebring.Join(5000))
                        {
                            // Abort is used only when the thread does not finish within 5 seconds
                            // of the signal, with a further 5 second wait afterwards.
                            bugHandler.Log(LogInfoLevel.Information, "Aborting thread...", "CyreZo");
                            thrdSebring.Abort();
                            thrdSebring.Join(5000);
                        }
                        else
                            bugHandler.Log(LogInfoLevel.Information, "Thread terminated normally", "CyreZo");
                    }
                }
                catch (Exception xp)
                {
                    bugHandler.Log(xp, "CyreZo");
                }
                
                try
                {
                    // Writes back the MTU saved in OpenDevice.
                    if (mtuSettings.SetMtu(device.DescriptiveName, mtuValue))
                    {
                        bugHandler.Log(LogInfoLevel.Information, "Successfully changed Previous MTU settings.", "CyreZo");
                    }
                    else
                    {
                        bugHandler.Log(LogInfoLevel.Information, "Fail to changed Previous MTU settings.", "CyreZo");
                    }

                }
                catch (Exception xp)
                {
                    bugHandler.Log(xp, "CyreZo");
                }

                   
				//clean up
				if(shutdownDevice != null)
					shutdownDevice.Close();
				// Terminates the native API after the thread has stopped or been aborted, so no
				// monitor call should still be in progress.
				SEBRING_API.Terminate();
				retVal = true;



			}
			catch(Exception xp)
			{
				bugHandler.Log(xp, "CyreZo");

			}
			finally
			{
                // Clearing openCalled lets the next OpenDevice run the full setup again.
                lock (this)
                {
                    isCriticalActRunning = false;
                    openCalled = false;
                }
			}
			return retVal;
		}
		/// <summary>
		/// Suspend or interrupt any internally running processes
		/// </summary>
		public override bool PauseProcess()
		{
			// Performs no work and always returns true.
			bool bRetVal = false;
			try
			{
				bRetVal = true;
			}
			catch(Exception xp)
			{
				bugHandler.Log(xp, "CyreZo");
			}
			finally
			{}
			return bRetVal;
		}
		
		
		/// <summary>
		/// Resume any internally suspended processes
		/// </summary>
		public override bool ResumeProcess()
		{
			// Performs no work and always returns true.
			bool bRetVal = false;
			
			try
			{
				bRetVal = true;
				
			}
			catch(Exception xp)
			{
				bugHandler.Log(xp, "CyreZo");
			}
			finally
			{}
			
			return bRetVal;
		}
		
		#endregion

		#region IWirelessNetworkDevice Members
		/// <summary>
		/// Returns the shared instance, whose IPAddress is updated in place by the event helpers.
		/// </summary>
		public CurrentConnectionInfo ConnectInfo
		{
			get
			{
				return curConInfo;
			}
		}
		/// <summary>
		/// Called when CyreZo has connected or disconnected to a network
		/// </summary>
		public event StateChangedDelegate ConnectionStateChanged;

		/// <summary>
		/// Force-disconnect from the current network
		/// </summary>
		/// <returns></returns>
		public bool Disconnect()
		{
			// Clears the stored profile and MAC, disassociates, and on success disables TCP/IP and
			// waits 4 seconds. It then raises 10204 and 10603 and returns true unless an exception
			// escaped, even when disassociation failed. The finally block always clears the flags
			// and the bound network and stops the WZCSVC service.
			bool retVal;

			//off the bat we are saying that we are not connected, if we controlled a connection.
			retVal = false;
            try
            {
                lock (this)
                {
                    isCriticalActRunning = true;
                }
                // Cleared before disassociating, so the monitor thread cannot compare against the
                // old AP once the flag is released.
                m_ConnectedProfile = null;
                m_ConnectedMAC = "";

                bugHandler.Log(LogInfoLevel.Information, "Disassociating AP...", "CyreZo");
                if (Disassociate())
                {
                    bugHandler.Log(LogInfoLevel.Information, "Disabling TCP/IP...", "CyreZo");
                    // TCP/IP is disabled only when the placeholder profile was applied; Connect
                    // enables it again.
                    SEBRING_API.DisableTcpip();
                    curNetState = NetworkStateType.Disconnected;
                    lock (this)
                    {
                        currentNetwork = null;
                    }
                    // The sleep runs while isCriticalActRunning is still set, keeping the monitor
                    // thread's native calls off for those 4 seconds.
                    Thread.Sleep(4000);

                }
                onConnectionStateChanged(10204, "WLAN disconnected.");
                // Carries curNetState, which stays at its earlier value if Disassociate failed.
                onNetworkStateChanged(10603, "WLAN network unavailable.", curNetState);
                retVal = true;
            }
            catch (Exception xp)
            {
                bugHandler.Log(xp, "CyreZo");
            }
            finally
            {
                lock (this)
                {
                    this.isCurrentConnected = false;
                    isCurrentConnecting = false;

                    isCriticalActRunning = false;
                    // WZCSVC is stopped on every disconnect, inside the lock and after the flags
                    // are cleared.
                    ZeroConfigSettings.StopService("WZCSVC");
                    if (currentNetwork != null)
                        currentNetwork = null;
                }
            
            }
			return retVal;
		}

		/// <summary>
		/// Force cancelation of any asynchronous process
		/// </summary>
		/// <returns></returns>
		public bool AbortConnection()
		{
			// Same as Disconnect, including its events and its 4 second wait.
			return Disconnect();
		}
		/// <summary>
		/// Applies one profile to the card and waits up to five seconds for the association. On
		/// success the network is bound and the plugin is Connecting until the monitor thread
		/// finds the internet reachable.
		/// </summary>
		private bool Connect(Profile profile)
		{
			// Returns true only when the card associates with the SSID and reports an AP MAC
			// within the polling window.
			bool retVal = false;
			string ssid, wepKey, macAddress = "";
			SEBRING_WLAN_PROFILE_V1 pProfile = new SEBRING_WLAN_PROFILE_V1();
			try
			{
				ssid = ((WLANProfile)profile).GeneralInformation.SSID;
				wepKey = ((WLANProfile)profile).WEPKey;
				pProfile.szProfileName = STR_INTEL_WLAN_PROFNAME;
				pProfile.szSSID = ssid;

				pProfile.bAutoDNSEnabled = true;
				pProfile.bDHCPEnabled = true;
				pProfile.bSSOAvailable = true;
				pProfile.enOpMode = OPER_MODE.OM_INFRASTRUCTURE;

				if (String.IsNullOrEmpty(wepKey))
				{
					pProfile.EncryMethod = NET_ENCRYPTION_TYPE.ET_OPEN;
					pProfile.WepAlgorithm = PM_WEP_ALGORITHM.PM_WEP_NONE;
				}
				else
				{
					// 5 or 10 characters make a 64-bit key, 13 or 26 a 128-bit one.
					pProfile.EncryMethod = NET_ENCRYPTION_TYPE.ET_WEP;
					pProfile.szWEPKey = wepKey;
					// Any key longer than 10 characters is tagged 128-bit and anything shorter
					// 64-bit; other lengths are sent as is.
					pProfile.WepAlgorithm = wepKey.Length > 10 ? PM_WEP_ALGORITHM.PM_WEP_128BIT : PM_WEP_ALGORITHM.PM_WEP_64BIT;
				}

				// SetProfile runs only if CreateNewProfile succeeded, because of the
				// short-circuit.
				if (SEBRING_API.CreateNewProfile(pProfile) && SEBRING_API.SetProfile(STR_INTEL_WLAN_PROFNAME))
				{
					SEBRING_API.EnableTcpip();
					// Up to 10 polls 500 ms apart, each needing both the SSID match and a
					// non-empty AP MAC; the first success ends the loop.
					for (int i = 0; i < 10 && !retVal; i++)
					{
						Thread.Sleep(500);
						retVal = isConnected(ssid) && isConnectedCommand(ssid, ref macAddress);
					}
				}

				if (retVal)
				{
					m_ConnectedProfile = profile;
					// Binding needs the AP MAC to appear in a fresh scan; if it does not, no 10209
					// event is raised, but Connect still returns true and raises NetworkSelected.
					setCurrentNetwork(macAddress);
					if (currentNetwork != null)
					{
						// From here the monitor thread waits for the internet check to move the
						// state to Connected with 10202.
						isCurrentConnecting = true;
						curNetState = BaseNetwork.NetworkStateType.Connecting;
						currentNetwork.State = BaseNetwork.NetworkStateType.Connecting;
						onConnectionStateChanged(10209, "WLAN connect.<<" + macAddress + ">>");
					}
					// Set after the state event, which clears them for any code but 10202.
					this.profileName = ssid;
					this.zmProfile = profile;
					onNetworkSelected(10402, "WLAN network selected.<<" + macAddress + ">>");
				}
			}
			catch (Exception xp)
			{
				retVal = false;
				bugHandler.Log(xp, "CyreZo");
			}
			return retVal;
		}

		/// <summary>
		/// Connect to a network from a profile setting
		/// </summary>
		/// <param name="profiles"></param>
		/// <param name="connectedProfile"></param>
		/// <returns></returns>
		public bool Connect(Profile[] profiles, out ZMUtilities.Profile connectedProfile)
		{
			// Tries profiles in array order and stops at the first success; a disabled radio ends
			// the loop at once. A null array throws inside the try, is logged, and false is
			// returned.
			bool retVal = false;
			connectedProfile = null;

			try
			{
                lock (this)
                {
                    // The critical flag is held across all attempts, so the monitor thread neither
                    // scans nor checks the connection while profiles are being applied.
                    isCriticalActRunning = true;
                }
                bMultipleProfiles = true;

				foreach(Profile profile in profiles)
				{
					if(enabled)
					{
                        // The priority is logged only when an extension is present, and the
                        // extension is cast to ProfileExtension1.
                        if (profile.Extension != null)
                        {
                            bugHandler.Log(LogInfoLevel.Error , " Trying to connected with SSID(NonBroadcast) :" + ((WLANProfile)profile).GeneralInformation.SSID + " Priority : " + ((ProfileExtension1)profile.Extension).Priority
                                , "CyreZo");
                        }
						else
							bugHandler.Log(LogInfoLevel.Error , " Trying to connected with SSID(NonBroadcast) :" + ((WLANProfile)profile).GeneralInformation.SSID + " Priority : ----"
                                , "CyreZo");


						//disrupt the connection if we have connected before this point.
						if(Connect(profile))
						{
							retVal = true;
							connectedProfile = profile;
							bugHandler.Log(LogInfoLevel.Error, " WLAN connected with SSID(NonBroadcast) :" + ((WLANProfile)profile).GeneralInformation.SSID, "CyreZo");
							break;
						}
						else
						{
							bugHandler.Log(LogInfoLevel.Error, " FAIL to connected with SSID(NonBroadcast) :" + ((WLANProfile)profile).GeneralInformation.SSID, "CyreZo");
						}

						if(retVal)
						{
							break;
						}
					}
					else
					{
						// A radio that is or becomes disabled stops the whole attempt; no later
						// profile is tried.
						break;
					}

					if(retVal)
					{
						break;
					}

				}
				
			}
			catch(Exception xp)
			{

				bugHandler.Log(xp, "CyreZo");

			}
			finally
			{}
            // Runs after the catch block too, since exceptions are swallowed above, so the flag is
            // always released.
            lock (this)
            {
                isCriticalActRunning = false;
            }
            bMultipleProfiles = false;
			return retVal;
		}	

		#endregion
		#region IWirelessNetworkState Members
		/// <summary>
		/// Occurs when the signal strength of the currently associated WLAN has changed
		/// </summary>
		public event SignalStrengthDelegate SignalStrengthChanged;

		/// <summary>
		/// Called when either an upload or download has occured
		/// </summary>
		public event TrafficOccurredDelegate TrafficOccurred;
		#endregion

		#region INetworkState Members


		/// <summary>
		/// The setter changes only the plugin-level state; no event is raised and
		/// currentNetwork.State is untouched.
		/// </summary>
		public NetworkStateType ActiveState
		{
			get
			{
				return this.curNetState;
			}
			set
			{
				this.curNetState = value;
			}
		}

		public event NetworkStateChangedDelegate NetworkStateChanged;
		#endregion

		#region INetworkSelection Members
		/// <summary>
		/// Obtain a list of available networks for selection
		/// </summary>
		/// <returns></returns>
		public Network[] ScanForNetworks()
		{
			// On-demand scan through getAPList, which also replaces foundNetworks; null is
			// returned when the native list is absent.
			Network[] networks = null;
			try
			{
			
				getAPList(ref networks);
				
			}
			catch(Exception xp)
			{
				bugHandler.Log(xp, "CyreZo");
			}
			return networks;

		}
		/// <summary>
		/// Called when a network has been selected
		/// </summary>
		public event ZMUtilities.StateChangedDelegate NetworkSelected;

		
		/// <summary>
		/// Obtain the currently selected network
		/// </summary>
		public Network Selected
		{
			// The bound network from setCurrentNetwork, or null when unbound.
			get
			{
				return currentNetwork;
			}
		}
		/// <summary>
		/// Set the mode in which the class will handle networks
		/// </summary>
		public NetworkSelectionMode ModeOfSelection
		{
			// The mode is stored and returned as given.
			get
			{
				return netSelMode;
			}
			set
			{
				netSelMode = value;
			}
		}

		/// <summary>
		/// Used for automatically disconnecting and connecting to other network candidates, used in the base class
		/// </summary>
		/// <param name="newNetwork"></param>
		/// <returns></returns>
		public bool SelectNetwork(Network newNetwork)
		{
			// Every call throws NetworkSelectionException with code 10401.
			throw new NetworkSelectionException(10401, "Not implemented in this plugin.");
		}
		#endregion

		#region IAutoscanNetworks Members
		/// <summary>
		/// Called when a network has been auto-detected, this is fired frequently, so there should not be any
		/// problem when using this as a circular reference to another event
		/// </summary>
		public event ZMUtilities.NetworksAutoScannedDelegate NetworksAutoScanned;
		#endregion

		#region IRadio Members

		/// <summary>
		/// The getter returns the cached value that OpenDevice, the monitor thread and the setter
		/// update.
		/// </summary>
		public bool Enabled
		{
			get
			{
				return enabled;

			}
			set
			{
                byte state;
                try
                {
                    lock (this)
                    {
                        isCriticalActRunning = true;
                    }
                    // SetRadioState gets 1 for false and 0 for true, while GetRadioState reports 1
                    // for on; both methods in this class follow that mapping.
                    state = 1;
                    if (value == false)
                        //turn off
                        state = 1;
                    else if (value == true)
                        state = 0;
                    // After a successful set the real state is read back rather than taken from
                    // the request; if the set fails, enabled keeps its old value.
                    if (SEBRING_API.SetRadioState(state))
                    {
                        state = 0;
                        SEBRING_API.GetRadioState(ref state);
                        enabled = state == 1;
                    }

                    //when the radio has been turned off, lets tell listener the the wifi is off
                    if (!enabled)
                        onNetworksAutoScanned(null, 11003, "Auto scanning of networks stop.");

                }
                catch (Exception xp)
                {
                    bugHandler.Log(xp, "CyreZo");
                }
                finally
                {
                    lock (this)
                    {
                        isCriticalActRunning = false;
                    }
                }
			}
		}
		/// <summary>
		/// A plain stored flag with no other effect in this class.
		/// </summary>
		public bool LANOperational
		{
			get
			{
				return lanOperational;

			}
			set
			{
				lanOperational = value;
			}
		}
		public event ZMUtilities.RadioStatusDelegate RadioStatusChanged;
		#endregion

        #region IHibernationStandBy Members

        /// <summary>
        /// Set from outside; the monitor thread reads and clears it once to skip one disconnect on
        /// lost availability.
        /// </summary>
        public bool IsCallFromHibernate
        {
            get
            {
                return isHibernate;
            }
            set
            {
                isHibernate = value;
            }
        }

        /// <summary>
        /// Resets the connection tracking for hibernation without any native call to the card:
        /// clears profile, MAC, state and bound network, waits 4 seconds, then clears both flags.
        /// Returns true unless an exception was thrown.
        /// </summary>
        public bool SetHibernateStandByVariables()
        {
            bool retVal = false;
            // resetting m_ConnectedMAC & m_ConnectedProfile
            try
            {
                lock (this)
                {
                    isCriticalActRunning = true;
                }
                m_ConnectedProfile = null;
                m_ConnectedMAC = "";
                bugHandler.Log(LogInfoLevel.Information, "Setting Hibernation Variables", "CyreZo");

                curNetState = NetworkStateType.Disconnected;
                lock (this)
                {
                    currentNetwork = null;
                }
                // Wait for background onNetworkStateChanged to complete
                Thread.Sleep(4000);

                lock (this) // fix connected verification after hibernate
                { 
                    // Cleared after the wait so the monitor thread's next check starts from
                    // neither flag set and moves a rebound network to Connecting.
                    isCurrentConnecting = isCurrentConnected = false; 
                }
                retVal = true;

            }
            catch (Exception xp)
            {
                retVal = false;
                bugHandler.Log(xp, "CyreZo");
            }
            finally
            {
                lock (this)
                {
                    // Always releases the critical flag and clears isCurrentConnected again, even
                    // after an exception.
                    isCriticalActRunning = isCurrentConnected = false;
                }
            }
            return retVal;
        }
        #endregion
    }
}
