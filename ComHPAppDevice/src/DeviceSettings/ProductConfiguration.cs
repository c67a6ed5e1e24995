/*
 * Holds a device's product settings: four editable strings plus identity fields such as serial
 * number and firmware revision that only this class or a subclass can set.
 */
namespace Com.HP.App.Device.DeviceSettings
{
    public class ProductConfiguration : IDeviceSettings
    {
        public ProductConfiguration()
        {
        }

        /// <summary>
        /// Copies only the four editable strings, so the identity fields stay null in the copy; a
        /// null argument throws.
        /// </summary>
        public ProductConfiguration(ProductConfiguration productConfig)
        {
            AssetNumber = productConfig.AssetNumber;
            CompanyName = productConfig.CompanyName;
            ContactPerson = productConfig.ContactPerson;
            FriendlyName = productConfig.FriendlyName;
        }

        public string AssetNumber { get; set; }

        public string CompanyName { get; set; }

        public string ContactPerson { get; set; }

        public string FriendlyName { get; set; }

        public string MakeAndModelBase { get; protected set; }

        public string MakeAndModel { get; protected set; }

        public string SerialNumber { get; protected set; }

        public string ServiceId { get; protected set; }

        public string ProductNumber { get; protected set; }

        public string FwRevision { get; protected set; }
    }
}
