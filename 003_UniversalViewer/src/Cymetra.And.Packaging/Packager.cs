using System;
using System.Collections.Generic;
using System.Linq;
using MData;

namespace Cymetra.And.Packaging
{
	/// <summary>
	/// Installs, updates and removes content packages from a package server into the app's package folder.
	/// </summary>
	public class Packager : Disposable
	{
		private readonly string _serverUrl;
		private readonly bool _wifiOnly;

		public Packager(string serverUrl, bool wifiOnly)
		{
			_serverUrl = serverUrl;
			_wifiOnly = wifiOnly;
		}

		/// <summary>Triggered when log messages are written.</summary>
		public event EventHandler<LogMessageEventArgs> LogMessage;

		/// <summary>Triggered when the status or percent complete changes.</summary>
		public event EventHandler<StatusChangeEventArgs> StatusChange;

		/// <summary>Whether prerelease packages are offered.</summary>
		public bool ShowPrerelease { get; set; }

		/// <summary>The folder holding one sub-folder per installed package.</summary>
		public string PackageFolder
		{
			get { return MPackages.PackageInstallPath(Android.App.Application.Context); }
		}

		/// <summary>The packages in the package folder (those with a *.1.xml metadata file).</summary>
		public IEnumerable<PackageRef> GetInstalledPackages()
		{
			return MPackages.GetInstalledPackages(Android.App.Application.Context)
				.Select(info => new PackageRef(info.ID, new SemanticVersion(info.Version)))
				.ToList();
		}

		/// <summary>Whether the package is installed, in the given version unless that is null.</summary>
		public bool IsInstalled(string id, string version)
		{
			return GetInstalledPackages().Any(p => p.Id == id && (version == null || p.Version == new SemanticVersion(version)));
		}

		public IEnumerable<PackageRef> GetAvailablePackages(bool latestOnly)
		{
			throw new NotImplementedException();
		}

		public bool IsUpdateAvailable(string id, SemanticVersion version, bool includePrerelease)
		{
			throw new NotImplementedException();
		}

		public bool InstallPackage(string id, SemanticVersion version, bool ignoreDependencies)
		{
			throw new NotImplementedException();
		}

		public void InstallPackageFromFile(string id, string version, string file)
		{
			throw new NotImplementedException();
		}

		public bool UpdatePackage(string id, bool updateDependencies)
		{
			throw new NotImplementedException();
		}

		public void UninstallPackage(string id, SemanticVersion version)
		{
			throw new NotImplementedException();
		}

		public void ResetCache()
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// Moves the files of one folder into another (and its sub-folders when asked).
		/// </summary>
		public static void DirectoryCopy(string sourceDirName, string destDirName, bool copySubDirs)
		{
			MPackages.DirectoryCopy(sourceDirName, destDirName, copySubDirs);
		}
	}
}
