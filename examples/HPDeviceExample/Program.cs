// HPDevice as a caller uses it: the print queues of DeviceSimulator.xml (in the working folder) are
// installed into the registry, LocalDevices finds the supported ones (SupportedDeviceList.xml in the
// working folder names their driver), and one request goes to the simulated printer.
using System;
using Com.HP.App.Device.DeviceSearch;
using Com.HP.App.Device.HPHTTPProxy;
using Com.HP.App.HPTools.LogTools;
using Com.HP.App.HPTools.Registry;

namespace HPDeviceExample
{
    class Program
    {
        static void Main(string[] args)
        {
            ILogger logger = new HPLogger(false);
            IRegistry registry = new RegistryImpl(logger);
            DeviceListSimulator simulator = new DeviceListSimulator(logger, registry);
            LocalDevices localDevices = new LocalDevices(logger, registry, simulator);

            foreach (IHPDevice device in localDevices.FindDevices(null))
            {
                Console.WriteLine("{0}: {1} on {2}, addresses {3}, MAC {4}", device.HttpCommunication.PrintQueueFriendlyName,
                    device.HttpCommunication.ConnectionType, device.HttpCommunication.PortName,
                    string.Join(" ", device.HttpCommunication.AddressList ?? new System.Collections.Generic.List<string>()),
                    device.HttpCommunication.MacAddress);
            }

            IHPDevice simulated = localDevices.GetDevice("Example Simulated Printer");
            HttpResponse response = simulated.HttpCommunication.HttpGetRequest(new HttpRequest("/DevMgmt/ProductConfigDyn.xml"), false);
            Console.WriteLine("GET /DevMgmt/ProductConfigDyn.xml: {0} {1}", response.ResponseCode, response.Body);
        }
    }
}
