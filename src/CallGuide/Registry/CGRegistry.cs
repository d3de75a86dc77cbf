/*
 * Loads the client's connection and logging settings from the current user's registry hive and
 * seeds them from the machine-wide copy under LocalMachine. The CGRegistry type initializer runs
 * once, before first use: it migrates legacy keys, builds Connections and LogSettings from the
 * user hive, and then copies from LocalMachine either in full or only the settings still empty,
 * rebuilding the objects whenever it copied anything. Each copy writes a sync stamp into the
 * user's root key, so the next start can compare it with the machine's LatestUpdate stamp.
 * Connections and Connection write the default connection and endpoint lists back to the user
 * hive, each under its own lock. ConnectionPointList hands out endpoints in random order, without
 * repeats, for connection attempts.
 */
using System;
using System.Collections.Generic;
using ACE.CGCommon;
using System.Globalization;
using Microsoft.Win32;
using System.Linq;

namespace ACE.Registry
{
    public static class CGRegistry
    {
        internal const String KEY_SOFTWARE                            = @"SOFTWARE";
        internal const String KEY_PRODUCT = @"ACE";
        /// <summary>
        /// Opened in both CurrentUser and LocalMachine, and it holds the LatestUpdate and
        /// LatestSyncToLocalMachine stamps in the matching hive.
        /// </summary>
        internal const String KEY_PROD_ROOT = @"SOFTWARE\ACE";
        internal const String KEY_CLIENT_ROOT                         = @"SOFTWARE\ACE\{0}";
        /// <summary>
        /// Keys found here, in either hive, are copied into KEY_PROD_ROOT by CopyLegacyKeys, which
        /// adds only what the new root lacks.
        /// </summary>
        internal const String KEY_LEGACY_ROOT                         = @"SOFTWARE\CallGuide";

        /// <summary>
        /// The trailing backslash lets a connection name be appended directly, as
        /// UpdateConnectionPoints does with KEY_CONN_PATH + Name.
        /// </summary>
        internal const String KEY_CONN_PATH                           = @"SOFTWARE\ACE\Connections\";
        /// <summary>
        /// The same key as KEY_CONN_PATH, named as a child of KEY_PROD_ROOT so CopyConnections can
        /// delete and recreate it from the open root.
        /// </summary>
        internal const String KEY_CONN_NAME                           = @"Connections";
        /// <summary>
        /// A text value on the Connections key naming one of its connection subkeys.
        /// </summary>
        internal const String VALUE_DEFAULT_CONNECTION                = @"DefaultConnection";
        /// <summary>
        /// A DWORD on each endpoint subkey. The endpoint's address is the subkey's name, not a
        /// value.
        /// </summary>
        internal const String VALUE_PORT                              = @"Port";
        /// <summary>
        /// A DWORD on a connection key. Connection reads it with an int cast.
        /// </summary>
        internal const String VALUE_UPDATE_CONNECTION_ENDPOINTS       = @"AutoUpdateEndpoints";

        internal const String KEY_LOG_PATH                            = @"SOFTWARE\ACE\Logging\";
        internal const String KEY_LOG_NAME                            = @"Logging";
        internal const String VALUE_LOGSIZE                           = @"LogSize";
        internal const String VALUE_LOGFILEPATH                       = @"LogFilePath";
        internal const String VALUE_NO_OF_LOGFILES                    = @"NoOfLogFiles";
        /// <summary>
        /// Stored as the LogLevel name in text, which LogSettings parses back with Enum.Parse.
        /// </summary>
        internal const String VALUE_LOGLEVEL                          = @"LogLevel";
        internal const String VALUE_LOGSENSITIVE                      = @"LogSensitive";

        internal const LogLevel DEFAULT_LOG_LEVEL = LogLevel.Debug;
        /// <summary>
        /// Used by CopyLogSetting when the machine key is missing, or holds 0 for this setting.
        /// </summary>
        internal const int DEFAULT_NO_OF_LOG_FILES = 2;
        internal const int DEFAULT_LOG_SIZE = 500;
        /// <summary>
        /// Kept unexpanded in the registry. LogSettings expands %APPDATA% when it reads the path.
        /// </summary>
        internal const string DEFAULT_LOGFILEPATH_TEXT = @"%APPDATA%\ACE";


        /// <summary>
        /// {0} is the application name. The last user is stored per user and per application.
        /// </summary>
        internal const String KEY_LAST_SESSION_PATH                   = "SOFTWARE\\ACE\\{0}\\GUI\\LastSession\\";
        /// <summary>
        /// Written by SetLatestUserId and read back by GetLatestUserId under the per-application
        /// last session key.
        /// </summary>
        internal const String VALUE_LATEST_USERNAME                   = "UserId";
        /// <summary>
        /// Read from the machine root. Its text is the form the type initializer parses with
        /// ParseExact.
        /// </summary>
        internal const String VALUE_LATEST_UPDATE_TIMESTAMP           = "LatestUpdate";
        /// <summary>
        /// Kept in the user root and set to the machine's LatestUpdate text after every copy, so an
        /// equal stamp means the user is up to date.
        /// </summary>
        internal const String VALUE_LATEST_SYNC_TIMESTAMP             = "LatestSyncToLocalMachine";

        /// <summary>
        /// Set by the type initializer and possibly replaced there after a copy. All of this
        /// finishes before any caller can read it.
        /// </summary>
        private static Connections connections;
        private static LogSettings logSettings;



        /// <summary>
        /// Returns the object built at start. Later registry changes made outside Connections are
        /// not reloaded.
        /// </summary>
        public static Connections Connections
        {
            get { return connections; }
        }

        public static LogSettings LogSettings
        {
            get { return logSettings; }
        }



        /// <summary>
        /// Returns "" when the key or value is missing.
        /// </summary>
        public static string GetLatestUserId(string appName)
        {
            // With appName "Agent", the path is the product root followed by
            // Agent\GUI\LastSession\.
            string lastSessionPath = String.Format(KEY_LAST_SESSION_PATH, appName);
            RegistryKey currentUser = Microsoft.Win32.Registry.CurrentUser;
            // Opened read-only. OpenSubKey gives null when the key is missing, which leads to the
            // "" branch.
            RegistryKey rkLastSession = currentUser.OpenSubKey(lastSessionPath);
            if (rkLastSession != null)
            {
                // The string cast needs a text value. A UserId stored as another kind throws here.
                string userId = (string)rkLastSession.GetValue(VALUE_LATEST_USERNAME, "");
                rkLastSession.Close();
                return userId;
            }
            else
            {
                return "";
            }
        }

        public static void SetLatestUserId(string appName, string agentName)
        {
            string lastSessionPath = String.Format(KEY_LAST_SESSION_PATH, appName);
            RegistryKey currentUser = Microsoft.Win32.Registry.CurrentUser;
            // CreateSubKey opens an existing key or creates the whole path writable, so the first
            // save works on a new profile.
            RegistryKey rkLastSession = currentUser.CreateSubKey(lastSessionPath);
            rkLastSession.SetValue(VALUE_LATEST_USERNAME, agentName);
            rkLastSession.Close();
        }

        /// <summary>
        /// Syncs the machine-wide defaults under LocalMachine into the user's key. A full copy is
        /// done when the user has no key yet, has never synced, or has a sync stamp older than the
        /// machine's LatestUpdate. Otherwise only the settings still empty are filled.
        /// </summary>
        static CGRegistry()
        {
            //Migrate from the wrong key to the correct.
            CopyLegacyKeys();




            // Read after CopyLegacyKeys, so migrated user keys already count as existing settings.
            RegistryKey currentUser = Microsoft.Win32.Registry.CurrentUser;
            // Both objects are built from the user hive first, so the selective branch below can
            // see which settings are still empty.
            connections = new Connections();
            logSettings = new LogSettings();

            // Opened read-only. It is only used to read the user's sync stamp and is closed on
            // every path.
            RegistryKey rkCurrent = currentUser.OpenSubKey(KEY_PROD_ROOT);
            RegistryKey rkLocalMachine = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(KEY_PROD_ROOT);

            // Without a machine key or a LatestUpdate stamp, the user settings are read as they
            // stand.
            if (rkLocalMachine == null)
            {
                if (rkCurrent != null) rkCurrent.Close();
                return;
            }

            // The machine key is closed at once. The copy methods reopen LocalMachine themselves.
            string lastUpdate = (string)rkLocalMachine.GetValue(VALUE_LATEST_UPDATE_TIMESTAMP, "");
            rkLocalMachine.Close();
            if (string.IsNullOrWhiteSpace(lastUpdate))
            {
                if (rkCurrent != null) rkCurrent.Close();
                return;
            }
            
            // The stamp must match "yyyyMMdd HH:mm:ss", for example "20240131 08:05:00", with
            // colons in any culture. Any other form throws here, inside the type initializer.
            DateTime lastUpdateDT = DateTime.ParseExact(lastUpdate, "yyyyMMdd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);

            bool updateNeeded = false;
            // CopyConnections opens this root for writing and expects it to exist, so a missing
            // user root is created before the full copy.
            if (rkCurrent == null)
            {
                rkCurrent = currentUser.CreateSubKey(KEY_PROD_ROOT);
                rkCurrent.Close();
                updateNeeded = true;
            }
            else
            {
                // The user's sync stamp. A blank or missing stamp forces a full copy.
                string lastSync = (string)rkCurrent.GetValue(VALUE_LATEST_SYNC_TIMESTAMP, "");
                rkCurrent.Close();

                if (!string.IsNullOrWhiteSpace(lastSync))
                {
                    // The same form as the machine stamp. A user stamp in any other form throws
                    // inside the type initializer.
                    DateTime lastSyncDT = DateTime.ParseExact(lastSync, "yyyyMMdd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                    // A machine stamp one second later than the user's triggers a full copy. An
                    // equal or earlier one does not.
                    if (lastUpdateDT > lastSyncDT)
                    {
                        updateNeeded = true;
                    }
                }
                else
                {
                    updateNeeded = true;
                }
            }

            if(updateNeeded)
            {
                // Connections go first, then the five log settings one by one. Each call writes
                // the sync stamp again with the same text.
                CopyConnections(lastUpdate);
                CopyLogSetting(VALUE_LOGFILEPATH, lastUpdate);
                CopyLogSetting(VALUE_LOGLEVEL, lastUpdate);
                CopyLogSetting(VALUE_LOGSENSITIVE, lastUpdate);
                CopyLogSetting(VALUE_LOGSIZE, lastUpdate);
                CopyLogSetting(VALUE_NO_OF_LOGFILES, lastUpdate);
                // Reloaded because the copies above changed the registry behind the objects built
                // earlier.
                connections = new Connections();
                logSettings = new LogSettings();
            }
            else
            {
                // Empty markers for the selective fill are "" text, LogLevel.Undefined and 0
                // numbers, the values LogSettings gives for anything missing.
                if (connections.AllConnections.Count == 0)
                {
                    // Runs only when the user has no connection subkeys, so replacing the tree
                    // loses no user endpoints.
                    CopyConnections(lastUpdate);
                    connections = new Connections();
                }
                // The reload is done once after all five checks, however many settings were
                // filled.
                bool copiedLogSettings = false;
                // The path is compared after expansion, so only an empty or missing value matches.
                if (logSettings.LogFilePath == "")
                {
                    CopyLogSetting(VALUE_LOGFILEPATH, lastUpdate);
                    copiedLogSettings = true;
                }
                if (logSettings.LogLevel == LogLevel.Undefined)
                {
                    CopyLogSetting(VALUE_LOGLEVEL, lastUpdate);
                    copiedLogSettings = true;
                }
                if (logSettings.LogSensitive == "")
                {
                    CopyLogSetting(VALUE_LOGSENSITIVE, lastUpdate);
                    copiedLogSettings = true;
                }
                // A stored 0 and a missing value both read as 0, so either one is filled from the
                // machine.
                if (logSettings.MaxLogFileSize == 0)
                {
                    CopyLogSetting(VALUE_LOGSIZE, lastUpdate);
                    copiedLogSettings = true;
                }
                if (logSettings.NumberOfLogFiles == 0)
                {
                    CopyLogSetting(VALUE_NO_OF_LOGFILES, lastUpdate);
                    copiedLogSettings = true;
                }
                if (copiedLogSettings)
                {
                    logSettings = new LogSettings();
                }
            }          

            
        }
        /// <summary>
        /// Copies only values and subkeys the destination lacks, so existing user data is never
        /// overwritten. A subkey that already exists is skipped as a whole and is not merged.
        /// </summary>
        private static void CopyKeyTree(this RegistryKey source, RegistryKey dest)
        {
            // GetValue gives null only for a missing value. Names the destination already has are
            // left alone.
            foreach (var valueName in source.GetValueNames())
            {
                if (dest.GetValue(valueName) == null)
                {
                    // Passing the source kind keeps DWORDs as DWORDs and leaves expandable strings
                    // in their stored form.
                    dest.SetValue(valueName, source.GetValue(valueName), source.GetValueKind(valueName));
                }
            }

            // Both subkeys are opened only to copy or test, and the using blocks close them on
            // every path.
            foreach (var subKeyName in source.GetSubKeyNames())
            {
                using (var sourceSubKey = source.OpenSubKey(subKeyName))
                using (var existingSubKey = dest.OpenSubKey(subKeyName))
                {
                    if (existingSubKey == null)
                    {
                        // The new subkey starts empty, so the recursive call copies all of its
                        // values and subkeys.
                        using (var destSubKey = dest.CreateSubKey(subKeyName))
                            CopyKeyTree(sourceSubKey, destSubKey);
                    }
                }
            }
        }


        /// <summary>
        /// Errors are swallowed, for example when writing LocalMachine is denied, so a failed
        /// migration never stops start-up.
        /// </summary>
        private static void CopyLegacyKeys()
        {
            
            // The machine hive is done first, in its own try, so the user hive below is still
            // tried when this one fails.
            var localMachine = Microsoft.Win32.Registry.LocalMachine;
            try
            {
                // The legacy key is left in place, so this runs on every start. Once it has been
                // migrated, CopyKeyTree finds nothing missing and writes nothing.
                var lkLocalMachineLegacy = localMachine.OpenSubKey(KEY_LEGACY_ROOT);
                if (lkLocalMachineLegacy != null)
                {
                    // Creating a key under LocalMachine needs write access to it. When access is
                    // denied, only this hive is skipped.
                    var rkLocalMachineNew = localMachine.CreateSubKey(KEY_PROD_ROOT);
                    CopyKeyTree(lkLocalMachineLegacy, rkLocalMachineNew);
                    rkLocalMachineNew.Close();
                    lkLocalMachineLegacy.Close();
                }
            }
            catch
            {

            }

            // Run after the machine copy, so both hives are migrated before the type initializer
            // reads either of them.
            var currentUser = Microsoft.Win32.Registry.CurrentUser;
            try
            {

                
                var lkCurrentUserLegacy = currentUser.OpenSubKey(KEY_LEGACY_ROOT);
                if (lkCurrentUserLegacy != null)
                {
                    var rkCurrentUserNew = currentUser.CreateSubKey(KEY_PROD_ROOT);
                    // Missing user values are filled from the legacy tree. Values the user already
                    // has in the new root win.
                    CopyKeyTree(lkCurrentUserLegacy,rkCurrentUserNew);
                    rkCurrentUserNew.Close();
                    lkCurrentUserLegacy.Close();
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Replaces the user's whole Connections tree with the machine copy, so user-made
        /// connections are lost. Only Port is copied for each endpoint subkey.
        /// </summary>
        private static void CopyConnections(string latestUpdate)
        {
            // Reached only after the type initializer has made sure the user root exists.
            RegistryKey rkLocalMachine = Microsoft.Win32.Registry.LocalMachine;
            RegistryKey rkCurrentUser = Microsoft.Win32.Registry.CurrentUser;
            RegistryKey rkConnectionsSource = rkLocalMachine.OpenSubKey(KEY_CONN_PATH);
            // A machine without a Connections key leaves the user's connections as they are.
            if (rkConnectionsSource == null)
                return;
            // Opened writable, because the subkey is deleted and recreated and the sync stamp is
            // written on this key.
            RegistryKey rkACERoot = rkCurrentUser.OpenSubKey(KEY_PROD_ROOT, true);

            // Opened only to test that the key exists, since DeleteSubKeyTree is given its name.
            RegistryKey rkACEExistingConnections = rkACERoot.OpenSubKey(KEY_CONN_NAME);
            if (rkACEExistingConnections != null)
            {
                rkACEExistingConnections.Close();
                // Removes every user connection together with its endpoint subkeys.
                rkACERoot.DeleteSubKeyTree(KEY_CONN_NAME);
            }

            // Starts from an empty key, so the result mirrors the machine's connections.
            RegistryKey rkConnectionsTarget = rkACERoot.CreateSubKey(KEY_CONN_NAME);

            foreach (String connectionName in rkConnectionsSource.GetSubKeyNames())
            {
                RegistryKey rkConnectionSource = rkConnectionsSource.OpenSubKey(connectionName);
                RegistryKey rkConnectionTarget = rkConnectionsTarget.CreateSubKey(connectionName);
                // SetValue without a kind infers one from the object: an int becomes a DWORD and
                // text becomes a plain string. An expandable string arrives already expanded by
                // GetValue.
                foreach(String connectionValue in rkConnectionSource.GetValueNames())
                {
                    object value = rkConnectionSource.GetValue(connectionValue);
                    rkConnectionTarget.SetValue(connectionValue, value);
                }

                // Each subkey is one endpoint, named by its address.
                foreach(string serverTarget in rkConnectionSource.GetSubKeyNames())
                {
                    RegistryKey rkServerTargetSource = rkConnectionSource.OpenSubKey(serverTarget);
                    RegistryKey rkServerTargetDest = rkConnectionTarget.CreateSubKey(serverTarget);

                    // The cast needs a DWORD value. Any other kind throws.
                    int port = (int)rkServerTargetSource.GetValue(VALUE_PORT, 0);
                    // Written as a DWORD. A machine endpoint without Port gets 0.
                    rkServerTargetDest.SetValue(VALUE_PORT, port);

                    rkServerTargetSource.Close();
                    rkServerTargetDest.Close();

                }              
                rkConnectionSource.Close();
                rkConnectionTarget.Close();

            }
            // A missing default name is copied as "". Connections then chooses a default only when
            // there is exactly one connection.
            string defaultConnection = (string)rkConnectionsSource.GetValue(VALUE_DEFAULT_CONNECTION, "");
            rkConnectionsTarget.SetValue(VALUE_DEFAULT_CONNECTION, defaultConnection);
            // Writing the sync stamp stops the next start from copying again until the machine
            // stamp changes.
            rkACERoot.SetValue(VALUE_LATEST_SYNC_TIMESTAMP, latestUpdate);
            rkConnectionsSource.Close();
            rkConnectionsTarget.Close();
            rkACERoot.Close();
        }

        private static void CopyLogSetting(String logSetting, string latestUpdate)
        {
            
            RegistryKey rkLocalMachine = Microsoft.Win32.Registry.LocalMachine;
            RegistryKey rkCurrentUser = Microsoft.Win32.Registry.CurrentUser;
            // The source may be null, which is handled per setting below. The target is created
            // when missing, and that also creates the user root.
            RegistryKey rkLogSettingsSource = rkLocalMachine.OpenSubKey(KEY_LOG_PATH);
            RegistryKey rkLogSettingsTarget = rkCurrentUser.CreateSubKey(KEY_LOG_PATH);

            // A switch on the text of the constants. Only the five VALUE_ log names have a case.
            switch (logSetting)
            {
                case VALUE_LOGFILEPATH:
                    if (rkLogSettingsSource == null)
                    {
                        // Without a machine Logging key, each setting gets its built-in default.
                        rkLogSettingsTarget.SetValue(VALUE_LOGFILEPATH, DEFAULT_LOGFILEPATH_TEXT);
                    }
                    else
                    {
                        // A blank or missing machine path falls back to the %APPDATA% default,
                        // which stays unexpanded until LogSettings reads it.
                        string value = (string)rkLogSettingsSource.GetValue(VALUE_LOGFILEPATH, DEFAULT_LOGFILEPATH_TEXT);
                        if (String.IsNullOrWhiteSpace(value))
                        {
                            value = DEFAULT_LOGFILEPATH_TEXT;
                        }
                        rkLogSettingsTarget.SetValue(VALUE_LOGFILEPATH, value);
                    }
                    break;

                case VALUE_LOGLEVEL:
                    if (rkLogSettingsSource == null)
                    {
                        // LogLevel.Debug, the same value as DEFAULT_LOG_LEVEL.
                        rkLogSettingsTarget.SetValue(VALUE_LOGLEVEL, LogLevel.Debug.ToString());
                    }
                    else
                    {
                        // The string cast needs a text value. A LogLevel stored as a DWORD throws
                        // here.
                        string value = (string)rkLogSettingsSource.GetValue(VALUE_LOGLEVEL, LogLevel.Debug.ToString());
                        if (String.IsNullOrWhiteSpace(value))
                        {
                            value = LogLevel.Debug.ToString();
                        }
                        rkLogSettingsTarget.SetValue(VALUE_LOGLEVEL, value);
                    }
                    break;

                case VALUE_LOGSENSITIVE:
                    // Unlike the path and the level, an empty LogSensitive is copied as it is,
                    // with no default.
                    if (rkLogSettingsSource == null)
                    {
                        rkLogSettingsTarget.SetValue(VALUE_LOGSENSITIVE, "");
                    }
                    else
                    {
                        string value = (string)rkLogSettingsSource.GetValue(VALUE_LOGSENSITIVE, "");
                        rkLogSettingsTarget.SetValue(VALUE_LOGSENSITIVE, value);
                    }
                    break;

                case VALUE_LOGSIZE:
                    if (rkLogSettingsSource == null)
                    {
                        rkLogSettingsTarget.SetValue(VALUE_LOGSIZE, DEFAULT_LOG_SIZE);
                    }
                    else
                    {
                        // Zero is treated as unset and replaced with the default of 500.
                        int value = (int)rkLogSettingsSource.GetValue(VALUE_LOGSIZE, DEFAULT_LOG_SIZE);
                        if (value == 0)
                        {
                            value = DEFAULT_LOG_SIZE;
                        }
                        rkLogSettingsTarget.SetValue(VALUE_LOGSIZE, value);
                    }
                    break;

                case VALUE_NO_OF_LOGFILES:
                    if (rkLogSettingsSource == null)
                    {
                        rkLogSettingsTarget.SetValue(VALUE_NO_OF_LOGFILES, DEFAULT_NO_OF_LOG_FILES);
                    }
                    else
                    {
                        // Like LogSize, it needs a DWORD, and 0 falls back to the default of 2.
                        int value = (int)rkLogSettingsSource.GetValue(VALUE_NO_OF_LOGFILES, DEFAULT_NO_OF_LOG_FILES);
                        if (value == 0)
                        {
                            value = DEFAULT_NO_OF_LOG_FILES;
                        }
                        rkLogSettingsTarget.SetValue(VALUE_NO_OF_LOGFILES, value);
                    }
                    break;
                default:
                    // The type initializer passes only the five log constants, so this is reached
                    // only by other names.
                    throw new ArgumentOutOfRangeException("Invalid logsetting");
            }

            if (rkLogSettingsSource != null)
            {
                rkLogSettingsSource.Close();
            }
            rkLogSettingsTarget.Close();
            // The user root exists because CreateSubKey above created its Logging child. A fill of
            // even one setting marks the user as synced.
            RegistryKey rkACERoot = rkCurrentUser.OpenSubKey(KEY_PROD_ROOT, true);
            rkACERoot.SetValue(VALUE_LATEST_SYNC_TIMESTAMP, latestUpdate);

            rkACERoot.Close();

        }


    }

    //============================================================================
    public class LogSettings
    {
        /// <summary>
        /// Starts with the empty markers, so a missing Logging key leaves every property empty and
        /// the type initializer fills them.
        /// </summary>
        public LogSettings()
        {
            logFilePath = "";
            logLevel = LogLevel.Undefined;
            logSensitive = "";
            maxLogFileSize = 0;
            numberOfLogFiles = 0;

            // Opened read-only. Nothing here writes to the registry.
            RegistryKey rkLogSettings = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(CGRegistry.KEY_LOG_PATH);
            if (rkLogSettings == null)
                return;

            // Environment variables such as %APPDATA% are expanded when the settings are read.
            logFilePath = Environment.ExpandEnvironmentVariables((string)rkLogSettings.GetValue(CGRegistry.VALUE_LOGFILEPATH, ""));

            // A missing value yields the name Undefined, which Enum.Parse turns back into
            // LogLevel.Undefined.
            string logLevelStr = (string)rkLogSettings.GetValue(CGRegistry.VALUE_LOGLEVEL, LogLevel.Undefined.ToString());
            if (String.IsNullOrWhiteSpace(logLevelStr))
            {
                logLevel = LogLevel.Undefined;
            }
            else
            {
                // Throws if the stored text is not a LogLevel name.
                logLevel = (LogLevel)Enum.Parse(
                    typeof(LogLevel),
                    logLevelStr
                    );
            }
            // Expanded like the path, so variables in it resolve when read.
            logSensitive = Environment.ExpandEnvironmentVariables((string)rkLogSettings.GetValue(CGRegistry.VALUE_LOGSENSITIVE, ""));
            // The int cast needs a DWORD. A missing value gives 0, the marker that triggers a
            // fill.
            maxLogFileSize = (int)rkLogSettings.GetValue(CGRegistry.VALUE_LOGSIZE, 0);
            numberOfLogFiles = (int)rkLogSettings.GetValue(CGRegistry.VALUE_NO_OF_LOGFILES, 0);

        }

        public String LogFilePath
        {
            get
            {
                return logFilePath;
            }
        }
        public LogLevel LogLevel
        {
            get
            {
                return logLevel;
            }
        }
        public String LogSensitive
        {
            get { return logSensitive; }
        }
        public int MaxLogFileSize
        {
            get { return maxLogFileSize; }
        }
        public int NumberOfLogFiles
        {
            get { return numberOfLogFiles; }
        }

        string logFilePath;
        LogLevel logLevel;
        string logSensitive;
        int maxLogFileSize;
        int numberOfLogFiles;
    }

    //============================================================================
    public class Connections
    {
        
        /// <summary>
        /// Guards only the default's setter. The getter and AllConnections read without it.
        /// </summary>
        Object criticalSection = new Object();

        public Connections()
        {
            // Read-only open of the user hive. The machine copy reaches here only through
            // CopyConnections.
            RegistryKey rkConnectionsSource = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(CGRegistry.KEY_CONN_PATH);
            // Created before the null check, so AllConnections is an empty list rather than null
            // when the key is missing.
            allConnections = new List<Connection>();
               
            if(rkConnectionsSource == null)
                return;
            //==================================
            foreach (String connectionName in rkConnectionsSource.GetSubKeyNames())
            {
                RegistryKey connection = rkConnectionsSource.OpenSubKey(connectionName);

                // Connection reads all its values and endpoints while the key is open, so closing
                // it right after is fine.
                allConnections.Add(new Connection(connection, connectionName));

                connection.Close();
                
            }

            //==================================
            string defaultConnectionName = (string)rkConnectionsSource.GetValue(CGRegistry.VALUE_DEFAULT_CONNECTION, "");

            // The first connection whose name equals the stored one exactly, case included,
            // becomes the default.
            defaultConnection = null;

            foreach (Connection connection in allConnections)
            {
                if (defaultConnectionName == connection.Name)
                {
                    defaultConnection = connection;
                    break;
                }
            }
            // CGRegistry.VALUE_DEFAULT_CONNECTION might reference a name which is not existing.
            // Or CGRegistry.VALUE_DEFAULT_CONNECTION not existing.
            // Use first as default connection.
            if (defaultConnection == null && allConnections.Count == 1)
            {
                // With two connections and no matching name, the default stays null.
                defaultConnection = allConnections[0];
            }
            rkConnectionsSource.Close();
        }

        public Connection DefaultConnection
        {
            get
            {
                // May be null when no default could be chosen.
                return defaultConnection;
            }
            set
            {
                lock (criticalSection)
                {
                    UpdateDefaultConnection(value);
                }
            }
        }
        
        /// <summary>
        /// Called only from the setter, under the lock.
        /// </summary>
        private void UpdateDefaultConnection(Connection newDefaultConnection)
        {
            RegistryKey rkConnectionsTarget = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(CGRegistry.KEY_CONN_PATH,true);
            // Throws if the Connections key is missing in the user hive or the value is null.
            rkConnectionsTarget.SetValue(CGRegistry.VALUE_DEFAULT_CONNECTION, newDefaultConnection.Name);
            rkConnectionsTarget.Close();
            // Set after the registry write, so a throwing write leaves the in-memory default
            // unchanged.
            defaultConnection = newDefaultConnection;
        }
        
        public List<Connection> AllConnections
        {
            get
            {
                // The live list, not a copy, unlike Connection.ConnectionPoints.
                return allConnections;
            }
        }

        Connection defaultConnection;
        List<Connection> allConnections;

    }

    //============================================================================
    public class Connection
    {
        
        /// <summary>
        /// The caller opens and closes connectionRoot. This constructor only reads from it.
        /// </summary>
        public Connection(RegistryKey connectionRoot, string keyName)
        {
            name = keyName;


            // The int cast needs a DWORD, and a missing value gives 1.
            int updateAutomatically = (int)connectionRoot.GetValue(CGRegistry.VALUE_UPDATE_CONNECTION_ENDPOINTS, 1);
            // Any value other than 1 turns auto-update off. A missing value counts as on.
            autoUpdateEndpoints = (updateAutomatically == 1) ? true : false;
            connectionPoints = new ConnectionPointList();

            // Each subkey is one endpoint, named by its address.
            foreach (String connectionPointAddress in connectionRoot.GetSubKeyNames())
            {
                RegistryKey connectionPoint = connectionRoot.OpenSubKey(connectionPointAddress);
                // An endpoint without Port is kept with port 0.
                int port = (int)connectionPoint.GetValue(CGRegistry.VALUE_PORT, 0);
                connectionPoints.Add(connectionPointAddress, port);
                connectionPoint.Close();
            }
        }

        public string Name
        {
            get
            {
                return name;
            }
        }

        public bool AutoUpdateEndpoints
        {
            get
            {
                return autoUpdateEndpoints;
            }
        }


        /// <summary>
        /// Guards connectionPoints for both the copy and the replacement.
        /// </summary>
        Object criticalSection = new Object();

        public ConnectionPointList ConnectionPoints
        {
            get
            {
                lock (criticalSection)
                {
                    // Returns a copy, so callers can use Next() on it, which removes items,
                    // without changing the stored list.
                    ConnectionPointList clonedList = new ConnectionPointList();
                    foreach (var ep in connectionPoints)
                    {
                        clonedList.Add(ep.Adress, ep.Port);
                    }
                    return clonedList;
                }
            }
            set
            {
                lock (criticalSection)
                {
                    UpdateConnectionPoints(value);
                }
            }
        }
       
        private void UpdateConnectionPoints(ConnectionPointList newConnectionPoints)
        {
            // With auto-update off, the new list is neither saved nor kept in memory.
            if (!autoUpdateEndpoints)
            {
                LogHandler.LogDebug(this, "UpdateConnectionPoints", "AutoUpdateEndPoints = false, list of connection points not saved");
                return;
            }

            try
            {
                // The path is KEY_CONN_PATH followed by Name, opened writable. A missing key gives
                // null, so the loop below throws into the catch before anything is written.
                RegistryKey rkConnection = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(CGRegistry.KEY_CONN_PATH + Name, true);
                

                // Remove old entries
                foreach (ConnectionPointList.ConnectionPoint endpoint in connectionPoints)
                {
                    // The old endpoints are deleted before the new ones are written; one already
                    // missing is no failure. A failure part way is swallowed, and the in-memory
                    // list is then left unchanged.
                    rkConnection.DeleteSubKeyTree(endpoint.Adress, false);
                }

                // Add new entries
                foreach (ConnectionPointList.ConnectionPoint endpoint in newConnectionPoints)
                {
                    // Each address becomes a subkey name, so two entries with the same address end
                    // up as one key, holding the later port.
                    RegistryKey rkEndpoint = rkConnection.CreateSubKey(endpoint.Adress);
                    // Written as a DWORD, matching what the constructor reads back.
                    rkEndpoint.SetValue(CGRegistry.VALUE_PORT, endpoint.Port);
                    rkEndpoint.Close();
                }

                rkConnection.Close();
                // A copy is kept, so the caller may still consume its list with Next().
                connectionPoints = new ConnectionPointList();
                // AddRange copies references, so the caller's ConnectionPoint objects are shared
                // with the stored list and changing Adress or Port on them shows here too.
                connectionPoints.AddRange(newConnectionPoints);
            }
            catch
            {

            }

        }

        
        

        string name;
        bool autoUpdateEndpoints;
        ConnectionPointList connectionPoints;

    }

    //============================================================================
    public class ConnectionPointList : List<ConnectionPointList.ConnectionPoint>
    {
        public ConnectionPointList()
        {
            // Used only by Next to pick an index.
            random = new Random();
        }

        /// <summary>
        /// Picks at random and removes the pick, so repeated calls try each endpoint once. Throws
        /// once the list is empty.
        /// </summary>
        public ConnectionPoint Next()
        {
            if (Count == 0)
            {
                throw new ArgumentOutOfRangeException("ConnectionPointList");
            }
            // The upper bound is exclusive, so with 3 items the index is 0, 1 or 2.
            int indx = random.Next(0, Count);
            ConnectionPoint retVal = this[indx];
            // We do not want to return the same value very often if we have returned a value to a connecting client which failed.
            // Erase the returned connection point.
            RemoveAt(indx);
            return retVal;
        }

        public void Add(String address, int port)
        {
            Add(new ConnectionPoint(address, port));
        }

        /// <summary>
        /// The lists count as equal when they have the same count and each entry is found in the
        /// other. Order is ignored, but duplicate counts are not compared.
        /// </summary>
        public static bool ComparesEqual(ConnectionPointList l1, ConnectionPointList l2)
        {
            // The same value as Count, through LINQ.
            if (l1.Count() != l2.Count())
            {
                return false;
            }

            foreach (var cp1 in l1)
            {
                // Find gives null when no entry matches. Addresses are compared as exact strings,
                // so "HOST" and "host" differ.
                if (l2.Find(cp => cp.Adress == cp1.Adress && cp.Port == cp1.Port) == null)
                    return false;
            }

            foreach (var cp2 in l2)
            {
                // With duplicates, {a:1, a:1, b:2} and {a:1, b:2, b:2} have the same count and
                // every entry is found in the other, so they compare equal.
                if (l1.Find(cp => cp.Adress == cp2.Adress && cp.Port == cp2.Port) == null)
                    return false;
            }

            return true;
        }
        //////////////////////////////////////////////////////////////////////////////
        public class ConnectionPoint
        {
            public ConnectionPoint(string address, int port)
            {
                Adress = address;
                Port = port;
            }

            /// <summary>
            /// Settable, and shared by reference between lists that copy entries with AddRange.
            /// </summary>
            public String Adress { get; set; }
            public int Port { get; set; }
        }


        private Random random;
    }
}
