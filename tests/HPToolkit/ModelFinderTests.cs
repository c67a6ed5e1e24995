/*
 * Tests loading models from one DriverList.xml per subfolder of a drivers folder. The result is a
 * lookup from driver name to model plus a Parents map from model name to the model named in its
 * inherits attribute.
 */
using Com.HP.App.HPToolkit.HPDevice;
using Xunit;

namespace HPTests.HPToolkit
{
    public class ModelFinderTests
    {
        /// <summary>
        /// Model A inherits BaseModel and lists two drivers, and BaseModel lists one.
        /// </summary>
        public const string DriverListXml =
            "<DriverList>" +
            "<Model name=\"Model A\" inherits=\"BaseModel\"><Driver>Driver A PCL</Driver><Driver>Driver A PS</Driver></Model>" +
            "<Model name=\"BaseModel\"><Driver>Driver Base</Driver></Model>" +
            "</DriverList>";

        [Fact]
        public void DriverListsOfEachDriverFolderMapDriversToModelsAndParents()
        {
            using (TestFolder drivers = new TestFolder())
            {
                drivers.Write("driverA/DriverList.xml", DriverListXml);
                drivers.Write("driverB/DriverList.xml", "<DriverList><Model name=\"Model B\"><Driver>Driver B</Driver></Model></DriverList>");
                drivers.Write("noList/readme.txt", "no DriverList.xml here");
                drivers.Write("noDrivers/DriverList.xml", "<DriverList><Model name=\"Model C\"/></DriverList>");
                drivers.Write("noModels/DriverList.xml", "<DriverList/>");
                ModelFinder finder = new ModelFinder();

                // The expected 4 fits both four drivers (two in Model A, one in BaseModel, one in
                // Model B) and four models (including the driverless Model C), so this check does
                // not tell the two counts apart.
                Assert.Equal(4, finder.LoadModels(drivers.Path));
                // Lookup is expected to ignore case: "driver a ps" finds the driver listed as
                // "Driver A PS".
                Assert.Equal("Model A", finder["driver a ps"].name);
                Assert.Equal("Model B", finder["Driver B"].name);
                Assert.Equal("BaseModel", finder.Parents["Model A"]);
                Assert.Null(finder.Parents["Model B"]);
                Assert.Null(finder["Unknown Driver"]);
                // A folder that does not exist is expected to load nothing and return 0 rather
                // than throw.
                Assert.Equal(0, new ModelFinder().LoadModels(System.IO.Path.Combine(drivers.Path, "missing")));
            }
        }
    }
}
