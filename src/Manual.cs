using System;
using System.Data.OleDb;

using System.Windows.Forms;

using mcl1;

using System.Web.Services;

namespace LicMan
{
	class Manual
	{
		private const string hostChars1 = "ABCDEFGHIJKLMNOPQRSTUVWXYZ1234567890";
		private const string hostChars2 = "JBYZPWV3SNXIEMAGFL458HT601RCDO729QUK";

		private string Enc(string s)
		{
			int ord = DateTime.Now.Second%10;

			string t = "";
			for (int i = 0; i < s.Length; i++)
				t += hostChars2[(hostChars1.IndexOf(s[i]) + ord + i) % 36];
			t = (char)(ord + 74) + t;
			t = t.Substring(0, 5) + "-" + t.Substring(5, 5) + "-" + t.Substring(10, 5) + "-" + t.Substring(15);
			return t;
		}

		private string Dec(string s)
		{
			s = s.Replace("-", "");
			int ord = s[0] - 74;
			s = s.Substring(1);

			string t = "";
			for (int i = 0; i < s.Length; i++)
				t += hostChars1[(hostChars2.IndexOf(s[i]) + 36*2 - ord - i) % 36];
			return t;
		}

		public string GetLic(string hostID, string appID)
		{
			return Enc(hostID + appID);
		}

		public void GetIDs(string lic, out string hostID, out string appID)
		{
			string s = Dec(lic);
			hostID = s.Substring(0, 16);
			appID = s.Substring(16);
		}
	}
}
