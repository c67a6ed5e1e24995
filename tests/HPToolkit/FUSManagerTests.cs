/*
 * Tests a manager that switches device polling on and off for registered clients by calling their
 * IFUSEvents callback, and tests its shutdown. PollingClient records the PollingEnabled flag of
 * each callback in arrival order, so each assertion compares that list with the sequence of enable
 * and disable calls made on the manager.
 */
using System.Collections.Generic;
using Com.HP.App.HPToolkit;
using Xunit;

namespace HPTests.HPToolkit
{
    public class FUSManagerTests
    {
        private class PollingClient : IFUSEvents
        {
            public readonly List<bool> Calls = new List<bool>();

            public void FUSCallBack(object sender, DevicePollingEventArgs e)
            {
                Calls.Add(e.PollingEnabled);
            }
        }

        [Fact]
        public void RegisteredClientTypesReceivePollingOnAndOff()
        {
            FUSManager manager = new FUSManager();
            PollingClient first = new PollingClient();
            PollingClient second = new PollingClient();
            manager.Register(first);
            manager.Register(second); // same type: ignored

            manager.EnableDevicePolling();
            manager.DisableDevicePolling();
            Assert.Equal(new[] { true, false }, first.Calls);
            Assert.Empty(second.Calls);

            manager.UnRegister(first);
            manager.EnableDevicePolling();
            // The count stays at 2, so the third enable call after UnRegister is expected to reach
            // no client.
            Assert.Equal(2, first.Calls.Count);
        }

        [Fact]
        public void ShutDownDisposesTheModuleAndLaterUnRegisterIsIgnored()
        {
            FUSManager manager = new FUSManager();
            // After ShutDown the test expects ModuleDisposed to be set, and an UnRegister of a
            // client that was never registered to return without throwing.
            manager.ShutDown();
            Assert.True(manager.ModuleDisposed);
            manager.UnRegister(new PollingClient());
        }
    }
}
