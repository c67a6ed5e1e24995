/*
 * Sets up and tears down the simulated printers used by LocalDevicesTests. The constructor copies
 * every file under data/Simulator in the build output into a fresh folder, keeping subfolders, and
 * makes that folder the current directory. Dispose restores the current directory, deletes the
 * registry keys the simulated printers create, and then releases the folder.
 */
using System;
using System.IO;
using Com.HP.App.HPTools.LogTools;
using Com.HP.App.HPTools.Registry;

namespace HPTests.HPDevice
{
    /// <summary>
    /// A working folder holding data/Simulator (DeviceSimulator.xml, SupportedDeviceList.xml and the
    /// simulated devices' files); on Dispose, the registry keys that its printers install are removed.
    /// </summary>
    public sealed class SimulatedPrinters : IDisposable
    {
        public readonly ILogger Logger = new HPLogger(false);
        public readonly IRegistry Registry = new RegistryImpl(null);
        private readonly TestFolder _folder = new TestFolder();

        public SimulatedPrinters()
        {
            string source = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "Simulator");
            foreach (string file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
            {
                string target = Path.Combine(_folder.Path, file.Substring(source.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
            // The current directory is process-wide, so every test running at the same time sees
            // this change.
            Environment.CurrentDirectory = _folder.Path;
        }

        public void Dispose()
        {
            // Reset first so that the folder is no longer the current directory when it is
            // released.
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            Microsoft.Win32.RegistryKey machine = Microsoft.Win32.Registry.LocalMachine;
            foreach (string printer in new[] { "HPTests Network Printer", "HPTests WSD Printer", "HPTests USB Printer", "HPTests Simulated Printer" })
            {
                // With false, DeleteSubKeyTree does not throw on a missing key, so cleanup works
                // even if a test installed only some of these.
                machine.DeleteSubKeyTree(@"SYSTEM\CurrentControlSet\Control\Print\Printers\" + printer, false);
            }
            machine.DeleteSubKeyTree(@"SYSTEM\CurrentControlSet\Control\Print\Monitors\Standard TCP/IP Port\Ports\HPTests_IP_1", false);
            machine.DeleteSubKeyTree(@"SYSTEM\CurrentControlSet\Enum\IPBusEnumRoot\UMB\WSD-HPTests-1", false);
            // Removes the whole MellaDor tree under the current user, including the target
            // history.
            Microsoft.Win32.Registry.CurrentUser.DeleteSubKeyTree(@"Software\MellaDor", false);
            _folder.Dispose();
        }
    }
}
