using System;
using System.Xml.Serialization;

namespace MData
{
	/// <summary>
	/// Informations about a package to be downloaded from the Internet
	/// </summary>
	public class PackageInfo
	{
		public string ID {get;set;}
		public string Version {get;set;}
		public string URL {get;set;}
		/// <summary>
		/// A long, so sizes above int.MaxValue still fit.
		/// </summary>
		public long PackageSize {get;set;}
		public bool ClientDownload {get;set;}
	}
}
