namespace Com.HP.EVRARIA.EWSLauncherUI
{
    /// <summary>
    /// Tells that the Guest account cannot open the printer's web page.
    /// </summary>
    public class GuestAccountNotSupportedUI : LauncherDialog
    {
        public GuestAccountNotSupportedUI(string friendlyName, string culture) : base(culture)
        {
            ShowMessage(string.Format("The web page of the printer \"{0}\" cannot be opened from the Guest account.\n\n" +
                "Log on with another account and try again.", friendlyName));
        }
    }
}
