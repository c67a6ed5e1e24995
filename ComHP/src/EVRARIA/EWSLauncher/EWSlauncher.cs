/*
 * Reads the printer name, friendly name and culture from the command line, stops Guest accounts
 * with a dialog and a process exit, then finds a reachable network address for the device and
 * opens the default browser at a fixed path on it. Main builds the registry, discovery and IP
 * helpers and passes them to Launch. The constructor has to run first, because Init fills
 * _driverName, _friendlyName and _testCulture, which Launch reads. GetNetworkAddress tries four
 * candidates in order: registry IPv4, registry IPv6, then discovery IPv4 and IPv6 by hardware
 * address. It accepts the first whose URL answers. When Launch gets -1 it shows a connection error
 * dialog; with usingMock set, the browser and dialogs are replaced by a text record in
 * testResultString.
 */
using System;
using System.Security.Principal;
using Microsoft.Win32;
using System.Windows.Forms;

using Com.HP.App.HPTools;
using Com.HP.App.HPTools.HPDebug;
using Com.HP.EVRARIA.EWSLauncherUI;
using Com.HP.App.HPTools.Registry;
using Com.HP.App.Device.Discovery;
using Com.HP.EWSLauncher.IPUtils;

using Com.HP.App.HPTools.LogTools;


namespace Com.HP.EVRARIA.EWSLauncher
{
    /// <summary>
    /// Main class for the EWSLauncher application. 
    /// </summary>
	class Program
	{
		/// <summary>
		/// Main method for the EWSLauncher application. 
		/// </summary>
		/// <param name="args">An array of the command line parameters used by the application
		/// (/prod, /prfn and /culture, each followed by its value)</param>
		[STAThread]
		static void Main(string[] args)
		{
			HPLogger hplogger = new HPLogger(true);
            // The constructor parses the arguments and may end the process for a Guest account
            // before any of the helpers below are built.
            EWSLauncher ewsl = new EWSLauncher(args, hplogger);
			RegistryImpl registryImpl = new RegistryImpl(null);
			PrinterRegInfo printerRegObj = new PrinterRegInfo(registryImpl);
			IRBacabod rbacabodImpl = new RBacabodMarshaller();
			IDeviceDiscovery discovery = new DeviceDiscovery(rbacabodImpl, hplogger);
			IIPUtils iputils = new IPUtils(hplogger);
			// Launch does all the remaining work; Main ignores its outcome and returns when it
			// does.
			ewsl.Launch(printerRegObj, discovery,iputils);
		}
	}


    /// <summary>
    /// Class that controls launching the toolbox
    /// </summary>
	public class EWSLauncher
	{
		private String[] _args;
		/// <summary>
		/// When true, neither the browser nor a dialog is shown; the action that would have
		/// happened is written to _result instead.
		/// </summary>
		private Boolean _usingMock = false;
		private DialogResult _ret;

        private IPrinterRegInfo _printerRegObj;
        private IDeviceDiscovery _deviceDiscovery;
        private IIPUtils _ipUtils;
        private readonly ILogger m_logger;
        public string friendlyName
        {
            get
            {
                return _friendlyName;
            }
        }
        /// <summary>
        /// Holds the last action recorded in mock mode; it stays empty otherwise.
        /// </summary>
        private String _result = "";
        private String _driverName = "";
        /// <summary>
        /// Set from /prfn, or filled from the registry in GetNetworkAddress; it is the key for the
        /// registry lookups of IP and hardware addresses and the name shown in dialogs.
        /// </summary>
        private String _friendlyName = "";
        /// <summary>
        /// Stays empty when no /culture was given; the dialog helpers then pass null instead.
        /// </summary>
        private String _testCulture = "";

		/// <summary>
		/// Constructor for the EWSLauncher class.
		/// </summary>
		/// <param name="args"></param>
		public EWSLauncher(String[] args, ILogger logger)
		{
			_args = args;
			m_logger = logger;
			m_logger.LogInfo(String.Format("EWSLauncher: launched"));
			Init(); 
		}

		/// <summary>
		/// Initialize EWSLauncher.
		/// </summary>
		private void Init()
		{
			int	argc = 0;

			// Null or empty args leave every name empty and skip the Guest check; Launch then gets
			// -1 for the missing driver name and shows the connection error.
			if(_args != null)
				argc = _args.Length;

			if(argc <= 0)
			{
				DebugOutput.WriteLine("EWSLauncher: Missing arguments - need to specify /prod and optionally /port", 1);
				return;
			}
			else
				DebugOutput.WriteLine("EWSLauncher: Command Line _args: {0}", (int)DebugOutput.Verbosity.Verbose, _args);

            // Array.IndexOf matches a switch exactly and case-sensitively and finds only its first
            // occurrence, or -1 when it is absent. Example: {"/prod","X","/prfn","Y"} gives
            // prodNamePos 0 and friendlyNamePos 2, so _driverName is "X" and _friendlyName is "Y".
            int prodNamePos = Array.IndexOf(_args, "/prod");
            int friendlyNamePos = Array.IndexOf(_args, "/prfn");
			int cultPos = Array.IndexOf(_args, "/culture");
			
			if( (argc > 0) )
			{
				// The value is the element right after its switch, whatever it is, even another
				// switch. A switch in the last position (pos+1 == argc) is ignored, which keeps
				// GetValue in range.
				if(prodNamePos >= 0 && prodNamePos < argc && prodNamePos+1 < argc)
				{
					// setting the printer name
					_driverName = (string)_args.GetValue(prodNamePos + 1);
					DebugOutput.WriteLine("EWSLauncher: _args prod = {0}", (int)DebugOutput.Verbosity.Verbose, _driverName);
				}

                if (friendlyNamePos >= 0 && friendlyNamePos < argc && friendlyNamePos + 1 < argc)
                {
                    // setting the printer friendly name
					_friendlyName = (string)_args.GetValue(friendlyNamePos + 1);
                    DebugOutput.WriteLine("EWSLauncher: _args prfn = {0}", (int)DebugOutput.Verbosity.Verbose, _friendlyName);
                }
				
				if(cultPos >= 0 && cultPos < argc && cultPos+1 < argc)
				{
					// setting the culture
					_testCulture = (string)_args.GetValue(cultPos+1);
					DebugOutput.WriteLine("EWSLauncher: _args culture = {0}", (int)DebugOutput.Verbosity.Verbose, _testCulture);
				}

				// The current Windows identity is checked against the built-in Guest role; a Guest
				// sees the dialog and the process ends with code 0 without reaching Launch.
				WindowsIdentity wi = WindowsIdentity.GetCurrent();
				WindowsPrincipal wp = new WindowsPrincipal(wi);

				if (wp.IsInRole(WindowsBuiltInRole.Guest) == true)
				{
					m_logger.LogInfo(String.Format("EWSLauncher: (Launch): Guest Account, show error message. Here here."));
					LaunchGuestAccountUI( _friendlyName );

					Environment.Exit(0);
				}
			}
		}

		/// <summary>
		/// Launch EWSLauncher
		/// </summary>
		/// <param name="printerRegInfo"></param>
		/// <param name="discovery"></param>
		/// <param name="iputils"></param>
        public void Launch(IPrinterRegInfo printerRegInfo, IDeviceDiscovery discovery, IIPUtils iputils)
		{
            // The helpers are kept in fields because GetNetworkAddress and LaunchNetworkedToolbox
            // read them, so they must be set before any lookup.
            _printerRegObj = printerRegInfo;
            _deviceDiscovery = discovery;
            _ipUtils = iputils;

			m_logger.LogInfo(String.Format("EWSLauncher: Launch called with drivername {0} and friendlyname {1}", _driverName, _friendlyName));
            
            // not using portnumber here, we only need drivername
			int ret = LaunchNetworkedToolbox(_driverName, _friendlyName);

			// Only -1 brings up the dialog; -2 after a cancel and 0 after opening the browser end
			// without further UI.
			if(ret == -1) // device is not connected
			{
				m_logger.LogInfo(String.Format("EWSLauncher: (Launch):LaunchNetworkedToolbox had error, show error message"));
				LaunchNoConnectionUI( _friendlyName );
			}
		}

		/// <summary>
		/// Launch The Networked Toolbox
		/// </summary>
		/// <param name="driverName"></param>
        /// <param name="friendlyName"></param>
        /// <returns></returns>
        private int LaunchNetworkedToolbox(string driverName, string friendlyName)
        {
            // Returns 0 when the browser was opened or recorded, -1 when there is no driver name
            // or no reachable address, and -2 when the address lookup gave back "Cancel".
            m_logger.LogInfo(String.Format("EWSLauncher::LaunchNetworkedToolbox: called with drivername {0} and friendlyname {1}", driverName, friendlyName));
            // Assume we are okay to try to launch
            int ret = 0;

            // GetNetworkAddress reads the field rather than the parameter, and an empty value
            // makes it look the name up by driver name.
            _friendlyName = friendlyName;
				
			// An empty driver name means /prod was missing, so nothing is looked up.
			if(driverName.Length <= 0 )
			{
				DebugOutput.WriteLine("Cannot launch NetworkedToolboxProxy without passing in the driverName", 1);
				ret = -1;
				return ret;
			}


			bool isOkToLaunch = false;

            string launchUrl = String.Empty;

            string ipAddress = GetNetworkAddress(driverName);

            // GetNetworkAddress returns the literal "Cancel" when the registry name lookup
            // produced it.
            if (ipAddress.Equals("Cancel"))
            {
                DebugOutput.WriteLine("User cancelled", 1);
                ret = -2;
                return ret;
            }

            if (ipAddress != null && !ipAddress.Equals(String.Empty))
            {
                // Convert networkAddress to the url
                m_logger.LogInfo(String.Format("EWSLauncher::LaunchNetworkedToolbox: NetworkAddress is {0}", ipAddress));
                launchUrl = _ipUtils.GetURLFromNetworkAddr(ipAddress);

                if (!String.IsNullOrEmpty(launchUrl))
                {
                    launchUrl += "/hp/device/DigitalSendSetupWizard";
                    m_logger.LogInfo(String.Format("EWSLauncher::LaunchNetworkedToolbox: final url to use is {0}", launchUrl));
                    isOkToLaunch = true;
                }
                else
                {
                    m_logger.LogInfo(String.Format("ERROR: EWSLauncher::LaunchNetworkedToolbox:portname and ipaddress is empty"));
                    ret = -1;
                }

            }
            else
            {
                m_logger.LogInfo(String.Format("ERROR: EWSLauncher::LaunchNetworkedToolbox:portname and ipaddress is empty"));
                ret = -1;
            }
   
            // In mock mode the URL is stored as "LaunchDefaultBrowser " plus the URL instead of
            // being opened.
            if (isOkToLaunch == true)
			{
				DebugOutput.WriteLine("EWSLauncher::LaunchNetworkedToolbox: okToLaunch DefaultBrowser with url {0}", 1, launchUrl);

				if (_usingMock == true)
				{
                    _result = "LaunchDefaultBrowser " + launchUrl;
				}
				else
				{
                    OSUtils.LaunchDefaultBrowser(launchUrl);
				}								
			}
			else
			{
				DebugOutput.WriteLine("ERROR: EWSLauncher::LaunchNetworkedToolbox: device is not connected", 1);
				// Setting -1 here covers both branches above that found no usable address.
				ret = -1;
			}

			return ret;
		}

		

        /// <summary>
        /// Retrieve a reachable network address of the device, from the registry or through device discovery
        /// </summary>
        /// <param name="driverName"></param>
        /// <returns></returns>
        private String GetNetworkAddress( String driverName )
        {
            // A candidate address is accepted only if its URL with the fixed path passes
            // IsURLReachable. The first success wins, and an empty string is returned when none
            // answers.
            m_logger.LogInfo(String.Format("EWSLauncher::GetNetworkAddress({0}): Enter", driverName));

            // Without /prfn the friendly name comes from the registry by driver name and is stored
            // in the field, so the later lookups and the error dialog use it.
            if (_friendlyName.Length <= 0)
            {
                // NOTE: if GetFriendlyName couldn't find the device or device is offline, it will return ""                
                _friendlyName = _printerRegObj.GetFriendlyName(driverName);
            }
            else
            {
                m_logger.LogInfo(String.Format("EWSLauncher::GetNetworkAddress: using the commandline friendlyName to get the net address:  {0}", _friendlyName));
            }

            // A "Cancel" from the name lookup is passed up unchanged so that
            // LaunchNetworkedToolbox returns -2.
            if (_friendlyName.Equals("Cancel"))
            {
                return "Cancel";
            }
            

            string ipAddress = string.Empty;
            string destUrl = string.Empty;

            m_logger.LogInfo(String.Format("EWSLauncher::GetNetworkAddress try getting IPv4 Addr from Registry"));
            
            string ipv4Address = _printerRegObj.GetRegIPv4Address(_friendlyName);

            if (!String.IsNullOrEmpty(ipv4Address))
            {
                m_logger.LogInfo(String.Format("EWSLauncher::GetNetworkAddress trying IPv4 Addr from registry:  {0}",ipv4Address));
                destUrl = _ipUtils.GetURLFromNetworkAddr(ipv4Address);
                destUrl += "/hp/device/DigitalSendSetupWizard";
                m_logger.LogInfo(String.Format("EWSLauncher::GetNetworkAddress testing url connection:  {0}", destUrl));
                if (_ipUtils.IsURLReachable(destUrl))
                {
                    ipAddress = ipv4Address;
                }
            }

            // Reached when the registry has no IPv4 address or its URL did not answer.
            if (String.IsNullOrEmpty(ipAddress))
            {
                //
                //failed testing IPv4 Addr, now try IPv6 Addr from registry
                //
                ipAddress = string.Empty;
                destUrl = string.Empty;
                m_logger.LogInfo(String.Format("EWSLauncher::GetNetworkAddress failed testing IPv4 Addr from Registry, now trying IPv6 Addr"));

                string ipv6Address = _printerRegObj.GetRegIPv6Address(_friendlyName);
                if (!String.IsNullOrEmpty(ipv6Address))
                {
                    m_logger.LogInfo(String.Format("EWSLauncher::GetNetworkAddress now trying IPv6 Addr from registry:  {0}", ipv6Address));

                    destUrl = _ipUtils.GetURLFromNetworkAddr(ipv6Address);
                    destUrl += "/hp/device/DigitalSendSetupWizard";
                    m_logger.LogInfo(String.Format("EWSLauncher::GetNetworkAddress testing url connection:  {0}", destUrl));
                    if (_ipUtils.IsURLReachable(destUrl))
                    {
                        ipAddress = ipv6Address;
                    }
                }
                else
                {
                    m_logger.LogInfo(String.Format("EWSLauncher::GetNetworkAddress no IPv6 Addr found in Registry"));
                }
            }
            m_logger.LogInfo(String.Format("EWSLauncher::GetNetworkAddress: finished getting IP address from registry: {0}", ipAddress)); ;

            // Discovery runs only after both registry addresses failed; the hardware address it
            // searches by is itself read from the registry under the friendly name.
            if ((ipAddress == null) || (ipAddress == String.Empty))
            {
                String hwAddress = _printerRegObj.GetMacAddress(_friendlyName);

                if (!String.IsNullOrEmpty(hwAddress))
                {
                    // failed trying the registry IP address, now try device discovery with HW address
                    m_logger.LogInfo(String.Format("EWSLauncher::GetNetworkAddress: failed trying the registry IP address, now try device discovery with HW address: {0}", hwAddress));
                    string destUrl1 = string.Empty;
                    string newIpv4Address = _deviceDiscovery.GetIPv4Address(hwAddress);
                    if (!String.IsNullOrEmpty(newIpv4Address))
                    {
                        destUrl1 = _ipUtils.GetURLFromNetworkAddr(newIpv4Address);
                        destUrl1 += "/hp/device/DigitalSendSetupWizard";
                        m_logger.LogInfo(String.Format("EWSLauncher::GetNetworkAddress testing url connection:  {0}", destUrl1));
                        if (_ipUtils.IsURLReachable(destUrl1))
                        {
                            ipAddress = newIpv4Address;
                        }
                    }
                    // Discovery IPv6 is tried only when the discovered IPv4 address was missing or
                    // unreachable.
                    if (String.IsNullOrEmpty(ipAddress))
                    {
                        string newIpv6Address = _deviceDiscovery.GetIPv6Address(hwAddress);
                        if (!String.IsNullOrEmpty(newIpv6Address))
                        {
                            destUrl1 = _ipUtils.GetURLFromNetworkAddr(newIpv6Address);
                            destUrl1 += "/hp/device/DigitalSendSetupWizard";
                            m_logger.LogInfo(String.Format("EWSLauncher::GetNetworkAddress testing url connection:  {0}", destUrl1));
                            if (_ipUtils.IsURLReachable(destUrl1))
                            {
                                ipAddress = newIpv6Address;
                            }
                        }
                        else
                        {
                            m_logger.LogInfo(String.Format("EWSLauncher::GetNetworkAddress failed to get any IP Address through device discovery"));
                        }
                    }
                }
                else
                {
                    m_logger.LogInfo(String.Format("EWSLauncher::GetNetworkAddress no HW Adress is available to try getting the IP Address through device discovery"));
                }
            }

            m_logger.LogInfo(String.Format("EWSLauncher::GetNetworkAddress Exit:  returning {0}", ipAddress), LogMessageType.Exit);
			// Empty here makes LaunchNetworkedToolbox return -1.
			return ipAddress;
        }
            
		/// <summary>
		/// Launch the UI that says guest account is not supported dialog box
		/// </summary>
        private void LaunchGuestAccountUI(string friendlyName)
        {
            m_logger.LogInfo(String.Format("EWSLauncher::LaunchGuestAccountUI Showing Guest Account Not Supported Dialog"));

            // Passes null rather than an empty string when /culture was not given.
            String testCulture = null;
            if (_testCulture != String.Empty)
            {
                testCulture = _testCulture;
            }

            // The form is built even in mock mode, and it is disposed at the end in both branches.
            GuestAccountNotSupportedUI guestAcctUI = new GuestAccountNotSupportedUI(friendlyName, testCulture);
            if (_usingMock == true)
            {
                _result = "LaunchGuestAccountUI " + friendlyName;
            }
            else
            {
                DebugOutput.WriteLine("EWSLauncher (LaunchGuestAccountUI): launching ui", (int)DebugOutput.Verbosity.Detailed);
                // ShowDialog blocks until the user closes the dialog; Close and Dispose then
                // release the form.
                guestAcctUI.ShowDialog();
                DebugOutput.WriteLine("EWSLauncher (LaunchGuestAccountUI): ui close called", (int)DebugOutput.Verbosity.Detailed);
                guestAcctUI.Close();
            }

            guestAcctUI.Dispose();
        }


		/// <summary>
		/// Launch the UI for printers that are not connected, let the user know.
		/// </summary>
        private void LaunchNoConnectionUI(string friendlyName)
        {
            DebugOutput.WriteLine("EWSLauncher (LaunchNoConnectionUI): called", (int)DebugOutput.Verbosity.Detailed);

            String testCulture = null;
            if (_testCulture != String.Empty)
            {
                testCulture = _testCulture;
            }


            // Built the same way as the Guest dialog: null culture unless /culture was given, and
            // disposed in both branches.
            ConnectionErrorUI connUi = new ConnectionErrorUI(friendlyName, testCulture);
            if (_usingMock == true)
            {
                // Records "LaunchNoConnectionUI " plus the friendly name, which testResultString
                // exposes.
                _result = "LaunchNoConnectionUI " + friendlyName;
            }
            else
            {

                DebugOutput.WriteLine("EWSLauncher (LaunchNoConnectionUI): launching ui", (int)DebugOutput.Verbosity.Detailed);
                connUi.ShowDialog();
                DebugOutput.WriteLine("EWSLauncher (LaunchNoConnectionUI): ui close called", (int)DebugOutput.Verbosity.Detailed);
                connUi.Close();
            }

            connUi.Dispose();
        }


        #region UT Helper stuff
        // Unit Test stuff
        public Boolean usingMock
        {
            get
            {
                return _usingMock;
            }
            set
            {
                _usingMock = value;
            }
        }

        /// <summary>
        /// Casts the value to DialogResult and stores it only in mock mode; otherwise the call does
        /// nothing.
        /// </summary>
        public void setDialogResult( int val )
        {
            if (_usingMock == true)
            {
                _ret = (DialogResult)val;
            }

        }

        public String testResultString
        {
            get { return _result; }
        }

        #endregion

	}		// End of class EWSLauncher
}		// End of namespace Com.HP.EVRARIA.EWSLauncher
