namespace Com.HP.App.Device.DeviceSearch
{
    using System;
    using System.Xml;
    using Com.HP.App.Device.Communication;
    using Com.HP.App.Device.HPHTTPProxy;
    using Com.HP.App.HPTools.LogTools;

    /// <summary>
    /// The device class that the supported device list names for each device type.
    /// </summary>
    public class SupportedDevice : IHPDevice
    {
        /// <summary>The device's network adapters, with their HardwareAddress elements.</summary>
        public const string AdaptersPath = "/IoMgmt/Adapters";

        private readonly ILogger m_logger;

        public SupportedDevice(ILogger logger)
        {
            m_logger = logger;
        }

        public IHttpCommunication HttpCommunication { get; set; }

        /// <summary>
        /// Reads the first hardware address of the device's adapters; where the device does not
        /// answer with one, MacAddress stays as it was.
        /// </summary>
        public void StoreMacAddress()
        {
            try
            {
                HttpResponse response = HttpCommunication.HttpGetRequest(new HttpRequest(AdaptersPath), false);
                if (response.ResponseCode.Equals("200"))
                {
                    XmlDocument adapters = new XmlDocument();
                    adapters.XmlResolver = null;
                    adapters.LoadXml(response.Body);
                    XmlNode address = adapters.SelectSingleNode("//*[local-name()='HardwareAddress']");
                    if (address != null)
                    {
                        HttpCommunication.MacAddress = address.InnerText.Trim();
                        return;
                    }
                }
                m_logger.LogInfo(string.Format("No MAC address from the device: {0}", response.ResponseCode), LogMessageType.Info);
            }
            catch (Exception ex)
            {
                m_logger.LogError(string.Format("Reading the MAC address failed: {0}", ex.Message), LogMessageType.Error);
            }
        }
    }
}
