/*
 * Lists the printers installed on the machine as DeviceInstance objects, one per name in
 * PrinterSettings.InstalledPrinters and in that order; with no printers installed the list is
 * empty.
 */
namespace Com.HP.App.Device.DeviceSearch
{
    using System.Collections.Generic;
    using Com.HP.App.HPTools.LogTools;
    using Com.HP.App.HPTools.Registry;
    using System.Drawing.Printing;

    public class DeviceInstanceList : IDeviceList
    {
        private ILogger m_logger;
        private IRegistry m_registry;

        public DeviceInstanceList(ILogger logger, IRegistry registry)
        {
            m_logger = logger;
            m_registry = registry;
        }

        public override List<DeviceInstance> GetDeviceInstanceList()
        {
            m_logger.LogInfo("enter", LogMessageType.Normal);

            List<DeviceInstance> printerInstances = new List<DeviceInstance>();
            foreach (string printerFriendlyName in PrinterSettings.InstalledPrinters)
            {
                m_logger.LogInfo(string.Format("PrinterInstanceList.GetPrinterInstanceList() adding printerFriendlyName: {0}", printerFriendlyName), LogMessageType.Error);
                // Each entry is built from the printer's display name alone, with false as the
                // second argument for every printer.
                printerInstances.Add(new DeviceInstance(printerFriendlyName, false));
            }

            m_logger.LogInfo("exit", LogMessageType.Normal);
            return printerInstances;
        }
    }
}
