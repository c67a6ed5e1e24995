namespace Com.HP.App.Device.DeviceSettings
{
    /// <summary>
    /// A group of device settings.
    /// </summary>
    public interface IDeviceSettings
    {
    }

    // The value types of the settings classes; they have no members.
    public enum OnOff { }
    public enum EnableDisable { }
    public enum ConfigMethod { }
    public enum NetworkStatus { }
    public enum PortConfiguration { }
    public enum CommunicationMode { }
    public enum EncryptionType { }
    public enum Compatibility { }
    public enum LinkNegotiation { }
    public enum AuthenticationMode { }
    public enum Locale { }
    public enum TxBufferSize { }
    public enum ChannelWidth { }
    public enum WMM { }
    public enum GuardInterval { }
    public enum WEPBitDepth { }
    public enum WEPKeyIndex { }
    public enum RsnEncryption { }
    public enum RsnAuthorization { }
    public enum IEEE80211Variants { }
    public enum Severity { }
}
