using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MData;

namespace Cymetra.And.Packaging
{
	/// <summary>
	/// Installs, updates and removes content packages from a package server into the app's package folder.
	/// </summary>
	public class Packager : Disposable
	{
		// MData's installer, over the server and main package of Config.xml
		private readonly MPackages _packages = new MPackages(Android.App.Application.Context);

		public Packager(string serverUrl, bool wifiOnly)
		{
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

		/// <summary>The packages of the server's list (one version each).</summary>
		public IEnumerable<PackageRef> GetAvailablePackages(bool latestOnly)
		{
			return (_packages.GetRemoteAllPackagesInfo() ?? new List<PackageInfo>())
				.Select(info => new PackageRef(info.ID, new SemanticVersion(info.Version)))
				.ToList();
		}

		/// <summary>Whether the server lists a later version than the given one (or else the installed one).</summary>
		public bool IsUpdateAvailable(string id, SemanticVersion version, bool includePrerelease)
		{
			PackageRef installed = GetInstalledPackages().FirstOrDefault(p => p.Id == id);
			PackageRef available = GetAvailablePackages(true).FirstOrDefault(p => p.Id == id);
			version = version ?? (installed != null ? installed.Version : null);
			return version != null && available != null && available.Version > version;
		}

		/// <summary>
		/// Downloads the package of the server's list and installs it; a part package's contents go into the main package
		/// (MPackages does that), which leaves its own contents folder empty.
		/// </summary>
		public bool InstallPackage(string id, SemanticVersion version, bool ignoreDependencies)
		{
			WriteLog("Downloading '" + id + "'");
			PackageInfo info = (_packages.GetRemoteAllPackagesInfo() ?? new List<PackageInfo>())
				.FirstOrDefault(p => p.ID == id && (version == null || new SemanticVersion(p.Version) == version));
			bool installed = info != null && _packages.InstallPackage(info);
			if (installed)
			{
				Directory.CreateDirectory(Path.Combine(PackageFolder, id, "contents"));
			}
			WriteStatus(installed ? "Installed '" + id + "'" : "Unable to install '" + id + "'", installed ? 100 : -1);
			return installed;
		}

		public void InstallPackageFromFile(string id, string version, string file)
		{
			WriteLog("Extracting '" + id + "'");
			if (!_packages.InstallPackageFromFile(id, file))
			{
				throw new FileNotFoundException("Unable to install '" + id + "'", file);
			}
			WriteStatus("Installed '" + id + "'", 100);
		}

		/// <summary>Installs the server's version of the package over the installed one.</summary>
		public bool UpdatePackage(string id, bool updateDependencies)
		{
			return InstallPackage(id, null, !updateDependencies);
		}

		public void UninstallPackage(string id, SemanticVersion version)
		{
			WriteLog("Removing '" + id + "'");
			_packages.RecursiveDeleteDirectory(Path.Combine(PackageFolder, id));
		}

		/// <summary>Removes every installed package.</summary>
		public void ResetCache()
		{
			WriteLog("Removing all packages");
			_packages.RecursiveDeleteDirectory(PackageFolder);
		}

		private void WriteLog(string text)
		{
			if (LogMessage != null)
			{
				LogMessage(this, new LogMessageEventArgs(text));
			}
		}

		private void WriteStatus(string status, int percentComplete)
		{
			if (StatusChange != null)
			{
				StatusChange(this, new StatusChangeEventArgs(status, percentComplete, -1));
			}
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
