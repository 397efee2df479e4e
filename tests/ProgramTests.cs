using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using LicMan;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
	// each test starts LicMan as a user does, through Program.Main, with the licence service stand-in running
	public class ProgramTests : IDisposable
	{
		static string url = ConfigurationManager.AppSettings["LicMan.WebReference.Service"];
		Stubs.LicenceService service = new Stubs.LicenceService(url);
		List<string> messages = new List<string>();

		public ProgramTests()
		{
			Registry.LocalMachine.DeleteSubKeyTree("SOFTWARE\\GalviVel", false);
			Registry.ClassesRoot.DeleteSubKeyTree("VirtualStore", false);
			typeof(Program).GetField("Silent", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
			Program.Proxy.UseProxy = false;
		}

		public void Dispose()
		{
			service.Stop();
		}

		// runs Program.Main; message boxes are read and closed, any other window is handed to onForm
		void Run(Action<Form> onForm, params string[] args)
		{
			System.Windows.Forms.Timer t = new System.Windows.Forms.Timer();
			t.Interval = 100;
			t.Tick += delegate
			{
				foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
				{
					if (f.GetType().Name == "MessageBoxForm")
					{
						messages.Add(Field<string>(f, "msgbox_text"));
						f.Close();
						return;
					}
				}
				foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
					onForm(f);
			};
			t.Start();
			try { typeof(Program).Assembly.EntryPoint.Invoke(null, new object[] { args }); }
			finally { t.Stop(); }
		}

		static T Field<T>(object o, string name)
		{
			return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
		}

		static void Set(RegistryKey root, string key, string name, string value)
		{
			using (RegistryKey k = root.CreateSubKey(key)) k.SetValue(name, value);
		}

		static object Get(RegistryView view, string key, string name)
		{
			using (RegistryKey hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view))
			using (RegistryKey k = hklm.OpenSubKey(key))
				return k == null ? null : k.GetValue(name);
		}

		void RegisterA1()
		{
			Set(Registry.LocalMachine, "SOFTWARE\\GalviVel\\Applications", "A1", "App one");
			Set(Registry.LocalMachine, "SOFTWARE\\GalviVel\\License", "A1", "K1|one|+|");
		}

		[Fact]
		public void ActivateShowsTheRefusalAndChangesNoLicence()
		{
			RegisterA1();
			Run(null, "/ACTIVATE", "APPID=A1", "USERID=u", "USERPW=p");
			Run(null, "/ACTIVATE", "/SILENT", "APPID=A1", "USERID=u", "USERPW=p");

			Assert.Equal(new[] { "Wrong user or password." }, messages);
			Assert.Equal("K1|one|+|", Get(RegistryView.Registry64, "SOFTWARE\\GalviVel\\License", "A1"));
		}

		[Fact]
		public void GuestGoesOnToTheActivation()
		{
			RegisterA1();
			Run(null, "/ACTIVATE", "APPID=A1", "USERID=guest", "USERPW=");

			Assert.Equal(new[] { "Wrong user or password." }, messages);
		}

		[Fact]
		public void ActivateShowsWhyTheServiceCannotBeReached()
		{
			service.Stop();
			Run(null, "/ACTIVATE", "APPID=A1", "USERID=u", "USERPW=p");

			Assert.Contains("Connection refused", Assert.Single(messages));
		}

		[Fact]
		public void InstallRegistersInBothViewsWithoutTheRefusedDescription()
		{
			Run(null, "/INSTALL", "APPID=A1", "SERVERACCESS=1");

			Assert.Equal("", Get(RegistryView.Registry32, "SOFTWARE\\GalviVel\\Applications", "A1"));
			Assert.Equal("", Get(RegistryView.Registry64, "SOFTWARE\\GalviVel\\Applications", "A1"));
			Assert.Empty(messages);
		}

		[Fact]
		public void MainWindowListsActivatesAndSavesTheProxy()
		{
			RegisterA1();
			List<string> list = new List<string>();
			Run(f =>
			{
				TreeView apps = Field<TreeView>(f, "apps");
				if (list.Count == 0)
				{
					list.Add(apps.Nodes[0].Text);
					list.Add(apps.Nodes[0].Nodes[0].Text);
					apps.SelectedNode = apps.Nodes[0].Nodes[0];
					Field<TextBox>(f, "user").Text = "u";
					f.BeginInvoke(new MethodInvoker(Field<Button>(f, "activate").PerformClick));
				}
				else if (messages.Count > 0)
				{
					Field<CheckBox>(f, "useProxy").Checked = true;
					Field<CheckBox>(f, "bypass").Checked = false;
					Field<TextBox>(f, "address").Text = "proxy.example";
					Field<NumericUpDown>(f, "port").Value = 3128;
					Field<TextBox>(f, "proxyUser").Text = "pu";
					Field<TextBox>(f, "proxyPassword").Text = "pp";
					Field<Button>(f, "save").PerformClick();
					f.Close();
				}
			});

			Assert.Equal(new[] { "A1 - App one", "K1 - one" }, list);
			Assert.Equal(new[] { "Wrong user or password." }, messages);
			Proxy p = new Proxy();
			Assert.True(p.UseProxy);
			Assert.False(p.Bypass);
			Assert.Equal("proxy.example:3128 pu pp", p.Address + ":" + p.Port + " " + p.User + " " + p.Password);
		}

		[Fact]
		public void RepairRegistryMergesAllPlacesIntoBothViews()
		{
			using (RegistryKey hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
				Set(hklm, "SOFTWARE\\GalviVel\\Applications", "A1", "One");
			using (RegistryKey hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
			{
				Set(hklm, "SOFTWARE\\GalviVel\\Applications", "A1", "App one");
				Set(hklm, "SOFTWARE\\GalviVel\\License", "A1", "K2|two|+|");
			}
			Set(Registry.ClassesRoot, "VirtualStore\\MACHINE\\SOFTWARE\\Wow6432Node\\GalviVel\\License", "A1", "K1|one|+|K1|again|+|");
			Run(null, "/SILENT");

			foreach (RegistryView v in new[] { RegistryView.Registry32, RegistryView.Registry64 })
			{
				Assert.Equal("App one", Get(v, "SOFTWARE\\GalviVel\\Applications", "A1"));
				Assert.Equal("K1|one|+|K2|two|+|", Get(v, "SOFTWARE\\GalviVel\\License", "A1"));
			}
		}

		[Fact]
		public void ProxySwitchesSendTheServiceCallThroughTheProxy()
		{
			// a proxy that asks for credentials once, then records the request
			TcpListener proxy = new TcpListener(IPAddress.Loopback, 0);
			proxy.Start();
			List<string> requests = new List<string>();
			Thread t = new Thread(() =>
			{
				for (int i = 0; i < 2; i++)
					using (TcpClient c = proxy.AcceptTcpClient())
					{
						NetworkStream s = c.GetStream();
						string r = "";
						int ch;
						while (!r.Contains("</soap:Envelope>") && (ch = s.ReadByte()) >= 0) r += (char)ch;
						requests.Add(r);
						byte[] b = Encoding.ASCII.GetBytes(i == 0
							? "HTTP/1.1 407 Proxy Authentication Required\r\nProxy-Authenticate: Basic realm=\"x\"\r\nContent-Length: 0\r\nConnection: close\r\n\r\n"
							: "HTTP/1.1 502 Bad Gateway\r\nContent-Length: 0\r\nConnection: close\r\n\r\n");
						s.Write(b, 0, b.Length);
					}
			});
			t.IsBackground = true;
			t.Start();

			// the program itself, its config pointing the service at a name (loopback is never proxied) that only the proxy sees
			string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
			string exe = Path.Combine(dir, "LicMan.exe");
			Directory.CreateDirectory(dir);
			File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LicMan.exe"), exe);
			File.WriteAllText(exe + ".config", File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LicMan.exe.config"))
				.Replace(url, "http://licence.invalid/Service.asmx"));
			Process.Start("mono", "\"" + exe + "\" /SILENT /ACTIVATE APPID=A1 USERID=u USERPW=p /USEPROXY PROXYADDRESS=127.0.0.1 PROXYPORT="
				+ ((IPEndPoint)proxy.LocalEndpoint).Port + " PROXYUSER=u PROXYPW=p").WaitForExit();
			proxy.Stop();
			Directory.Delete(dir, true);

			Assert.Equal(2, requests.Count);
			Assert.Contains("http://licence.invalid/Service.asmx", requests[1]);
			Assert.Contains("Proxy-Authorization: Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes("u:p")), requests[1]);
			Assert.Contains("<Login ", requests[1]);
		}

		[Fact]
		public void ManualCodeGivesTheIdsBack()
		{
			string host, app;
			new Manual().GetIDs(new Manual().GetLic("ABCDEFGH12345678", "APP1"), out host, out app);

			Assert.Equal("ABCDEFGH12345678 APP1", host + " " + app);
		}
	}
}
