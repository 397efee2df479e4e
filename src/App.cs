/*
 * Holds one application's ID, description and collected licenses during registry repair.
 */
using System.Collections.Generic;

namespace LicMan
{
	class App
	{
		internal string ID = "";
		internal string desc = "";
		internal List<Lic> licenses = new List<Lic>();
		
		public App()
		{}
	}
}
