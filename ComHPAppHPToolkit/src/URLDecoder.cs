/*
 * Decodes URL-encoded text: each '+' becomes a space, and each run of consecutive %XX escapes is
 * gathered into bytes and decoded as UTF-8 in one piece. Because the whole run is decoded
 * together, multi-byte characters spread across several escapes come back intact. The encoding
 * argument is accepted, but the bytes are always decoded as UTF-8.
 */
using System;
using System.Text;
using System.Net.Sockets;

namespace Com.HP.App.HPToolkit
{
	/// <summary>
	/// Decodes URL encoded strings.
	/// </summary>
	public class URLDecoder
	{
		public URLDecoder()
		{
		}

        public static String Decode(string s)
        {
            return Decode(s, "UTF-8");
        }


        public static String Decode(string s, string encoding)
        {
            String str = s.Replace('+', ' ');
            int pos;
            int p = 0;
            byte[] tBuf = null;
            int len   = str.Length;
            StringBuilder sb  = new StringBuilder(len);
        
            while((pos = str.IndexOf('%', p)) >= 0)
            {
                sb.Append(str.Substring(p, pos-p));
                /* see if there are more then one "%25XX" continuously
                 * since some browsers do this continuously with long
                 * araay strings.
                 */
                p = pos;
                // Moves pos past the whole run of %XX triples. For "%C3%A9x" with p at 0, the loop
                // stops at pos 6, which gives (6-0)/3 = 2 bytes to decode together.
                for(   ; (pos+2) < len && str[pos] == '%'; pos += 3);
                // The byte buffer is reused across runs and only reallocated when a longer run
                // appears.
                if(tBuf == null || tBuf.Length < (pos-p)/3)
                    tBuf = new byte[(pos-p)/3];
                int n = 0;
                try
                {
                    while(p < pos)
                    {
                        string tStr = str.Substring(p+1, 2);
                        // A non-hex pair ends the run early, and only the n bytes parsed so far
                        // are decoded.
                        tBuf[n] = (Byte) Int32.Parse(tStr, System.Globalization.NumberStyles.AllowHexSpecifier);
                        n++;
                        p += 3;
                    }
                }
                catch(Exception ex)
                {
                    Console.WriteLine("Bad hex: "+ex.Message);
                }

                //HPT-4125....Changed to UTF8 to handle non ASCII chars
                //can't pass in encoding to System.Text.Encoding.UTF8.GetChars(tBuf) 
                //we can pass in encoding type (UTF8) potentially with the URLEncoding 
                //using System.Text.Encoding class.. (browser -> ideCommunicator -> kernelService 
                //-> strings are "%xx encoded ASCII"-> on the way back to browser we encode them back)

                //can't pass in encoding as System.Text.Encoding.ASCII 
                //doesn't handle accents..

                sb.Append(System.Text.Encoding.UTF8.GetChars(tBuf, 0, n));

                // A '%' still at the current position is copied literally. This happens with fewer
                // than two characters after it, or after a bad hex pair.
                if (p < len && s[p] == '%') {
                    sb.Append('%');
                    p++;
                }
            }

            // Text after the last escape is appended unchanged.
            if (p < str.Length) {
                sb.Append(str.Substring(p));
            }

            return sb.ToString();
        }
	}
}
