/*
 * Tests a singleton service that adds devices reached over HTTP, forwards GET, PUT, DELETE and
 * batched GET requests to them, and raises its addition and removal events again for subscribers.
 * A TestHttpServer plays the device. Once it is disposed, a forced enumeration is expected to drop
 * both devices that were added through it.
 */
using System.Collections;
using Com.HP.App.HPToolkit;
using HPServiceCommunicator;
using Xunit;

namespace HPTests.HPToolkit
{
    public class ServiceWrapperTests
    {
        [Fact]
        public void RequestsReachTheDeviceAndServiceEventsAreReRaised()
        {
            IHPLaserJetService service = HPLaserJetServiceWrapper.Instance();
            // Instance() is expected to return the same object on every call.
            Assert.Same(service, HPLaserJetServiceWrapper.Instance());
            int additions = 0, otherAdditions = 0;
            string[] removed = null;
            int removals = 0;
            // Kept in a variable so that this same delegate can be removed later; the inline
            // handlers cannot be unsubscribed.
            EnumerationAddition other = delegate { otherAdditions++; };
            service.ClientEnumerationAdditionEvent += delegate { additions++; };
            service.ClientEnumerationAdditionEvent += other;
            service.ClientEnumerationRemovalEvent += delegate(string[] guids) { removed = guids; };
            // One removal handler keeps the GUID array and the other counts raises, so the test
            // checks both what is removed and that one event covers the whole batch.
            service.ClientEnumerationRemovalEvent += delegate { removals++; };

            string guid = null, second = null;
            using (TestHttpServer device = new TestHttpServer())
            {
                // Stored before discovery, so a GET of this path gets 200 from the server instead
                // of 404.
                device.Pages["/DevMgmt/ProductConfigDyn.xml"] = "<ProductConfig/>";
                Assert.True(service.GetHttpDevice(device.Address, ServiceCommunicator.ConnectionMethod.Http, ref guid));
                Assert.Equal(1, additions);
                Assert.Equal(1, otherAdditions);
                service.ClientEnumerationAdditionEvent -= other;
                // The same server reached through localhost and its port is expected to be added
                // as a separate device with its own GUID, since the removal event below reports
                // two GUIDs.
                Assert.True(service.GetHttpDevice("localhost:" + device.Port, ServiceCommunicator.ConnectionMethod.Http, ref second));
                Assert.Equal(2, additions);
                // Only the inline handler saw this second addition, so additions is 2 while
                // otherAdditions stays at 1.
                Assert.Equal(1, otherAdditions);

                DeviceResponse response = null;
                // The PUT stores <On/> at /Settings.xml on the server, which is why the second
                // batched GET returns it and why the GET after the DELETE gets 404.
                Assert.True(service.HttpPutRequest(guid, new DeviceRequest { Uri = "/Settings.xml", Body = "<On/>" }, ref response));
                ArrayList responses = null;
                ArrayList requests = new ArrayList { new DeviceRequest { Uri = "/DevMgmt/ProductConfigDyn.xml" }, new DeviceRequest { Uri = "/Settings.xml" } };
                // Responses are expected in the same order as the requests in the list.
                Assert.True(service.HttpMultipleGetRequests(guid, requests, ref responses));
                Assert.Equal("<ProductConfig/>", ((DeviceResponse)responses[0]).Body);
                Assert.Equal("<On/>", ((DeviceResponse)responses[1]).Body);
                Assert.True(service.HttpDeleteRequest(guid, new DeviceRequest { Uri = "/Settings.xml" }, ref response));
                Assert.True(service.HttpGetRequest(guid, new DeviceRequest { Uri = "/Settings.xml" }, ref response));
                Assert.Equal(404, response.StatusCode);
            }

            // The device no longer answers: an enumeration drops it.
            service.ForceDeviceEnumerationInService();
            // Both GUIDs are expected in a single removal event, so removed has two entries and
            // removals is 1.
            Assert.Equal(2, removed.Length);
            Assert.Contains(second, removed);
            Assert.Equal(1, removals);
            ArrayList devices = null;
            Assert.True(service.ReturnListOfDevices(ref devices));
            Assert.DoesNotContain(guid, devices.ToArray());
        }
    }
}
