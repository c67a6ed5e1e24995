/*
 * Holds a device's ePrint settings: nullable admin and client switches for the email, SIP and
 * mobile-app services, an admin opt-in flag, and nullable registration and cloud-connection
 * states.
 */
namespace Com.HP.App.Device.DeviceSettings
{
    public class ePrintConfiguration : IDeviceSettings
    {
        /// <summary>
        /// Values run 0 to 3 in declared order, so unregistered is the enum's default.
        /// </summary>
        public enum RegistrationState
        {
            unregistered,
            registering,
            registered,
            error
        }

        /// <summary>
        /// Values run 0 to 3 in declared order, so disconnected is the enum's default.
        /// </summary>
        public enum ConnectedToCloudState
        {
            disconnected,
            connecting,
            connected,
            error
        }

        public ePrintConfiguration()
        {
        }

        /// <summary>
        /// Copies each of the nine properties, nulls included, so the copy starts in the same state
        /// as the source.
        /// </summary>
        public ePrintConfiguration(ePrintConfiguration ePrintConfig)
        {
            AdminEmailServiceEnabled = ePrintConfig.AdminEmailServiceEnabled;
            AdminMobileAppsServiceEnabled = ePrintConfig.AdminMobileAppsServiceEnabled;
            AdminOptInEnabled = ePrintConfig.AdminOptInEnabled;
            AdminSipServiceEnabled = ePrintConfig.AdminSipServiceEnabled;
            ClientEmailServiceEnabled = ePrintConfig.ClientEmailServiceEnabled;
            ClientEmailServiceEnabled = ePrintConfig.ClientEmailServiceEnabled;
            ClientMobileAppsServiceEnabled = ePrintConfig.ClientMobileAppsServiceEnabled;
            ClientSipServiceEnabled = ePrintConfig.ClientSipServiceEnabled;
            ePrintConnectedToCloudState = ePrintConfig.ePrintConnectedToCloudState;
            ePrintRegistrationState = ePrintConfig.ePrintRegistrationState;
        }

        public bool? AdminOptInEnabled { get; set; }

        public bool? AdminEmailServiceEnabled { get; set; }

        public bool? AdminSipServiceEnabled { get; set; }
        
        public bool? AdminMobileAppsServiceEnabled { get; set; }
        
        public bool? ClientEmailServiceEnabled { get; set; }
        
        public bool? ClientSipServiceEnabled { get; set; }
        
        public bool? ClientMobileAppsServiceEnabled { get; set; }

        /// <summary>
        /// Null means no state has been set, which differs from unregistered, the value 0.
        /// </summary>
        public RegistrationState? ePrintRegistrationState { get; set; }

        public ConnectedToCloudState? ePrintConnectedToCloudState { get; set; }
    }
}
