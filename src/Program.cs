/*
 * Runs the license manager either as a form or as a command-line installer and activator for one
 * application ID. Main refuses non-administrators, then always calls RepairRegistry, which merges
 * application and license values from the 32-bit, 64-bit and virtualized registry locations and
 * rewrites them to both machine views. With arguments, Main parses switches and key=value pairs
 * and copies the proxy settings into the shared Proxy object when /USEPROXY is given. It then
 * either registers the application through Install or fetches and activates a license through
 * DoActivation. Both paths build their web service client through ProductActivation and pass it to
 * SetProxy, and both honour the static Silent flag for message boxes.
 */
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Principal;
using Microsoft.Win32;
using System.Windows.Forms;
using System;
using LicMan.WebReference;
using System.Xml.Serialization;


namespace LicMan
{
    static class Program
    {
		/// <summary>
		/// Created when Program is initialized, so the system proxy and the stored registry values
		/// are loaded before any command-line value overrides them; SetProxy reads it for every
		/// service client.
		/// </summary>
		static Proxy proxy = new Proxy();
		public static Proxy Proxy {get {return Program.proxy;}}
        /// <summary>
        /// Set only by /SILENT while parsing arguments; Install and DoActivation then suppress
        /// their message boxes, but the administrator check in Main runs before parsing and always
        /// shows its box.
        /// </summary>
        static bool Silent = false;
		
        internal enum Multi 
		{ 
			undef, // request from command line
			auto,  // try activation on host, on error create new  
			nou,   // create new license 
			old    // extract license from another host
		}
	
        /// <summary>
        /// True when the current Windows identity belongs to the built-in Administrators role; Main
        /// exits before touching the registry otherwise, since the later steps write under
        /// HKEY_LOCAL_MACHINE.
        /// </summary>
        private static bool IsAdministrator
        {
            get
            {
                using (WindowsIdentity wi = WindowsIdentity.GetCurrent())
                {
                    return new WindowsPrincipal(wi).IsInRole(WindowsBuiltInRole.Administrator);
                }
            }
        }
	
        [STAThread]
        static void Main(string[] argv)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            // Turns off the Expect: 100-continue handshake so web service requests send their body
            // without waiting for an interim server reply.
            ServicePointManager.Expect100Continue = false;
			
			if(!IsAdministrator)
			{ MsgBox("You have not enough rights to use the License Manager application"); return;}

			// Runs on every launch, before the form or any argument is handled, so both paths see
			// the merged registry values.
			RepairRegistry();

            if (argv == null || argv.Length == 0)
            {
                Application.Run(new LicMan());
            }
            else
            {
                bool Activate = false;
				bool install = false;
				string appId = "";
				string appDesc = "";
				string userId = "";
				string userPassword = "";
				bool useProxy = false;
				bool proxyBypass = false;
				bool defaultProxy = false;
				string proxyAddress  = "";
				// Any value other than "0" lets Install ask the service for a missing description.
				string access = "1";	// Guest
				int    proxyPort = 0;
				string proxyUser = "";
				string proxyPwd = "";
                // Stays undef unless a MULTI= argument names AUTO, NEW or OLD; DoActivation then
                // activates only when exactly one license is returned.
                Multi multi = Multi.undef;
								
				if(argv.Length > 0)
				{
                    // Every argument is tested against every pattern, names match without regard
                    // to case, and a later occurrence of the same key overwrites an earlier one;
                    // unknown arguments are ignored.
                    foreach (string x in argv)
                    {
						if(x.ToUpper() == "/SILENT")
							Silent = true;
						if(x.ToUpper() == "/INSTALL")
							install = true;
						if(x.ToUpper() == "/ACTIVATE")
							Activate = true;
						if(x.ToUpper() == "/USEPROXY")
							useProxy = true;

                        // The length check requires at least one character after the prefix, so an
                        // empty value such as SERVERACCESS= leaves the default in place;
                        // surrounding double quotes are stripped from each value.
                        if (x.Length > 13 && x.Substring(0, 13).ToUpper() == "SERVERACCESS=") 
						{ 
							access = x.Substring(13); 
							access = access.Trim('"');
						}

                        if (x.Length > 6 &&   x.Substring(0, 6).ToUpper() == "APPID=") 
						{ appId = x.Substring(6); appId = appId.Trim('"');}

                        if (x.Length > 8 &&   x.Substring(0, 8).ToUpper() == "APPDESC=") 
						{ appDesc = x.Substring(8); appDesc = appDesc.Trim('"'); }
						
                        if (x.Length > 7 &&   x.Substring(0, 7).ToUpper() == "USERID=") 
						{ userId = x.Substring(7); userId = userId.Trim('"');}

                        if (x.Length > 7 &&   x.Substring(0, 7).ToUpper() == "USERPW=") 
						{ userPassword = x.Substring(7); userPassword = userPassword.Trim('"'); }

                        // Only the value yes, in any case and with optional quotes, sets the flag;
                        // any other value leaves it false.
                        if (x.Length > 12 &&  x.Substring(0, 12).ToUpper() == "PROXYBYPASS=" && x.Substring(12).ToLower().Trim('"') == "yes") 
							proxyBypass = true;

                        if (x.Length > 13 &&  x.Substring(0, 13).ToUpper() == "DEFAULTPROXY=" && x.Substring(13).ToLower().Trim('"') == "yes") 
							defaultProxy = true;

                        if (x.Length > 13 &&  x.Substring(0, 13).ToUpper() == "PROXYADDRESS=") 
						{ proxyAddress = x.Substring(13); proxyAddress = proxyAddress.Trim('"'); }

                        // On a non-numeric value TryParse sets proxyPort to 0 rather than keeping
                        // an earlier value.
                        if (x.Length > 10 &&  x.Substring(0, 10).ToUpper() == "PROXYPORT=") 
							int.TryParse(x.Substring(10), out proxyPort);

                        if (x.Length > 10 &&  x.Substring(0, 10).ToUpper() == "PROXYUSER=") 
						{ proxyUser = x.Substring(10); proxyUser = proxyUser.Trim('"'); }

                        if (x.Length > 8 &&   x.Substring(0, 8).ToUpper() == "PROXYPW=") 
						{ proxyPwd = x.Substring(8); proxyPwd = proxyPwd.Trim('"'); }


                        if (x.Length > 6 && x.Substring(0, 6).ToUpper() == "MULTI=")
                        {
                            // Any other value leaves multi as it was.
                            string m = x.Substring(6).ToUpper();
                            if (m == "AUTO")
                                multi = Multi.auto;
                            if (m == "NEW")
                                multi = Multi.nou;
                            if (m == "OLD")
                                multi = Multi.old;
                            userId = userId.Trim('"');
                        }
                    }

                    // Without /USEPROXY the proxy values given on the command line are ignored and
                    // the settings loaded by the Proxy constructor stay in effect.
                    if (useProxy)
                    {
						Proxy.UseProxy = useProxy;
						Proxy.DefaultProxy = defaultProxy;
						Proxy.Address = proxyAddress;
						Proxy.Bypass = proxyBypass;
						Proxy.Port = proxyPort;
						Proxy.User = proxyUser;
						Proxy.Password = proxyPwd;
					}

					// Exactly one of /INSTALL and /ACTIVATE must be present; with both or neither
					// Main returns having done nothing beyond the registry repair.
					if(install && !Activate)
					{
						Install(appId, appDesc, access);
					}
					
					if(!install & Activate)
					{
						bool exec = true;
						// The comparison ignores case, so GUEST or Guest also lead to this check.
						if(userId.ToLower() == "guest")
						{
							// Check if the Log on account is GUEST, which does not require activation
							m1.M1 l32 = new m1.M1(appId, 0, 4);
							// A value of 2 or more from V skips DoActivation entirely; for any
							// other user ID activation always runs.
							if((int)l32.V() >= 2) exec = false;								
						}
						if(exec) DoActivation(appId, userId, userPassword, multi);
					}
                    return;
                }
            }
        }
		
        /// <summary>
        /// Builds a map from application ID to App and then writes it back, so both registry views
        /// end with the same content. Applications values are collected first because license
        /// values are kept only for IDs found there. GetLics skips keys already collected, so
        /// reading several sources adds each license key once and keeps the first description seen.
        /// </summary>
        private static void RepairRegistry()
        {
            Dictionary<string, App> Apps = new Dictionary<string, App>();
			
            using (RegistryKey hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
			{
				if(hklm != null)
				{
					using(RegistryKey rk1 = hklm.OpenSubKey("SOFTWARE\\GalviVel\\Applications"))
					{
						if(rk1 != null)
						{
							foreach (string s in rk1.GetValueNames())
							{
								string d = rk1.GetValue(s).ToString();
								
								App a = new App();
								a.ID = s;
								a.desc = d;
								
								// The same ID can appear in both views; the longer description
								// wins, e.g. "Editor" in one view and "Editor Pro" in the other
								// keeps "Editor Pro".
								if(Apps.ContainsKey(s))
								{
									if(Apps[s].desc.Length < d.Length) Apps[s].desc = d;
								}
								else Apps[s] = a; 
							}
						}
					}
				}
			}
			
            using (RegistryKey hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
			{
				if(hklm != null)
				{
					using(RegistryKey rk1 = hklm.OpenSubKey("SOFTWARE\\GalviVel\\Applications"))
					{
						if(rk1 != null)
						{
							foreach (string s in rk1.GetValueNames())
							{
								string d = rk1.GetValue(s).ToString();
								
								App a = new App();
								a.ID = s;
								a.desc = d;
								
								if(Apps.ContainsKey(s))
								{
									if(Apps[s].desc.Length < d.Length) Apps[s].desc = d;
								}
								else Apps[s] = a; 
							}
						}
					}
				}
			}
			
			// License strings from the VirtualStore location are merged before the machine keys,
			// so their descriptions take precedence for keys present in both.
			using (RegistryKey rk1 = Registry.ClassesRoot.OpenSubKey("VirtualStore\\MACHINE\\SOFTWARE\\Wow6432Node\\GalviVel\\License"))
			{
				if(rk1 != null)
				{
					foreach (string s in rk1.GetValueNames())
					{
						if(Apps.ContainsKey(s))
						{
							string d = rk1.GetValue(s).ToString();
							GetLics(Apps[s].licenses, d);
						}
					}
				}
			}

			using (RegistryKey rk1 = Registry.ClassesRoot.OpenSubKey("VirtualStore\\MACHINE\\SOFTWARE\\Wow6432Node\\GalviVel\\License"))
			{
				if(rk1 != null)
				{
					foreach (string s in rk1.GetValueNames())
					{
						if(Apps.ContainsKey(s))
						{
							string d = rk1.GetValue(s).ToString();
							GetLics(Apps[s].licenses, d);
						}
					}
				}
			}
			
            using (RegistryKey hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
			{
				if(hklm != null)
				{
					using(RegistryKey rk1 = hklm.OpenSubKey("SOFTWARE\\GalviVel\\License"))
					{
						if(rk1 != null)
						{
							foreach (string s in rk1.GetValueNames())
							{
								if(Apps.ContainsKey(s))
								{
									string d = rk1.GetValue(s).ToString();
									GetLics(Apps[s].licenses, d);
								}
							}
						}
					}
				}
			}
			
            using (RegistryKey hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
			{
				if(hklm != null)
				{
					using(RegistryKey rk1 = hklm.OpenSubKey("SOFTWARE\\GalviVel\\License"))
					{
						if(rk1 != null)
						{
							foreach (string s in rk1.GetValueNames())
							{
								if(Apps.ContainsKey(s))
								{
									string d = rk1.GetValue(s).ToString();
									GetLics(Apps[s].licenses, d);
								}
							}
						}
					}
				}
			}

			
            // CreateSubKey opens or creates the key; DeleteSubKey removes only subkeys, so
            // existing values stay and are overwritten by name, and License values for IDs not in
            // the map are left untouched.
            using (RegistryKey hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
			{
				if(hklm != null)
				{
					using(RegistryKey rk1 = hklm.CreateSubKey("SOFTWARE\\GalviVel\\Applications"))
					{
						if(rk1 != null)
						{
							foreach(string t in rk1.GetSubKeyNames())
								rk1.DeleteSubKey(t);
							foreach(string s in Apps.Keys)
							{
								rk1.SetValue(Apps[s].ID, Apps[s].desc);
							}
						}
					}
					
					using(RegistryKey rk1 = hklm.CreateSubKey("SOFTWARE\\GalviVel\\License"))
					{
						if(rk1 != null)
						{
							foreach(string t in rk1.GetSubKeyNames())
								rk1.DeleteSubKey(t);
							foreach(string s in Apps.Keys)
							{
								// Applications with no parsed licenses get no License value
								// written here.
								if(Apps[s].licenses.Count > 0)
								{
									string t = "";
									foreach(Lic l in Apps[s].licenses)
									{
										// Serializes in the format GetLics parses: licenses A with
										// "x" and B with "y" give "A|x|+|B|y|+|".
										t = t + l.appKey + "|" + l.desc + "|+|";
									}
									rk1.SetValue(s, t);
								}
							}
						}
					}
				}
			}

            // Writes the same merged data to the 64-bit view.
            using (RegistryKey hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
			{
				if(hklm != null)
				{
					using(RegistryKey rk1 = hklm.CreateSubKey("SOFTWARE\\GalviVel\\Applications"))
					{
						if(rk1 != null)
						{
							foreach(string t in rk1.GetSubKeyNames())
								rk1.DeleteSubKey(t);
							foreach(string s in Apps.Keys)
							{
								rk1.SetValue(Apps[s].ID, Apps[s].desc);
							}
						}
					}
					
					using(RegistryKey rk1 = hklm.CreateSubKey("SOFTWARE\\GalviVel\\License"))
					{
						if(rk1 != null)
						{
							foreach(string t in rk1.GetSubKeyNames())
								rk1.DeleteSubKey(t);
							foreach(string s in Apps.Keys)
							{
								if(Apps[s].licenses.Count > 0)
								{
									string t = "";
									foreach(Lic l in Apps[s].licenses)
									{
										t = t + l.appKey + "|" + l.desc + "|+|";
									}
									rk1.SetValue(s, t);
								}
							}
						}
					}
				}
			}
        }
		
		
        /// <summary>
        /// Parses a string of "key|desc" entries, each ended by "|+|", and appends a Lic for every
        /// key not yet in lics. Trace for "A|x|+|B|y": the first chunk is "A|x", and the remainder
        /// "B|y" has no separator and is taken whole, giving keys A and B. A chunk with no '|' or
        /// starting with '|' is dropped, and the description is everything after the first '|', so
        /// it may itself contain '|'.
        /// </summary>
        internal static void GetLics(List<Lic> lics, string s) 
        {
            while (s.Length > 0)
            {
                int n = s.IndexOf("|+|");
                string ss = "";
                // n is 0 when the remainder starts with the separator; that case, like n = -1,
                // takes the rest as one chunk, which then fails the key check below and ends
                // parsing.
                if (n > 0)
                {
                    ss = s.Substring(0, n);
                    s = s.Substring(n + 3);
                }
                else
                {
                    ss = s; s = "";
                }
                n = ss.IndexOf('|');
                if (n > 0)
                {
                    string kk = ss.Substring(0, n);
                    // A duplicate key keeps the Lic already in the list, including its
                    // description.
                    bool dup = false;
                    foreach (Lic l in lics)
                    {
                        if (kk == l.appKey)
                        {
                            dup = true;
                        }
                    }
                    
                    if (!dup)
                    {
						Lic l = new Lic();
						l.appKey = kk;
						l.desc = ss.Substring(n + 1);
						
						lics.Add(l);
                    }
                }
            }
        }
		
		
		/// <summary>
		/// Registers appID with a description in the Applications key of both registry views. When
		/// access is not "0", an empty appDesc is filled from the service using the Guest account;
		/// any failure there is swallowed and the description stays as it was, possibly empty.
		/// Nothing is written for an empty appID, and a registry failure shows a message unless
		/// Silent.
		/// </summary>
		static void Install(string appID, string appDesc, string access)
		{
			if(access != "0")
			{
				try
				{
					WebReference.Service s = ProductActivation.GetInstance("Guest", "");
				
					SetProxy(s);
				
					if(appDesc.Length == 0)
						appDesc = s.GetAppDescription(appID);
				}
				catch
				{}
			}
			if(appID.Length > 0)
			{
				try
				{
					using(RegistryKey hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
					{
						if(hklm != null)
						{
							using(RegistryKey rk1 = hklm.CreateSubKey("SOFTWARE\\GalviVel\\Applications"))
							{
								if(rk1 != null) rk1.SetValue(appID, appDesc);
							}
						}
					}
					
					using(RegistryKey hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
					{
						if(hklm != null)
						{
							using(RegistryKey rk1 = hklm.CreateSubKey("SOFTWARE\\GalviVel\\Applications"))
							{
								if(rk1 != null) rk1.SetValue(appID, appDesc);
							}
						}
					}
				}
				catch(Exception)
				{
					if(!Silent)MsgBox("Failed to register application");
				}
			}
		}
		
		/// <summary>
		/// Asks the service for the licenses of appId for this client version, picks one according
		/// to multi, activates it and stores the returned key and description in the License value
		/// of both registry views. An early return or finding no suitable license ends with no
		/// message, while service error codes and exceptions are reported unless Silent.
		/// </summary>
		public static void DoActivation(string appId, string userId, string userPassword, Multi multi)
		{
            try
            {
				string ver = (string)new m1.M1(appId, 0, 3).V(); // get client's exe-version

                WebReference.Service client = ProductActivation.GetInstance(userId, userPassword);

                Program.SetProxy(client);
                LicenseResult lr = client.GetLicensesOf(appId, ver);

                if (lr.ErrorCode == ActivationError.None) 
                {
                    License license = null;

                    // For undef a license is chosen only when exactly one is returned. auto and
                    // old pick the single license with a non-empty HostID and return without
                    // activating when two or more have one; auto then falls back, like nou, to the
                    // first license with an empty HostID. Example for auto: HostIDs "" and "H1"
                    // pick the "H1" license, "H1" and "H2" return, and "" and "" pick the first.
                    switch(multi)
					{
						case Multi.undef:
							if(lr.Licenses.Length == 1)
								license = lr.Licenses[0];
							break;
						
						case Multi.auto:
							foreach (License l in lr.Licenses) 
								if (l.HostID.Length > 0) 
								{
									if (license != null) return; // several hosts which correspond
									license = l;
								}
							if (license == null) 
								foreach (License l in lr.Licenses) 
									if (l.HostID.Length == 0) 
									{
										license = l;
										break;
									}
							break;
							
						case Multi.nou:
							foreach (License l in lr.Licenses) 
									if (l.HostID.Length == 0) 
									{
										license = l;
										break;
									}
							break;
							
						case Multi.old:
							foreach (License l in lr.Licenses) 
								if (l.HostID.Length > 0) 
								{
									if (license != null) return; // several hosts which correspond
									license = l;
								}
							break;
					}
					
                    if (license != null) 
                    {
                        ActivationResult ar = client.ActivateLicense(license.LicenseID, ver);

                        if (ar.ErrorCode == ActivationError.None)
                        {
							if (!String.IsNullOrEmpty(ar.LicenseKey))
							{
								// save the new <lic, desc> for the client application registry
								bool found = false;
								
								string p = "";
								// Reads the current value through the process's default registry
								// view; a missing key or value yields an empty string.
								using (RegistryKey k1 = Registry.LocalMachine.OpenSubKey("SOFTWARE\\GalviVel\\License"))
								{
									if (k1 != null)
									{
										p = k1.GetValue(appId, "").ToString();
									}
								}
								
								string u = "";
								// Rebuilds the stored string entry by entry in the format GetLics
								// reads, replacing the description of the entry whose key equals
								// the new key. Example: "A|x|+|" with new key B and description
								// "y" becomes "A|x|+|B|y|+|", and with key A and description "z"
								// becomes "A|z|+|". Entries with no '|' after their first
								// character are dropped.
								while (p.Length > 0)
								{
									int n = p.IndexOf("|+|");
									string ss = "";
									if (n > 0)
									{
										ss = p.Substring(0, n);
										p = p.Substring(n + 3);
									}
									else
									{
										ss = p; p = "";
									}
									n = ss.IndexOf('|');
									if (n > 0)
									{
										string k = ss.Substring(0, n);
										string d = ss.Substring(n + 1);
		
										if (k == ar.LicenseKey)
										{
											d = ar.Description; 
											found = true;
										}
				
										u = u + k + "|" + d + "|+|";
									}
								}
								// Appended only when no existing entry had the key, so activating
								// the same key again does not add a second copy.
								if (!found) 
									u = u + ar.LicenseKey + "|" + ar.Description + "|+|";
		
								using (RegistryKey hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
								{
									if (hklm != null)
									{
										using (RegistryKey k = hklm.CreateSubKey("SOFTWARE\\GalviVel\\License"))
										{
											if (k != null)
											{
												k.SetValue(appId, u);
											}
										}
									}
								}
								
								using (RegistryKey hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
								{
									if (hklm != null)
									{
										using (RegistryKey k = hklm.CreateSubKey("SOFTWARE\\GalviVel\\License"))
										{
											if (k != null)
											{
												k.SetValue(appId, u);
											}
										}
									}
								}
							}
						}
						else
						{
							// Only the five listed codes produce a message; any code not listed
							// ends silently.
							if(!Silent)
							{

								if (ar.ErrorCode == ActivationError.UnknownCustomer) MsgBox("Wrong user or password.");
								if (ar.ErrorCode == ActivationError.UnknownApplication) MsgBox("Wrong application ID.");
								if (ar.ErrorCode == ActivationError.Unknown) MsgBox("Activation unknown error");
								if (ar.ErrorCode == ActivationError.NoLicense) MsgBox("Activation unavailable.");
								if (ar.ErrorCode == ActivationError.Expired) MsgBox("Activation expired.");
							}
						}
                    }
                }
                else
                {
                    if(!Silent)
                    {
                        if (lr.ErrorCode == ActivationError.UnknownCustomer) MsgBox("Wrong user or password.");
                        if (lr.ErrorCode == ActivationError.UnknownApplication) MsgBox("Wrong application ID.");
                        if (lr.ErrorCode == ActivationError.Unknown) MsgBox("Activation unknown error");
                        if (lr.ErrorCode == ActivationError.NoLicense) MsgBox("Activation unavailable.");
                        if (lr.ErrorCode == ActivationError.Expired) MsgBox("Activation expired.");
                    }
                }
            }
            catch (Exception e)
            {
                // Joins the message of the exception and of each inner exception, e.g. "outer |
                // inner | ", so the innermost cause is visible.
                if(!Silent)
                {
                    string m = "";
                    do
                    {
                        m = m + e.Message + " | ";
                        e = e.InnerException;
                    } while (e != null);
                    MsgBox(m);
                }
            }            
        }
        

        /// <summary>
        /// Shown as a warning with the ServiceNotification option, which lets the box appear
        /// without an owner form, as in the command-line path.
        /// </summary>
        internal static void MsgBox(string text)
        {
            MessageBox.Show(text, "Product Activation Manager", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1, MessageBoxOptions.ServiceNotification);
        }
		
        /// <summary>
        /// Does nothing unless UseProxy is set, leaving the client's own proxy handling.
        /// DefaultProxy uses the system default proxy with the current user's credentials;
        /// otherwise Address and Port form "host:port", e.g. "proxy" and 8080 give "proxy:8080",
        /// Bypass skips the proxy for local addresses, and an empty User means default credentials
        /// are sent.
        /// </summary>
        public static void SetProxy(WebReference.Service svc)
		{
			if(Program.Proxy.UseProxy)
			{
				if(Program.Proxy.DefaultProxy)
				{
					svc.Proxy = WebRequest.DefaultWebProxy;
                    svc.Proxy.Credentials = CredentialCache.DefaultCredentials;
				}
				else
				{
                    WebProxy proxyObject = new WebProxy(Program.Proxy.Address + ":" + Program.Proxy.Port, Program.Proxy.Bypass);
                    proxyObject.BypassProxyOnLocal = Program.Proxy.Bypass;
                    
					if (!String.IsNullOrEmpty(Program.Proxy.User))
					{
						proxyObject.UseDefaultCredentials = false;
						proxyObject.Credentials = new NetworkCredential(Program.Proxy.User, Program.Proxy.Password);
					}
					else
					{
						proxyObject.UseDefaultCredentials = true;
					}
					
					svc.Proxy = proxyObject;
				}
			}
		}
	}
}
