/*
 * Checks LocalDevices and DeviceListSimulator against the printers that SimulatedPrinters copies
 * into a working folder and installs in the registry. The simulator lists four queues, the last of
 * them simulated. FindDevices turns these plus a UPD target into five devices, each with a
 * communication class chosen by its connection. GetDevice finds one by friendly name, optionally
 * also by device type. Each test makes its own SimulatedPrinters, so the installed registry keys
 * are removed when the test ends.
 */
using System.Collections.Generic;
using System.Linq;
using Com.HP.App.Device.Communication;
using Com.HP.App.Device.DeviceSearch;
using Com.HP.App.Device.HPHTTPProxy;
using Com.HP.App.HPTools.Registry;
using Xunit;

namespace HPTests.HPDevice
{
    public class LocalDevicesTests
    {
        [Fact]
        public void SimulatorInstallsItsPrintersIntoTheRegistryAndListsThem()
        {
            using (SimulatedPrinters printers = new SimulatedPrinters())
            {
                // The simulator is given the same logger and registry that SimulatedPrinters later
                // cleans up.
                DeviceListSimulator simulator = new DeviceListSimulator(printers.Logger, printers.Registry);

                List<IDeviceList.DeviceInstance> queues = simulator.GetDeviceInstanceList();
                // Assert.Equal on sequences also checks order, so the simulator must list the
                // queues in this order.
                Assert.Equal(new[] { "HPTests Network Printer", "HPTests WSD Printer", "HPTests USB Printer", "HPTests Simulated Printer" },
                    queues.Select(q => q.FriendlyName));
                Assert.Equal(new[] { false, false, false, true }, queues.Select(q => q.IsSimulated));
                // By the time listing returns, the WSD port name and the target history length are
                // in the registry.
                Assert.Equal(new List<string> { "WSD-HPTests-1" }, printers.Registry.ReadMultiStringValue(RegistryHive.LocalMachine,
                    @"SYSTEM\CurrentControlSet\Control\Print\Printers\HPTests WSD Printer\DsSpooler", "portName"));
                Assert.Equal(1u, printers.Registry.ReadDwordValue(RegistryHive.CurrentUser,
                    @"Software\MellaDor\HP Print Settings\Default Location\Target History", "HistoryLength"));
            }
        }

        [Fact]
        public void FindDevicesMakesDevicesOfTheSupportedQueuesAndUpdTargets()
        {
            using (SimulatedPrinters printers = new SimulatedPrinters())
            using (TestHttpServer wsdDevice = new TestHttpServer(80))
            {
                // The WSD device's MAC is expected to come from this server's Adapters page.
                wsdDevice.Pages["/IoMgmt/Adapters"] = "<Adapters><Adapter><HardwareAddress>AA-BB-CC-00-00-02</HardwareAddress></Adapter></Adapters>";
                LocalDevices local = new LocalDevices(printers.Logger, printers.Registry, new DeviceListSimulator(printers.Logger, printers.Registry));

                List<IHttpCommunication> found = local.FindDevices(null).Select(device => device.HttpCommunication).ToList();

                // Five devices: the four listed queues plus the "HPTests UPD Model" target.
                Assert.Equal(5, found.Count);
                IHttpCommunication network = found.Single(c => c.PrintQueueFriendlyName == "HPTests Network Printer");
                Assert.IsType<HttpWebCommunication>(network);
                // The network device keeps two addresses, and its MAC is given in bare form.
                Assert.Equal(new List<string> { "127.0.0.1", "localhost" }, network.AddressList);
                Assert.Equal("001122334455", network.MacAddress);
                IHttpCommunication wsd = found.Single(c => c.PrintQueueFriendlyName == "HPTests WSD Printer");
                Assert.Equal(DeviceConnectionType.WSD, wsd.ConnectionType);
                Assert.Equal("AA-BB-CC-00-00-02", wsd.MacAddress);
                IHttpCommunication usb = found.Single(c => c.PrintQueueFriendlyName == "HPTests USB Printer");
                Assert.IsType<HttpCompUSBCommunication>(usb);
                Assert.Equal("USB001", usb.PortName);
                IHttpCommunication simulated = found.Single(c => c.PrintQueueFriendlyName == "HPTests Simulated Printer");
                Assert.IsType<HttpCommunicationSimulator>(simulated);
                // The simulated communication answers requests itself; its ProductConfigDyn body
                // contains "Simulated".
                Assert.Contains("Simulated", simulated.HttpGetRequest(new HttpRequest("/DevMgmt/ProductConfigDyn.xml"), false).Body);
                IHttpCommunication upd = found.Single(c => c.PrintQueueFriendlyName == "HPTests UPD Model");
                Assert.Equal("AA-BB-CC-00-00-01", upd.MacAddress);
            }
        }

        [Fact]
        public void GetDeviceFindsAQueueByNameAndType()
        {
            using (SimulatedPrinters printers = new SimulatedPrinters())
            {
                LocalDevices local = new LocalDevices(printers.Logger, printers.Registry, new DeviceListSimulator(printers.Logger, printers.Registry));

                // The port name matches the Standard TCP/IP port key that
                // SimulatedPrinters.Dispose removes.
                Assert.Equal("HPTests_IP_1", local.GetDevice("HPTests Network Printer").HttpCommunication.PortName);
                // An unknown name gives null rather than throwing.
                Assert.Null(local.GetDevice("No Such Printer"));
                // Asking for the plsxml type still finds the simulated queue, whose connection is
                // USB. An unserved path answers 404.
                IHttpCommunication simulated = local.GetDevice("HPTests Simulated Printer", DeviceType.plsxml).HttpCommunication;
                Assert.Equal(DeviceConnectionType.USB, simulated.ConnectionType);
                Assert.Equal("404", simulated.HttpGetRequest(new HttpRequest("/missing.xml"), false).ResponseCode);
            }
        }
    }
}
