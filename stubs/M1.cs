// Stand-in for the maker's licence client library (namespaces m1 and mcl1), which no registry serves.
// Only what LicMan calls: new m1.M1(appId, 0, query).V().
using System.Reflection;

namespace mcl1
{
}

namespace m1
{
	class M1
	{
		string appId;
		int query;

		public M1(string appId, int n, int query)
		{
			this.appId = appId;
			this.query = query;
		}

		public object V()
		{
			// 3: the client's exe version, here the running program's; 4: log-on level, never one that needs no activation
			if (query == 3) return Assembly.GetExecutingAssembly().GetName().Version.ToString();
			if (query == 4) return 0;
			return null;
		}
	}
}
