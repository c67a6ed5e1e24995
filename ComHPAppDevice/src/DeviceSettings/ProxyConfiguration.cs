/*
 * Holds a device's proxy settings, with a nullable port and enabled flag.
 */
namespace Com.HP.App.Device.DeviceSettings
{
    public class ProxyConfiguration : IDeviceSettings
    {
        public ProxyConfiguration()
        {
        }

        /// <summary>
        /// The URI array is copied by reference, so changing its elements through one object shows
        /// in the other.
        /// </summary>
        public ProxyConfiguration(ProxyConfiguration proxyConfig)
        {
            ProxyConfigEnabled = proxyConfig.ProxyConfigEnabled;
            ProxyConfigPassword = proxyConfig.ProxyConfigPassword;
            ProxyConfigPort = proxyConfig.ProxyConfigPort;
            ProxyConfigResourceUris = proxyConfig.ProxyConfigResourceUris;
            ProxyConfigUserName = proxyConfig.ProxyConfigUserName;
        }

        public string[] ProxyConfigResourceUris { get; set; }

        public ushort? ProxyConfigPort { get; set; }

        public string ProxyConfigUserName { get; set; }

        public string ProxyConfigPassword { get; set; }

        public bool? ProxyConfigEnabled { get; set; }
    }
}
