/*
 * Lists the print queues installed on the machine through DeviceInstanceList and expects both test
 * queues among them. Only the first is also checked to be reported as not simulated.
 */
using Com.HP.App.Device.DeviceSearch;
using Com.HP.App.HPTools.LogTools;
using Com.HP.App.HPTools.Registry;
using Xunit;

namespace HPTests.HPDevice
{
    public class DeviceInstanceListTests
    {
        /// <summary>The test command adds the CUPS queues HPTests-Queue-A and HPTests-Queue-B before the run.</summary>
        [Fact]
        public void InstalledPrintQueuesAreListed()
        {
            var queues = new DeviceInstanceList(new HPLogger(false), new RegistryImpl(null)).GetDeviceInstanceList();

            Assert.Contains(queues, queue => queue.FriendlyName == "HPTests-Queue-A" && !queue.IsSimulated);
            Assert.Contains(queues, queue => queue.FriendlyName == "HPTests-Queue-B");
        }
    }
}
