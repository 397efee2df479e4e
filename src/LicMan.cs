using System;
using System.Windows.Forms;
using Microsoft.Win32;

namespace LicMan
{
	// main window: the registered applications with their licences, activation and the proxy settings
	class LicMan : Form
	{
		TreeView apps = new TreeView();
		TextBox user = new TextBox();
		TextBox password = new TextBox();
		Button activate = new Button();
		CheckBox useProxy = new CheckBox();
		CheckBox defaultProxy = new CheckBox();
		CheckBox bypass = new CheckBox();
		TextBox address = new TextBox();
		NumericUpDown port = new NumericUpDown();
		TextBox proxyUser = new TextBox();
		TextBox proxyPassword = new TextBox();
		Button save = new Button();

		public LicMan()
		{
			Text = "License Manager";
			ClientSize = new System.Drawing.Size(560, 360);
			apps.SetBounds(10, 10, 300, 340);
			Controls.Add(apps);

			int y = 10;
			Add("User", user, ref y);
			Add("Password", password, ref y);
			password.UseSystemPasswordChar = true;
			Add("", activate, ref y);
			activate.Text = "Activate";
			activate.Click += new EventHandler(Activate_Click);

			y += 15;
			Add("", useProxy, ref y);
			useProxy.Text = "Use proxy";
			useProxy.Checked = Program.Proxy.UseProxy;
			Add("", defaultProxy, ref y);
			defaultProxy.Text = "Default proxy";
			defaultProxy.Checked = Program.Proxy.DefaultProxy;
			Add("Address", address, ref y);
			address.Text = Program.Proxy.Address;
			Add("Port", port, ref y);
			port.Maximum = 65535;
			port.Value = Program.Proxy.Port;
			Add("User", proxyUser, ref y);
			proxyUser.Text = Program.Proxy.User;
			Add("Password", proxyPassword, ref y);
			proxyPassword.UseSystemPasswordChar = true;
			proxyPassword.Text = Program.Proxy.Password;
			Add("", bypass, ref y);
			bypass.Text = "Bypass proxy for local addresses";
			bypass.Checked = Program.Proxy.Bypass;
			Add("", save, ref y);
			save.Text = "Save";
			save.Click += new EventHandler(Save_Click);

			LoadApps();
		}

		void Add(string label, Control c, ref int y)
		{
			if (label.Length > 0)
			{
				Label l = new Label();
				l.Text = label;
				l.SetBounds(320, y + 3, 70, 20);
				Controls.Add(l);
				c.SetBounds(395, y, 155, 20);
			}
			else c.SetBounds(320, y, 230, 22);
			Controls.Add(c);
			y += 27;
		}

		void LoadApps()
		{
			apps.Nodes.Clear();
			using (RegistryKey rk1 = Registry.LocalMachine.OpenSubKey("SOFTWARE\\GalviVel\\Applications"))
			using (RegistryKey rk2 = Registry.LocalMachine.OpenSubKey("SOFTWARE\\GalviVel\\License"))
			{
				if (rk1 == null) return;
				foreach (string s in rk1.GetValueNames())
				{
					App a = new App();
					a.ID = s;
					a.desc = rk1.GetValue(s).ToString();
					if (rk2 != null) Program.GetLics(a.licenses, rk2.GetValue(s, "").ToString());

					TreeNode n = apps.Nodes.Add(a.ID + " - " + a.desc);
					n.Tag = a;
					foreach (Lic l in a.licenses)
						n.Nodes.Add(l.appKey + " - " + l.desc);
				}
			}
			apps.ExpandAll();
		}

		void Activate_Click(object sender, EventArgs e)
		{
			TreeNode n = apps.SelectedNode;
			if (n != null && n.Parent != null) n = n.Parent;
			if (n == null)
			{
				Program.MsgBox("Select an application.");
				return;
			}
			Program.DoActivation(((App)n.Tag).ID, user.Text, password.Text, Program.Multi.undef);
			LoadApps();
		}

		void Save_Click(object sender, EventArgs e)
		{
			Program.Proxy.UseProxy = useProxy.Checked;
			Program.Proxy.DefaultProxy = defaultProxy.Checked;
			Program.Proxy.Address = address.Text;
			Program.Proxy.Port = (int)port.Value;
			Program.Proxy.User = proxyUser.Text;
			Program.Proxy.Password = proxyPassword.Text;
			Program.Proxy.Bypass = bypass.Checked;
			Program.Proxy.Save();
		}
	}
}
