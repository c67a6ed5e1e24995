namespace Com.HP.EVRARIA.EWSLauncherUI
{
    /// <summary>
    /// Tells that the printer's web page cannot be opened: no printer, or no answer from it.
    /// </summary>
    public class ConnectionErrorUI : LauncherDialog
    {
        public ConnectionErrorUI(string friendlyName, string culture) : base(culture)
        {
            ShowMessage(string.IsNullOrEmpty(friendlyName)
                ? "No printer that uses this driver was found, so its web page cannot be opened."
                : string.Format("The printer \"{0}\" does not answer, so its web page cannot be opened.\n\n" +
                    "Check that the printer is turned on and connected to the network, then try again.", friendlyName));
        }
    }
}
