using System.Text;

namespace Com.HP.App.Device.HPHTTPProxy
{
    /// <summary>
    /// URL-encodes text as UTF-8: letters, digits and -_.~ stay, a space becomes '+', every other
    /// byte becomes %XX.
    /// </summary>
    public static class UTF8Encoder
    {
        public static string Encode(string text)
        {
            StringBuilder sb = new StringBuilder();
            foreach (byte b in Encoding.UTF8.GetBytes(text))
            {
                if ((b >= 'a' && b <= 'z') || (b >= 'A' && b <= 'Z') || (b >= '0' && b <= '9') || b == '-' || b == '_' || b == '.' || b == '~')
                {
                    sb.Append((char)b);
                }
                else if (b == ' ')
                {
                    sb.Append('+');
                }
                else
                {
                    sb.Append('%').Append(b.ToString("X2"));
                }
            }
            return sb.ToString();
        }
    }
}
