// Stand-in for the maker's licence web service, which can't be had. As a licence server's stand-in it always
// refuses: GetLicensesOf and ActivateLicense answer ErrorCode UnknownCustomer, GetAppDescription a SOAP fault.
// It reads each request (SOAPAction, the called element and its parameters); a wrong request gets a fault.
// Start: mono LicenceService.exe <the url of the setting LicMan.WebReference.Service in LicMan.exe.config>
using System;
using System.Net;
using System.Security;
using System.Text;
using System.Threading;
using System.Xml;

namespace Stubs
{
	public class LicenceService
	{
		const string Ns = "http://tempuri.org/";
		const string SoapNs = "http://schemas.xmlsoap.org/soap/envelope/";
		HttpListener listener = new HttpListener();

		static void Main(string[] args)
		{
			new LicenceService(args[0]);
			Console.WriteLine("Licence service stand-in at " + args[0]);
			Thread.Sleep(Timeout.Infinite);
		}

		public LicenceService(string url)
		{
			listener.Prefixes.Add(new Uri(url).GetLeftPart(UriPartial.Authority) + "/");
			listener.Start();
			Thread t = new Thread(Serve);
			t.IsBackground = true;
			t.Start();
		}

		public void Stop()
		{
			listener.Close();
		}

		void Serve()
		{
			while (true)
			{
				HttpListenerContext c;
				try { c = listener.GetContext(); }
				catch (Exception) { return; }

				string answer;
				try { answer = Answer(c.Request); }
				catch (Exception e)
				{
					c.Response.StatusCode = 500;
					answer = "<soap:Fault><faultcode>soap:Client</faultcode><faultstring>" + SecurityElement.Escape(e.Message) + "</faultstring></soap:Fault>";
				}
				byte[] b = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"" + SoapNs + "\"><soap:Body>" + answer + "</soap:Body></soap:Envelope>");
				c.Response.ContentType = "text/xml; charset=utf-8";
				c.Response.OutputStream.Write(b, 0, b.Length);
				c.Response.Close();
			}
		}

		static string Answer(HttpListenerRequest r)
		{
			string action = (r.Headers["SOAPAction"] ?? "").Trim('"');
			XmlDocument d = new XmlDocument();
			d.Load(r.InputStream);
			XmlNamespaceManager m = new XmlNamespaceManager(d.NameTable);
			m.AddNamespace("soap", SoapNs);
			XmlElement call = d.SelectSingleNode("/soap:Envelope/soap:Body/*", m) as XmlElement;
			if (call == null || call.NamespaceURI != Ns || action != Ns + call.LocalName)
				throw new Exception("Unknown request " + action);

			switch (call.LocalName)
			{
				case "GetAppDescription":
					throw new Exception("Unknown application " + Param(call, "appID"));
				case "GetLicensesOf":
					Param(call, "appID");
					break;
				case "ActivateLicense":
					Param(call, "licenseID");
					break;
				default:
					throw new Exception("Unknown method " + call.LocalName);
			}
			Param(call, "version");
			string n = call.LocalName;
			return "<" + n + "Response xmlns=\"" + Ns + "\"><" + n + "Result><ErrorCode>UnknownCustomer</ErrorCode></" + n + "Result></" + n + "Response>";
		}

		static string Param(XmlElement call, string name)
		{
			XmlElement p = call[name, Ns];
			if (p == null) throw new Exception("Missing parameter " + name);
			return p.InnerText;
		}
	}
}
