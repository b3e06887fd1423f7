/*
 * Installs and tracks data packages under the app's files folder in a "packages" directory, with
 * one subfolder per package ID. The constructor takes the server, main package ID and build option
 * from MPConfig. GetRemoteAllPackagesInfo reads the server's JSON package list, and the local
 * listing methods read each subfolder's "*.1.xml" metadata file, which only the install methods
 * write. InstallPackage and InstallPackageFromFile extract a zip with DecompressPackage, trim its
 * spec file into that metadata file, and merge every non-main package's "contents" folder into the
 * main "-v2" package. EnsurePackagesAreInstalled and CheckForPackageUpdates check an
 * "IsInstalling" setting first and return early while it is true.
 */
using System;
using System.Net;
using System.Xml;
using System.Linq;
using System.Text.RegularExpressions;
using System.Security.Cryptography;
using System.IO;
using System.Collections.Generic;
using System.Xml.XPath;
using MData;
using Android.Content;
using Android.App;
using Android.Content.Res;
using Android.Preferences;
using Android.Net;
using Java.Util.Zip;
using Newtonsoft.Json;
using Cymetra;

namespace MData
{
	public partial class MPackages
	{
		string sPackageServer = "http://packages.example";
		string sMainPackageID = "samplepackage10001";
		/// <summary>
		/// Set to true by the constructor when the "build-server" option is anything other than
		/// "prod". It is sent as the "stg" query parameter.
		/// </summary>
		bool bIsStaging = false;
		/// <summary>
		/// Sent as the "na" query parameter by GetRemoteAllPackagesInfo.
		/// </summary>
		bool bUseAkamai = false;
		MPConfig m_config = null;
		Context m_context = null;
	
		/// <summary>
		/// context may be any object but is cast to Context at the end, so it must be an Android
		/// Context; null falls back to the application context. The server and ID come from config
		/// and are assigned straight to the fields, bypassing the hyphen trimming in MainPackageID.
		/// A missing or empty "build-server" option counts as "prod".
		/// </summary>
		public MPackages (object context = null)
		{
			if (sPackageServer.StartsWith("http://") == false && sPackageServer.StartsWith("https://") == false) {
				throw new Exception("The Package Server must start with http:// or https://");	
			}
			if (context == null) {
				context = Android.App.Application.Context;
			}
			m_config = new MPConfig(context);
			// set package server and main package
			sPackageServer = m_config.Shell.Server;
			sMainPackageID = m_config.Shell.Id;
			// explictly set build options
			string sBuildServer = m_config.Options["build-server"];
			if (String.IsNullOrEmpty(sBuildServer)) sBuildServer = "prod";
			if (sBuildServer.Equals("prod") == false) {
				bIsStaging = true;
			}
			m_context = (Context)context;	
		}
		
		public string PackageServer
		{
			get { return sPackageServer; }
			// Empty or null values are ignored, so the previous server stays in effect.
			set { if (String.IsNullOrEmpty(value) == false) sPackageServer = value; }
		}
		
		public string MainPackageID
		{
			get { return sMainPackageID; }
			set { 
				if (String.IsNullOrEmpty(value) == false) {
					// Keeps only the part before the first hyphen: "shop-v2" becomes "shop", while
					// "shop" is stored unchanged.
					if (value.IndexOf("-") != -1) 
						sMainPackageID = value.Substring(0, value.IndexOf("-"));
					else
						sMainPackageID = value;
				}
			}
		}
		
		public static bool HasNetworkConnection(object context)
		{
			// A device with no active network has null ActiveNetworkInfo, which gives false
			// instead of throwing.
			NetworkInfo activeConnection = ((ConnectivityManager)((Context)context).GetSystemService(Context.ConnectivityService)).ActiveNetworkInfo;
			return (activeConnection != null) && activeConnection.IsConnected;
		}
		
		public static bool HasWifiConnection(object context)
		{	
		    return ((ConnectivityManager)((Context)context).GetSystemService(Context.ConnectivityService)).GetNetworkInfo(ConnectivityType.Wifi).IsConnected;
		}
		
		/// <summary>
		/// The result comes from the active connection's state alone; sHost is only checked for
		/// being empty and is never contacted.
		/// </summary>
		public static bool IsHostReachable(string sHost, object context = null)
		{
			if (String.IsNullOrEmpty(sHost)) { return false; }
			NetworkInfo _nInfo = ((ConnectivityManager)((Context)context).GetSystemService(Context.ConnectivityService)).ActiveNetworkInfo;
			if (_nInfo != null && _nInfo.IsConnected) { return true; }
			return false;				
		}
		
		public List<PackageInfo> GetRemoteAllPackagesInfo()
		{
			string sUrl = sPackageServer + "/TLSDataProxy.aspx?pkg=" + sMainPackageID + "&stg=" + (bIsStaging ? "true" : "false") + "&na=" + (bUseAkamai ? "true" : "false");
			WebClient client = new WebClient();
			string sContent = null;
			try {
				sContent = client.DownloadString(sUrl);
			} catch (Exception) {
				// A failed download returns null, while an empty body or a JSON parse failure
				// returns an empty list. Callers such as EnsurePackagesAreInstalled treat null as
				// "server unusable".
				return null;
			}
			List<PackageInfo> lPackages = new List<PackageInfo>();
			if (!String.IsNullOrEmpty(sContent)) {
				try {
					// PackageConverter is passed in for JPackages; the JSON title becomes the
					// package ID.
					JPackages jPackages = JsonConvert.DeserializeObject<JPackages>(sContent, new MPackages.PackageConverter());
					foreach (JPackageInfo jpi in jPackages.packages) {
						PackageInfo pi = new PackageInfo();
						pi.ID=jpi.title;
						pi.Version=jpi.version;
						pi.URL=jpi.url;
						lPackages.Add(pi);
					}
				} catch (Exception Ex) {
					int i = Ex.Message.Length;
				}
			}
			return lPackages;
		}
		
		/// <summary>
		/// Each subfolder that holds at least one "*.1.xml" file yields one entry, read from the
		/// first match. Subfolders without one are not listed.
		/// </summary>
		public List<PackageInfo> GetLocalAllPackagesInfo()
		{
			List<PackageInfo> lPackages = new List<PackageInfo>();
			// find packages folder
			string sPackagesPath = Path.Combine(m_context.ApplicationContext.FilesDir.AbsolutePath, @"packages");
			if (Directory.Exists(sPackagesPath) == false) { return lPackages; }
			string[] sSubDirs = Directory.GetDirectories(sPackagesPath);
			foreach (string sSubDir in sSubDirs) {
				string[] metaFiles = Directory.GetFiles(sSubDir, "*.1.xml");
				if (metaFiles.Length > 0) {
					PackageInfo pi = new PackageInfo();
					XmlDocument xmlDoc = new XmlDocument();
					// Loading sits outside the try, so a malformed metadata file throws out of
					// this method.
					xmlDoc.Load(metaFiles[0]);
					try {
						pi.ID=xmlDoc.SelectSingleNode("/metadata/id").InnerText;
						// Missing id or version nodes are swallowed, and the entry is still added
						// with those fields unset.
						pi.Version=xmlDoc.SelectSingleNode("/metadata/version").InnerText;
					} catch (Exception) {
						
					}
					lPackages.Add(pi);
				}
			}
			return lPackages;
		}
		
		/// <summary>
		/// Static form of GetLocalAllPackagesInfo for callers that have only a context and no
		/// instance.
		/// </summary>
		public static List<PackageInfo> GetInstalledPackages(object context)
		{
			List<PackageInfo> lPackages = new List<PackageInfo>();
			// find packages folder
			string sPackagesPath = Path.Combine(((Context)context).ApplicationContext.FilesDir.AbsolutePath, @"packages");
			if (Directory.Exists(sPackagesPath) == false) { return lPackages; }
			string[] sSubDirs = Directory.GetDirectories(sPackagesPath);
			foreach (string sSubDir in sSubDirs) {
				string[] metaFiles = Directory.GetFiles(sSubDir, "*.1.xml");
				if (metaFiles.Length > 0) {
					PackageInfo pi = new PackageInfo();
					XmlDocument xmlDoc = new XmlDocument();
					xmlDoc.Load(metaFiles[0]);
					try {
						pi.ID=xmlDoc.SelectSingleNode("/metadata/id").InnerText;
						pi.Version=xmlDoc.SelectSingleNode("/metadata/version").InnerText;
					} catch (Exception) {
						
					}					
					lPackages.Add(pi);
				}
			}			
			return lPackages;
		}
		
		/// <summary>
		/// Steps run in order. The zip is downloaded into the package folder as "&lt;id&gt;.zip"
		/// and extracted into "packages/temp". The zip is then renamed to ".mpkg", the spec is
		/// trimmed, temp is moved into the package folder, and contents are merged into the main
		/// package. The return value comes only from DecompressPackage; exceptions in later steps
		/// are logged and not rethrown.
		/// </summary>
		public bool InstallPackage(PackageInfo pi)
		{
			bool bSuccess = false;
			string sBasePath = m_context.ApplicationContext.FilesDir.AbsolutePath;
			// check for package folder
			string sPackagePath = Path.Combine(sBasePath, "packages", pi.ID);
			string sTempPath = Path.Combine(sBasePath, "packages", "temp");
			Utils.DebugOut("MData.MPackages.InstallPackage() - Temp path: " + sTempPath);
			try {
				Utils.DebugOut("MData.MPackages.InstallPackage() - Checking package folder");
				if (!Directory.Exists(sPackagePath)) {
					Utils.DebugOut("MData.MPackages.InstallPackage() - Package folder doesn't exist, creating");
					Directory.CreateDirectory(sPackagePath);
				}
				// do download and extract
				Utils.DebugOut("MData.MPackages.InstallPackage() - Downloading package " + pi.URL);
				// Returns null on any download failure, in which case nothing else runs and the
				// method returns false.
				string sTempFilename = this.DownloadPackage(pi, sPackagePath);
				if (sTempFilename != null) {
					Utils.DebugOut("MData.MPackages.InstallPackage() - Unzipping downloaded packages to " + sTempFilename);
					bSuccess = this.DecompressPackage(sTempFilename, sTempPath);
					// File.Move throws if the target exists, so an ".mpkg" left by an earlier
					// install is deleted first.
					if (File.Exists(sTempFilename.Replace(".zip",".mpkg"))) {
						Utils.DebugOut("MData.MPackages.InstallPackage() - Deleteing existing MPKG file");
						File.Delete(sTempFilename.Replace(".zip",".mpkg"));
					}
					Utils.DebugOut("MData.MPackages.InstallPackage() - Renaming zip to mpkg");
					File.Move(sTempFilename, sTempFilename.Replace(".zip",".mpkg"));
					string sOldSpec = Path.Combine(sTempPath, pi.ID + ".mspec");
					// The ".mpkg.1.xml" name is what the "*.1.xml" search in the local listing
					// methods finds.
					string sNewSpec = Path.Combine(sTempPath, pi.ID + ".mpkg.1.xml");
					try {
						Utils.DebugOut("MData.MPackages.InstallPackage() - Renaming mspec to xml");
						File.Move(sOldSpec, sNewSpec);
						Utils.DebugOut("MData.MPackages.InstallPackage() - Starting xml cleaning process");
						string sMeta = File.ReadAllText(sNewSpec);
						int nMetaStart = sMeta.IndexOf("<metadata>");
						if (nMetaStart != -1) {
							int nMetaEnd = sMeta.IndexOf("</metadata>");
							if (nMetaEnd > nMetaStart) {
								// Keeps everything from "<metadata>" through the end of
								// "</metadata>" (11 characters), so "/metadata/id" matches at the
								// document root. For example, "<?xml
								// ...?><spec><metadata>…</metadata></spec>" becomes
								// "<metadata>…</metadata>".
								sMeta = sMeta.Substring(nMetaStart, (nMetaEnd - nMetaStart) + 11);
								Utils.DebugOut("MData.MPackages.InstallPackage() - Writing clean xml back");
								File.WriteAllText(sNewSpec, sMeta);
							}
						}
					} catch (Exception Ex) {
						Utils.DebugOut("MData.MPackages.InstallPackage() - Exception " + Ex.Message);
					}
					// move into existing packages folder
					Utils.DebugOut("MData.MPackages.InstallPackage() - Moving new package data to existing folder");
					// DirectoryCopy deletes each source file and subfolder after copying, so
					// temp's contents are moved rather than duplicated.
					MData.MPackages.DirectoryCopy(sTempPath, sPackagePath, true);
					
					// move into live content location
					if (pi.ID != sMainPackageID + "-v2") {
						string sMainPath = Path.Combine(sBasePath, "packages", sMainPackageID + "-v2", "contents");
						string sPackageContentPath = Path.Combine(sPackagePath, "contents");
						MData.MPackages.DirectoryCopy(sPackageContentPath, sMainPath, true);						
						// The non-recursive delete succeeds because DirectoryCopy has already
						// emptied this folder.
						Directory.Delete(sPackageContentPath);
					}
					// delete temp folder
					Utils.DebugOut("MData.MPackages.InstallPackage() - Deleting temp folder");
					if (Directory.Exists(sTempPath)) RecursiveDeleteDirectory(sTempPath);
				}
			} catch (Exception Ex) {
				Utils.DebugOut("MData.MPackages.InstallPackage() - Exception: " + Ex.Message + "\r\nStack: " + Ex.StackTrace);
			}
			return bSuccess;
		}
		
		/// <summary>
		/// Installs a package from a local zip, such as an asset copy, by extracting it straight
		/// into the package folder with no temp stage. The source file is deleted afterwards even
		/// if extraction reported a failure.
		/// </summary>
		public bool InstallPackageFromFile(string sID, string sFilename) 
		{
			bool bSuccess = false;
			if (String.IsNullOrEmpty(sFilename) || !File.Exists(sFilename)) { return false; }
			string sPackageFolder = Path.Combine(m_context.ApplicationContext.FilesDir.AbsolutePath, @"packages", sID);
			if (!Directory.Exists(sPackageFolder)) {
				Directory.CreateDirectory(sPackageFolder);
			}
			bSuccess = this.DecompressPackage(sFilename, sPackageFolder);
			string sOldSpec = Path.Combine(sPackageFolder, sID + ".mspec");
			string sNewSpec = Path.Combine(sPackageFolder, sID + ".mpkg.1.xml");
			string sPackage = Path.Combine(sPackageFolder, Path.GetFileName(sFilename));
			try {
				File.Move(sOldSpec, sNewSpec);
				// File.Copy throws if the package folder already holds this file name. The catch
				// then skips the metadata trimming but keeps the rename done above.
				File.Copy(sFilename, sPackage);
				string sMeta = File.ReadAllText(sNewSpec);
				int nMetaStart = sMeta.IndexOf("<metadata>");
				if (nMetaStart != -1) {
					int nMetaEnd = sMeta.IndexOf("</metadata>");
					if (nMetaEnd > nMetaStart) {
						sMeta = sMeta.Substring(nMetaStart, (nMetaEnd - nMetaStart) + 11);
						File.WriteAllText(sNewSpec, sMeta);
					}
				}
			} catch (Exception) {
				
			}
			// delete original file
			File.Delete(sFilename);
			// move into live content location
			if (sID != sMainPackageID + "-v2") {
				string sMainPath = Path.Combine(m_context.ApplicationContext.FilesDir.AbsolutePath, @"packages", sMainPackageID + "-v2", "contents");
				string sPackageContentPath = Path.Combine(sPackageFolder, "contents");
				MData.MPackages.DirectoryCopy(sPackageContentPath, sMainPath, true);						
				Directory.Delete(sPackageContentPath);
			}
			return bSuccess;
		}
		
		/// <summary>
		/// Saves to "&lt;sPackagePath&gt;/&lt;id&gt;.zip" and returns that path, or null on any
		/// exception, including a malformed URL.
		/// </summary>
		public string DownloadPackage(PackageInfo pi, string sPackagePath)
		{
			string sTempFilename = Path.Combine(sPackagePath, pi.ID + ".zip");
			WebClient client = new WebClient();
			try {
				client.DownloadFile(new System.Uri(pi.URL), sTempFilename);
			} catch (Exception) {
				sTempFilename = null;
			}
			return sTempFilename;
		}
		
		public bool DecompressPackage(string sFilename, string sOutputPath)
		{
			bool bSuccess = true;
			Utils.DebugOut("Unzipping " + sFilename + " to " + sOutputPath);
			ZipFile zip = new ZipFile(sFilename);
			long uncompressedSize = zip.Size();
			Stream fsInput = File.OpenRead(sFilename);
			ZipInputStream zipInput = new ZipInputStream(fsInput);
			// A normalised full output path with exactly one trailing separator. It keeps "/a/out"
			// from also matching a sibling folder such as "/a/outer".
			string sFullOutputPath = Path.TrimEndingDirectorySeparator(Path.GetFullPath(sOutputPath)) + Path.DirectorySeparatorChar;

			ZipEntry entry = null;
			while ((entry = zipInput.NextEntry) != null) {
				// Each entry's resolved path must stay under the output folder; for example,
				// "../x" from "/a/out" resolves to "/a/x" and is skipped. Skipped entries make the
				// result false, but extraction of the other entries continues.
				if (!Path.GetFullPath(Path.Combine(sOutputPath, entry.Name)).StartsWith(sFullOutputPath, StringComparison.Ordinal)) {
					// entry would land outside the output folder
					bSuccess = false;
					continue;
				}
				if (entry.IsDirectory) {
					// create directory
					string directoryName = Path.Combine(sOutputPath, entry.Name);
					Directory.CreateDirectory(directoryName);
				} else {
					string sEntryName = entry.Name;
					Utils.DebugOut("Extracting " + sEntryName);
					if (sEntryName.IndexOf("%20") != -1 || sEntryName.IndexOf("%40") != -1) {
						sEntryName = entry.Name.Replace("%20", " ").Replace("%40", "@");
						Utils.DebugOut("Found %20 or %40, filename now " + sEntryName);
					}
					// Entries whose names contain ".rel" or "[Content" are not written out.
					if (!sEntryName.Contains(".rel") && !sEntryName.Contains("[Content")) {
						string extractFile = Path.Combine(sOutputPath, sEntryName);
						
						var fname = Path.GetFileName(extractFile);
                        var directoryName = Path.GetDirectoryName(extractFile);
	
                        if (!Directory.Exists(directoryName)) {
							Directory.CreateDirectory(directoryName);
						}
						byte[] data = new byte[8192];
						var outStream = new Java.IO.FileOutputStream(extractFile);
						int count = 0;
						// Read returns -1 at the end of the current entry, so each loop copies
						// exactly one entry in 8192-byte chunks.
						while ((count = zipInput.Read(data, 0, 8192)) != -1) {
							outStream.Write(data, 0, count);
						}
						outStream.Flush();
						outStream.Close();
					}
				}
			}
			zipInput.Close();
			fsInput.Close();
			return bSuccess;
		}
		
		/// <summary>
		/// Files go first and subfolders are recursed before the final delete, because the
		/// non-recursive Directory.Delete requires an empty folder.
		/// </summary>
		public void RecursiveDeleteDirectory(string sPath)
		{
			if (Directory.Exists(sPath)) {
				foreach (string sFile in Directory.GetFiles(sPath)) {
					File.Delete(sFile);
				}
				foreach (string sSubDirectory in Directory.GetDirectories(sPath)) {
					RecursiveDeleteDirectory(sSubDirectory);
				}
				Directory.Delete(sPath);
			}
		}
		
		/// <summary>
		/// Gets list of asyncronously downloaded dependencies for a given package ID
		/// </summary>
		public List<AsyncDependency> GetAsyncDependencies(string sBaseID)
		{
			// Reads "packages/<sBaseID>/content.xml". A missing file returns null, while a read or
			// parse error returns whatever was collected before it.
			string sContentPath = Path.Combine(Path.Combine(m_context.ApplicationContext.FilesDir.AbsolutePath, @"packages", sBaseID), "content.xml");
			if (!File.Exists(sContentPath)) { return null; }
			List<AsyncDependency> lDependencies = new List<AsyncDependency>();
			XmlDocument contentXml = new XmlDocument();
			try {
				string sXml = File.ReadAllText(sContentPath);
				if (!String.IsNullOrEmpty(sXml)) {
					// Every character outside the 0–127 range is removed before parsing.
					contentXml.LoadXml(System.Text.RegularExpressions.Regex.Replace(sXml, @"[^\u0000-\u007F]",string.Empty));
					XmlNode asyncDepsNode = contentXml.SelectSingleNode("/content/asyncDependencies");
					if (asyncDepsNode != null) {
						foreach (XmlNode asyncNode in asyncDepsNode.SelectNodes("asyncDependency")) {
							// An asyncDependency without an id attribute throws here, and the
							// catch ends the scan with the entries found so far.
							string sPackageID = asyncNode.Attributes["id"].Value;
							// A missing clientDownload attribute counts as "false"; the comparison
							// below ignores case, so "TRUE" is accepted.
							string sClientDownload = (asyncNode.Attributes["clientDownload"]==null?"false":asyncNode.Attributes["clientDownload"].Value);
							if (!String.IsNullOrEmpty(sPackageID) && !String.IsNullOrEmpty(sClientDownload)) {
								AsyncDependency ad = new AsyncDependency();
								ad.ID = sPackageID;
								ad.ClientDownload = (sClientDownload.ToLower().Equals("true")?true:false);
								lDependencies.Add(ad);
							}
						}
					}
				}
			} catch (Exception) {
				
			}
			return lDependencies;
		}
		
		/// <summary>
		/// Moves rather than copies: each file is copied with overwrite and then deleted, and each
		/// subfolder is recursed and then removed. The source root remains as an empty folder,
		/// which callers delete themselves. With copySubDirs false, subfolders are left in the
		/// source.
		/// </summary>
		public static void DirectoryCopy(string sourceDirName, string destDirName, bool copySubDirs) 
		{
		    // Get the subdirectories for the specified directory.
		    DirectoryInfo dir = new DirectoryInfo(sourceDirName);
		    DirectoryInfo[] dirs = dir.GetDirectories();
		    if (!dir.Exists) {
				throw new DirectoryNotFoundException(
		            "Source directory does not exist or could not be found: " + sourceDirName);
		    }
		    if (!Directory.Exists(destDirName)) {
		        Directory.CreateDirectory(destDirName);
		    }
		    FileInfo[] files = dir.GetFiles();
		    foreach (FileInfo file in files) {
		        string temppath = Path.Combine(destDirName, file.Name);
		        file.CopyTo(temppath, true);
				file.Delete();
		    }		
		    if (copySubDirs) {
		        foreach (DirectoryInfo subdir in dirs) {
		            string temppath = Path.Combine(destDirName, subdir.Name);
		            MData.MPackages.DirectoryCopy(subdir.FullName, temppath, copySubDirs);
					Directory.Delete(subdir.FullName);
		        }
		    }	
		}
		
		/// <summary>
		/// Returns false at once when another pass has set "IsInstalling", unless
		/// bIgnoreIsInstalling is true. It has three paths: first install from bundled assets,
		/// first install from the server, and repair of an existing install whose dependency
		/// folders are incomplete. Each early return clears the flag it set.
		/// </summary>
		public bool EnsurePackagesAreInstalled(bool bIgnoreDependenciesAndInstallAll, bool bIgnoreIsInstalling, Action<string,int,int> updateCallback = null)
		{	
			bool bSuccess = false;
			if (!bIgnoreIsInstalling) {
				bool bIsInstalling = Settings.GetBool("IsInstalling", false);
				if (bIsInstalling) { return false; }
				Settings.SetBool("IsInstalling", true);
			}
			List<PackageInfo> localPackages = GetLocalAllPackagesInfo();
			if (localPackages.Count == 0) {
				if (updateCallback != null) updateCallback("Installing data packages", 0, 0);
				if (m_config.PreinstalledPackages != null && m_config.PreinstalledPackages.Count > 0) {
					bSuccess = true;
					for (int i = 0; i < m_config.PreinstalledPackages.Count; i++) {
						if (updateCallback != null) {
							// The total passed is Count-1, so with three preinstalled packages the
							// progress runs 0/2, 1/2, 2/2.
							updateCallback("Installing " + this.GetPackageNameFromID(m_config.PreinstalledPackages[i].Id), i, m_config.PreinstalledPackages.Count-1);
						}
						string sPath = CopyFileFromAssetsToPath(m_config.PreinstalledPackages[i].Path, m_context.ApplicationContext.FilesDir.AbsolutePath, m_context);
						// An asset missing from the APK gives null and is skipped without failing
						// the run. The first failed install stops the loop.
						if (sPath != null) {
							if (!InstallPackageFromFile(m_config.PreinstalledPackages[i].Id, sPath)) { bSuccess = false; break; }
						}
					}
					if (!bIgnoreIsInstalling) Settings.SetBool("IsInstalling", false);
					return bSuccess;
				} else {
					// do not have preinstalled packages, do internet version
					if (MPackages.IsHostReachable(sPackageServer.Substring(sPackageServer.IndexOf("://")+3), m_context) == false) { 
						if (!bIgnoreIsInstalling) Settings.SetBool("IsInstalling", false);
						return false; 
					}
					List<PackageInfo> remotePackages = GetRemoteAllPackagesInfo();
					if (remotePackages != null && remotePackages.Count > 0) {
						// The main package is the first remote ID ending in "-v2"; if there is
						// none, bSuccess stays false.
						PackageInfo mainPackage = remotePackages.FirstOrDefault(o=>o.ID.EndsWith("-v2"));
						if (mainPackage != null) {
							if (updateCallback != null) updateCallback("Installing main package", 0, 0);
							if (this.InstallPackage(mainPackage)) {
								// extract specific id		
								if (bIgnoreDependenciesAndInstallAll) {
									// get a count
									int nTotalPackages = remotePackages.Where(o=>!o.ID.EndsWith("-live") && !o.ID.EndsWith("-v2") && o.ID.IndexOf('-') != -1).Count();
									// Counting starts at 1 and rises per successful install, so
									// success means every one succeeded. With 3 packages all
									// installed it ends at 4 > 3; with one failure it ends at 3,
									// which gives false.
									int nCurrentPackage = 1;
									foreach (PackageInfo pi in remotePackages) {
										if (!pi.ID.EndsWith("-live") && !pi.ID.EndsWith("-v2") && pi.ID.IndexOf('-') != -1) {
											if (updateCallback != null) updateCallback("Installing " + this.GetPackageNameFromID(pi.ID), nCurrentPackage, nTotalPackages);
											if (this.InstallPackage(pi)) { nCurrentPackage++; }
										}
									}
									bSuccess = nCurrentPackage > nTotalPackages;
								} else {
									// Only dependencies marked clientDownload are fetched, and a
									// dependency missing from the server list never raises
									// depCounter, so the result becomes false.
									List<AsyncDependency> deps = (GetAsyncDependencies(mainPackage.ID) ?? new List<AsyncDependency>()).Where(o=>o.ClientDownload==true).ToList();
									if (deps != null && deps.Count > 0) {
										int depsLength = deps.Count;
										int depCounter = 0;
										foreach (AsyncDependency dependency  in deps) {
											if (updateCallback != null) updateCallback("Installing " + this.GetPackageNameFromID(dependency.ID), depCounter, depsLength);
											PackageInfo pi = remotePackages.FirstOrDefault(q=>q.ID.Equals(dependency.ID));
											if (pi != null) {
												if (InstallPackage(pi)) { depCounter++; }
											}
										}
										if (depCounter == depsLength) { bSuccess =  true; }
									} else { bSuccess = true; }
								}
							}
						}
					} else {
						if (updateCallback != null) updateCallback("Unable to locate data packages!", -1, -1);
						if (!bIgnoreIsInstalling) Settings.SetBool("IsInstalling", false);
						return false;
					}
				}
			} else {
				// locate main package and dependencies
				PackageInfo mainPackage = localPackages.FirstOrDefault(o=>o.ID.EndsWith("-v2"));
				if (mainPackage == null) {
					// bad install
					string sPath = Path.Combine(m_context.ApplicationContext.FilesDir.AbsolutePath, "packages");
					Directory.Delete(sPath, true);
					Directory.CreateDirectory(sPath);
					// No local "-v2" package means the install is unusable, so the whole folder is
					// wiped and rebuilt. The recursive call passes true so it does not trip over
					// the flag this call already holds.
					bSuccess = EnsurePackagesAreInstalled(bIgnoreDependenciesAndInstallAll, true, updateCallback);
				} else {
					List<AsyncDependency> deps = (GetAsyncDependencies(mainPackage.ID) ?? new List<AsyncDependency>()).Where(o=>o.ClientDownload==true).ToList();
					// A complete install has one folder per client dependency plus the main one;
					// for example, 2 dependencies and 3 local packages means nothing to do.
					if ((deps.Count + 1) != localPackages.Count) {
						if (MPackages.IsHostReachable(sPackageServer.Substring(sPackageServer.IndexOf("://")+3), m_context) == false) { 
							if (!bIgnoreIsInstalling) Settings.SetBool("IsInstalling", false);
							return false; 
						}
						List<PackageInfo> remotePackages = GetRemoteAllPackagesInfo();
						if (remotePackages != null) {
							bSuccess = true;
							foreach (AsyncDependency dependency in deps) {
								PackageInfo pi = localPackages.FirstOrDefault(q=>q.ID.Equals(dependency.ID));
								if (pi == null) {
									if (updateCallback != null) updateCallback("Installing " + this.GetPackageNameFromID(dependency.ID), 0, 0);
									// A dependency absent from the server list is skipped while
									// bSuccess stays true.
									pi = remotePackages.FirstOrDefault(r=>r.ID.Equals(dependency.ID));
									if (pi != null) {
										if (!InstallPackage(pi)) { 
											bSuccess=false; 
											break; 
										}
									}
								}
							}
						}
					} else {
						bSuccess = true;
					}
				}
			}
			if (!bIgnoreIsInstalling) {
				Settings.SetBool("IsInstalling", false);
			}
			return bSuccess;
		}
		
		/// <summary>
		/// Maps an ID suffix to a progress label; any unmatched suffix gives "New Data".
		/// </summary>
		public string GetPackageNameFromID(string sID)
		{
			if (sID.EndsWith("-base-img")) return "Base Images";
			if (sID.EndsWith("-gallery")) return "Gallery";
			if(sID.EndsWith("-html")) return "HTML Files";
			if(sID.EndsWith("-menu")) return "Menus";
			if(sID.EndsWith("-products")) return "Products";
			if(sID.EndsWith("-punchcards")) return "Punchcards";
			if(sID.EndsWith("-services")) return "Services";
			if(sID.EndsWith("-specials")) return "Specials";
			return "New Data";
		}
		
		/// <summary>
		/// Only packages already installed locally are compared, so packages that exist only on the
		/// server are never returned. The versions are compared as exact strings, so any
		/// difference, including an older remote version, counts as an update. The flag is written
		/// false before and after and is never set true here.
		/// </summary>
		public List<PackageInfo> CheckForPackageUpdates()
		{
			bool bIsInstalling = Settings.GetBool("IsInstalling", false);
			if (bIsInstalling) { return new List<PackageInfo>(); }
			Settings.SetBool("IsInstalling", false);

			List<PackageInfo> updateablePackages = new List<PackageInfo>();
			Utils.DebugOut("CheckForPackageUpdates() called");
			List<PackageInfo> localPackages = GetLocalAllPackagesInfo();
			if (localPackages != null) {
				Utils.DebugOut("There are " + localPackages.Count.ToString() + " packages available");
				List<PackageInfo> remotePackages = GetRemoteAllPackagesInfo();
				if (remotePackages != null) {
					Utils.DebugOut("There are " + remotePackages.Count.ToString() + " packages installed");
					foreach(PackageInfo localPackage in localPackages) {
						PackageInfo remotePackage = remotePackages.FirstOrDefault(o=>o.ID.Equals(localPackage.ID));
						if (remotePackage != null) {
							if (!remotePackage.Version.Equals(localPackage.Version)) {
								Utils.DebugOut("Adding " + remotePackage.ID + " to install list");
								updateablePackages.Add(remotePackage);
							}
						}
					}
				}
			}
			Settings.SetBool("IsInstalling", false);
			return updateablePackages;
		}
		
		/// <summary>
		/// The main "-v2" package goes first so that dependency files merged afterwards overwrite
		/// its contents, not the reverse. Install results are not checked, and the method returns
		/// true whatever happens. updateProc runs only when the list is non-empty.
		/// </summary>
		public bool UpdatePackagesByPackageList(List<PackageInfo> updateablePackages, Action updateProc)
		{
			Utils.DebugOut("MData.MPackages:UpdatePackagesByPackageList() called");
			if (updateablePackages != null && updateablePackages.Count > 0) {
				Utils.DebugOut("MData.MPackages:UpdatePackagesByPackageList() - There are " + updateablePackages.Count.ToString() + " packages to update");
				PackageInfo mainPackage = updateablePackages.FirstOrDefault(o=>o.ID.EndsWith("-v2"));
				if (mainPackage != null) {
					Utils.DebugOut("MData.MPackages:UpdatePackagesByPackageList() - Installing main package first");
					InstallPackage(mainPackage);
				}
				foreach (PackageInfo pi in updateablePackages) {
					if (!pi.ID.EndsWith("-v2")) {
						Android.Util.Log.Debug("Vanity", "MData.MPackages:UpdatePackagesByPackageList() - Installing " + pi.ID);
						InstallPackage(pi);
					}
				}
				Utils.DebugOut("MData.MPackages:UpdatePackagesByPackageList() - calling updateProc");
				if (updateProc != null) updateProc();
			}
			return true;
		}
		
		public string CopyFileFromAssetsToPath(string sFile, string sPath, Context context)
		{
		    // Only the root asset listing is searched, so sFile must be a top-level asset name;
		    // otherwise the method returns null.
		    if (context.Assets.List("").Contains(sFile) == false) {
				return null; // file not found
			}
			if (Directory.Exists(sPath) == false) Directory.CreateDirectory(sPath);
		    string sFilename = Path.Combine(sPath, sFile);
		    // File.Create overwrites any existing file at the target path.
		    using(Stream assetStream = context.Assets.Open(sFile)) {
		        using (FileStream fileStream = File.Create(sFilename)) {
		            assetStream.CopyTo(fileStream);
					fileStream.Close();
		        }
				assetStream.Close();
		    }
			return sFilename;
	    }
		
		/// <summary>
		/// The same "packages" root that the install and listing methods use.
		/// </summary>
		public static string PackageInstallPath(object context)
		{
			return Path.Combine(((Context)context).ApplicationContext.FilesDir.AbsolutePath, @"packages");
		}
		
		#region NEWTONSOFT_CONVERTER
		
		partial class PackageConverter : JsonConverter
		{
		    /// <summary>
		    /// Applies only to JPackages, the type GetRemoteAllPackagesInfo deserialises.
		    /// </summary>
		    public override bool CanConvert(Type objectType)
		    {
		        return objectType == typeof(JPackages);
		    }

		    public override bool CanWrite
		    {
		        // Returning false keeps Json.NET from ever calling WriteJson, so this converter is
		        // used only for reading.
		        get { return false; }
		    }

		    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		    {
		        throw new NotSupportedException();
		    }
		}
		
		#endregion
	}
}
