/*
 * Manages locally installed content packages for the app: it installs, updates and uninstalls them
 * through a Packager, caches the installed and available lists, and keeps a persisted list of
 * pending updates in Settings. Each operation creates a short-lived PackagerWrapper. The wrapper
 * hooks the manager's log and status listeners onto that packager until it is disposed, so
 * packager progress is re-raised through LogMessage and StatusChange. Action methods bracket their
 * work with BeginAction and EndAction, which set State, pause background update checks and reset
 * the stage counter used for percentages. Multi-part packages list their parts as asyncDependency
 * elements in content.xml; each part is installed on its own and its contents are merged into the
 * base package's folder. Protected virtual hooks let a derived class veto or react to installs,
 * uninstalls, changes and failures.
 */
namespace Cyvetix.Ios {
    using Cymetra;
    using Cymetra.And.Packaging;
    using MData;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Xml.Linq;

    /// <summary>
    /// Extension points are the protected virtual On* methods, which all allow or ignore by default
    /// here, so a derived class only overrides what it needs to veto or observe.
    /// </summary>
    public class PackageManager : Disposable
    {
        /// <summary>
        /// Raised on the main thread by CheckForUpdate only when a package id is added to or
        /// removed from the pending updates, with a null sender.
        /// </summary>
        public event EventHandler UpdatesChanged;
        /// <summary>
        /// Raised on the main thread after each CheckForUpdates or CheckForUpdate call finishes,
        /// from a finally block, so it also fires when the check threw.
        /// </summary>
        public event EventHandler UpdatesChecked;
        /// <summary>
        /// Raised through PackagesHaveChanged and PackagesHaveChangedEx after installs, updates,
        /// uninstalls, resets and background update installs.
        /// </summary>
        public event EventHandler PackagesChanged;

        /// <summary>
        ///     Triggered when log messages are written
        /// </summary>
        public event LogMessageHandler LogMessage;

        /// <summary>
        ///     Triggered when status changes (packager state changes, percent complete for downloading, etc.)
        /// </summary>
        public event StatusChangeHandler StatusChange;

        /// <summary>
        /// Cache of installed packages keyed by id; null means not loaded, and ResetCaches sets it
        /// back to null so the next read of Installed queries the packager again. Dictionary.Add
        /// throws if the packager reports the same id twice.
        /// </summary>
        private Dictionary<string, PackageRef> _installed;
        /// <summary>
        /// Cache of server packages keyed by id, loaded lazily by Available and cleared with
        /// _installed by ResetCaches.
        /// </summary>
        private Dictionary<string, PackageRef> _available;

        /// <summary>
        /// Parts read from content.xml of the single package named in asyncDependenciesID; a
        /// one-entry cache shared by IsMultiPartPackage, GetIDForType, IsPackageTypeInstalled and
        /// InstallMultiPartPackage, replaced whenever a different package id is asked about.
        /// </summary>
        private List<AsyncDependencyInfo> asyncDependencies;
        private string asyncDependenciesID;

        /// <summary>
        /// Pending updates as package id to version string. ReadUpdates replaces this instance at
        /// construction, and PersistUpdatesChange writes it back to the "PackageUpdates" setting
        /// after each change made through this class.
        /// </summary>
        private SerializableDictionary<string, string> _updates = new SerializableDictionaryWithCaseInsensitiveStringKey<string>();
                                                                  
        /// <summary>
        /// Forces the first timed check to run regardless of how long ago the last one was; cleared
        /// in the completion callback of that check.
        /// </summary>
        private bool m_bStartupCheck = true; 

        /// <summary>
        /// _startupTimer schedules the first tick after StartBackgroundUpdateChecks and
        /// _updatesTimer each later tick; TimedCheckForUpdates disposes both before it schedules
        /// again, so at most one tick is pending.
        /// </summary>
        private Timer _startupTimer;
        private Timer _updatesTimer;

        /// <summary>
        /// Set once by StartBackgroundUpdateChecks; it makes repeated starts no-ops and tells
        /// Dispose whether there are timers to stop.
        /// </summary>
        private bool _autoUpdates;

        /// <summary>
        /// _updateLock serializes CheckForUpdates and CheckForUpdate; m_installLock lets only one
        /// InstallMultiPartPackage run at a time on this manager.
        /// </summary>
        private object _updateLock = new object(),
                       m_installLock = new object();

        /// <summary>
        /// Number of equal slices the overall install percentage is split into by
        /// InternalStatusChangeListener; with 2, stage 1 covers 0–50% and stage 2 covers 50–100%.
        /// </summary>
        public int InstallStages = 2;
        public int UninstallStages = 1;

        public delegate void StatusChangeHandler(object sender, StatusChangeEventArgs data);
        public delegate void LogMessageHandler(object sender, LogMessageEventArgs data);

        /// <summary>
        /// Each value except Unknown corresponds to an id suffix produced by PackageTypeIDToString
        /// and recognised by PackageIDToPackageType.
        /// </summary>
        public enum PackageType
        {
            Unknown = -1,
            BaseImg = 0,
            Html = 1,
            Specials = 2,
            Punchcards = 3,
            Menu = 4,
            Gallery = 5,
            Products = 6,
            Services = 7
        }

        /// <summary>
        /// PackageServerUrl is left null here and has to be set before any call that creates a
        /// packager or checks server reachability; new Uri(null) throws ArgumentNullException.
        /// </summary>
        public PackageManager()
        {
            this.IsCheckingUpdates = false;
            this.State = PackagerState.Idle;
            
            AllowPrereleasePackages = false;
            WifiOnly = true; 

            // Loads the pending updates saved by an earlier run; on missing or unreadable data the
            // empty dictionary from the field initializer remains.
            ReadUpdates(); 
        }

        /// <summary>
        /// Gives the suffix appended to a base id to name a part package; Unknown and values
        /// outside the enum give an empty string, so the composed id is just the base id.
        /// </summary>
        private static string PackageTypeIDToString(PackageType pt)
        {
            switch (pt)
            {
                case PackageType.BaseImg:
                    return "-base-img";
                case PackageType.Html:
                    return "-html";
                case PackageType.Menu:
                    return "-menu";
                case PackageType.Punchcards:
                    return "-punchcards";
                case PackageType.Specials:
                    return "-specials";
                case PackageType.Gallery:
                    return "-gallery"; 
                case PackageType.Products:
                    return "-products";
                case PackageType.Services:
                    return "-services";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Lower-cases the id first, so matching is case-insensitive: "Shop-Gallery" gives Gallery
        /// and "shop" gives Unknown. A null id throws NullReferenceException.
        /// </summary>
        public static PackageType PackageIDToPackageType(string sID)
        {
            if (sID.ToLower().EndsWith("-html")) return PackageType.Html;
            if (sID.ToLower().EndsWith("-menu")) return PackageType.Menu;
            if (sID.ToLower().EndsWith("-punchcards")) return PackageType.Punchcards;
            if (sID.ToLower().EndsWith("-specials")) return PackageType.Specials;
            if (sID.ToLower().EndsWith("-gallery")) return PackageType.Gallery;
            if (sID.ToLower().EndsWith("-base-img")) return PackageType.BaseImg;
            if (sID.ToLower().EndsWith("-products")) return PackageType.Products;
            if (sID.ToLower().EndsWith("-services")) return PackageType.Services;
            return PackageType.Unknown;
        }

        /// <summary>
        /// Timers exist only after StartBackgroundUpdateChecks, so cleanup runs only when
        /// _autoUpdates is set and only on explicit disposal.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_autoUpdates)
                {
                    CleanupUpdatesWorker();
                }
            }

            base.Dispose(disposing);
        }

        #region Properties
        /// <summary>
        ///     Gets the current state of the packager. Note, if this is not <code>PackagerState.Idle</code>, package inquiries
        ///     will fail.
        /// </summary>
        public PackagerState State { get; private set; }

        /// <summary>
        ///     Gets or sets the package server URL.
        /// </summary>
        /// <value>
        ///     The package server URL.
        /// </value>
        public string PackageServerUrl { get; set; }

        /// <summary>
        /// Gets or sets a boolean passed to the packager indicating whether to download over Wi-Fi only.
        /// </summary>
        public bool WifiOnly { get; set; }

        /// <summary>
        /// Gets or sets a boolean indicating whether to allow prerelease packages to be used.
        /// </summary>
        public bool AllowPrereleasePackages { get; set; }

        [Obsolete("Retained for compatibility: use AllowPreleasePackages instead")]
        public bool IsDebugMode { get { return AllowPrereleasePackages; } }

        public bool IsPackageServerAvailable()
        {
            return Network.Reachability.IsHostReachable(new Uri(PackageServerUrl).Host);
        }

        /// <summary>
        /// The packager takes URL, Wi-Fi setting and prerelease flag as they are at this moment, so
        /// later property changes affect only packagers created afterwards. Callers wrap it in
        /// using so the wrapper's Dispose removes the listeners it added.
        /// </summary>
        private PackagerWrapper GetNewPackager()
        {
            return new PackagerWrapper(this, PackageServerUrl, WifiOnly) { ShowPrerelease = AllowPrereleasePackages};
        }

        /// <summary>
        /// Queries the packager on every read, unlike Installed, which is served from the cache.
        /// </summary>
        public string[] InstalledPackageIds
        {
            get
            {
                List<string> packageIds = new List<string>();

                using (PackagerWrapper packager = GetNewPackager())
                {
                    foreach (PackageRef packageRef in packager.GetInstalledPackages())
                    {
                        packageIds.Add(packageRef.Id);
                    }
                }

                return packageIds.ToArray();
            }
        }

        /// <summary>
        /// True when content.xml of the package lists at least one asyncDependency; a missing or
        /// unreadable file counts as not multi-part.
        /// </summary>
        public bool IsMultiPartPackage(string id)
        {
            GetAsyncDependenciesFromContent(id);

            if (asyncDependencies != null && asyncDependencies.Count != 0)
                return true;

            return false;
        }

        /// <summary>
        /// Returns at once when the cache already holds this id. Because the id is recorded before
        /// the file is read, a read or parse failure leaves an empty or partial list cached for
        /// this id, and later calls for the same id return without reading again.
        /// </summary>
        private void GetAsyncDependenciesFromContent(string sPackageID)
        {
            if (asyncDependencies != null && sPackageID == asyncDependenciesID)
                return;

            asyncDependencies = new List<AsyncDependencyInfo>();
            asyncDependenciesID = sPackageID;

            using(PackagerWrapper packager = GetNewPackager())
            {
                // content.xml lives directly in the package's own folder under the packager's
                // PackageFolder, next to its "contents" folder.
                string sDocumentFullPathAndName = Path.Combine(packager.PackageFolder, sPackageID, "content.xml");

                try
                {
                    // Every character outside 0–127 is removed before parsing, so "café" in the
                    // text becomes "caf" and element and attribute values keep only their ASCII
                    // characters.
                    var document = XDocument.Parse(System.Text.RegularExpressions.Regex.Replace(File.ReadAllText(sDocumentFullPathAndName, System.Text.Encoding.UTF8), @"[^\u0000-\u007F]", string.Empty));
                    var info = document.Descendants("asyncDependency").ToArray();

                    if(info.Length != 0)
                    {
                        // The installed ids are fetched from the packager once per read and only
                        // when the file lists parts.
                        string[] asInstalled = InstalledPackageIds;

                        foreach (var x in info)
                        {
                            AsyncDependencyInfo asyncInfo = new AsyncDependencyInfo();
                            // An asyncDependency with no id attribute makes this throw; the catch
                            // then ends the read, leaving the parts added so far in the list.
                            asyncInfo.sPackageID = x.Attribute("id").Value;

                            var aClientDownload = x.Attribute("clientDownload");
                            if (aClientDownload != null)
                            {
                                string sClientDownload = aClientDownload.Value;
                                if (!string.IsNullOrEmpty(sClientDownload))
                                {
                                    // "true" in any letter case or "1" sets the client download
                                    // flag; any other value, or no attribute, leaves it unset
                                    // here.
                                    if (sClientDownload.ToLower().Equals("true") || sClientDownload.Equals("1"))
                                    {
                                        asyncInfo.bClientDownload = true;
                                    }
                                }
                            }

                            // Marks the part loaded when its id exactly matches (case-sensitive)
                            // an installed package id at the time of reading.
                            if (asInstalled.FirstOrDefault(
                                o =>
                                    o.Equals(asyncInfo.sPackageID)) != null)
                            {
                                asyncInfo.bIsLoaded = true;
                            }

                            asyncDependencies.Add(asyncInfo);
                        }
                    }
                }
                catch(Exception ex)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// The part list of whichever package was last passed to one of the part queries; null
        /// until the first such call.
        /// </summary>
        public List<AsyncDependencyInfo> AsyncDependencyInfo
        {
            get
            {
                return asyncDependencies;
            }
        }

        /// <summary>
        /// The part id is the base id with every "-v2" removed plus the type suffix: "store-v2"
        /// with Products gives "store-products". The id is returned only if content.xml of the base
        /// package lists it, otherwise null.
        /// </summary>
        public string GetIDForType(string id, PackageType pt)
        {
            string AsyncId = null;
            string sCheckType = id.Replace("-v2", "") + PackageTypeIDToString(pt);

            GetAsyncDependenciesFromContent(id);
            if (asyncDependencies != null && asyncDependencies.Count != 0)
            {
                var match = asyncDependencies.FirstOrDefault(o => o.sPackageID.Equals(sCheckType));
                if (match != null)
                    AsyncId = match.sPackageID;
            }
            return AsyncId;
        }

        /// <summary>
        /// Same part id composition as GetIDForType; true only when that part is listed and was
        /// marked loaded, either when content.xml was read or by a successful
        /// InstallMultiPartPackage.
        /// </summary>
        public bool IsPackageTypeInstalled(string sId, PackageType pt)
        {
            GetAsyncDependenciesFromContent(sId);
            if (asyncDependencies != null)
            {
                string sCheckType = sId.Replace("-v2", "") + PackageTypeIDToString(pt);
                var result = asyncDependencies.FirstOrDefault(o => o.sPackageID.Equals(sCheckType));
                if (result == null)
                    return false;
                return result.bIsLoaded;
            }
            return false;
        }

        // for multi part installs, pass the base package id and the part type; the child package id is derived from them
        public bool InstallMultiPartPackage(string sID, PackageType pt) 
        {
            // The lock makes concurrent multi-part installs on this manager run one after another;
            // it does not cover Install or the other action methods.
            lock (m_installLock)
            {
                bool bRetVal = false;

                try
                {
                    string sCheckType = sID.Replace("-v2", "") + PackageTypeIDToString(pt);

                    // An already loaded part is not installed again and the method returns false
                    // for it.
                    if (!IsPackageTypeInstalled(sID, pt))
                    {
                        using (PackagerWrapper packager = GetNewPackager())
                        {
                            // install our child package into it's own location and then merge them

                            bRetVal = packager.InstallPackage(sCheckType, null, true);
                            // After the part installs into its own package folder, its contents
                            // folder is copied into the base package's contents folder and then
                            // deleted, so the part's files end up under the base package.
                            if (bRetVal == true)
                            {
                                string sFrom = Path.Combine(packager.PackageFolder, sCheckType, "contents");
                                string sTo = Path.Combine(packager.PackageFolder, sID, "contents");

                                Packager.DirectoryCopy(sFrom, // source directory
                                                sTo,  // and it's destination
                                                true // download subdirs also
                                                );

                                // If our copy succeeded, we can remove the installed sub-package
                                Directory.Delete(sFrom, true);

                                // Updating the cached entry lets IsPackageTypeInstalled report the
                                // part as loaded without re-reading content.xml.
                                AsyncDependencyInfo adi = asyncDependencies.FirstOrDefault(o => o.sPackageID.Equals(sCheckType));
                                if (adi != null)
                                {
                                    adi.bIsLoaded = bRetVal;
                                }
                            }
                        }
                    } 
                }
                catch (Exception ex)
                {
                    // Exceptions are only logged; if the install already succeeded and the copy or
                    // delete then threw, the method still returns true.
                    global::Android.Util.Log.Debug("Vanity", "Exception installing " + sID + ": " + ex.Message);                    
                }
                return bRetVal;
            }
        }

        /// <summary>
        /// Exposes the live dictionary; changes made directly through it are not written to
        /// Settings or to UpdatesAvailable.
        /// </summary>
        public Dictionary<string, string> Updates { get { return _updates; } }

        /// <summary>
        ///     Persist the current list of updates to the Settings.
        /// </summary>
        private void WriteUpdates()
        {
            // Serializes the dictionary to an XML string and stores it under "PackageUpdates";
            // ReadUpdates reads the same setting with the same serializer type.
            using (var myStringWriter = new StringWriter())
            {
                var xmlSerializer = new System.Xml.Serialization.XmlSerializer(typeof(SerializableDictionaryWithCaseInsensitiveStringKey<string>));
                xmlSerializer.Serialize(myStringWriter, _updates);
                Settings.SetString("PackageUpdates", myStringWriter.ToString());
                myStringWriter.Close(); 
            }
        }

        /// <summary>
        ///     Retrieves the current list of updates from the Settings.
        /// </summary>
        private void ReadUpdates()
        {
            // An empty or missing setting leaves the current dictionary as it is, and any
            // deserialization error is ignored, keeping the current one.
            try
            {
                string s = Settings.GetString("PackageUpdates", ""); 
                if (!string.IsNullOrEmpty(s))
                {
                    using (var myStringWriter = new StringReader(s))
                    {
                        var xmlSerializer = new System.Xml.Serialization.XmlSerializer(typeof(SerializableDictionaryWithCaseInsensitiveStringKey<string>));
                        _updates = (SerializableDictionaryWithCaseInsensitiveStringKey<string>)xmlSerializer.Deserialize(myStringWriter);
                        myStringWriter.Close(); 
                    }
                }
            }
            catch (Exception ex)
            { 
            }
        }

        /// <summary>
        ///     Gets or sets the number of updates available.
        /// </summary>
        public int UpdatesAvailable
        {
            // Stored rather than computed, so it can be read without loading the dictionary;
            // PersistUpdatesChange keeps it equal to _updates.Count after each change made through
            // this class.
            get { return Settings.GetInt("PackageUpdatesCount", 0); }
            private set { Settings.SetInt("PackageUpdatesCount", value); }
        }

        /// <summary>
        ///     Determines if there is an update for the given package id.  Optionally for a specific version.
        /// </summary>
        /// <param name="packageId">The package id to check for an update for.</param>
        /// <param name="packageVersion">The package version to check for.</param>
        public bool HasUpdate(string packageId, SemanticVersion packageVersion = null)
        {
            // Without a version any listed id counts; with one, the listed version string must
            // compare greater: listed "1.2.0" against 1.1.0 gives true, against 1.2.0 gives false.
            if (_updates.ContainsKey(packageId))
            {
                if (packageVersion == null)
                {
                    return true;
                }

                return new SemanticVersion(_updates[packageId]) > packageVersion;
            }

            return false;
        }

        /// <summary>
        ///     Gets the date of the last update check.
        /// </summary>
        public DateTime? LastUpdateCheck
        {
            get
            {
                DateTime? result = null;

                // The stored text is written with DateTime.ToString and read with DateTime.Parse,
                // both using the current culture; an empty setting means no check was recorded.
                var lastCheck = Settings.GetString("PackageUpdatesLastCheck", "");
                if (!String.IsNullOrEmpty(lastCheck))
                {
                    result = DateTime.Parse(lastCheck);
                }

                return result;
            }

            // A null value is stored as an empty string, which the getter turns back into null.
            private set { Settings.SetString("PackageUpdatesLastCheck", value.HasValue ? value.Value.ToString() : ""); }
        }

        public bool IsCheckingUpdates { get; private set; }

        #endregion

        #region Update Checking
        
        /// <summary>
        /// Writes the dictionary and its count together so the two settings stay in step.
        /// </summary>
        private void PersistUpdatesChange()
        {
            WriteUpdates();
            UpdatesAvailable = _updates.Count; 
        }

        protected void RemovePackageFromUpdates(string key)
        {
            _updates.Remove(key);
            PersistUpdatesChange(); 
        }

        /// <summary>
        /// Removes all keys first and persists once for the whole batch; keys not present are
        /// ignored.
        /// </summary>
        protected void RemovePackagesFromUpdates(List<string> keys)
        {
            foreach (var key in keys)
            {
                _updates.Remove(key);
            }

            PersistUpdatesChange(); 
        }

        public void ClearUpdates()
        {
            _updates.Clear();
            PersistUpdatesChange(); 
        }

        /// <summary>
        ///     Checks for updates and returns the count of updates found.
        /// </summary>
        public int CheckForUpdates()
        {
            // The flag is read before taking the lock, so a caller arriving during a check returns
            // 0 at once instead of waiting.
            if (IsCheckingUpdates)
            {
                Utils.DebugOut("PackageManager:CheckForUpdates() - Already checking for updates, quitting");
                return 0;
            }

            // Without a network connection the server is not contacted and the last persisted
            // count is returned.
            if (!MPackages.HasNetworkConnection(global::Android.App.Application.Context))
            {
                Utils.DebugOut("PackageManager:CheckForUpdates() - Package server not available, quitting");
                return UpdatesAvailable;
            }

            int cnt;

            lock (_updateLock)
            {
                cnt = 0;
                IsCheckingUpdates = true;

                try
                {
                    // MPackages both finds the updates and installs them; the count returned is
                    // how many updates were found, and the _updates dictionary is not modified by
                    // this method.
                    var mpack = new MPackages(null);
                    Network.NetworkActivity.IsActive = true;
                    List<PackageInfo> packageUpdates = mpack.CheckForPackageUpdates();

                    if (packageUpdates != null && packageUpdates.Count > 0)
                    {
                        cnt = packageUpdates.Count;

                        Utils.DebugOut("PackageManager:CheckForUpdates() - There are " + packageUpdates.Count + " updates available");

                        // The callback runs once the updates have been installed and forces the
                        // cached lists to reload before announcing the change.
                        mpack.UpdatePackagesByPackageList(packageUpdates, () =>
                        {
                            Utils.DebugOut("PackageManager:CheckForUpdates() - Updates installed, notifying modules about package changes");
                            Settings.SetString("LastUpdateDate", DateTime.Now.ToString()); 
                            ResetCaches();
                            PackagesHaveChanged();
                        });
                    }
                }
                finally
                {
                    // No catch block, so an exception from the check still clears the activity
                    // indicator, queues UpdatesChecked and clears IsCheckingUpdates before
                    // reaching the caller.
                    Network.NetworkActivity.IsActive = false;
                    Threading.InvokeOnMainThread(() =>
                    {
                        if (UpdatesChecked != null) UpdatesChecked(this, null);
                    });
                    IsCheckingUpdates = false;
                }

                System.GC.Collect(); 
            }

            return cnt;
        }

        /// <summary>
        ///     Checks for update for a specific package id.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <param name="version">The version.</param>
        public bool CheckForUpdate(string id, string version)
        {
            // Unlike CheckForUpdates this waits on the lock rather than returning early, and it
            // only adjusts this id's entry in _updates.
            bool result = false;

            lock (_updateLock)
            {
                try
                {
                    IsCheckingUpdates = true;
                    DateTime now = DateTime.Now;

                    Tracing.Trace("Starting to check for '" + id + "' update...");

                    Network.NetworkActivity.IsActive = true;
                    using (PackagerWrapper packager = GetNewPackager())
                    {
                        result = packager.IsUpdateAvailable(id, null, false);
                        double totalSeconds = (DateTime.Now - now).TotalSeconds;
                        Tracing.Trace(
                            string.Format("'" + id + "' update check completed in {0} second, {1} update", totalSeconds,
                                          (result ? "found" : "did not find")));
                    }

                    // Found and not listed: added with the given version. Not found: removed.
                    // Found and already listed: the old version string is kept.
                    // PersistUpdatesChange is not called, so the saved list and count stay as they
                    // were.
                    bool alreadyListed = _updates.ContainsKey(id);
                    if (!result)
                    {
                        _updates.Remove(id);
                    }
                    else if (!alreadyListed)
                    {
                        _updates.Add(id, version);
                    }

                    // UpdatesChanged fires only when the id's presence in the list actually
                    // changed, not when a listed update is confirmed again.
                    if ((result && !alreadyListed || (!result & alreadyListed)))
                    {
                        Tracing.Trace("PackageManager:CheckForUpdate() called, calling UpdateChanged(null,null)");
                        Threading.InvokeOnMainThread(() =>
                        {
                            if (UpdatesChanged != null) UpdatesChanged(null, null);
                        });                                  
                    }
                }
                catch (Exception ex)
                {
                    // Errors are only traced; the result keeps whatever the packager returned
                    // before the failure.
                    Tracing.Trace("### ERROR CHECKING UPDATES: {0}", ex.Message);
                }
                finally
                {
                    Network.NetworkActivity.IsActive = false;
                    Threading.InvokeOnMainThread(() =>
                    {
                        if (UpdatesChecked != null) UpdatesChecked(this, null);
                    });
                    IsCheckingUpdates = false;
                }
            }

            return result;
        }
        #endregion

        #region Background Update Checking
        /// <summary>
        ///     Start background update checks.
        /// </summary>
        public void StartBackgroundUpdateChecks()
        {
            // Calling this again while background checks are running does nothing.
            if (_autoUpdates)
            {
                return;
            }

            _autoUpdates = true;
            InitUpdatesWorker();
        }

        /// <summary>
        /// Clears any pause, arms the forced startup check and schedules the first tick, which
        /// always runs a check because m_bStartupCheck is set.
        /// </summary>
        private void InitUpdatesWorker()
        {
            UpdatesPaused = false;

            m_bStartupCheck = true; 

            _startupTimer = new Timer(15, TimedCheckForUpdates);            
        }

        /// <summary>
        /// Disposes both timers first so each tick leaves at most one successor. A check is due
        /// when "updateTime" is missing, cannot be parsed, or is at least UpdateDelay minutes old:
        /// stored 10:00, now 10:45, delay 30 gives 45 ≥ 30, so it checks.
        /// </summary>
        private void TimedCheckForUpdates()
        {
            CleanupUpdatesWorker();

            bool bCheckUpdate = false; 

            string sUpdateTime = Settings.GetString("updateTime", ""); 
            if (!String.IsNullOrEmpty(sUpdateTime))
            {
                try
                {
                    DateTime dtUpdateTime = DateTime.Parse(sUpdateTime);
                    TimeSpan tsDuration = DateTime.Now.Subtract(dtUpdateTime);

                    // How many minutes between update checks
                    int iDelay = Settings.GetInt("UpdateDelay", 30); 

                    Utils.DebugOut("Update delay is currently " + iDelay.ToString() + ", " + tsDuration.TotalMinutes.ToString() + " have passed");

                    if (tsDuration.TotalMinutes >= iDelay)
                    {
                        bCheckUpdate = true; 
                    }
                }
                catch(Exception ex)
                {
                    bCheckUpdate = true; 
                }
            }
            else
            {
                bCheckUpdate = true; 
            }

            // Always check for updates on the startup check
            if (bCheckUpdate || m_bStartupCheck)
            {
                Utils.DebugOut("Checking for updates"); 

                // The first delegate runs on a worker thread and skips the check while an action
                // has paused updates or there is no internet; the second runs afterwards and
                // records the time and reschedules.
                Threading.InvokeOnWorkerThread(() =>
                {
                    if (!UpdatesPaused && Network.Availability.HasInternet)
                    {
                        CheckForUpdates();
                    }
                }, () =>
                {
                    if(m_bStartupCheck)
                        m_bStartupCheck = false; 

                    // The time is stored even when the check was skipped, so the next due check is
                    // counted from this tick.
                    Settings.SetString("updateTime", System.DateTime.Now.ToString() );

                    // Schedule the next check even if we weren't able to run an update
                    _updatesTimer = new Timer(60, TimedCheckForUpdates);
                });
            }
            else
            {
                Utils.DebugOut("Not checking for updates"); 

                // Not due yet: the next tick is scheduled without touching "updateTime", so
                // elapsed time keeps growing until the delay is reached.
                _updatesTimer = new Timer(60, TimedCheckForUpdates);
            }
        }

        /// <summary>
        /// Setting the fields to null makes repeated calls, and Dispose after a tick, no-ops.
        /// </summary>
        private void CleanupUpdatesWorker()
        {
            if (_startupTimer != null)
            {
                _startupTimer.Invalidate();
                _startupTimer.Dispose();
                _startupTimer = null;
            }

            if (_updatesTimer != null)
            {
                _updatesTimer.Invalidate();
                _updatesTimer.Dispose();
                _updatesTimer = null;
            }
        }
        #endregion

        /// <summary>
        ///     Gets or sets a value indicating whether [updates paused].
        /// </summary>
        /// <value><c>true</c> if [updates paused]; otherwise, <c>false</c>.</value>
        public bool UpdatesPaused { get; set; }


        #region Installed Packages

        /// <summary>
        ///     Gets a list of all packages installed from the package server.
        /// </summary>
        /// <remarks>
        ///     This value is cached until either an install/upgrade or uninstall action is perform, it does not have to be
        ///     queried anew with great frequency.
        /// </remarks>
        public List<PackageRef> Installed
        {
            // Loaded once and reused until ResetCaches; each read returns a new list, so callers
            // changing it do not affect the cache.
            get
            {
                if (_installed == null)
                {
                    _installed = new Dictionary<string, PackageRef>();

                    using (PackagerWrapper packager = GetNewPackager())
                    {
                        foreach (PackageRef packageRef in packager.GetInstalledPackages())
                        {
                            _installed.Add(packageRef.Id, packageRef);
                        }
                    }
                }

                return _installed.Select(kv => kv.Value).ToList();
            }
        }

        /// <summary>
        ///     Determines whether the specified package id is installed.
        /// </summary>
        /// <param name="packageId">The package id.</param>
        /// <param name="packageVersion">
        ///     The package version.  If a specific version is being checked this argument should be used.
        /// </param>
        /// <returns></returns>
        public bool IsInstalled(string packageId, SemanticVersion packageVersion = null)
        {
            // Compares ids exactly (case-sensitive) against the cached list, and versions with ==;
            // a null or empty id is never installed.
            if (string.IsNullOrEmpty(packageId))
            {
                return false;
            }

            PackageRef package = Installed.Where(p => p.Id == packageId).FirstOrDefault();

            if (package == null)
            {
                return false;
            }

            if (packageVersion == null)
            {
                return true;
            }

            return (package.Version == packageVersion);
        }
        #endregion


        #region Available Packages

        /// <summary>
        ///     Gets a list of all of the packages available via the package servers you are subscribed to.
        /// </summary>
        /// <remarks>
        ///     This value is cached until either an install/upgrade or uninstall action is perform, it does not have to be
        ///     queried anew with great frequency.
        /// </remarks>
        public List<PackageRef> Available
        {
            // Same lazy caching as Installed, filled from the packager's available package list.
            get
            {
                if (_available == null)
                {
                    _available = new Dictionary<string, PackageRef>();

                    using (PackagerWrapper packager = GetNewPackager())
                    {
                        foreach (PackageRef packageRef in packager.GetAvailablePackages(true))
                        {
                            _available.Add(packageRef.Id, packageRef);
                        }
                    }
                }

                return _available.Select(kv => kv.Value).ToList();
            }
        }

        /// <summary>
        ///     Determines whether the specified package id is available.
        /// </summary>
        /// <param name="packageId">The package id.</param>
        /// <param name="packageVersion">
        ///     The package version.  If a specific version is being checked this argument should be used.
        /// </param>
        /// <returns></returns>
        public bool IsAvailable(string packageId, SemanticVersion packageVersion = null)
        {
            // Same rules as IsInstalled, applied to the cached Available list.
            if (string.IsNullOrEmpty(packageId))
            {
                return false;
            }

            PackageRef package = Available.Where(p => p.Id == packageId).FirstOrDefault();

            if (package == null)
            {
                return false;
            }

            if (packageVersion == null)
            {
                return true;
            }

            return (package.Version == packageVersion);
        }
        #endregion

        #region Packager event listeners
        /// <summary>
        /// During an install each log line starting with "Extracting " moves CurrentStage on, which
        /// shifts the overall percentage to the next slice.
        /// </summary>
        private void PackagerLogMessageListener(object sender, LogMessageEventArgs data)
        {
            if (State == PackagerState.Installing && data.MessageText.StartsWith("Extracting "))
            {
                CurrentStage++;
            }
            InternalLogMessagehandler(data);
        }

        private void PackagerStatusChangeListener(object sender, StatusChangeEventArgs data)
        {
            InternalStatusChangeListener(data);
        }

        /// <summary>
        /// Called from the PackagerWrapper constructor, so each wrapper adds exactly one
        /// subscription per event.
        /// </summary>
        private void SetupPackageListeners(Packager packager)
        {
            packager.LogMessage += PackagerLogMessageListener;
            packager.StatusChange += PackagerStatusChangeListener;
        }

        /// <summary>
        /// Called from PackagerWrapper.Dispose to undo SetupPackageListeners for that packager.
        /// </summary>
        private void ClearPackageListeners(Packager packager)
        {
            packager.LogMessage -= PackagerLogMessageListener;
            packager.StatusChange -= PackagerStatusChangeListener;
        }

        /// <summary>
        /// Messages are appended to the current action's log when one exists, then forwarded to
        /// LogMessage subscribers with a null sender.
        /// </summary>
        private void InternalLogMessagehandler(LogMessageEventArgs data)
        {
            if (CurrentMessageLog != null)
            {
                CurrentMessageLog.Add(data.MessageText);
            }

            if (LogMessage != null)
            {
                LogMessage(null, data);
            }
        }

        /// <summary>
        /// While installing, a known percentage is scaled into the current stage's slice:
        /// InstallStages 2, CurrentStage 2, PercentComplete 50 gives bit 0.5, soFar 50 and overall
        /// 75; at stage 1 the same 50 gives 25. In any other state both percentages are forced to
        /// -1.
        /// </summary>
        private void InternalStatusChangeListener(StatusChangeEventArgs data)
        {
            if (State == PackagerState.Installing)
            {
                if (data.PercentComplete != -1)
                {
                    float bit = 1.0f/InstallStages;
                    float soFar = 100.0f*bit*(CurrentStage - 1);

                    data.OverallPercentComplete = (int) ((data.PercentComplete*bit) + soFar);
                }
            }
            else
            {
                data.OverallPercentComplete = -1;
                data.PercentComplete = -1;
            }

            if (StatusChange != null)
                StatusChange(null, data);
        }

        /// <summary>
        /// Formats with string.Format, so the text goes through the same path as packager log
        /// lines, including the action's message log.
        /// </summary>
        public void WriteLogMessage(string format, params object[] args)
        {
            InternalLogMessagehandler(new LogMessageEventArgs(string.Format(format, args)));
        }

        public void WriteStatusChange(string status, int percentComplete = -1, int percentCompleteOverall = -1)
        {
            InternalStatusChangeListener(new StatusChangeEventArgs(status, percentComplete, percentCompleteOverall));
        }

        /// <summary>
        /// Reports the failure without percentages, then passes the text to OnPackageActionFailed
        /// with a null exception.
        /// </summary>
        public void WriteStatusFailed(string status)
        {
            WriteStatusChange(status, -1, -1);
            this.OnPackageActionFailed(status, null);
        }
        #endregion

        /// <summary>
        /// The event is handed to Threading.InvokeOnMainThread, while the OnPackagesChanged hook
        /// runs directly on the calling thread.
        /// </summary>
        protected void PackagesHaveChanged()
        {
            Threading.InvokeOnMainThread(() =>
                {
                    if (PackagesChanged != null) PackagesChanged(this, null);
                });
            OnPackagesChanged();
        }
        
        /// <summary>
        /// Public counterpart of PackagesHaveChanged with identical behaviour, for callers outside
        /// the class hierarchy.
        /// </summary>
        public void PackagesHaveChangedEx()
        {
            Threading.InvokeOnMainThread(() =>
            {
                if (PackagesChanged != null) PackagesChanged(this, null);
            });
            OnPackagesChanged();
        }

        /// <summary>
        /// Drops both cached lists and announces a change so listeners re-read from the packager.
        /// </summary>
        public void Refresh()
        {
            ResetCaches(); 
            PackagesHaveChanged(); 
        }

        /// <summary>
        /// Only the installed and available caches are cleared; the cached content.xml part list is
        /// kept.
        /// </summary>
        protected void ResetCaches()
        {
            _installed = null;
            _available = null;
        }

        /// <summary>
        /// Public counterpart of ResetCaches with identical effect.
        /// </summary>
        public void ResetCachesEx()
        {
            _installed = null;
            _available = null;
        }

        #region Action methods
        /// <summary>
        ///     Gets the current stage of the operation.
        /// </summary>
        /// <value>The current stage.</value>
        public int CurrentStage { get; set; }

        /// <summary>
        ///     Gets the current message log, containing all log messages written for the current action, or null if no action
        ///     is currently being performed.
        /// </summary>
        public List<string> CurrentMessageLog { get; private set; }

        /// <summary>
        /// Pausing makes any background tick skip its check while the action runs. Each action gets
        /// a fresh message log; EndAction leaves it in place, so it holds the last action's
        /// messages until the next BeginAction.
        /// </summary>
        protected void BeginAction(PackagerState state)
        {
            this.UpdatesPaused = true; // quiet down the updates checks.
            this.CurrentStage = 0;
            this.CurrentMessageLog = new List<string>();
            this.State = state;
        }

        /// <summary>
        /// Called from finally in every action method, so State returns to Idle and updates resume
        /// even after an early return or exception.
        /// </summary>
        protected void EndAction()
        {
            this.UpdatesPaused = false; // resume normal update schedule.
            this.State = PackagerState.Idle;
        }

        /// <summary>
        ///     Installs the specified package by id.
        /// </summary>
        /// <param name="packageId">The package id.</param>
        public bool Install(string packageId)
        {
            // Stage goes from 0 to 1 after the pre-install hook, so download progress maps to
            // 0–50% and, after the first "Extracting " log line, to 50–100%. A veto, a false
            // result from the packager or an exception all make the method return false.
            BeginAction(PackagerState.Installing);
            try
            {
                WriteStatusChange("Installing '" + packageId + "'");
                WriteLogMessage("Installing '{0}'", packageId);

                using (PackagerWrapper packager = GetNewPackager())
                {
                    if (!OnPreInstall(packageId, null))
                    {
                        WriteStatusFailed("Install cancelled");

                        return false;
                    }

                    CurrentStage++;

                    if (!packager.InstallPackage(packageId, null, false))
                    {
                        WriteStatusFailed("Install failed");

                        return false;
                    }

                    this.ResetCaches();
                    this.OnPostInstall(packageId, null);
                }

                PackagesHaveChanged();
                WriteStatusChange("Install complete");
            }
            catch (Exception ex)
            {
                OnPackageActionFailed(String.Format("Install '{0}'", packageId), ex);
                return false;
            }
            finally
            {
                EndAction();
            }

            return true;
        }

        /// <summary>
        /// Installs a package from a local file and, when its id differs from sBaseID, moves its
        /// contents into the base package's contents folder. bCauseUpdates decides whether caches
        /// are reset, OnPostInstall runs and PackagesChanged is raised; ResetCachesEx and
        /// PackagesHaveChangedEx allow those steps later.
        /// </summary>
        public void PreInstallUpdateOptional(string sBaseID, string packageId, string version, string file, bool bCauseUpdates)
        {
            BeginAction(PackagerState.Installing);
            try
            {
                global::Android.Util.Log.Debug("Vanity", "PackageManager:PreInstallUpdateOptional: Installing: " + packageId);
                WriteStatusChange("Installing '" + packageId + "'");
                WriteLogMessage("Installing '{0}'", packageId);

                using (PackagerWrapper packager = GetNewPackager())
                {
                    // When this exact version is already present nothing is installed, yet
                    // "Install complete" is still reported.
                    if (packager.IsInstalled(packageId, version))
                    {
                        // No need to pre-install, we are already installed
                    }
                    else
                    {
                        if (!OnPreInstall(packageId, null))
                        {
                            WriteStatusFailed("Install cancelled");
                            return;
                        }

                        CurrentStage++;

                        // Install our package
                        packager.InstallPackageFromFile(packageId, version, file);


                        // Let's now copy over the modules to their final installation location
                        string sFrom = Path.Combine(packager.PackageFolder, packageId, "contents");
                        string sTo = Path.Combine(packager.PackageFolder, sBaseID, "contents");

                        // When sBaseID equals packageId the two paths are the same and the files
                        // already sit in their final place, so no copy is made.
                        if (!sFrom.Equals(sTo))
                        {
                            global::Android.Util.Log.Debug("Vanity", "Copying folders:\r\nFrom:" + sFrom + "\r\nTo:" + sTo);
                            try
                            {
                                Packager.DirectoryCopy(sFrom, // source directory
                                                sTo,  // and it's destination
                                                true // download subdirs also
                                                );

                                // If our copy succeeded, we can remove the preinstalled folder
                                Directory.Delete(sFrom, true);
                            }
                            catch (Exception ex)
                            {
                                // A failed copy or delete is only logged, so the part's folder may
                                // remain and the method still reports "Install complete".
                                global::Android.Util.Log.Debug("Vanity", "Exception moving folder:" + ex.Message);
                            }
                        }


                        if (bCauseUpdates)
                        {
                            this.ResetCaches();
                            this.OnPostInstall(packageId, null);
                        }
                    }
                }

                if (bCauseUpdates)
                {
                    PackagesHaveChanged();
                }
                WriteStatusChange("Install complete");
            }
            catch (Exception ex)
            {
                OnPackageActionFailed(String.Format("Preinstall '{0}-{1}', '{2}", packageId, version, file), ex);
            }
            finally
            {
                EndAction();
            }
        }

        /// <summary>
        /// Installs from a local file into the package's own folder with no merge; PackagesChanged
        /// is raised even when the version was already installed.
        /// </summary>
        public void PreInstall(string packageId, string version, string file)
        {
            BeginAction(PackagerState.Installing);
            try
            {
                WriteStatusChange("Installing '" + packageId + "'");
                WriteLogMessage("Installing '{0}'", packageId);

                using (PackagerWrapper packager = GetNewPackager())
                {
                    if (packager.IsInstalled(packageId, version))
                    {
                        // No need to pre-install, we are already installed
                    }
                    else
                    {
                        if (!OnPreInstall(packageId, null))
                        {
                            WriteStatusFailed("Install cancelled");
                            return;
                        }

                        CurrentStage++;

                        packager.InstallPackageFromFile(packageId, version, file);
                        this.ResetCaches();
                        this.OnPostInstall(packageId, null);
                    }
                }

                PackagesHaveChanged();
                WriteStatusChange("Install complete");
            }
            catch (Exception ex)
            {
                OnPackageActionFailed(String.Format("Preinstall '{0}-{1}', '{2}", packageId, version, file), ex);
            }
            finally
            {
                EndAction();
            }
        }


        /// <summary>
        ///     Uninstalls the specified package by id.
        /// </summary>
        /// <param name="packageId">The package id.</param>
        public void Uninstall(string packageId)
        {
            // After the packager removes the package, its entry is also dropped from the pending
            // updates and persisted. Failures are reported only through OnPackageActionFailed,
            // since the method returns nothing.
            BeginAction(PackagerState.Uninstalling);
            try
            {
                WriteStatusChange("Uninstalling '" + packageId + "'");
                WriteLogMessage("Uninstalling '{0}'", packageId);

                using (PackagerWrapper packager = GetNewPackager())
                {
                    if (!this.OnPreUnInstall(packageId, null))
                    {
                        WriteStatusFailed("Uninstall cancelled");
                        return;
                    }

                    CurrentStage++;

                    packager.UninstallPackage(packageId, null);

                    this.ResetCaches();
                    this.OnPostUnInstall(packageId, null);
                }

                RemovePackageFromUpdates(packageId);

                PackagesHaveChanged();
                WriteStatusChange("Uninstall complete");
            }
            catch (Exception ex)
            {
                OnPackageActionFailed(String.Format("Uninstall '{0}'", packageId), ex);
            }
            finally
            {
                EndAction();
            }
        }

        /// <summary>
        ///     Updates the specified package if there is an update available.
        /// </summary>
        /// <param name="packageId">The package id.</param>
        public bool Update(string packageId)
        {
            // Same stage handling as Install; on success the id is removed from the pending
            // updates whether or not it was listed.
            BeginAction(PackagerState.Installing);
            try
            {
                WriteStatusChange("Updating '" + packageId + "'");
                WriteLogMessage("Updating '{0}'", packageId);

                using (PackagerWrapper packager = GetNewPackager())
                {
                    if (!this.OnPreInstall(packageId, null))
                    {
                        WriteStatusFailed("Update cancelled");
                        return false;
                    }

                    CurrentStage++;

                    if (!packager.UpdatePackage(packageId, false))
                    {
                        WriteStatusFailed("Update failed");
                        return false;
                    }

                    this.ResetCaches();
                    this.OnPostInstall(packageId, null);
                }

                this.RemovePackageFromUpdates(packageId);
                
                PackagesHaveChanged();

                WriteStatusChange("Update complete");
            }
            catch (Exception ex)
            {
                OnPackageActionFailed(String.Format("Update '{0}'", packageId), ex);
                return false;
            }
            finally
            {
                EndAction();
            }

            return true;
        }

        /// <summary>
        ///     Updates all packages for which there are updates.
        /// </summary>
        public bool UpdateAll()
        {
            // Ids updated successfully are collected in changed and removed from _updates in
            // finally, after the loop, because removing entries from the dictionary while it is
            // being enumerated would throw.
            BeginAction(PackagerState.Installing);
            var changed = new List<string>();
            try
            {
                WriteStatusChange("Updating all");
                WriteLogMessage("Updating all");

                var count = 0;
                var totalUpdating = Updates.Count;

                using (PackagerWrapper packager = GetNewPackager())
                {
                    foreach (KeyValuePair<string, string> kv in Updates)
                    {
                        // Only here are the hooks given a version, parsed from the stored version
                        // string; a veto stops the loop, and packages already updated are still
                        // removed from the list in finally.
                        if (!OnPreInstall(kv.Key, new SemanticVersion(kv.Value)))
                        {
                            WriteStatusFailed("Updates cancelled");
                            return false;
                        }

                        CurrentStage++;

                        WriteStatusChange(string.Format("Updating {0} of {1}", count + 1, totalUpdating));
                        WriteLogMessage(string.Format("Updating {0}/{1}: {2}", count + 1, totalUpdating, kv.Key));
                        // The loop stops at the first failed update: with three pending and the
                        // second failing, count is 1, the first is removed from the list and the
                        // other two stay pending, and "Updates failed" is reported.
                        if (!packager.UpdatePackage(kv.Key, false)) break;

                        this.ResetCaches();
                        this.OnPostInstall(kv.Key, new SemanticVersion(kv.Value));

                        changed.Add(kv.Key);
                        count++;
                    }
                }

                if (count > 0)
                {
                    PackagesHaveChanged();
                }

                if (count != totalUpdating)
                {
                    WriteStatusFailed("Updates failed");
                    return false;
                }

                WriteStatusChange("Updates complete");
            }
            catch (Exception ex)
            {
                OnPackageActionFailed(String.Format("Update all"), ex);
                return false;
            }
            finally
            {
                this.RemovePackagesFromUpdates(changed);
                EndAction();
            }

            return true;
        }

        /// <summary>
        ///     Uninstall all currently installed packages.
        /// </summary>
        public void UninstallAll()
        {
            // Every installed package must pass OnPreUnInstall before anything is removed, so one
            // veto cancels the whole operation.
            BeginAction(PackagerState.Uninstalling);
            try
            {
                WriteStatusChange("Uninstalling all");
                WriteLogMessage("Uninstalling all");

                using (PackagerWrapper packager = GetNewPackager())
                {
                    foreach (var pr in Installed)
                    {
                        if (!this.OnPreUnInstall(pr.Id, null))
                        {
                            WriteStatusFailed("Uninstall cancelled");
                            return;
                        }
                    }

                    CurrentStage++;

                    // The packager's store is cleared in one ResetCache call instead of
                    // uninstalling packages one by one.
                    packager.ResetCache();

                    // ResetCaches has not run yet, so Installed still returns the cached list from
                    // before the reset and OnPostUnInstall receives the ids that were installed.
                    foreach (var pr in Installed)
                    {
                        this.OnPostUnInstall(pr.Id, null);
                    }

                    this.ResetCaches();
                }

                this.ClearUpdates();

                PackagesHaveChanged();
                WriteStatusChange("Uninstall complete");
            }
            catch (Exception ex)
            {
                OnPackageActionFailed(String.Format("Uninstall all"), ex);
            }
            finally
            {
                EndAction();
            }
        }

        /// <summary>
        ///     Resets the local package cache.
        /// </summary>
        public void Reset()
        {
            // Clears the packager store, caches and pending updates without calling the
            // per-package uninstall hooks.
            BeginAction(PackagerState.Uninstalling);
            try
            {
                using (PackagerWrapper packager = GetNewPackager())
                {
                    packager.ResetCache();
                }

                this.ResetCaches();
                this.ClearUpdates();

                PackagesHaveChanged();
            }
            catch (Exception ex)
            {
                this.OnPackageActionFailed(String.Format("Reset"), ex);
            }
            finally
            {
                EndAction();
            }
        }
        #endregion

        #region Action methods

        /// <summary>
        /// Returning false cancels the install or update that asked; callers pass a null version
        /// except UpdateAll.
        /// </summary>
        protected virtual bool OnPreInstall(string key, SemanticVersion version)
        {
            return true; /* basic PackageManager has nothing further to do, allow the action through */
        }

        /// <summary>
        /// Returning false cancels the uninstall; UninstallAll asks for every installed package
        /// before removing any.
        /// </summary>
        protected virtual bool OnPreUnInstall(string key, SemanticVersion version)
        {
            return true; /* basic PackageManager has nothing further to do, allow the action through */
        }

        protected virtual void OnPostInstall(string key, SemanticVersion version)
        {
            /* basic PackageManager has nothing further to do */
        }

        protected virtual void OnPostUnInstall(string key, SemanticVersion version)
        {
            /* basic PackageManager has nothing further to do */
        }

        protected virtual void OnPackagesChanged()
        {
            /* basic PackageManager has nothing further to do */
        }

        /// <summary>
        /// Receives a short description of the action and the exception, or null when the failure
        /// came through WriteStatusFailed.
        /// </summary>
        protected virtual void OnPackageActionFailed(string action, Exception ex)
        {
            /* basic PackageManager has nothing further to do */
        }
        #endregion

        #region Nested type: PackagerWrapper

        /// <summary>
        /// Ties the manager's listener subscriptions to the lifetime of one Packager instance:
        /// added on construction, removed on disposal.
        /// </summary>
        private class PackagerWrapper : Packager
        {
            private PackageManager _repository;

            public PackagerWrapper(PackageManager repository, string url, bool wifiOnly)
                : base(url, wifiOnly)
            {
                _repository = repository;
                // Subscribing in the constructor means log and status events raised during any
                // later packager call reach the manager's events.
                _repository.SetupPackageListeners(this);
                
            }

            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    // Listeners are detached only on explicit disposal, which is why every
                    // creation of a wrapper in this class sits in a using block.
                    _repository.ClearPackageListeners(this);
                }

                base.Dispose(disposing);
            }
        }
        #endregion
    }
}
