/*
 * Loads app settings from the bundled Config.xml asset when an MPConfig is constructed, filling
 * public fields with shell settings, key/value options and an optional package list. The whole
 * asset is read into a string, then queried with absolute XPath paths under /folio; any failure is
 * logged to the console and rethrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Android.Content;
using Java.IO;

namespace MData
{
	public class MPConfig
	{
		public MPConfig.MPConfigShell Shell;
		public Dictionary<string, string> Options;
		public List<MPPreinstallPackage> PreinstalledPackages;

		/// <summary>
		/// The context must be an Android Context, or the cast throws before the try block is
		/// reached.
		/// </summary>
		public MPConfig (object context)
		{
			Stream instream = ((Context)context).Assets.Open ("Config.xml");

			string fileContents = null;
			using (StreamReader tr = new StreamReader (instream)) {
				fileContents = tr.ReadToEnd ();
			}

			try {
				XmlDocument doc = new XmlDocument ();
				doc.XmlResolver = null;
				doc.LoadXml (fileContents);

				Shell = new MPConfigShell ();
				Options = new Dictionary<string, string> ();

				Shell.Server = doc.SelectSingleNode ("/folio/shell/server").InnerText;
				Shell.Id = doc.SelectSingleNode ("/folio/shell/id").InnerText;
				// Only the exact text "true" gives true, so "True" gives false.
				Shell.RequireWifi = doc.SelectSingleNode ("/folio/shell/requirewifi").InnerText.Equals ("true");
				Shell.AutoUpdate = doc.SelectSingleNode ("/folio/shell/autoupdate").InnerText.Equals ("true");

				foreach (XmlNode o in doc.SelectNodes("/folio/options/option")) {
					string key = o.Attributes ["key"].Value;
					string val = o.InnerText;
					// Add throws on a repeated key, so duplicate option keys abort loading.
					Options.Add (key, val);
				}

				XmlNodeList packages = doc.SelectNodes ("/folio/packages/package");

				// With no package elements, PreinstalledPackages stays null rather than empty.
				if (packages.Count > 0) {
					PreinstalledPackages = new List<MPPreinstallPackage> ();
					foreach (XmlNode package in packages) {
						MPPreinstallPackage p = new MPPreinstallPackage ();
						p.Id = package.Attributes ["id"].Value;
						p.Version = package.Attributes ["version"].Value;
						p.Path = package.InnerText;
						PreinstalledPackages.Add (p);
					}
				}

			} catch (Exception e) {
				System.Console.Write ("Exception reading config.xml: " + e.Message);
				throw;
			}
		}

		public class MPConfigShell
		{
			public string Server { get; set; }

			public string Id { get; set; }

			public bool RequireWifi { get; set; }

			public bool AutoUpdate { get; set; }

		}

	}
}
