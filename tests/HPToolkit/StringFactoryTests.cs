/*
 * Tests a factory that picks a culture from an Accept-Language style list and looks up strings in
 * the device's resources, then in its parent model's, then in a global resource file. The static
 * constructor writes the .resources files under data/, relative to the test output folder, before
 * any test runs. $ in a value is filled from the arguments given to GetString.
 */
using System;
using System.Collections;
using System.IO;
using System.Resources;
using Com.HP.App.HPToolkit;
using Xunit;

namespace HPTests.HPToolkit
{
    public class StringFactoryTests
    {
        public StringFactoryTests()
        {
            // The test's configuration names the string folders relative to the test folder.
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
        }

        static StringFactoryTests()
        {
            // Written once: the resource managers keep the files open.
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            // Found holds two $ markers, so a call with one argument shows what happens to the
            // second.
            WriteResources("data/Root/resources/strings/GlobalStrings.properties.resources",
                "Hello", "Hello from everywhere", "Found", "Found $ printers of $");
            WriteResources("data/Products/ModelA/resources/strings/ModelA.resources", "Hello", "Hello from ModelA");
            // BaseModel is Model A's parent, so a Model A device reaches Tray and Blank only
            // through inheritance; Blank holds nothing but a line break.
            WriteResources("data/Products/BaseModel/resources/strings/BaseModel.resources", "Tray", "Base tray", "Blank", "\r\n");
        }

        /// <summary>
        /// Reads the arguments in pairs, key then value, so an even count is expected.
        /// </summary>
        private static void WriteResources(string file, params string[] keysAndValues)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            using (ResourceWriter writer = new ResourceWriter(file))
            {
                for (int i = 0; i < keysAndValues.Length; i += 2)
                {
                    writer.AddResource(keysAndValues[i], keysAndValues[i + 1]);
                }
            }
        }

        [Fact]
        public void StringsComeFromTheDeviceItsParentsOrTheGlobalResource()
        {
            // The first entry gives fr-FR, so its q-value suffix is expected to be dropped.
            StringFactory strings = new StringFactory(null, "fr-FR;q=0.8,en");
            Assert.Equal("fr-FR", strings.CurrentCulture.Name);
            Assert.Equal("ltr", strings.TextDirection);
            Assert.Equal("Hello from everywhere", strings.GetString("Hello"));
            // With one argument only the first $ is replaced: "Found 3 printers of $".
            Assert.Equal("Found 3 printers of $", strings.GetString("Found", "3"));

            strings.StringFactoryDevice = ClientDeviceTests.ModelADevice();
            Assert.Equal("Hello from ModelA", strings.GetString("Hello"));
            Assert.Equal("Base tray", strings.GetString("Tray"));
            // The stored line break is expected back as an empty string, so the lookup is expected
            // to trim values.
            Assert.Equal("", strings.GetString("Blank"));
            Assert.Equal("Found 3 printers of $", strings.GetString("Found", "3"));
        }

        [Fact]
        public void CultureIsTheFirstKnownEntryAndTheChineseTagsAreKept()
        {
            // xx-nothing is not a known culture, so the next entry, de, is expected to give de-DE;
            // with no known entry at all the result is en-US.
            Assert.Equal("de-DE", new StringFactory(null, "xx-nothing,de").CurrentCulture.Name);
            Assert.Equal("en-US", new StringFactory(null, "xx-nothing").CurrentCulture.Name);
            StringFactory chinese = new StringFactory(null, "zh-CHT");
            Assert.Equal("zh-CHT", chinese.CurrentCulture.Name);
            // zh-CHT is expected to be kept as the culture name, with Country set to tw.
            Assert.Equal("tw", chinese.Country);
        }

        [Fact]
        public void MissingKeyGivesThePlaceholderWithOrWithoutADevice()
        {
            StringFactory strings = new StringFactory(null, "ar-SA");
            Assert.Equal("rtl", strings.TextDirection);
            Assert.Equal("Key Nothing not found.", strings.GetString("Nothing"));

            strings.StringFactoryDevice = ClientDeviceTests.ModelADevice();
            // A key missing from the device, its parents and the global file gives the same
            // placeholder as a lookup with no device.
            Assert.Equal("Key Nothing not found.", strings.GetString("Nothing"));
        }
    }
}
