/*
 * Runs the EWS launcher end to end against printers of a test driver that are written into HKLM.
 * Each device is a TestHttpServer on port 80 of a loopback address that serves the setup page.
 * Each test installs printer and port keys, starts the servers it needs and compares the
 * launcher's recorded result string. The registry keys recorded by Install and the test folder are
 * removed in Dispose, which xUnit calls after each test on that test's own instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using Com.HP.App.Device.Discovery;
using Com.HP.App.HPTools.LogTools;
using Com.HP.App.HPTools.Registry;
using Com.HP.EVRARIA.EWSLauncherUI;
using Com.HP.EWSLauncher.IPUtils;
using Xunit;
using Launcher = Com.HP.EVRARIA.EWSLauncher.EWSLauncher;

namespace HPTests.EWSLauncher
{
    /// <summary>
    /// The launcher as Main puts it together, over printers installed into the registry; with
    /// usingMock set, it records the browser and dialog calls in testResultString.
    /// </summary>
    public class EWSLauncherTests : IDisposable
    {
        private const string Driver = "HPTests Launcher Driver";
        private const string Page = "/hp/device/DigitalSendSetupWizard";
        private const string PrintersPath = @"System\CurrentControlSet\Control\Print\Printers\";
        private const string HPPortsPath = @"System\CurrentControlSet\Control\Print\Monitors\HP Standard TCP/IP Port\Ports\";
        /// <summary>
        /// Ports go under one of two monitor keys; the tests install under both.
        /// </summary>
        private const string MSPortsPath = @"System\CurrentControlSet\Control\Print\Monitors\Standard TCP/IP Port\Ports\";
        private readonly IRegistry _registry = new RegistryImpl(null);
        private readonly List<string> _installed = new List<string>();
        private readonly TestFolder _folder = new TestFolder();

        /// <summary>Installs a printer of the test driver with its port monitor's addresses.</summary>
        private void Install(string printer, string portsPath, string ipv4, string ipv6 = null, string hwAddress = null)
        {
            // Port name example: "HPTests Launcher B" gives "HPTests_HPTests_Launcher_B".
            string port = "HPTests_" + printer.Replace(' ', '_');
            _registry.SetStringValue(RegistryHive.LocalMachine, PrintersPath + printer, "Printer Driver", Driver);
            _registry.SetStringValue(RegistryHive.LocalMachine, PrintersPath + printer, "Port", port);
            _registry.SetStringValue(RegistryHive.LocalMachine, portsPath + port, "IPAddress", ipv4);
            if (ipv6 != null)
            {
                // The IPv6 address is stored as a multi-string with a single entry.
                _registry.SetMultiStringValue(RegistryHive.LocalMachine, portsPath + port, "IPV6AddressEx", new List<string> { ipv6 });
            }
            if (hwAddress != null)
            {
                _registry.SetStringValue(RegistryHive.LocalMachine, portsPath + port, "HWAddress", hwAddress);
            }
            // Both keys are recorded as they are installed, so Dispose removes them even when an
            // assertion fails later.
            _installed.Add(PrintersPath + printer);
            _installed.Add(portsPath + port);
        }

        public void Dispose()
        {
            // With false, DeleteSubKeyTree does not throw where the key is already gone. The
            // printer and the port key appear once for each Install call.
            _installed.ForEach(key => Microsoft.Win32.Registry.LocalMachine.DeleteSubKeyTree(key, false));
            _folder.Dispose();
        }

        private static string Launch(params string[] args)
        {
            ILogger logger = new HPLogger(false);
            Launcher launcher = new Launcher(args, logger) { usingMock = true };
            // A new launcher and logger are made for each call, so the two calls in one test share
            // only the registry and the servers.
            launcher.Launch(new PrinterRegInfo(new RegistryImpl(null)), new DeviceDiscovery(new RBacabodMarshaller(), logger), new IPUtils(logger));
            return launcher.testResultString;
        }

        private static TestHttpServer Device(IPAddress address)
        {
            // Binding port 80 needs that port to be free on the given address.
            TestHttpServer device = new TestHttpServer(80, false, address);
            device.Pages[Page] = "<html/>";
            return device;
        }

        [Fact]
        public void OpensThePageAtTheRegisteredIPv4Address()
        {
            Install("HPTests Launcher A", HPPortsPath, "127.0.0.1");
            using (Device(IPAddress.Loopback))
            {
                Assert.Equal("LaunchDefaultBrowser http://127.0.0.1" + Page, Launch("/prod", Driver));
            }
        }

        [Fact]
        public void NamedPrinterIsUsedAndAnIPv4AddressThatDoesNotAnswerFallsBackToIPv6()
        {
            Install("HPTests Launcher A", MSPortsPath, "127.0.0.1");
            Install("HPTests Launcher B", HPPortsPath, "127.0.0.2", "::1");
            using (Device(IPAddress.IPv6Loopback))
            {
                Assert.Equal("LaunchDefaultBrowser http://[::1]" + Page, Launch("/prod", Driver, "/prfn", "HPTests Launcher B"));
            }
        }

        [Fact]
        public void HardwareAddressFindsTheDeviceWhereNoRegisteredAddressAnswers()
        {
            // The devices file maps the MAC, written with colons, to 127.0.0.1. The registry holds
            // the same MAC with dashes and an IPv4 address that does not answer, so the launcher
            // can only reach the page through this file.
            Environment.SetEnvironmentVariable("DISCOVERY_DEVICES_FILE", _folder.Write("devices.txt", "00:11:22:33:44:77 127.0.0.1\n"));
            Install("HPTests Launcher A", MSPortsPath, "127.0.0.2", null, "00-11-22-33-44-77");
            using (Device(IPAddress.Loopback))
            {
                Assert.Equal("LaunchDefaultBrowser http://127.0.0.1" + Page, Launch("/prod", Driver));
            }
        }

        [Fact]
        public void ChoosingOneOfSeveralPrintersOpensItsPageAndCancelOpensNothing()
        {
            Install("HPTests Launcher A", HPPortsPath, "127.0.0.2");
            Install("HPTests Launcher B", HPPortsPath, "127.0.0.1");
            using (Device(IPAddress.Loopback))
            {
                Assert.Equal("LaunchDefaultBrowser http://127.0.0.1" + Page, LaunchChoosing("HPTests Launcher B"));
                // After Cancel the result string stays empty.
                Assert.Equal("", LaunchChoosing(null));
            }
        }

        /// <summary>Launches and, in the InstanceFinderUI that shows, chooses the printer (null: Cancel).</summary>
        private static string LaunchChoosing(string printer)
        {
            // The handler is declared first as null, so the delegate can refer to itself to
            // unsubscribe.
            EventHandler choose = null;
            choose = delegate
            {
                // Idle is raised while the modal chooser runs its message loop. Until a visible
                // InstanceFinderUI exists, the handler returns and waits for the next Idle.
                InstanceFinderUI finder = Application.OpenForms.OfType<InstanceFinderUI>().FirstOrDefault(form => form.Visible);
                if (finder == null)
                {
                    return;
                }
                // It unsubscribes before clicking, so it acts only once and never on a form of a
                // later launch.
                Application.Idle -= choose;
                if (printer == null)
                {
                    ((Button)finder.CancelButton).PerformClick();
                    return;
                }
                ListView list = finder.Controls.OfType<ListView>().Single();
                Assert.Equal(2, list.Items.Count);
                // The printer is found by name, ignoring case.
                list.Items.Cast<ListViewItem>().Single(item => item.Text.Equals(printer, StringComparison.OrdinalIgnoreCase)).Selected = true;
                ((Button)finder.AcceptButton).PerformClick();
            };
            // It must subscribe before Launch, because Launch blocks while the dialog is open.
            Application.Idle += choose;
            return Launch("/prod", Driver);
        }

        [Fact]
        public void NoDriverUnknownDriverOrAPrinterThatDoesNotAnswerShowsTheConnectionError()
        {
            Install("HPTests Launcher A", HPPortsPath, "127.0.0.2");

            // With no arguments, or with a driver no printer uses, the result is the UI name, a
            // space and an empty printer name.
            Assert.Equal("LaunchNoConnectionUI ", Launch());
            Assert.Equal("LaunchNoConnectionUI ", Launch("/prod", "HPTests Unknown Driver"));
            // The printer name follows the UI name and is compared ignoring case.
            Assert.Equal("LaunchNoConnectionUI HPTests Launcher A", Launch("/prod", Driver), ignoreCase: true);
        }

        [Fact]
        public void UrlOfIPv4IPv6AndScopedIPv6Addresses()
        {
            IPUtils utils = new IPUtils(new HPLogger(false));

            Assert.Equal("http://127.0.0.1", utils.GetURLFromNetworkAddr("127.0.0.1"));
            Assert.Equal("http://[fe80::1]", utils.GetURLFromNetworkAddr("fe80::1"));
            // A plain zone such as %4 is dropped from the URL.
            Assert.Equal("http://[fe80::1]", utils.GetURLFromNetworkAddr("fe80::1%4"));
            // "%254" is already the percent-encoded form of "%4" and is kept inside the brackets.
            Assert.Equal("http://[fe80::1%254]", utils.GetURLFromNetworkAddr("fe80::1%254"));
            // A stray leading bracket is dropped before the brackets are added.
            Assert.Equal("http://[fe80::1]", utils.GetURLFromNetworkAddr("[fe80::1"));
            Assert.Equal("", utils.GetURLFromNetworkAddr(""));
        }
    }
}
