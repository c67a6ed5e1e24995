/*
 * Checks ClientDevice, a value container built from the device-definition XML under data/Products.
 * The checks cover inheritance from a parent model, $$...$$ substitution in constructor values,
 * and objects created by reflection from the definitions. CounterObject is the IDeviceObject class
 * a definition names; its constructor gets the owning device and the Start value from the
 * additional info. ModelADevice builds a device from the shipped products. Build makes one from a
 * bare model name for the error cases, which write their own definitions into a temporary folder.
 */
using System;
using System.Collections;
using System.IO;
using Com.HP.App.HPToolkit;
using Com.HP.App.HPToolkit.HPDevice;
using Xunit;

namespace HPTests.HPToolkit
{
    /// <summary>A device object that the definition files name, made by reflection.</summary>
    public class CounterObject : IDeviceObject
    {
        /// <summary>
        /// Kept so the test can confirm the device passes itself in as owner.
        /// </summary>
        public readonly Device Owner;
        public readonly int Start;

        public CounterObject(Device owner, int start)
        {
            Owner = owner;
            Start = start;
        }

        /// <summary>
        /// Holds nothing to release.
        /// </summary>
        public void CleanUp()
        {
        }
    }

    public class ClientDeviceTests
    {
        public static readonly string Products = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "Products");

        /// <summary>The ClientDevice of ModelA (which inherits BaseModel), as a caller builds it from the driver lists.</summary>
        public static ClientDevice ModelADevice()
        {
            ModelFinder finder = new ModelFinder();
            // Loads all definitions under data/Products; the indexer then finds the model for the
            // driver name "Test Driver A".
            finder.LoadModels(Products);
            Hashtable additionalInfo = new Hashtable();
            // This value ends up as CounterObject.Start.
            additionalInfo["Start"] = 5;
            return new ClientDevice(null, "guid-1", null, finder["Test Driver A"], new ArrayList { "Office Printer" },
                "IP_127.0.0.1", new ArrayList { "127.0.0.1" }, 9100, new ArrayList(), "00:11:22:33:44:55", "SN1", null,
                Products, true, true, true, "1.0", finder.Parents, additionalInfo);
        }

        [Fact]
        public void ContainerHoldsInheritedSubstitutedValuesAndReflectedObjects()
        {
            ClientDevice device = ModelADevice();

            // The list runs from the model itself to its parent.
            Assert.Equal(new ArrayList { "ModelA", "BaseModel" }, device.InheritanceList);
            Assert.Equal(25, device["PageCount"]);
            Assert.Equal("Base Model", device.ModelName);
            // The friendly name appears with its space turned into an underscore, followed by the
            // port name and then the first address.
            Assert.Equal("Office_Printer on IP_127.0.0.1 at 127.0.0.1", device["Title"]);
            Assert.Equal(Device.ConnectionOverride.networked, device.OverrideConnection);
            // The colons of the MAC become underscores in the identifier.
            Assert.Equal("00_11_22_33_44_55", device.DeviceIdentifier);

            // The first miss loads the object lists, with the LEDM object manager for an LEDM device.
            CounterObject counter = (CounterObject)device["Counter"];
            // Reflection passed the device itself and the additional-info value 5 to the
            // constructor.
            Assert.Same(device, counter.Owner);
            Assert.Equal(5, counter.Start);
            Assert.Equal("/DevMgmt/ProductStatusDyn.xml", device["StatusPath"]);
        }

        [Fact]
        public void PrinterInfoDeviceUsesTheEmbeddedDefinition()
        {
            PrinterInfo info = new PrinterInfo();
            info.guid = "guid-2";
            info.friendlyNames = new ArrayList { "Lobby Printer" };
            info.isConnected = true;
            // With no definition folder given, the device is built from the embedded definition.
            ClientDevice device = new ClientDevice(null, info, null, null);

            Assert.Equal("guid-2", device.DevGuid);
            Assert.Equal("Lobby Printer", device.FriendlyName);
            // "ThisDevice" resolves to the container itself, while an unknown name gives null
            // rather than throwing.
            Assert.Same(device, device["ThisDevice"]);
            Assert.Null(device["Unknown"]);
        }

        [Fact]
        public void UnknownSubstitutionOrANonDeviceObjectClassIsRefusedAndNoFriendlyNameIsEmpty()
        {
            using (TestFolder products = new TestFolder())
            {
                products.Write("Bad/Bad.xml", "<DeviceDefinition><ConstructorList><ValueList>" +
                    "<Value name=\"Name\" dataType=\"string\">$$Missing$$</Value></ValueList></ConstructorList></DeviceDefinition>");
                products.Write("Plain/Plain.xml", "<DeviceDefinition><ConstructorList/><ObjectList>" +
                    "<Object name=\"Text\" assembly=\"mscorlib\"><ClassName>System.Text.StringBuilder</ClassName><ParameterList/></Object>" +
                    "</ObjectList></DeviceDefinition>");
                products.Write("Unnamed/Unnamed.xml", "<DeviceDefinition><ConstructorList><ValueList>" +
                    "<Value name=\"Name\" dataType=\"string\">[$$FixedFriendlyName$$]</Value></ValueList></ConstructorList></DeviceDefinition>");

                // An unresolved $$...$$ token fails at construction, and the message names the
                // token.
                Exception substitution = Assert.Throws<DevKitBaseException>(() => Build(products.Path, "Bad"));
                Assert.Contains("$$Missing$$", substitution.Message);
                ClientDevice plain = Build(products.Path, "Plain");
                // Construction succeeds. The refusal comes only when the object is first
                // requested, because StringBuilder does not implement IDeviceObject.
                Exception notDeviceObject = Assert.Throws<DevKitBaseException>(() => plain["Text"]);
                Assert.Contains("System.Text.StringBuilder", notDeviceObject.Message);
                // With an empty friendly-name list, the friendly-name token becomes an empty
                // string, leaving "[]".
                Assert.Equal("[]", Build(products.Path, "Unnamed", new ArrayList())["Name"]);
            }
        }

        private static ClientDevice Build(string products, string model, ArrayList friendlyNames = null)
        {
            DriverListModel driverModel = new DriverListModel();
            driverModel.name = model;
            // This passes a NameValueCollection where ModelADevice passes finder.Parents, and null
            // additional info.
            return new ClientDevice(null, "guid-3", null, driverModel, friendlyNames ?? new ArrayList { model }, "USB001", new ArrayList(), 0,
                new ArrayList(), null, null, model, products, false, true, false, null, new System.Collections.Specialized.NameValueCollection(), null);
        }
    }
}
