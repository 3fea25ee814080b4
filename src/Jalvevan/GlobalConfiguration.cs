/*
 * Sets up the app from one Unity component. Awake clears player prefs after a version change,
 * shrinks the window on such a change, opens the SQLite database, registers its persistence
 * managers with the GlobalTestConfiguration singleton and starts analytics. OnEnable then sets up
 * localization, the location and network listeners, the user id and result collection, and fetches
 * the server config. Message and network callbacks only set flags, and Update acts on them on the
 * main thread. Update also reloads the config once more than four hours have passed since the last
 * load. OnDestroy removes the event subscriptions, closes the database and ends the analytics
 * session.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using SQLite;
using UnityEngine;
using Prime31.ZestKit;
using Jalvevan.Analytics;
using Jalvevan.Result;
using Jalvevan.Server;
using Jalvevan.Server.Config;
using Jalvevan.Store;
using Jalvevan.Store.DataModel;
using Jalvevan.Util;
using Prime31.MessageKit;
using Assets.Jalvevan.UI.DebugSettings;
using Assets.Jalvevan.Standalone;
using Jalvevan.Store.DataModel.Converter;
using Jalvevan.SharedSuite.Generated;
using Assets.Jalvevan.SharedSuite.TestRunner;
using Assets.Jalvevan.UI.Animation;

namespace Jalvevan
{
    public class GlobalConfiguration : MonoBehaviour
    {
        /// <summary>
        /// A bare file name until setupDatabase joins it onto Unity's persistent data path; the
        /// SQLite connection opens the joined path.
        /// </summary>
        String dbPath = "jalvevan.db";
        public GoogleAnalyticsV4 GoogleAnalytics;
        public AnalyticsTrackerGA GoogleAnalyticsGA;
        public DebugSettingsApplier DebugSettings;
        public GameObject DebugSettingsLink;

        private const int SCALE_FACTOR = 5;
        private const int MIN_WIDTH = 350;
        /// <summary>
        /// Hours since the last config load after which Update starts another load even without a
        /// request.
        /// </summary>
        private const int CONFIG_REFRESH_INTERVAL_HOURS = 4;

        /// <summary>
        /// Starts at construction time and is reset by every loadConfig call and every reload from
        /// Update, so the timer counts from the latest load of any kind.
        /// </summary>
        private DateTime configLoadLastTime = DateTime.UtcNow;
        private SQLiteConnection connection;
        /// <summary>
        /// Set by the message 40 observer, which network change events reach; volatile because
        /// those .NET events can be raised off the main thread while Update reads the flag.
        /// </summary>
        private volatile Boolean shouldLoadConfig;
        /// <summary>
        /// Set by the message 70 observer and cleared by Update, which turns it into a post of
        /// message 5 on the next frame.
        /// </summary>
        private Boolean shouldReloadScene;

        private ServerConfigRetriever configRetriever;
        private AnalyticsEventRecorder analyticsEventRecorder;
        private ResultDataCollectorStandalone resultCollector;
        private ResultUploader resultUploader;
        private UnityLogger logger = new UnityLogger();

        private void Awake()
        {
            ZestKit.enableBabysitter = true;
            MessageKit.addObserver(70, reloadScene);
            MessageKit<string, string>.addObserver(17, refreshConfig);

            // Read before updateVersion overwrites the stored version, so the resize runs only on
            // a launch whose stored version differs from the current one, including a first launch
            // where GetString returns an empty string.
            String prevVersion = PlayerPrefs.GetString("version");
            if (prevVersion == null || !prevVersion.Equals(AppVersion.VERSION))
            {
                adjustResolution(SCALE_FACTOR);
            }
            updateVersion();

            // Must come before the FavoriteChanged subscription below: it loads the stored
            // favorite through SetFavoriteServer, which raises FavoriteChanged, and with
            // saveFavorite not yet attached the loaded favorite is not written straight back.
            setupDatabase();
            GlobalTestConfiguration.Instance.FavoriteChanged += saveFavorite;
            System.Net.NetworkInformation.NetworkChange.NetworkAddressChanged += onNetworkChanged;
            System.Net.NetworkInformation.NetworkChange.NetworkAvailabilityChanged += onNetworkChanged;

            // Assigns AnalyticsFactory.Tracker, which OnEnable uses at once; Unity calls Awake
            // before OnEnable, so the tracker already exists by then.
            setupAnalyticsTracking();
        }

        /// <summary>
        /// Handles message 17: an empty or null config url falls back to the built-in default,
        /// while serverUrl is passed on as given, null included.
        /// </summary>
        private void refreshConfig(string url, string serverUrl)
        {
            if (String.IsNullOrEmpty(url))
            {
                url = "https://www.netprobe.example/api/windows/config.php";
            }

            loadConfig(url, serverUrl);
        }

        private void reloadScene()
        {
            shouldReloadScene = true;
        }

        /// <summary>
        /// Width is a fifth of the screen width but at least 350, and height is 1.45 times that
        /// width rounded down: a 1920-wide screen gives 384 by 556, and a 1280-wide screen gives
        /// 350 by 507.
        /// </summary>
        private void adjustResolution(int scaleFactor)
        {
            Resolution r = Screen.currentResolution;
            Int32 width = Mathf.Max(r.width / scaleFactor, MIN_WIDTH);
            Int32 height = Mathf.FloorToInt(width * 1.45f);

            // Runs as a coroutine because the resize must wait frames after leaving fullscreen;
            // the window is requested in windowed mode.
            StartCoroutine(changeScreenResolution(width, height, false));
        }

        private IEnumerator changeScreenResolution(int width, int height, bool fullscreen)
        {
            // Leaves fullscreen first and waits two frames before resizing, because resizing right
            // away throws.
            Screen.fullScreen = fullscreen;
            // This magic incantation is needed to avoid an exception 
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();

            Screen.SetResolution(width, height, Screen.fullScreen);
        }

        private void OnEnable()
        {
            if (Debug.isDebugBuild)
            {
                ILogger.setLoggerInstance(logger);
            }
            // A new id on every enable, so each enable starts a fresh analytics session id and
            // resets the result count attribute to zero.
            String sessionId = Guid.NewGuid().ToString();
            Jalvevan.Analytics.AnalyticsFactory.Tracker.addAttribute("sessionId", sessionId);
            Jalvevan.Analytics.AnalyticsFactory.Tracker.addAttribute("testResultCount", "0");

            AnalyticsFactory.addEvent("openApp");

            setupLocalization();
            setupLocationNetworkUpdates();
            // Must run before createResultCollector, which reads the stored user id; on a first
            // launch, or after updateVersion has wiped the prefs, this call creates that id.
            createUserId();

            gameObject.AddComponent<ShareEmailHandler>();
            gameObject.AddComponent<DownloadCSVHandler>();

            // we must wait for analytics to be initialized
            analyticsEventRecorder = new AnalyticsEventRecorder(GlobalTestConfiguration.Instance.GetResultPersistenceManager());
            resultCollector = createResultCollector();
            resultUploader = new ResultUploader();

            setupGaugeScale();

            // Initial config load; it also resets configLoadLastTime, so Update's four-hour timer
            // counts from here.
            loadConfig(getConfigUrl(), getServerUrl());
        }

        /// <summary>
        /// Bundles device, app and system details with the stored user id and the product name;
        /// device.id is Unity's device identifier, separate from the generated user id.
        /// </summary>
        private ResultDataCollectorStandalone createResultCollector()
        {
            ResultDevice device = new ResultDevice();
            device.systemFamily = SystemInfo.operatingSystemFamily.ToString();
            device.version = SystemInfo.operatingSystem;
            device.architecture = System.Runtime.InteropServices.RuntimeInformation.OSArchitecture.ToString();
            device.model = SystemInfo.deviceModel;
            device.id = SystemInfo.deviceUniqueIdentifier;

            JSONObject appInfo = new JSONObject();
            appInfo.AddField("version", Application.version);
            appInfo.AddField("unityVersion", Application.unityVersion);
            appInfo.AddField("platform", Application.platform.ToString());

            JSONObject systemInfo = new JSONObject();
            systemInfo.AddField("operatingSystem", SystemInfo.operatingSystem);
            systemInfo.AddField("processorType", SystemInfo.processorType);
            systemInfo.AddField("systemMemorySize", SystemInfo.systemMemorySize);

            return new ResultDataCollectorStandalone(PlayerPrefs.GetString("userId"), Application.productName, device, appInfo, systemInfo);
        }

        /// <summary>
        /// Keeps the stored favourite in step with the in-memory one; null clears it.
        /// </summary>
        private void saveFavorite(Jalvevan.Server.Config.Generated.settingsServersServer server)
        {
            FavoriteServerPersistenceManager persistence = GlobalTestConfiguration.Instance.GetFavoriteServerPersistenceManager();
            if (server == null)
            {
                persistence.DeleteAll();
            }
            else
            {
                persistence.SaveResult(FavoriteServer.FromSettingsServer(server));
            }
        }

        /// <summary>
        /// Posting message 40 only raises shouldLoadConfig through the observer in
        /// setupLocationNetworkUpdates, so the config load itself happens later in Update on the
        /// main thread.
        /// </summary>
        private void onNetworkChanged(object sender, EventArgs e)
        {
            MessageKit.post(40);
        }

        /// <summary>
        /// Reports only pauses, not resumes, and only once OnEnable has created the collector.
        /// </summary>
        private void OnApplicationPause(bool paused)
        {
            if (paused && resultCollector != null)
            {
                resultCollector.AppSuspended();
            }
        }

        private void setupDatabase()
        {
            // Resolves the bare file name under Unity's per-user persistent data folder before the
            // connection opens it.
            dbPath = Path.Combine(Application.persistentDataPath, dbPath);
            connection = new SQLiteConnection(dbPath, true);
            connection.Trace = true;
            connection.CreateTable<JalvevanResult>();

            // Tables created before downloadSecondaryServers existed lack this column; the check
            // matters because SQLite rejects adding a column that is already there.
            if (!doesColumnExist(connection, "JalvevanResult", "downloadSecondaryServers"))
            {
                connection.Execute("alter table JalvevanResult add column \"downloadSecondaryServers\" varchar;");
            }

            connection.CreateTable<FavoriteServer>();

            connection.CreateTable<JSONResult>();


            // All the managers share this one connection; SetResultPersistenceManager also raises
            // ResultPersistenceCreated before it returns.
            GlobalTestConfiguration.Instance.SetResultPersistenceManager(new ResultPersistenceManager(connection));
            GlobalTestConfiguration.Instance.SetJSONResultPersistenceManager(new JSONResultPersistenceManager(connection));

            FavoriteServerPersistenceManager favoritePersistence = new FavoriteServerPersistenceManager(connection);
            GlobalTestConfiguration.Instance.SetFavoriteServerPersistenceManager(favoritePersistence);
            // Each returned favorite goes through SetFavoriteServer, so if several come back the
            // last one stays as the favorite.
            foreach (FavoriteServer favorite in favoritePersistence.LoadResults(1))
            {
                GlobalTestConfiguration.Instance.SetFavoriteServer(favorite.ToSettingsServer());
            }
        }

        /// <summary>
        /// Cancels any retrieval still in flight so only the newest retriever is kept, then
        /// restarts the refresh timer. On success the config goes into the singleton, which raises
        /// its change events, and any error dialog is closed. On failure the message is logged to
        /// analytics and the dialog is shown, so a later successful load clears it.
        /// </summary>
        private void loadConfig(string defaultUrl, string serverUrl)
        {
            if (configRetriever != null)
            {
                configRetriever.Cancel();
            }
            configLoadLastTime = DateTime.UtcNow;
            configRetriever = new ServerConfigRetriever(
                delegate(Jalvevan.Server.Config.Generated.settingsClient client, Jalvevan.Server.Config.Generated.settingsConfig config, Jalvevan.Server.Config.Generated.settingsServers servers, Jalvevan.Server.Config.Generated.settingsTraceroute traceroute, Jalvevan.Server.Config.Generated.settingsPacketLoss packetloss, Jalvevan.Server.Config.Generated.settingsResultUpload resultUpload)
                {
                    Debug.Log("Loaded server config");
                    GlobalTestConfiguration.Instance.SetServerConfig(client, config, servers, traceroute, packetloss, resultUpload);

                    NavigationManager.DismissErrorDialog();// dismiss error dialog if present
                },
                failureMsg =>
                {
                    AnalyticsFactory.Tracker.logMessage("Could not load config: " + failureMsg);
                    Debug.Log(failureMsg);
                    NavigationManager.ShowErrorDialog();// show error dialog
                });
            configRetriever.Retrieve(this, defaultUrl, serverUrl);
        }

        private void setupLocalization()
        {
            // The desktop path is joined with a backslash, which matches Windows paths.
            string filename = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory) + "\\jalvevan_locale.txt";


            // Version 1.0 of the application does not support language selection.
            if (AppVersion.VERSION.Contains("1.0.") && File.Exists(filename))
            {
                // The file's whole content is used as the language code with no trimming, and the
                // system language is then not consulted.
                String lang = File.ReadAllText(filename);
                LocalizationText.SetLanguage(lang);
                return;
            }

            // Languages not listed fall back to English; plain Chinese is treated as Simplified
            // Chinese.
            switch (Application.systemLanguage)
            {

                case SystemLanguage.Arabic:
                    LocalizationText.SetLanguage("ar");
                    break;
                case SystemLanguage.German:
                    LocalizationText.SetLanguage("de");
                    break;
                case SystemLanguage.English:
                    LocalizationText.SetLanguage("en");
                    break;
                case SystemLanguage.Spanish:
                    LocalizationText.SetLanguage("es");
                    break;
                case SystemLanguage.French:
                    LocalizationText.SetLanguage("fr");
                    break;
                case SystemLanguage.Indonesian:
                    LocalizationText.SetLanguage("id");
                    break;
                case SystemLanguage.Italian:
                    LocalizationText.SetLanguage("it");
                    break;
                case SystemLanguage.Japanese:
                    LocalizationText.SetLanguage("ja");
                    break;
                case SystemLanguage.Korean:
                    LocalizationText.SetLanguage("ko");
                    break;
                case SystemLanguage.Dutch:
                    LocalizationText.SetLanguage("nl");
                    break;
                case SystemLanguage.Polish:
                    LocalizationText.SetLanguage("pl");
                    break;
                case SystemLanguage.Portuguese:
                    LocalizationText.SetLanguage("pt");
                    break;
                case SystemLanguage.Russian:
                    LocalizationText.SetLanguage("ru");
                    break;
                case SystemLanguage.Swedish:
                    LocalizationText.SetLanguage("sv");
                    break;
                case SystemLanguage.Thai:
                    LocalizationText.SetLanguage("th");
                    break;
                case SystemLanguage.Chinese:
                case SystemLanguage.ChineseSimplified:
                    LocalizationText.SetLanguage("zh-Hans");
                    break;
                case SystemLanguage.ChineseTraditional:
                    LocalizationText.SetLanguage("zh-Hant");
                    break;
                default:
                    LocalizationText.SetLanguage("en");
                    break;
            }
        }


        private void setupAnalyticsTracking()
        {
            GoogleAnalytics.bundleVersion = AppVersion.VERSION;
            GoogleAnalytics.StartSession();

            GoogleAnalyticsGA.SetAnalytics(GoogleAnalytics);

            // Wraps the Google Analytics component and installs it as the tracker that
            // AnalyticsFactory calls go through.
            AnalyticsFactory.Tracker = GoogleAnalyticsGA;
        }

        private void setupLocationNetworkUpdates()
        {
            // GPS fixes posted as message 50 replace the singleton's location, including a
            // location that SetServerConfig derived from the client IP.
            MessageKit<GPSLocation>.addObserver(50, pos =>
                {
                    GlobalTestConfiguration.Instance.Location = pos;
                });

            // Only raises a flag, because posts of message 40 come from network events; Update
            // does the load.
            MessageKit.addObserver(40, () =>
            {
                shouldLoadConfig = true;
            });
        }

        private void Start()
        {
            Application.targetFrameRate = 60;
        }

        void Update()
        {
            // Reloads when flagged or when more than four hours have passed: after a load at 08:00
            // the next timed load starts on the first frame after 12:00, not at exactly four
            // hours.
            if (shouldLoadConfig || (DateTime.UtcNow - configLoadLastTime).TotalHours > CONFIG_REFRESH_INTERVAL_HOURS)
            {
                // Flag and timer are reset before loading, so an exception from loadConfig does
                // not cause a retry on every frame; the next try waits for another request or for
                // the timer.
                configLoadLastTime = DateTime.UtcNow;
                shouldLoadConfig = false;
                try
                {
                    loadConfig(getConfigUrl(), getServerUrl());
                }
                catch (Exception e)
                {
                    Debug.Log(e);
                }
            }
            if (shouldReloadScene)
            {
                shouldReloadScene = false;
                MessageKit.post(5);
            }
            // In debug builds F12 shows the debug settings link, if one is assigned.
            if (Debug.isDebugBuild && Input.GetKeyDown(KeyCode.F12) && DebugSettingsLink != null)
            {
                DebugSettingsLink.SetActive(true);
            }
        }

        void OnDestroy()
        {
            // The NetworkChange events are static, so without these removals they would keep
            // calling into this destroyed component.
            GlobalTestConfiguration.Instance.FavoriteChanged -= saveFavorite;
            System.Net.NetworkInformation.NetworkChange.NetworkAddressChanged -= onNetworkChanged;
            System.Net.NetworkInformation.NetworkChange.NetworkAvailabilityChanged -= onNetworkChanged;
            if (connection != null)
            {
                connection.Close();
            }
            // Skips the closing event if analytics was never set up.
            if (AnalyticsFactory.Tracker != null)
            {
                AnalyticsFactory.addEvent("closeApp");
            }
            // Stopped after the closeApp event, so that event still has a live session.
            GoogleAnalytics.StopSession();
            if (configRetriever != null)
            {
                configRetriever.Cancel();
            }
        }

        /// <summary>
        /// The id survives restarts in PlayerPrefs and is regenerated only when the stored value is
        /// missing or empty, for example after updateVersion wiped the prefs.
        /// </summary>
        private void createUserId()
        {
            String userId = PlayerPrefs.GetString("userId");
            if (String.IsNullOrEmpty(userId))
            {
                userId = Guid.NewGuid().ToString();
                PlayerPrefs.SetString("userId", userId);
            }
        }

        /// <summary>
        /// Any version change, including a first launch with no stored version, clears all player
        /// prefs, the user id among them, before the current version is stored.
        /// </summary>
        private void updateVersion()
        {
            String oldVersion = PlayerPrefs.GetString("version");
            if (oldVersion != null && !oldVersion.Equals(AppVersion.VERSION))
            {
                PlayerPrefs.DeleteAll();
            }

            PlayerPrefs.SetString("version", AppVersion.VERSION);
        }

        private void setupGaugeScale()
        {
            // An empty or missing value leaves the gauge at its current scale; a stored value must
            // parse as an integer.
            String gaugeScale = DebugSettings.getGaugeScaleFromPrefs();
            if (String.IsNullOrEmpty(gaugeScale))
            {
                return;
            }

            Gauge.UpdateGaugeScale(int.Parse(gaugeScale));
        }

        /// <summary>
        /// Null means no override, and loadConfig passes that null on to the retriever.
        /// </summary>
        private string getServerUrl()
        {
            var url = DebugSettings.getSavedServerUrl();
            if (!String.IsNullOrEmpty(url))
            {
                Debug.Log("Overriding server url " + url);
                return url;
            }
            return null;
        }

        /// <summary>
        /// Unlike getServerUrl, this always yields a URL: the saved override if it is non-empty,
        /// otherwise the built-in default.
        /// </summary>
        private string getConfigUrl()
        {
            var url = DebugSettings.getSavedConfigUrl();
            if (!String.IsNullOrEmpty(url))
            {
                Debug.Log("Overriding config url " + url);
                return url;
            }
            return "https://www.netprobe.example/api/windows/config.php";
        }
        /// <summary>
        /// Matches column names exactly and case-sensitively against the table info; a missing
        /// table yields no columns and therefore false.
        /// </summary>
        private Boolean doesColumnExist(SQLiteConnection connection, String tableName, String columnName)
        {
            foreach (SQLiteConnection.ColumnInfo col in connection.GetTableInfo(tableName))
            {
                if (col.Name.Equals(columnName))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
