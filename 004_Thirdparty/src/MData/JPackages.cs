/*
 * Wraps a packages list; Newtonsoft.Json uses the marked parameterless constructor when
 * deserializing.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace MData
{
	public class JPackages
	{
		[JsonConstructor]
		public JPackages ()
		{
		}

		public List<JPackageInfo> packages {get;set;}
	}
}
