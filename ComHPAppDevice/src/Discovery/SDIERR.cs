namespace Com.HP.App.Device.Discovery
{
    /// <summary>
    /// Result codes of the discovery SDK (hpzjcd01).
    /// </summary>
    public enum SDIERR
    {
        SDI_SUCCESS = 0,
        SDI_NOT_ENOUGH_CHAR_SPACE = 1,
        SDI_NO_V6_ADDRESSES = 2
    }
}
