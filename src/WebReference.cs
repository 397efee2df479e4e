using System.Configuration;
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;

namespace LicMan.WebReference
{
	// client of the licence web service, as a web reference generates it
	[WebServiceBinding(Name = "ServiceSoap", Namespace = "http://tempuri.org/")]
	public class Service : SoapHttpClientProtocol
	{
		public Login LoginValue;
		// read once, as a generated client's settings are: under Mono, in a second AppDomain (the test runner's),
		// the first SoapHttpClientProtocol replaces the config system, and the setting is no longer seen
		static string url = ConfigurationManager.AppSettings["LicMan.WebReference.Service"];

		public Service()
		{
			Url = url;
		}

		[SoapHeader("LoginValue")]
		[SoapDocumentMethod("http://tempuri.org/GetAppDescription", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
		public string GetAppDescription(string appID)
		{
			return (string)Invoke("GetAppDescription", new object[] { appID })[0];
		}

		[SoapHeader("LoginValue")]
		[SoapDocumentMethod("http://tempuri.org/GetLicensesOf", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
		public LicenseResult GetLicensesOf(string appID, string version)
		{
			return (LicenseResult)Invoke("GetLicensesOf", new object[] { appID, version })[0];
		}

		[SoapHeader("LoginValue")]
		[SoapDocumentMethod("http://tempuri.org/ActivateLicense", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
		public ActivationResult ActivateLicense(string licenseID, string version)
		{
			return (ActivationResult)Invoke("ActivateLicense", new object[] { licenseID, version })[0];
		}
	}

	public class Login : SoapHeader
	{
		public byte[] C;
		public byte[] P;
		public byte[] I;
		public byte[] K;
	}

	public class LicenseResult
	{
		public ActivationError ErrorCode;
		public License[] Licenses;
	}

	public class License
	{
		public string HostID;
		public string LicenseID;
	}

	public class ActivationResult
	{
		public ActivationError ErrorCode;
		public string LicenseKey;
		public string Description;
	}

	public enum ActivationError { None, UnknownCustomer, UnknownApplication, Unknown, NoLicense, Expired }
}
