/*
 * Models a device's network and I/O configuration. NetworkConfiguration forwards every query to an
 * inner NetworkConfiguration given to its constructor. The other classes are plain property
 * holders for the data those queries return: host and domain names, adapters, Wi-Fi scan results,
 * statistics, profiles, keys and error codes. Without an inner instance, queries return null or
 * false, and the three setter paths keep their values in private fields and hand them back from
 * the matching getters. With an inner instance, sets go straight to it and reads prefer its
 * answer. The inner reference is fixed at construction, so an instance never switches between the
 * two modes.
 */
using System;
using System.Collections.Generic; // For the List

namespace Com.HP.App.Device.DeviceSettings
{
/** 
   set I/O Configuration: this is the main command container for this command.
*/

    public class NetworkConfiguration : IDeviceSettings
    {
        // Queue set-requests until Adapter/Oom objects exist
        private NetworkConfiguration m_networkConfig;
        /// <summary>
        /// Radio value held only when there is no inner instance; it stays null until the setter
        /// runs, and the getter falls back to it.
        /// </summary>
        private OnOff? m_wifiAdapterRadioSetting;
        /// <summary>
        /// Network association held only when there is no inner instance; null until first set.
        /// </summary>
        private WiFiNetworkArchitecture m_wiFiNetworkArchitecture;
        /// <summary>
        /// Set to true by SetAccessPointSecurity when there is no inner instance; it is never set
        /// to false, so the only possible values are null (never called) and true.
        /// </summary>
        private bool? m_accessPointSecuritySet ;
        /// <summary>
        /// Passphrase kept alongside m_accessPointSecuritySet; it may itself be null if null was
        /// passed in.
        /// </summary>
        private string m_accessPointPassPhrase;

        /// <summary>
        /// Leaves the inner instance null, so this object ends a chain: queries return null or
        /// false, and the setters store values locally.
        /// </summary>
        public NetworkConfiguration() { }

        /// <summary>
        /// Keeps the given reference as the target of every call; nothing else assigns it, so the
        /// choice is final. A null argument behaves like the parameterless constructor. Chains can
        /// nest, and each call recurses until it reaches an instance with no inner object.
        /// </summary>
        public NetworkConfiguration(NetworkConfiguration networkConfig)
        {
            m_networkConfig = networkConfig;
        }

        /// <summary> I/O Configuration </summary>
        public virtual IoConfiguration GetIoConfiguration()
        {
            IoConfiguration retValue = null ;
            // Same pattern as every query below: delegate to the inner instance if there is one,
            // otherwise return the default (null for objects).
            if (m_networkConfig != null)
            {
                retValue = m_networkConfig.GetIoConfiguration() ;
            }
            return retValue ;
        }

        /** get adapters: get the adapters available for an MFP.
        Get/PUT.
        */
        public virtual List<NetworkAdapter> GetAdapters()
        {
            List<NetworkAdapter> retValue = null ; 
            if (m_networkConfig != null)
            {
                retValue = m_networkConfig.GetAdapters();
            }
            return retValue;
        }

        /// <summary>
        /// Without an inner instance this returns false, so "not supported" and "no inner instance"
        /// give the same answer.
        /// </summary>
        public virtual bool IsWpaPassPhraseSupported()
        {
            bool retValue = false;
            if (m_networkConfig != null)
            {
                retValue = m_networkConfig.IsWpaPassPhraseSupported();
            }
            return retValue;
        }

        public virtual bool IsWirelessSupported()
        {
            bool retValue = false;
            if (m_networkConfig != null)
            {
                retValue = m_networkConfig.IsWirelessSupported();
            }
            return retValue;
        }

        public virtual NetworkStatistics GetWifiAdapterNetworkStats()
        {
            NetworkStatistics retValue = null;
            if (m_networkConfig != null)
            {
                retValue = m_networkConfig.GetWifiAdapterNetworkStats();
            }
            return retValue;
        }

		public virtual List<ProfileStatus> GetEthernetProfiles()
		{
			List<ProfileStatus> retValue = null;
			if (m_networkConfig != null)
			{
				retValue = m_networkConfig.GetEthernetProfiles();
			}
			return retValue;
		}

		/// <summary>
		/// The id goes to the inner instance unchanged; how a null or unknown id is handled depends
		/// on that instance.
		/// </summary>
		public virtual Profile GetSpecificEthernetProfile(string id)
		{
			Profile retValue = null;
			if (m_networkConfig != null)
			{
				retValue = m_networkConfig.GetSpecificEthernetProfile(id);
			}
			return retValue;
		}

		public virtual List<ProfileStatus> GetWifiProfiles()
		{
			List<ProfileStatus> retValue = null;
			if (m_networkConfig != null)
			{
				retValue = m_networkConfig.GetWifiProfiles();
			}
			return retValue;
		}

		public virtual Profile GetSpecificWifiProfile(string id)
		{
			Profile retValue = null;
			if (m_networkConfig != null)
			{
				retValue = m_networkConfig.GetSpecificWifiProfile(id);
			}
			return retValue;
		}

        public virtual List<WifiNetwork> GetWifiNetworks()
        {
            List<WifiNetwork> retValue = null;
            if (m_networkConfig != null)
            {
                retValue = m_networkConfig.GetWifiNetworks();
            }
            return retValue;
        }

        /// <summary>
        /// The ssid is passed through as given; filtering happens in the inner instance.
        /// </summary>
        public virtual List<WifiNetwork> GetWifiNetworksSSID(string ssid)
        {
            List<WifiNetwork> retValue = null;
            if (m_networkConfig != null)
            {
                retValue = m_networkConfig.GetWifiNetworksSSID( ssid );
            }
            return retValue;
        }

		public virtual bool IsEthernetCableConnected()
		{
			bool retValue = false;
			if (m_networkConfig != null)
			{
				retValue = m_networkConfig.IsEthernetCableConnected();
			}
			return retValue;
		}

		public virtual WifiNetwork GetCurrentWiFiNetwork()
		{
			WifiNetwork retValue = null;
			if (m_networkConfig != null)
			{
				retValue = m_networkConfig.GetCurrentWiFiNetwork();
			}
			return retValue;
		}
        public virtual string GetCurrentWiFiHardwareAddress()
        {
            string retValue = null;
            if (m_networkConfig != null)
            {
                retValue = m_networkConfig.GetCurrentWiFiHardwareAddress();
            }
            return retValue;
        }

		/// <summary>
		/// Returns false without an inner instance, the same answer as a device that is not
		/// associated.
		/// </summary>
		public virtual bool IsDeviceAssociatedWithANetwork()
		{
			bool retValue = false;
			if (m_networkConfig != null)
			{
				retValue = m_networkConfig.IsDeviceAssociatedWithANetwork();
			}
			return retValue;
		}

		public virtual List<VsaCode> GetVSAErrorCodes()
		{
			List<VsaCode> retValue = null;
			if (m_networkConfig != null)
			{
				retValue = m_networkConfig.GetVSAErrorCodes();
			}
			return retValue;
		}

		#region Setters

		/// <summary>
		/// Get and set property despite its name. The setter either forwards to the inner instance
		/// or stores locally. The getter starts from the local value and replaces it with the inner
		/// value when that value is non-null. Example: with no inner instance, assigning a value
		/// then reading returns that same value; with an inner instance that reports null, the
		/// getter returns null, because the local field was never written.
		/// </summary>
		public virtual OnOff? SetWifiAdapterRadio
		{
			get
			{
                OnOff? retValue = m_wifiAdapterRadioSetting;
				if (m_networkConfig != null)
				{
					// The null check guards the cast below, which would throw on a null value.
					if (m_networkConfig.SetWifiAdapterRadio != null)
					{
						retValue = (OnOff)m_networkConfig.SetWifiAdapterRadio;
					}
				}
				return (retValue);
			}
			set
			{
				if (m_networkConfig != null)
				{
					m_networkConfig.SetWifiAdapterRadio = value;
				}
				else
				{
					m_wifiAdapterRadioSetting = value;
				}
			}
		}

        /// <summary>
        /// Unlike SetWifiAdapterRadio, the getter takes the inner value whenever an inner instance
        /// exists, even if that value is null, so the local field only matters when there is no
        /// inner instance.
        /// </summary>
        public virtual WiFiNetworkArchitecture SetWifiNetworkAssociation
        {
            get
            {
                WiFiNetworkArchitecture retValue = m_wiFiNetworkArchitecture;
                if (m_networkConfig != null)
                {
                    retValue = m_networkConfig.SetWifiNetworkAssociation ;
                }
                return (retValue);
            }
            set
            {
                if (m_networkConfig != null)
                {
                    m_networkConfig.SetWifiNetworkAssociation = value;
                }
                else
                {
                    m_wiFiNetworkArchitecture = value;
                }
            }
        }

		/// <summary>
		/// Reports true once a passphrase has been set on an instance with no inner object. With an
		/// inner instance, a non-null answer from it replaces the local value; otherwise the local
		/// value, which is null in that mode, is returned.
		/// </summary>
		public virtual bool? GetAccessPointSecurity()
		{
			bool ? retValue = m_accessPointSecuritySet;
			if (m_networkConfig != null)
			{
				if (m_networkConfig.GetAccessPointSecurity() != null)
				{
					retValue = (bool)m_networkConfig.GetAccessPointSecurity();
				}
			}
			return (retValue);
		}

		public virtual string GetAccessPointSecurityPassPhrase()
		{
			string retValue = m_accessPointPassPhrase;
			// The && short-circuits, so the inner call is skipped when there is no inner instance.
			if (m_networkConfig != null && m_networkConfig.GetAccessPointSecurityPassPhrase() != null)
			{
				retValue = m_networkConfig.GetAccessPointSecurityPassPhrase();
			}
			return (retValue);
		}

		/// <summary>
		/// With no inner instance, SetAccessPointSecurity("abc") makes GetAccessPointSecurity()
		/// return true and GetAccessPointSecurityPassPhrase() return "abc". Passing null still
		/// marks security as set. With an inner instance, the local fields stay untouched.
		/// </summary>
		public virtual void SetAccessPointSecurity(string passPhrase)
		{
			if (m_networkConfig != null)
			{
				m_networkConfig.SetAccessPointSecurity(passPhrase);
			}
            else
            {
                m_accessPointPassPhrase = passPhrase;
                m_accessPointSecuritySet = true;
            }
		}

		#endregion

	}

    /// <summary>
    /// Pairs per-device naming data with protocol-level domain data; both parts are null until
    /// assigned.
    /// </summary>
    public class IoConfiguration
    {
        public IoConfiguration() { }
        public IoDeviceConfig IoDeviceConfig { get; set; }
        public IoDeviceProtocolConfig IoDeviceProtocolConfig { get; set; }
    }

    /// <summary> IoDeviceConfig </summary>
    public class IoDeviceConfig
    {
        public IoDeviceConfig() { }
        /// <summary> Host name </summary>
        public string Hostname { get; set; }

        /// <summary> Default host name </summary>
        public string DefaultHostname { get; set; }

        /// <summary> How did this device received its current IP address? </summary>
        public ConfigMethod ConfigMethod { get; set; }
    }

    ///<summary> IoDeviceProtocolConfig (passive use) </summary>
    public class IoDeviceProtocolConfig
    {
        /// <summary>
        /// The plain DomainName sits beside separate IPv4 and IPv6 blocks, each with its own name
        /// and configuration source.
        /// </summary>
        public IoDeviceProtocolConfig()
        {}
        public string DomainName { get; set; }
        public Ipv4DomainName Ipv4DomainName { get; set; }
        public Ipv6DomainName Ipv6DomainName { get; set; }
        /// <summary> Domain Name configuration protocol currently preferred (or last used) </summary>
        public ConfigMethod? CurrentDomainNameConfigByMethod { get; set; }
    }

    /// <summary>
    /// Same shape as Ipv4DomainName, so code handling one protocol can be mirrored for the other.
    /// </summary>
    public class Ipv6DomainName
    {
        public Ipv6DomainName() { }

        public string DomainName { get; set; }

        public DomainNameConfig DomainNameConfig { get; set; }
    }

    public class Ipv4DomainName
    {
        public Ipv4DomainName() { }

        public string DomainName { get; set; }

        public DomainNameConfig DomainNameConfig { get; set; }
    }

    public class DomainNameConfig
    {
        public DomainNameConfig() { }

        public string ConfigurationServer { get; set; }
        /// <summary>
        /// A list of ConfigMethod values; it can hold several methods, and it is null until
        /// assigned.
        /// </summary>
        public List<ConfigMethod> DomainNameConfigList { get; set; }
    }

    ///NetworkAdapter

    ///<summary> A Network Adapter </summary>
    public class NetworkAdapter
    {
        /// <summary>
        /// Every property is nullable or a reference, so a freshly built adapter reports null
        /// everywhere, and null means "not reported" rather than false or zero.
        /// </summary>
        public NetworkAdapter() {}
        /// <summary> Does this adapter currently have power? </summary>
        public Nullable<OnOff> Power { get; set; }

        /// <summary> Whether or not the adapter has been disabled by an Administrator </summary>
        public Nullable<bool> AdminDisabled { get; set; }

        /// <summary> The name of the adapter: could be in a list of HP's official names and can be manufacturer dependent </summary>
        public string Name { get; set; }

        /// <summary> Connectivity Port type: MULTIFUNCTION_PERIPHERAL or PC </summary>
        public string DeviceConnectivityPortType { get; set; }

        /// <summary> Hardware Address: Media Access Control (MAC) address of Network Interface Controller (NIC) </summary>
        public string MacAddress { get; set; }

        public WifiNetwork WifiNetwork { get; set; }

        /// <summary> curStatus=NETWORK_ID_CAPABLE|NETWORK_LINK_UP </summary>
        public Nullable<NetworkStatus> NetworkStatus { get; set; }

        public Nullable<PortConfiguration> SpeedDuplexNegotiationMode { get; set; }

        /// <summary>
        /// Three states: null when unknown, false or true once reported.
        /// </summary>
        public Nullable<bool> IsConnected { get; set; }	

    }

    // ------ WifiNetwork --------
    /// <summary> WirelessNetwork </summary>
    public class WifiNetwork
    {
        public WifiNetwork() {}

        // Service Set Identifier
        public byte[] SSID { get; set; }
		public string BSSID { get; set; }
		/// <summary>
		/// Not nullable, unlike the other enum-valued members here, so an unset mode reads as the
		/// enum's zero value.
		/// </summary>
		public CommunicationMode CommunicationMode { get; set; }
		public string Channel { get; set; }
		public SignalInfo SignalInfo { get; set; }
		/// <summary>
		/// A network can list several encryption types, whereas WifiProfile.EncryptionType holds a
		/// single one.
		/// </summary>
		public List<EncryptionType> EncryptionTypes { get; set; }
		public Nullable<Compatibility> Compatibility {get;set;}
		public Nullable<EnableDisable> WpsSupport {get;set;}

    }

    public class SignalInfo
    {
        public SignalInfo() {}
        /// <summary>
        /// Strength values are strings, so numeric comparisons need parsing; only dBm is numeric,
        /// and it is null when absent.
        /// </summary>
        public string MinSignalStrength { get; set; }
		public string SignalStrength { get; set; }
		public string MaxSignalStrength { get; set; }
		public Nullable<Int32> dBm { get; set; }
		public string Rank { get; set; }
    }

	///<summary> Network Statistics </summary>
    public class NetworkStatistics
    {
        public NetworkStatistics() { }
        /// <summary>
        /// Wired and wireless figures are separate objects; either may be null.
        /// </summary>
        public WiredNetworkStatistics WiredNetworkStatistics { get; set; }
        public WirelessNetworkStatistics WirelessNetworkStatistics { get; set; }
    }

    /// <summary> WiredNetworkStatistics </summary>
    public class WiredNetworkStatistics
    {
        public WiredNetworkStatistics() { }
        public Nullable<Int32> TotalBroadcastPacketsTransmitted { get; set; }
        public Nullable<Int32> TotalBroadcastPacketsReceived { get; set; }
        public Nullable<Int32> TotalUnicastPacketsTransmitted { get; set; }
        public Nullable<Int32> BadPacketsReceived { get; set; }
        public Nullable<Int32> FramingErrorsReceived { get; set; }
        /// <summary>
        /// These counters are not nullable, so a missing value reads as 0 and cannot be told apart
        /// from a real zero count, unlike the nullable counters above.
        /// </summary>
        public Int32 TotalPacketsReceived { get; set; }
        public Int32 TotalPacketsTransmitted { get; set; }
        public Int32 TransmitCollisions { get; set; }
        public Int32 TransmitLateCollisions { get; set; }
        public Int32 TotalUnicastPacketsReceived { get; set; }
        public Int32 UnsendablePackets { get; set; }
    }

        /// <summary> WirelessNetworkStatistics </summary>
    public class WirelessNetworkStatistics
    {
        public WirelessNetworkStatistics() { }
        /// <summary>
        /// Defaults to 0 when never assigned.
        /// </summary>
        public Int32 DownlinkCount { get; set; }
    }

    ///<summary> Profile </summary>
    public class Profile
    {
        public Profile() { }

        /// <summary>
        /// Protected setter: only derived types can set this, so a plain Profile always reports
        /// null here.
        /// </summary>
        public Nullable<Boolean> IsSelected { get; protected set; }

        public NetworkProfile NetworkProfile { get; set; }

		public AdapterProfile AdapterProfile { get; set; }

    }


    ///<summary> Profiles </summary>
    public class Profiles
    {
        public Profiles() { }

		/// <summary>
		/// Null until assigned; an empty list and a null list are different states.
		/// </summary>
		public List<ProfileStatus> ProfileStatus { get; set; }
    }


    ///<summary> ProfileStatus </summary>
    public class ProfileStatus
    {
		public ProfileStatus() {}
        /// <summary>
        /// Both setters are protected, so outside code reads false and null unless a derived type
        /// fills them in.
        /// </summary>
        public Boolean IsSelected { get; protected set; }

        public String Name { get; protected set; }
    }


    /// <summary> NetworkProfile: get network profile All-Networks (Ethernet and 802.11) </summary>
    public class NetworkProfile
    {
        public NetworkProfile() {}

        public IPv4Network IPv4Network { get; set; }

        public IPv6Network IPv6Network { get; set; }
    }

    /// <summary> AdapterProfile: Ethernet/Wireless network profile </summary>
    public class AdapterProfile
    {
        public AdapterProfile() {}

        /// <summary>
        /// Both sub-profiles exist side by side; an Ethernet profile would normally fill only
        /// EthProfile, and a wireless one WifiProfile.
        /// </summary>
        public EthProfile EthProfile { get; set; }
		
		public WifiProfile WifiProfile { get; set; }
    }

    /// <summary> EthProfile: Ethernet specific status items </summary>
    public class EthProfile
    {
        public EthProfile() {}
        public Nullable<PortConfiguration> SpeedDuplexNegotiationMode { get; set; }
        public Nullable<EnableDisable> AutomaticCrossOverMode { get; set; }
        public Nullable<LinkNegotiation> LinkNegotiation { get; set; }
    }

    /// <summary> WifiProfile: 802.11 specific status items </summary>
    public class WifiProfile
    {
        public WifiProfile() {}

		/// <summary> ssid </summary>
        public byte[] SSID {get; set; }
		public string BSSID { get; set; }
		/// <summary>
		/// Nullable here, unlike WifiNetwork.CommunicationMode, so a profile can leave the mode
		/// unspecified.
		/// </summary>
		public Nullable<CommunicationMode> CommunicationMode { get; set; }
		public string Channel { get; set; }
		/// <summary>
		/// A single chosen type, compared with the list a scanned WifiNetwork can advertise.
		/// </summary>
		public Nullable<EncryptionType> EncryptionType { get; set; }
		public Nullable<AuthenticationMode> AuthenticationMode { get; set; }
		public KeyInfo KeyInfo { get; set; }
		public Nullable<Locale> Locale { get; set; }
		/// <summary>
		/// These numeric-looking settings are stored as strings and passed on without parsing or
		/// range checks.
		/// </summary>
		public string IbssChannel { get; set; }
		public string FragmentationThreshold { get; set; }
		public string RTSThreshold { get; set; }
		public string MaxTransmitRate { get; set; }
		public RadioEnabledFeatures RadioEnabledFeatures { get; set; }
		public string IbssBeaconPeriod { get; set; }
		public string IbssAtimWindow { get; set; }
		// Advanced
		public Nullable<TxBufferSize> TxBufferSize { get; set; }
		/// <summary>
		/// Advanced radio settings are all nullable, so a profile can leave any of them
		/// unspecified.
		/// </summary>
		public Nullable<ChannelWidth> ChannelWidth { get; set; }
		public Nullable<Boolean> AmpduAggregation { get; set; }
		public Nullable<Boolean> AmsduAggregation { get; set; }
		public Nullable<Boolean> Greenfield { get; set; }
		public Nullable<WMM> WMM { get; set; }
		public Nullable<GuardInterval> GuardInterval { get; set; }		// Short, Long
        public Nullable<OnOff> PowerSave { get; set; }
	}

	///<summary> WifiProfile KeyInfo </summary>
	///<summary> this class is a container for wep and wpa. </summary>
	public class KeyInfo
	{
		public KeyInfo() {}
		/// <summary>
		/// Holds both key kinds; which one applies is not decided here, and either may be null.
		/// </summary>
		public WepKeys WepKeys { get; set; }
		public WpaPassPhraseInfo WpaPassPhraseInfo { get; set; }
	}

    public class WepKeys
    {
        public WepKeys()
        {
        }

        /// <summary>
        /// Null until assigned; each WepKey carries its own index string.
        /// </summary>
        public List<WepKey> WepKeyList { get; set; }

        // BitDepth of the passsword                     
        public Nullable<WEPBitDepth> WEPBitDepth { get; set; }

        // The index of the current WEPKey
         public WEPKeyIndex WEPKeyIndex { get; set; }
    }

    /// <summary>
    /// Key material is raw bytes, with the index kept as text.
    /// </summary>
    public class WepKey
    {
        public WepKey()
        {
        }

        // Array of WEP key bytes.
        public byte[] WepKeyBytes { get; set; }

        // string correspondign to the array index without the array[x] 
        public string WepArrayIndex { get; set; }
    }

    /// <summary>
    /// Cipher mode, authorization method and passphrase bytes are independent properties; nothing
    /// here checks that they fit together.
    /// </summary>
    public class WpaPassPhraseInfo 
    {
        public WpaPassPhraseInfo() 
        {
        }

        // RSN Encryption cipher mode: OPT_OFF, TKIP, CCMP (AES) or TKIP_OR_CCMP.
        public Nullable<RsnEncryption> RsnEncryption { get; set; }

        // rsn: Rsn Network Authorization Method: IEEE8021X, PSK
        public Nullable<RsnAuthorization> RsnAuthorization { get; set; }
        
        // passPhrase: ASCII passphrase (Between 8 and 63 chars)
        public byte[] PassPhrase { get; set; }
    }

    public class RadioEnabledFeatures
    {
        public RadioEnabledFeatures() { }

        /// <summary>
        /// Protocol lists allow several variants per network type; they are null when not reported.
        /// </summary>
        public Nullable<EnableDisable> IbssAlwaysUp { get; set; }
        public List<IEEE80211Variants> IbssProtocol { get; set; }
        public List<IEEE80211Variants> EssProtocol { get; set; }
    }

    // ------ Errors ------
    /// <summary> VsaCode: a POST message </summary>
    public class VsaCode
    {
        public VsaCode()
        {
        }

        /// <summary> OK, WARN or ERROR </summary>
        public Severity Severity { get; protected set; }
        /// <summary>
        /// Severity, rule number and parameters all have protected setters, so only derived types
        /// can fill them in.
        /// </summary>
        public String RuleNumber { get; protected set; }
        public List<KeyValuePair> VsaParam { get; protected set; }
    }

    /// <summary>
    /// This non-generic class is used instead of the generic KeyValuePair struct from
    /// System.Collections.Generic; the names do not clash because the arity differs.
    /// </summary>
    public class KeyValuePair
    {
        public KeyValuePair()
        {
        }

        public string Key { get; set; }
        /// <summary>
        /// Values are always kept as strings, whatever their meaning.
        /// </summary>
        public string ValueString { get; set; }
    }

    /// <summary> IPv4Network </summary>
    public class IPv4Network
    {
        public IPv4Network() {}

        public Nullable<EnableDisable> IPv4 { get; set; }

        /// <summary>
        /// All addresses and server names are plain strings, with no format checking in this class.
        /// </summary>
        public string IPAddress { get; set; }

        public string SubnetMask { get; set; }

        public string DefaultGateway { get; set; }

        public string DNSServerIPAddress { get; set; }

        public string SecondaryDNSServerIPAddress { get; set; }

        public string WINSServerName { get; set; }

        public string SecondaryWINSServerName { get; set; }

        // curIndex=AUTOIP_LINK_FIRST|INET_ADDR_DHCP|INET_ADDR_BOOTP|INET_ADDR_RARP|INET_ADDR_MANUAL
        public List<ConfigMethod> IPv4AutoAssignmentPriority { get; set; }
    }

    /// <summary> IPv6Network </summary>
    public class IPv6Network
    {
        public IPv6Network() { }

        public Nullable<EnableDisable> IPv6 { get; set; }

        public string PreferredIPAddress { get; set; }

        /// <summary>
        /// Held separately from PreferredIPAddress, and either can be null.
        /// </summary>
        public string IPAddress { get; set; }

        /// <summary> IPAddressPrefixLength: values 1 to 128. </summary>
        public Nullable<Int32> IPAddressPrefixLength { get; set; }

        public string DNSServerIPAddress { get; set; }

        public string SecondaryDNSServerIPAddress { get; set; }

    }

    ///<summary> WiFiNetworkArchitecture </summary>
    /// <summary> AP discovered: Name curIndex receives the value of the valid range
    ///           defined in the attributable's constraint.  See the IEEE spec for further
    ///           description of each network type. </summary>
    public class WiFiNetworkArchitecture
    {

        /// <summary>
        /// Describes the chosen access point. Its SSID is a string, while WifiNetwork.SSID is a
        /// byte array, so any conversion between them happens outside these classes.
        /// </summary>
        public WiFiNetworkArchitecture() { }

        public String AccessPointSSID { get; set; }

        public String AccessPointBSSID { get; set; }

        /// <summary>
        /// Numeric and nullable here, unlike the string strengths in SignalInfo.
        /// </summary>
        public Nullable<Int32> AccessPointSignalStrength { get; set; }

        public Nullable<EncryptionType> AccessPointEncryptionType { get; set; }

        public String AccessPointPassPhrase { get; set; }

        /// <summary>
        /// Kept next to the string passphrase; nothing in this class keeps the two forms in step.
        /// </summary>
        public byte[] AccessPointPassPhraseBytes { get; set; }

        public Nullable <CommunicationMode> AccessPointCommunicationMode { get; set; }
    
        public Nullable<AuthenticationMode> AccessPointAuthenticationMode { get; set; }

        public Nullable<RsnAuthorization> AccessPointRsnAuthorization { get; set; }

        public Nullable<RsnEncryption> AccessPointRsnEncryption { get; set; }

        public Nullable<WEPBitDepth> AccessPointWEPBitDepth { get; set; }

        /// <summary>
        /// Nullable here but not in WepKeys, where an unset index reads as the enum's zero value.
        /// </summary>
        public Nullable<WEPKeyIndex> AccessPointWEPKeyIndex { get; set; }

        public String AccessPointWEPKeyArrayIndex { get; set; }

    }

}
