/*
 * Keeps the proxy settings shared through Program.Proxy. The constructor first takes host and port
 * from the system proxy, then Load overwrites each field with any value stored under the Proxy
 * registry key, and Save writes all fields back. The password field holds only a 128-character
 * encoded form, converted by Crypt and Decrypt through the Password property.
 */
namespace LicMan
{
    using System;
    using System.Windows.Forms;
    using Microsoft.Win32;
    using System.Net;
    
    public class Proxy
    {
        private bool useProxy;
        private bool defaultProxy;
        private int port;
        /// <summary>
        /// Defaults to true, so local addresses skip the proxy unless a stored or given value
        /// clears it.
        /// </summary>
        private bool bypass = true;
        private string address = "";
        private string user = "";
        private string password = "";

        public Proxy()
        {
			IWebProxy proxy = WebRequest.GetSystemWebProxy();
			
			if(proxy != null)
			{
				Uri test = new Uri("http://www.vendor.example");
				Uri proxyUri = null;
				
				// When GetProxy returns a URI different from the test URI, a proxy applies and its
				// host and port become the settings.
				if((proxyUri = proxy.GetProxy(test)) != test)
				{					
					this.address = proxyUri.Host;
					this.port = proxyUri.Port;
					this.useProxy = true;
				}
			}
			
            this.Load();
        }

        public void Save()
        {
            try
            {
                RegistryKey hk = Registry.LocalMachine;
                RegistryKey rk = hk.CreateSubKey("SOFTWARE\\GalviVel\\Proxy");
                rk.SetValue("proxy-use", useProxy ? 1 : 0);
                rk.SetValue("proxy-default", defaultProxy ? 1 : 0);
                rk.SetValue("proxy-bypass", bypass ? 1 : 0);
                rk.SetValue("proxy-address", address);
                rk.SetValue("proxy-port", port);
                rk.SetValue("proxy-user", user);
                rk.SetValue("proxy-password", Password);
                rk.Close();
            }
            catch (Exception e)
            {
                Program.MsgBox(e.Message);
            }
        }

        public void Load()
        {
            try
            {
                RegistryKey hk = Registry.LocalMachine;
                RegistryKey rk = hk.OpenSubKey("SOFTWARE\\GalviVel\\Proxy");
                if (rk != null)
                {
                    object o;
                    // Values are cast to int, so a stored value of another type throws; the catch
                    // shows the message, and fields read before it keep their new values.
                    if ((o = rk.GetValue("proxy-use")) != null) useProxy = (int)o != 0;
                    if ((o = rk.GetValue("proxy-default")) != null) defaultProxy = (int)o != 0;
                    if ((o = rk.GetValue("proxy-bypass")) != null) bypass = (int)o != 0;
                    if ((o = rk.GetValue("proxy-address")) != null) address = (string)o;
                    if ((o = rk.GetValue("proxy-port")) != null) port = (int)o;
                    if ((o = rk.GetValue("proxy-user")) != null) user = (string)o;
                    // Goes through the setter, so the stored text is encoded again in memory.
                    if ((o = rk.GetValue("proxy-password")) != null) Password = (string)o;
                    rk.Close();
                }
            }
            catch (Exception e)
            {
                Program.MsgBox(e.Message);
            }
        }

        public bool UseProxy
        {
            get { return this.useProxy; }
            set { this.useProxy = value; }
        }

        public bool DefaultProxy
        {
            get { return this.defaultProxy; }
            set { this.defaultProxy = value; }
        }

        public bool Bypass
        {
            get { return this.bypass; }
            set { this.bypass = value; }
        }

        public string Address
        {
            get { return this.address; }
            set { this.address = value; }
        }

        public int Port
        {
            get { return this.port; }
            set { this.port = value; }
        }

        public string User
        {
            get { return this.user; }
            set { this.user = value; }
        }

        public string Password
        {   
            get { return Decrypt(password); }
			set { password = Crypt(value); }
        }

        // random fill the remainder of a string of length 128
        internal string Crypt(string s)
        {
            // Positions 0 to len-1 act as random pads, positions 127-len to 126 hold each pad XOR
            // the matching character, and the last position holds the length plus 33. For "ab",
            // positions 125 and 126 hold pad0 XOR 'a' and pad1 XOR 'b', and position 127 holds 35;
            // the pads differ on each call.
            char[] str = new char[128];
            Random r = new Random();
            for (int i = 0; i < 128; i++)
            {
                str[i] = (char)(r.Next() % 256);
            }
            for (int i = 127 - s.Length; i < 127; i++)
            {
                str[i] = (char)(((str[i - 127 + s.Length]) ^ s[i - 127 + s.Length]) % 256);
            }
            str[127] = (char)(s.Length + 33);
            return new string(str);
        }

        /// <summary>
        /// Reverses Crypt by reading the length from the last character and XORing each stored
        /// character with its pad. Any string not exactly 128 long is replaced by an encoding of
        /// the empty string, so the result is empty, as with the initial empty password.
        /// </summary>
        private string Decrypt(string s)
        {
            if (s.Length != 128)
                s = Crypt("");
            char[] c = s.ToCharArray();
            int n = c[127] - 33;
            string str = "";
            for (int i = 127 - n; i < 127; i++)
            {
                str += ((char)((c[i] ^ c[i - 127 + n]) % 256)).ToString();
            }
            return str;
        }
    }
}
