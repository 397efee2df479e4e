namespace LicMan
{
	class Lic
	{
		internal string appKey = "";
		internal string desc = "";
	}
}
