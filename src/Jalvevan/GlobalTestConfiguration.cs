/*
 * Keeps app-wide state in one lazily created instance: the server configuration, the server list,
 * the favorite, manual and automatic server choices, the device location and the database
 * persistence managers. Most of these fields sit behind one reader-writer lock. The setters that
 * raise change delegates do so only after releasing that lock, so handlers can call back into the
 * getters and setters. Changes to the server choices or to the config also replace an update token
 * that callers can compare to notice a change. The persistence managers are set during
 * GlobalConfiguration's database setup and are not under the lock.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using Jalvevan.Server.Config;
using Jalvevan.Store.DataModel;
using Jalvevan.Store;
using Jalvevan.Server.Config.Generated;
using System.Globalization;
using Jalvevan.Analytics;

namespace Jalvevan
{
    /**
     * Singleton that stores global configuration during the lifetime of the application.
     */
    public class GlobalTestConfiguration
    {

        ///<summary>
        /// Delegate that is called when favorite server changes.
        /// </summary>
        public delegate void OnFavoriteServerChanged(settingsServersServer server);


        ///<summary>
        /// Delegate that is called when selected server changes.
        /// </summary>
        public delegate void OnSelectedServerChanged(settingsServersServer server);

        ///<summary>
        /// Delegate that is called when auto selected server changes.
        /// </summary>
        public delegate void OnAutoSelectedServerChanged(settingsServersServer server);

        ///<summary>
        /// Delegate that is called when settings configuration has been changed.
        /// </summary>
        public delegate void OnSettingsConfigChanged(settingsConfig config);

        ///<summary>
        /// Delegate that is called when settings client configuration has been changed.
        /// </summary>
        public delegate void OnSettingsClientChanged(settingsClient client);

        ///<summary>
        /// Delegate that is called when settings servers configuration has been changed.
        /// </summary>
        public delegate void OnSettingsServersChanged(settingsServers servers);

        /// <summary>
        /// Raised synchronously from SetResultPersistenceManager with the new manager.
        /// </summary>
        public delegate void OnResultPersistenceCreated(ResultPersistenceManager manager);

        /// <summary>
        /// Each starts as an empty delegate, so invoking one with no subscribers does nothing
        /// instead of throwing.
        /// </summary>
        public OnFavoriteServerChanged FavoriteChanged = delegate { };
        public OnSelectedServerChanged SelectedChanged = delegate { };
        public OnAutoSelectedServerChanged AutoSelectedChanged = delegate { };

        public OnSettingsConfigChanged SettingsConfigChanged = delegate { };
        public OnSettingsClientChanged SettingsClientChanged = delegate { };
        public OnSettingsServersChanged SettingsServersChanged = delegate { };
        public OnResultPersistenceCreated ResultPersistenceCreated = delegate { };

        /// <summary>
        /// Volatile so that the double-checked creation in Instance publishes a fully built object
        /// to other threads.
        /// </summary>
        private static volatile GlobalTestConfiguration instance;
        private static object syncRoot = new Object();

        private GPSLocation location;
        private settingsServersServer currentServer;
        private List<settingsServersServer> currentServers;
        private settingsServersServer autoSelectedServer;
        private settingsServersServer selectedServer;
        private settingsServersServer favoriteServer;

        /// <summary>
        /// Stamped by SetServerConfig inside the write lock, but read and set through this property
        /// without the lock.
        /// </summary>
        public DateTime ConfigRetrievedTime { get; set; }

        
        public enum SelectedServerMethod { auto, manual }
        /// <summary>
        /// Starts as auto, the enum's first value, until a non-null server reaches either setter;
        /// after that it follows whichever of SetSelectedServer and SetAutoSelectedServer last
        /// received one.
        /// </summary>
        private SelectedServerMethod selectedServerMethod;

        private settingsConfig config;
        private settingsClient client;
        private settingsServers servers;
        private settingsPacketLoss packetloss;
        private settingsResultUpload resultUpload;

        /// <summary>
        /// Guards the server, config and location fields. With the default no-recursion policy a
        /// thread holding it must not enter it again; because the change events are raised after
        /// release, handlers can call back into this class without such recursion.
        /// </summary>
        ReaderWriterLockSlim rwl = new ReaderWriterLockSlim();


        ResultPersistenceManager resultPersistence;
        FavoriteServerPersistenceManager favoritePersistence;

        JSONResultPersistenceManager JSONResultPersistence;

        /// <summary>
        /// Replaced with a new GUID by the favorite, selected, auto-selected and server config
        /// setters; changes to the location and to the current server or servers leave it
        /// unchanged.
        /// </summary>
        private string updateToken;

        /// <summary>
        /// Double-checked locking: the lock is taken only while no instance exists yet, and the
        /// second check stops two racing threads from each creating one.
        /// </summary>
        public static GlobalTestConfiguration Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null)
                        {
                            instance = new GlobalTestConfiguration();
                        }
                    }
                }
                return instance;
            }
        }

        /// <summary>
        /// Private, so Instance is the only way to obtain an object.
        /// </summary>
        private GlobalTestConfiguration() { }

        /// <summary>
        /// Only the list reference is guarded; callers of GetCurrentServers share the same list,
        /// and changes to its contents happen outside the lock.
        /// </summary>
        public void SetCurrentServers(List<settingsServersServer> servers)
        {
            rwl.EnterWriteLock();
            try
            {
                currentServers = servers;
            }
            finally
            {
                rwl.ExitWriteLock();
            }
        }

        public List<settingsServersServer> GetCurrentServers()
        {
            rwl.EnterReadLock();
            try
            {
                return currentServers;
            }
            finally
            {
                rwl.ExitReadLock();
            }
        }

        public void SetCurrentServer(settingsServersServer server)
        {
            rwl.EnterWriteLock();
            try
            {
                currentServer = server;
            }
            finally
            {
                rwl.ExitWriteLock();
            }
        }

        public settingsServersServer GetCurrentServer()
        {
            rwl.EnterReadLock();
            try
            {
                return currentServer;
            }
            finally
            {
                rwl.ExitReadLock();
            }
        }

        public SelectedServerMethod GetCurrentSelectedServerMethod()
        {
            rwl.EnterReadLock();
            try
            {
                return selectedServerMethod;
            }
            finally
            {
                rwl.ExitReadLock();
            }
        }

        /// <summary>
        /// Unlike the selected and auto-selected setters, this raises FavoriteChanged for null too,
        /// and GlobalConfiguration's handler takes null as clearing the stored favorite.
        /// </summary>
        public void SetFavoriteServer(settingsServersServer server)
        {
            rwl.EnterWriteLock();
            try
            {
                favoriteServer = server;
                updateToken = Guid.NewGuid().ToString();
            }
            finally
            {
                rwl.ExitWriteLock();
            }

            FavoriteChanged(server);
        }

        public settingsServersServer GetFavoriteServer()
        {
            rwl.EnterReadLock();
            try
            {
                return favoriteServer;
            }
            finally
            {
                rwl.ExitReadLock();
            }
        }

        /**
         * Update the selected server. 
         *
         * This is the server that the user has selected manually, and will use.
         */
        public void SetSelectedServer(settingsServersServer server)
        {
            rwl.EnterWriteLock();
            try
            {
                // A null server clears the choice without changing the selection method and
                // without raising SelectedChanged.
                selectedServer = server;
                if (server != null)
                {
                    selectedServerMethod = SelectedServerMethod.manual;
                }

                updateToken = Guid.NewGuid().ToString();
            }
            finally
            {
                rwl.ExitWriteLock();
            }
            if (server != null)
            {
                SelectedChanged(server);
            }
        }

        public settingsServersServer GetSelectedServer()
        {
            rwl.EnterReadLock();
            try
            {
                return selectedServer;
            }
            finally
            {
                rwl.ExitReadLock();
            }
        }

        /**
         * Update the auto selected server. This is the server that has been automatically been 
         * chosen based on the users position. Auto selection is the default option.
         */
        public void SetAutoSelectedServer(settingsServersServer server)
        {
            rwl.EnterWriteLock();
            try
            {
                // Same rules as SetSelectedServer: a non-null server switches the method to auto,
                // so a manual choice followed by an automatic one leaves auto in effect, while
                // null only clears the field.
                autoSelectedServer = server;
                if (server != null)
                {
                    selectedServerMethod = SelectedServerMethod.auto;
                }

                updateToken = Guid.NewGuid().ToString();
            }
            finally
            {
                rwl.ExitWriteLock();
            }
            if (server != null)
            {
                AutoSelectedChanged(server);
            }
        }

        public settingsServersServer GetAutoSelectedServer()
        {
            rwl.EnterReadLock();
            try
            {
                return autoSelectedServer;
            }
            finally
            {
                rwl.ExitReadLock();
            }
        }

        /// <summary>
        /// Written by GPS updates; SetServerConfig fills it from the client IP only while it is
        /// still null.
        /// </summary>
        public GPSLocation Location
        {
            get
            {
                rwl.EnterReadLock();
                try
                {
                    return location;
                }
                finally
                {
                    rwl.ExitReadLock();
                }
            }
            set
            {
                rwl.EnterWriteLock();
                try
                {
                    location = value;
                }
                finally
                {
                    rwl.ExitWriteLock();
                }
            }
        }

        public void SetServerConfig(settingsClient client, settingsConfig config, settingsServers servers, settingsTraceroute traceroute, settingsPacketLoss packetloss, settingsResultUpload resultUpload)
        {
            rwl.EnterWriteLock();
            try
            {
                ConfigRetrievedTime = DateTime.UtcNow;
                this.config = config;
                this.servers = servers;
                this.packetloss = packetloss;
                this.resultUpload = resultUpload;
                this.client = client;

                // An IP-based location is derived only while no location exists, so it never
                // replaces a GPS fix or an earlier derived location.
                if (location == null)
                {
                    try
                    {
                        location = new GPSLocation();
                        // Invariant culture makes the period the decimal separator whatever the
                        // system culture, so "52.37" parses the same on every machine.
                        location.latitude = Double.Parse(client.lat, CultureInfo.InvariantCulture);
                        location.longitude = Double.Parse(client.lon, CultureInfo.InvariantCulture);
                        location.locationSrc = (int)GPSLocation.LocationSource.LOCATION_SOURCE_IP;
                        location.timezone_id = TimeZone.CurrentTimeZone.StandardName;
                        DateTime now = DateTime.UtcNow;
                        try
                        {
                            now = DateTime.Now;
                        }
                        catch (TimeZoneNotFoundException) { /* Linux sometimes has problems with this */ }

                        // Offset in whole seconds east of UTC: UTC+2 gives 7200 and UTC-5 gives
                        // -18000.
                        location.timezone_offset = (int)TimeZone.CurrentTimeZone.GetUtcOffset(now).TotalSeconds;
                    }
                    catch (FormatException)
                    {
                        // No half-filled location stays, so a later load can still fill it in.
                        location = null;
                        AnalyticsFactory.Tracker.logMessage("Unable parse location lat/lon " + client.lat + "/" + client.lon);
                    }

                }
                updateToken = Guid.NewGuid().ToString();
            }
            finally
            {
                rwl.ExitWriteLock();
            }

            // Raised after the lock is released, in the order config, client, servers; the packet
            // loss and result upload settings have no change event.
            SettingsConfigChanged(config);
            SettingsClientChanged(client);
            SettingsServersChanged(servers);

        }

        public settingsConfig GetServerConfigOptions()
        {
            rwl.EnterReadLock();
            try
            {
                return config;
            }
            finally
            {
                rwl.ExitReadLock();
            }
        }

        public settingsClient GetServerConfigClient()
        {
            rwl.EnterReadLock();
            try
            {
                return client;
            }
            finally
            {
                rwl.ExitReadLock();
            }
        }

        public settingsResultUpload GetResultUploadConfig()
        {
            rwl.EnterReadLock();
            try
            {
                return resultUpload;
            }
            finally
            {
                rwl.ExitReadLock();
            }
        }

        public settingsPacketLoss GetPacketLossConfig()
        {
            rwl.EnterReadLock();
            try
            {
                return packetloss;
            }
            finally
            {
                rwl.ExitReadLock();
            }
        }

        public settingsServers GetServers()
        {
            rwl.EnterReadLock();
            try
            {
                return servers;
            }
            finally
            {
                rwl.ExitReadLock();
            }
        }

        /// <summary>
        /// Not guarded by the lock; the ResultPersistenceCreated handlers run before this method
        /// returns.
        /// </summary>
        internal void SetResultPersistenceManager(ResultPersistenceManager resultPersistence)
        {
            this.resultPersistence = resultPersistence;

            ResultPersistenceCreated(resultPersistence);
        }

        public ResultPersistenceManager GetResultPersistenceManager()
        {
            return this.resultPersistence;
        }

        internal void SetFavoriteServerPersistenceManager(FavoriteServerPersistenceManager favoritePersistence)
        {
            this.favoritePersistence = favoritePersistence;
        }

        public FavoriteServerPersistenceManager GetFavoriteServerPersistenceManager()
        {
            return favoritePersistence;
        }

        internal void SetJSONResultPersistenceManager(JSONResultPersistenceManager resultPersistence)
        {
            this.JSONResultPersistence = resultPersistence;
        }

        public JSONResultPersistenceManager GetJSONResultPersistenceManager()
        {
            return JSONResultPersistence;
        }

        /// <summary>
        /// Read without the lock; a caller keeps the value it last saw and compares it with this
        /// one to tell whether any of the token-changing setters has run since.
        /// </summary>
        public string UpdateToken
        {
            get
            {
                return updateToken;
            }
        }

    }


}
