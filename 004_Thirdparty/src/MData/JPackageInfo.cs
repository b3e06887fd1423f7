/*
 * Holds one package's title, version and url under lowercase names matching its JSON keys.
 */
using Newtonsoft.Json;

namespace MData
{
	public class JPackageInfo
	{
		public string title {get;set;}
		public string version {get;set;}
		public string url {get;set;}
	}
}
