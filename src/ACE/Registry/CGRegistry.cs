/*
 * Keeps per-user registry settings for connections, logging and the last session, and on first use
 * syncs them from the machine-wide hive. The static constructor first merges any legacy tree into
 * the product root in both hives. It then loads Connections and LogSettings from the current user
 * and compares the machine's update stamp with the user's sync stamp. That comparison decides
 * between replacing all machine-managed settings and filling only the missing ones. After any
 * copy, both cached objects are rebuilt, because Connections, LogSettings and Connection only read
 * the registry when they are constructed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using Microsoft.Win32;

using ACE.CGCommon;

namespace ACE.Registry
{
    /// <summary>
    /// The two cached objects are replaced only inside the static constructor; later writes through
    /// DefaultConnection or ConnectionPoints update the registry and that object's own fields.
    /// </summary>
    public static class CGRegistry
    {
        internal const string KEY_SOFTWARE = "SOFTWARE";
        internal const string KEY_PRODUCT = "ACE";
        internal const string KEY_PROD_ROOT = KEY_SOFTWARE + "\\" + KEY_PRODUCT;
        /// <summary>
        /// The {0} placeholder is filled by string.Format with an application name, the same scheme
        /// KEY_LAST_SESSION_PATH uses.
        /// </summary>
        internal const string KEY_CLIENT_ROOT = KEY_SOFTWARE + "\\" + KEY_PRODUCT + "\\{0}";
        /// <summary>
        /// Legacy root whose contents CopyLegacyKeys merges into KEY_PROD_ROOT, in both the machine
        /// and the user hive.
        /// </summary>
        internal const string KEY_LEGACY_ROOT = KEY_SOFTWARE + "\\" + "CallGuide";

        // Default connection
        internal const string KEY_CONN_PATH = KEY_SOFTWARE + "\\" + KEY_PRODUCT + "\\Connections\\";
        /// <summary>
        /// Child name under KEY_PROD_ROOT that CopyConnections deletes and recreates; readers use
        /// the full KEY_CONN_PATH instead, whose trailing backslash lets a connection name be
        /// appended directly.
        /// </summary>
        internal const string KEY_CONN_NAME = "Connections";

        /// <summary>
        /// Value on the Connections key naming the default connection; Connections matches it
        /// against the connection subkey names.
        /// </summary>
        internal const string VALUE_DEFAULT_CONNECTION = "DefaultConnection";

        // Port
        internal const string VALUE_PORT = "Port";
        /// <summary>
        /// DWORD on each connection key: 1 or absent lets endpoint lists be written back, and any
        /// other number turns that off.
        /// </summary>
        internal const string VALUE_UPDATE_CONNECTION_ENDPOINTS = "AutoUpdateEndpoints";
        internal const string VALUE_EDGE_URL_COMPANY_NAME = "edgeUrlCompanyName";

        // Logging
        internal const string KEY_LOG_PATH = KEY_SOFTWARE + "\\" + KEY_PRODUCT + "\\Logging\\";
        /// <summary>
        /// Name of the Logging key; readers and CopyLogSetting open the full KEY_LOG_PATH in the
        /// user and machine hives.
        /// </summary>
        internal const string KEY_LOG_NAME = "Logging";

        internal const string VALUE_LOGSIZE = "LogSize";
        internal const string VALUE_LOGFILEPATH = "LogFilePath";
        internal const string VALUE_NO_OF_LOGFILES = "NoOfLogFiles";
        internal const string VALUE_LOGLEVEL = "LogLevel";     
        internal const string VALUE_LOGSENSITIVE = "LogSensitive";

        /// <summary>
        /// The defaults below are what CopyLogSetting writes when the machine value is missing,
        /// blank or zero.
        /// </summary>
        internal const LogLevel DEFAULT_LOG_LEVEL = LogLevel.Debug;
        internal const int DEFAULT_NO_OF_LOG_FILES = 2;
        internal const int DEFAULT_LOG_SIZE = 500;
        /// <summary>
        /// Stored unexpanded; LogSettings expands environment variables on read, so %APPDATA%
        /// becomes the user's roaming application data folder.
        /// </summary>
        internal const string DEFAULT_LOGFILEPATH_TEXT = @"%APPDATA%\ACE";

        /// <summary>
        /// {0} is the application name: for appName "Agent" the key is the Agent\GUI\LastSession
        /// subkey of the product root, under the current user.
        /// </summary>
        internal const string KEY_LAST_SESSION_PATH = @"SOFTWARE\ACE\{0}\GUI\LastSession\";
        internal const string VALUE_LATEST_USERNAME = "UserId";
        internal const string VALUE_LATEST_LOGINSTR = "LoginStr";

        /// <summary>
        /// Machine-side stamp in the form yyyyMMdd HH:mm:ss; nothing in this class writes it.
        /// </summary>
        internal const string VALUE_LATEST_UPDATE_TIMESTAMP = "LatestUpdate";
        /// <summary>
        /// User-side stamp that every CopyConnections and CopyLogSetting run sets to the machine
        /// stamp, so later starts skip the full copy until the machine stamp moves forward.
        /// </summary>
        internal const string VALUE_LATEST_SYNC_TIMESTAMP = "LatestSyncToLocalMachine";      
        
        /// <summary>
        /// Set by the static constructor, possibly twice: once from the user's hive and again after
        /// a copy.
        /// </summary>
        private static Connections connections;
        private static LogSettings logSettings;

        /// <summary>
        /// Returns null if connection name can't be found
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
        /// Reads the user id from the per-application last-session key; a missing key or value
        /// gives the empty string, and the cast expects a string value.
        /// </summary>
        public static string GetLatestUserId(string appName)
        {
            string latestSessionPath = string.Format(KEY_LAST_SESSION_PATH, appName);
            RegistryKey hkey = Microsoft.Win32.Registry.CurrentUser;
            RegistryKey latestSession = hkey.OpenSubKey(latestSessionPath);
            if (latestSession != null)
            {
                string userId = (string)latestSession.GetValue(VALUE_LATEST_USERNAME, "");
                latestSession.Close();
                return userId;
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// CreateSubKey opens or creates the whole path, so the first save for an application also
        /// creates the last-session key.
        /// </summary>
        public static void SetLatestUserId(string appName, string agentName)
        {
            string latestSessionPath = string.Format(KEY_LAST_SESSION_PATH, appName);
            RegistryKey hkey = Microsoft.Win32.Registry.CurrentUser;
            RegistryKey latestSession = hkey.CreateSubKey(latestSessionPath);
            latestSession.SetValue(VALUE_LATEST_USERNAME, agentName);
            latestSession.Close();
        }

        /// <summary>
        /// Same pattern as GetLatestUserId, for the login string.
        /// </summary>
        public static string GetLatestLoginStr(string appName)
        {
            string latestSessionPath = string.Format(KEY_LAST_SESSION_PATH, appName);
            RegistryKey hkey = Microsoft.Win32.Registry.CurrentUser;
            RegistryKey latestSession = hkey.OpenSubKey(latestSessionPath);
            if (latestSession != null)
            {
                string loginStr = (string)latestSession.GetValue(CGRegistry.VALUE_LATEST_LOGINSTR, "");
                latestSession.Close();
                return loginStr;
            }
            else
            {
                return "";
            }
        }

        public static void SetLatestLoginStr(string appName, string loginStr)
        {
            string latestSessionPath = string.Format(KEY_LAST_SESSION_PATH, appName);
            RegistryKey hkey = Microsoft.Win32.Registry.CurrentUser;
            RegistryKey latestSession = hkey.CreateSubKey(latestSessionPath);
            latestSession.SetValue(VALUE_LATEST_LOGINSTR, loginStr);
            latestSession.Close();
        }

        /// <summary>
        /// CreateSubKey is used even here, so the key exists afterwards; DeleteValue throws when
        /// the value is absent, and the empty catch turns that into a no-op.
        /// </summary>
        public static void DelLatestLoginStr(string appName)
        {
            string latestSessionPath = string.Format(KEY_LAST_SESSION_PATH, appName);
            RegistryKey hkey = Microsoft.Win32.Registry.CurrentUser;
            RegistryKey latestSession = hkey.CreateSubKey(latestSessionPath);
            try
            {
                latestSession.DeleteValue(CGRegistry.VALUE_LATEST_LOGINSTR);
            }
            catch { }
            latestSession.Close();
        }

        /// <summary>
        /// Runs once, before the first access to any CGRegistry member, so the legacy copy and the
        /// machine sync happen on that first access.
        /// </summary>
        static CGRegistry()
        {
            // copy legacy settings to new location
            CopyLegacyKeys();

            // Get registry roots
            RegistryKey currentUser = Microsoft.Win32.Registry.CurrentUser;

            // Loaded before the sync decision because the missing-items path below inspects what
            // the user already has.
            connections = new Connections();
            logSettings = new LogSettings();

            // Check if there is any update if local machine settings
            RegistryKey hkCurrentUserSettings = currentUser.OpenSubKey(KEY_PROD_ROOT);
            RegistryKey hkLocalMachine = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(KEY_PROD_ROOT);

            // With no machine product key there is nothing to sync, and the objects just loaded
            // from the user's hive stay as they are.
            if (hkLocalMachine == null)
            {
                if (hkCurrentUserSettings != null)
                    hkCurrentUserSettings.Close();
                return; // nothing to copy
            }

            // Check timestamps
            string localMachineLatestUpdate = (string)hkLocalMachine.GetValue(VALUE_LATEST_UPDATE_TIMESTAMP, "");
            hkLocalMachine.Close();

            // A blank or absent machine stamp also means no sync.
            if (string.IsNullOrWhiteSpace(localMachineLatestUpdate))
            {
                if (hkCurrentUserSettings != null)
                    hkCurrentUserSettings.Close();
                return;
            }

            // Parsing is exact, with colons whatever the culture; a stamp in any other format
            // throws from this static constructor, which makes CGRegistry unusable for the rest of
            // the process.
            DateTime latestLocalMachineUpdate = DateTime.ParseExact(localMachineLatestUpdate, "yyyyMMdd HH:mm:ss", CultureInfo.InvariantCulture);
            DateTime latestCurrentUserSync;
            bool updateCurrentUserConnections = false;

            // A user without a product root gets one created, so CopyConnections and
            // CopyLogSetting can later open it writable, and everything is copied.
            if (hkCurrentUserSettings == null)
            {
                hkCurrentUserSettings = currentUser.CreateSubKey(KEY_PROD_ROOT);
                hkCurrentUserSettings.Close();
                updateCurrentUserConnections = true;
            }
            else
            {
                string timeStampCurrentUserSync = (string)hkCurrentUserSettings.GetValue(VALUE_LATEST_SYNC_TIMESTAMP, "");
                hkCurrentUserSettings.Close();

                // When the machine stamp is later than the user's sync stamp, for example by one
                // hour, a full copy follows; an equal or earlier machine stamp falls through to
                // the missing-items path, and a blank user stamp counts as never synced.
                if (!string.IsNullOrWhiteSpace(timeStampCurrentUserSync))
                {
                    latestCurrentUserSync = DateTime.ParseExact(timeStampCurrentUserSync, "yyyyMMdd HH:mm:ss", CultureInfo.InvariantCulture);

                    if (latestLocalMachineUpdate > latestCurrentUserSync)
                        updateCurrentUserConnections = true;
                }
                else
                    updateCurrentUserConnections = true;

            }

            // The full copy overwrites: the connections are replaced wholesale and every log
            // setting is taken from the machine or its default, then both objects are reloaded.
            if (updateCurrentUserConnections) // Copy connections and logSetting, when not copied before or more recent update 
            {
                CopyConnections(localMachineLatestUpdate);

                // Copy each log setting from local_machine
                CopyLogSetting(CGRegistry.VALUE_LOGFILEPATH, localMachineLatestUpdate);
                CopyLogSetting(CGRegistry.VALUE_LOGLEVEL, localMachineLatestUpdate);
                CopyLogSetting(CGRegistry.VALUE_LOGSENSITIVE, localMachineLatestUpdate);
                CopyLogSetting(CGRegistry.VALUE_LOGSIZE, localMachineLatestUpdate);
                CopyLogSetting(CGRegistry.VALUE_NO_OF_LOGFILES, localMachineLatestUpdate);

                connections = new Connections();
                logSettings = new LogSettings();
                return;
            }

            // Reached when the user has synced at least as recently as the machine stamp; only
            // empty settings are filled, so values the user set survive.
            bool updateMissingItemsOnly = false;
            // An empty connection list, for example when the user has no Connections key, triggers
            // a copy; connections are reloaded here directly rather than through
            // updateMissingItemsOnly.
            if (connections.AllConnections.Count == 0)
            {
                // Copy connections only when not copied before, and update connection object
                CopyConnections(localMachineLatestUpdate);
                connections = new Connections();
            }

            // Copy each log setting from local_machine, which are  not copied before
            if (logSettings.LogFilePath == "") // No log setting for log file path have not been copied to current user yet
            {
                updateMissingItemsOnly = true;
                CopyLogSetting(CGRegistry.VALUE_LOGFILEPATH, localMachineLatestUpdate);
            }
            if (logSettings.LogLevel == LogLevel.Undefined)
            {
                updateMissingItemsOnly = true;
                CopyLogSetting(CGRegistry.VALUE_LOGLEVEL, localMachineLatestUpdate);
            }
            if (logSettings.LogSensitive == "")
            {
                updateMissingItemsOnly = true;
                CopyLogSetting(CGRegistry.VALUE_LOGSENSITIVE, localMachineLatestUpdate);
            }
            if (logSettings.MaxLogFileSize == 0)
            {
                updateMissingItemsOnly = true;
                CopyLogSetting(CGRegistry.VALUE_LOGSIZE, localMachineLatestUpdate);
            }
            if (logSettings.NumberOfLogFiles == 0)
            {
                updateMissingItemsOnly = true;
                CopyLogSetting(CGRegistry.VALUE_NO_OF_LOGFILES, localMachineLatestUpdate);
            }

            // LogSettings is rebuilt only when at least one value was copied.
            if (updateMissingItemsOnly)
            {
                logSettings = new LogSettings();
            }
        }

        /// <summary>
        /// Merges source into dest without overwriting: a value is copied with its registry kind
        /// only when dest has no value of that name, and a subkey is copied recursively only when
        /// dest has no subkey of that name at all. For example, if dest already has Connections but
        /// no Logging, Logging is copied whole and nothing inside Connections is touched.
        /// </summary>
        private static void CopyKeyTree(this RegistryKey source, RegistryKey dest)
        {
            foreach (string valueName in source.GetValueNames())
            {
                // Don't overwrite any settings
                if (dest.GetValue(valueName) == null)
                    dest.SetValue(valueName, source.GetValue(valueName), source.GetValueKind(valueName));
            }
            foreach (string subKeyName in source.GetSubKeyNames())
            {
                // Must iterate using GetSubKeyNames, since GetSubKeyNames returns strings and not registry keys with acces rights.
                RegistryKey subKeyS = source.OpenSubKey(subKeyName);
                try
                {
                    // Don'to overwrite any old settings.
                    RegistryKey subKeyExisting = dest.OpenSubKey(subKeyName);
                    if (subKeyExisting == null)
                    {
                        // The subkey returned by CreateSubKey is writable, so the recursive call
                        // can set values in it.
                        RegistryKey subkeyD = dest.CreateSubKey(subKeyName);
                        CopyKeyTree(subKeyS, subkeyD);
                        subkeyD.Close();
                    }
                    else
                        subKeyExisting.Close();
                }
                finally
                {
                    if (subKeyS != null)
                        subKeyS.Dispose();
                }
            }
        }
        
        /// <summary>
        /// Only copies if source exists, and then copy is always complete and deletes old version.
        /// </summary>
        private static void CopyLegacyKeys()
        {
            // The machine hive is handled first, then the user hive, each in its own try, so a
            // failure on the machine hive does not stop the user copy; because CopyKeyTree never
            // overwrites, repeating this on every process start leaves values already under the
            // product root unchanged.
            RegistryKey localMachine = Microsoft.Win32.Registry.LocalMachine;
            try // In case of no permissions on local machine
            {
                RegistryKey legacyHKLM = localMachine.OpenSubKey(KEY_LEGACY_ROOT);
                if (legacyHKLM != null)
                {
                    // CreateSubKey on the machine hive needs write access there; when it throws,
                    // the empty catch skips the machine copy.
                    RegistryKey newHKLM = localMachine.CreateSubKey(KEY_PROD_ROOT);
                    CopyKeyTree(legacyHKLM, newHKLM);
                    newHKLM.Close();
                    legacyHKLM.Close();
                }
            }
            catch { }
            RegistryKey hkCU = Microsoft.Win32.Registry.CurrentUser;
            try // In case of no permissions
            {
                RegistryKey legacyHKCU = hkCU.OpenSubKey(KEY_LEGACY_ROOT);
                if (legacyHKCU != null)
                {
                    RegistryKey newHKCU = hkCU.CreateSubKey(KEY_PROD_ROOT);
                    CopyKeyTree(legacyHKCU, newHKCU);
                    newHKCU.Close();
                    legacyHKCU.Close();
                }
            }
            catch { }
        }

        /// <summary>
        /// Replaces the user's whole Connections tree with the machine's: deletion first means
        /// connections removed on the machine also disappear for the user. A machine without a
        /// Connections key leaves the user's as they are.
        /// </summary>
        private static void CopyConnections(string latestUpdate)
        {
            RegistryKey localMachine = Microsoft.Win32.Registry.LocalMachine;
            RegistryKey currentUser = Microsoft.Win32.Registry.CurrentUser;

            // Get registry roots.
            RegistryKey hkLMConn = localMachine.OpenSubKey(CGRegistry.KEY_CONN_PATH);
            if (hkLMConn == null)
                return;
            // Opened writable so the Connections subtree can be deleted and recreated and the sync
            // stamp set; the static constructor has ensured this key exists before any call.
            RegistryKey hkCUProdRoot = currentUser.OpenSubKey(CGRegistry.KEY_PROD_ROOT, true);
            RegistryKey hSubKeyConnCU = hkCUProdRoot.OpenSubKey(CGRegistry.KEY_CONN_NAME);

            // Delete any old copied connections
            if (hSubKeyConnCU != null)
            {
                // The handle is closed before DeleteSubKeyTree removes the key and all its
                // children.
                hSubKeyConnCU.Close();
                hkCUProdRoot.DeleteSubKeyTree(CGRegistry.KEY_CONN_NAME);
            }
            RegistryKey newConnCU = hkCUProdRoot.CreateSubKey(CGRegistry.KEY_CONN_NAME);

            // Copy each connection
            foreach (string connName in hkLMConn.GetSubKeyNames())
            {
                RegistryKey connLM = hkLMConn.OpenSubKey(connName);
                RegistryKey connCU = newConnCU.CreateSubKey(connName);

                // All connection-level values are copied, such as AutoUpdateEndpoints; SetValue
                // without a kind infers it from the object's type, so an int becomes a DWORD and a
                // string a string value.
                foreach (string localMachineValueName in connLM.GetValueNames())
                {
                    Object localMachineValue = connLM.GetValue(localMachineValueName);
                    connCU.SetValue(localMachineValueName, localMachineValue);
                }

                // Copy each value in each endpoint group.
                foreach (string epLM in connLM.GetSubKeyNames())
                {
                    // Endpoint subkeys are named by address; only their Port is copied, defaulting
                    // to 0 when the machine key lacks it, and the cast needs a DWORD value.
                    RegistryKey epKeyLM = connLM.OpenSubKey(epLM);
                    RegistryKey epKeyCU = connCU.CreateSubKey(epLM);

                    // Copy Port
                    int port = (int)epKeyLM.GetValue(CGRegistry.VALUE_PORT, 0);
                    epKeyCU.SetValue(CGRegistry.VALUE_PORT, port);

                    epKeyLM.Close();
                    epKeyCU.Close();
                }

                connLM.Close();
                connCU.Close();
            }

            // Copy Default connection value
            string defaultConnection = (string)hkLMConn.GetValue(CGRegistry.VALUE_DEFAULT_CONNECTION, "");
            // Written even when the machine has no default, as an empty string, which Connections
            // then resolves through the single-connection fallback or to null.
            newConnCU.SetValue(CGRegistry.VALUE_DEFAULT_CONNECTION, defaultConnection);

            // Save latest local machine update
            hkCUProdRoot.SetValue(CGRegistry.VALUE_LATEST_SYNC_TIMESTAMP, latestUpdate);

            hkLMConn.Close();
            newConnCU.Close();
            hkCUProdRoot.Close();
        }

        /// <summary>
        /// Copies one named log value from the machine's Logging key to the user's, falling back to
        /// the defaults when the machine key or value is missing, blank or zero, and then sets the
        /// user's sync stamp. For example, a machine LogSize of 0 and a missing machine Logging key
        /// both write 500; any name other than the five handled cases throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private static void CopyLogSetting(string logSetting, string latestUpdate)
        {
            RegistryKey localMachine = Microsoft.Win32.Registry.LocalMachine;
            RegistryKey currentUser = Microsoft.Win32.Registry.CurrentUser;

            // Get registry roots.
            RegistryKey logSettingLocalMachine = localMachine.OpenSubKey(CGRegistry.KEY_LOG_PATH);
            // CreateSubKey both opens and creates, so the user's Logging key exists after any
            // call, even one that throws in the switch.
            RegistryKey logSettingCurrentUser = currentUser.CreateSubKey(CGRegistry.KEY_LOG_PATH);

            switch (logSetting)
            {
                // Case labels are the VALUE_ constants, so callers pass one of them and the match
                // is an ordinal string comparison.
                case VALUE_LOGFILEPATH:
                    if (logSettingLocalMachine != null)
                    {
                        string valueLogFilePath  = (string)logSettingLocalMachine.GetValue(CGRegistry.VALUE_LOGFILEPATH, CGRegistry.DEFAULT_LOGFILEPATH_TEXT);
                        if (string.IsNullOrWhiteSpace(valueLogFilePath))
                        {
                            valueLogFilePath = CGRegistry.DEFAULT_LOGFILEPATH_TEXT;
                        }
                        logSettingCurrentUser.SetValue(CGRegistry.VALUE_LOGFILEPATH, valueLogFilePath);
                    }
                    else
                    {
                        logSettingCurrentUser.SetValue(CGRegistry.VALUE_LOGFILEPATH, CGRegistry.DEFAULT_LOGFILEPATH_TEXT);
                    }
                    break;
                case VALUE_LOGLEVEL:
                    if (logSettingLocalMachine != null)
                    {
                        // The level is stored as its enum name, for example Debug, and LogSettings
                        // parses it back with Enum.Parse.
                        string valueLogLevel = (string)logSettingLocalMachine.GetValue(CGRegistry.VALUE_LOGLEVEL, LogLevel.Debug.ToString());
                        if (string.IsNullOrWhiteSpace(valueLogLevel))
                        {
                            valueLogLevel = LogLevel.Debug.ToString();
                        }
                        logSettingCurrentUser.SetValue(CGRegistry.VALUE_LOGLEVEL, valueLogLevel);
                    }
                    else
                    {
                        logSettingCurrentUser.SetValue(CGRegistry.VALUE_LOGLEVEL, LogLevel.Debug.ToString());
                    }
                    break;
                case VALUE_LOGSENSITIVE:
                    if (logSettingLocalMachine != null)
                    {
                        // Copied as-is; the only fallback for this value is the empty string.
                        string valueSentiveLog =  (string)logSettingLocalMachine.GetValue(CGRegistry.VALUE_LOGSENSITIVE, "");
                        logSettingCurrentUser.SetValue(CGRegistry.VALUE_LOGSENSITIVE, valueSentiveLog);
                    }
                    else
                    {
                        logSettingCurrentUser.SetValue(CGRegistry.VALUE_LOGSENSITIVE, "");
                    }
                    break;
                case VALUE_LOGSIZE:
                    if (logSettingLocalMachine != null)
                    {
                        int valueLogSize = (int)logSettingLocalMachine.GetValue(CGRegistry.VALUE_LOGSIZE, CGRegistry.DEFAULT_LOG_SIZE);
                        if(valueLogSize == 0)
                        {
                            valueLogSize = CGRegistry.DEFAULT_LOG_SIZE;
                        }
                        logSettingCurrentUser.SetValue(CGRegistry.VALUE_LOGSIZE, valueLogSize);
                    }
                    else
                    {
                        logSettingCurrentUser.SetValue(CGRegistry.VALUE_LOGSIZE, CGRegistry.DEFAULT_LOG_SIZE);
                    }
                    break;
                case VALUE_NO_OF_LOGFILES:
                    if (logSettingLocalMachine != null)
                    {
                        int valueNoOfLogFile = (int)logSettingLocalMachine.GetValue(CGRegistry.VALUE_NO_OF_LOGFILES, CGRegistry.DEFAULT_NO_OF_LOG_FILES);
                        if (valueNoOfLogFile == 0)
                        {
                            valueNoOfLogFile = CGRegistry.DEFAULT_NO_OF_LOG_FILES;
                        }
                        logSettingCurrentUser.SetValue(CGRegistry.VALUE_NO_OF_LOGFILES, valueNoOfLogFile);
                    }
                    else
                    {
                        logSettingCurrentUser.SetValue(CGRegistry.VALUE_NO_OF_LOGFILES, CGRegistry.DEFAULT_NO_OF_LOG_FILES);
                    }
                    break;
                default:
                    throw new ArgumentOutOfRangeException("Invalid logsetting");
            }

            if (logSettingLocalMachine != null)
            {
                logSettingLocalMachine.Close();
            }
            logSettingCurrentUser.Close();

            // Save latest local machine update
            RegistryKey hkCUProdRoot = currentUser.OpenSubKey(CGRegistry.KEY_PROD_ROOT, true);
            hkCUProdRoot.SetValue(CGRegistry.VALUE_LATEST_SYNC_TIMESTAMP, latestUpdate);
            hkCUProdRoot.Close();
        }
    }

    /// <summary>
    /// Snapshot of the user's Logging key taken at construction; the fields are never updated
    /// afterwards, so CGRegistry builds a new instance after writing.
    /// </summary>
    public class LogSettings
    {
        private string logFilePath;
        private LogLevel logLevel;
        private string logSensitive;
        private int maxLogFileSize;
        private int numberOfLogFiles;
        
        public string LogFilePath { get { return logFilePath; } }
        public LogLevel LogLevel { get { return logLevel; } }
        public string LogSensitive { get { return logSensitive; } }
        public int MaxLogFileSize { get { return maxLogFileSize; } }
        public int NumberOfLogFiles { get { return numberOfLogFiles; } }

        /// <summary>
        /// These defaults mark each value as not set; the static constructor tests exactly these
        /// values to find settings to fill.
        /// </summary>
        public LogSettings()
        {
            logFilePath = "";
            logLevel = LogLevel.Undefined;
            logSensitive = "";
            maxLogFileSize = 0;
            numberOfLogFiles = 0;

            RegistryKey logSetting = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(CGRegistry.KEY_LOG_PATH);

            if (logSetting == null)
                return;

            // Expansion happens here, so LogFilePath holds a concrete path while the registry
            // keeps the unexpanded text.
            logFilePath = Environment.ExpandEnvironmentVariables((string)logSetting.GetValue(CGRegistry.VALUE_LOGFILEPATH, ""));
            string logLevelStr = (string)logSetting.GetValue(CGRegistry.VALUE_LOGLEVEL, LogLevel.Undefined.ToString());
            if (String.IsNullOrWhiteSpace(logLevelStr))
            {
                logLevel = LogLevel.Undefined;
            }
            else
            {
                // Enum.Parse throws on a name that matches no LogLevel member, and that exception
                // propagates out of this constructor.
                logLevel = (LogLevel)Enum.Parse(typeof(LogLevel), logLevelStr);
            }
            logSensitive = Environment.ExpandEnvironmentVariables((string)logSetting.GetValue(CGRegistry.VALUE_LOGSENSITIVE, ""));
            // Both casts require DWORD values; 0 means the value is absent.
            maxLogFileSize = (int)logSetting.GetValue(CGRegistry.VALUE_LOGSIZE, 0);
            numberOfLogFiles = (int)logSetting.GetValue(CGRegistry.VALUE_NO_OF_LOGFILES, 0);
        }
    }

    /// <summary>
    /// Loaded once from the user's Connections key; the list is never re-read, so CGRegistry builds
    /// a new instance after a copy.
    /// </summary>
    public class Connections
    {
        private object criticalSection = new object();
        private Connection defaultConnection;
        private List<Connection> allConnections;

        public Connection DefaultConnection
        {
            get { return defaultConnection; }
            set
            {
                lock (criticalSection)
                {
                    UpdateDefaultConnection(value);
                }
            }
        }
        public List<Connection> AllConnections { get { return allConnections; } }

        public Connections()
        {
            RegistryKey allConnKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(CGRegistry.KEY_CONN_PATH);

            allConnections = new List<Connection>();

            if (allConnKey == null)
                return;

            // Each subkey is one connection, named by the subkey; its own subkeys are the
            // endpoints that Connection reads.
            foreach (string subkeyName in allConnKey.GetSubKeyNames())
            {
                RegistryKey keyConnection = allConnKey.OpenSubKey(subkeyName);
                allConnections.Add(new Connection(keyConnection, subkeyName));
                keyConnection.Close();
            }

            // Default resolution: an exact, case-sensitive name match wins; failing that, a lone
            // connection becomes the default; otherwise the default stays null. For example, one
            // connection named Main with an empty DefaultConnection gives Main, while two
            // connections and no match give null.
            string defaultConnValue = (string)allConnKey.GetValue(CGRegistry.VALUE_DEFAULT_CONNECTION, "");
            defaultConnection = null;

            foreach (Connection conn in allConnections)
            {
                if (defaultConnValue == conn.Name)
                {
                    defaultConnection = conn;
                    break;
                }
            }

            if (defaultConnection == null && allConnections.Count == 1)
                defaultConnection = allConnections[0];
            
            allConnKey.Close();
        }

        /// <summary>
        /// Persists only the name; the field changes after the registry write, so an exception from
        /// the write leaves the old default in place.
        /// </summary>
        private void UpdateDefaultConnection(Connection newDefaultConnection)
        {
            RegistryKey allConnKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(CGRegistry.KEY_CONN_PATH, true);
            
            allConnKey.SetValue(CGRegistry.VALUE_DEFAULT_CONNECTION, newDefaultConnection.Name);
            
            allConnKey.Close();
            
            defaultConnection = newDefaultConnection;
        }
    }

    /// <summary>
    /// Holds one connection's settings, read from its key at construction and changed afterwards
    /// only through the ConnectionPoints setter.
    /// </summary>
    public class Connection
    {
        private object criticalSection = new object();
        private string name;
        private bool autoUpdateEndpoints;
        private ConnectionPointList connectionPoints;
        private string edgeUrlCompanyName;

        public string Name { get { return name; } }
        public bool AutoUpdateEndpoints { get { return autoUpdateEndpoints; } }
        /// <summary>
        /// The getter returns a new list of new ConnectionPoint objects, so callers may consume it
        /// with Next or edit entries without touching the stored list.
        /// </summary>
        public ConnectionPointList ConnectionPoints
        {
            get
            {
                lock (criticalSection)
                {
                    ConnectionPointList pointList = new ConnectionPointList();
                    foreach (ConnectionPointList.ConnectionPoint lp in connectionPoints)
                    {
                        pointList.Add(lp.Adress, lp.Port);
                    }
                    return pointList;                    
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

        public string EdgeUrlCompanyName { get { return edgeUrlCompanyName; } }

        /// <summary>
        /// Rewrites the endpoint subkeys only when AutoUpdateEndpoints is set: the old list's
        /// subkeys are deleted by address and one subkey per new endpoint is written with its Port,
        /// while other values on the connection key are left alone. Any exception is swallowed and
        /// leaves the stored list unchanged.
        /// </summary>
        private void UpdateConnectionPoints(ConnectionPointList newConnectionPoints)
        {
            // Update only if autoUpdateEndpoints == true
            if (!autoUpdateEndpoints)
            {
                LogHandler.LogDebug(this, "UpdateConnectionPoints", "AutoUpdateEndPoints = false, list of connection points not saved");
                return;
            }

            try
            {
                RegistryKey connKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(CGRegistry.KEY_CONN_PATH+Name, true);

                // Delete all old values
                foreach (ConnectionPointList.ConnectionPoint oldEndpoint in connectionPoints)
                {
                    // Passing false means an address subkey that is already gone does not throw.
                    connKey.DeleteSubKeyTree(oldEndpoint.Adress, false);
                }

                foreach (ConnectionPointList.ConnectionPoint newEndpoint in newConnectionPoints)
                {
                    // CreateSubKey opens an existing key, so an address repeated in the new list
                    // ends up as one subkey holding the last Port written.
                    RegistryKey epKey = connKey.CreateSubKey(newEndpoint.Adress);
                    epKey.SetValue(CGRegistry.VALUE_PORT, newEndpoint.Port);
                    epKey.Close();
                }

                connKey.Close();

                // A copy is stored, so the caller may still consume its list, for example with Next.
                connectionPoints = new ConnectionPointList();
                connectionPoints.AddRange(newConnectionPoints);
            }
            catch { }
        }

        /// <summary>
        /// Applications should use this constructor to create a Connection object,
        /// this means connection.AutoUpdateEndpoints is needed to be checked before
        /// updating endpoints in registry
        /// </summary>
        public Connection(RegistryKey connectionRoot, string keyName)
        {
            name = keyName;
            // An absent value defaults to 1, so auto-update is on unless the key sets another
            // number, such as 0 or 2.
            int autoUpdateInt = (int)connectionRoot.GetValue(CGRegistry.VALUE_UPDATE_CONNECTION_ENDPOINTS, 1);
            autoUpdateEndpoints = autoUpdateInt == 1 ? true : false;
            edgeUrlCompanyName = (string)connectionRoot.GetValue(CGRegistry.VALUE_EDGE_URL_COMPANY_NAME, "");
            connectionPoints = new ConnectionPointList();

            // Every subkey is taken as an endpoint, and one without a Port value yields port 0.
            foreach (string subkeyName in connectionRoot.GetSubKeyNames())
            {
                RegistryKey endPoint = connectionRoot.OpenSubKey(subkeyName);
                int port = (int)endPoint.GetValue(CGRegistry.VALUE_PORT, 0);
                connectionPoints.Add(subkeyName, port);
                endPoint.Close();
            }
        }
    }

    /// <summary>
    /// A List of address and port pairs, with Next drawing entries at random and consuming them.
    /// </summary>
    public class ConnectionPointList : List<ConnectionPointList.ConnectionPoint>
    {
        private Random random;
        public ConnectionPointList()
            : base()
        {
            random = new Random();
        }
        /// <summary>
        /// Picks a uniformly random entry and removes it, so repeated calls walk the list without
        /// repeats: with 3 entries the first index is drawn from 0 to 2, and after three calls the
        /// list is empty, so a fourth call throws.
        /// </summary>
        public ConnectionPoint Next()
        {
            if (this.Count == 0)
            {
                throw new ArgumentOutOfRangeException("ConnectionPointList");
            }
            int index = random.Next(0, this.Count);
            ConnectionPoint point = this[index];
            RemoveAt(index);
            return point;
        }
        public void Add(String address, int port)
        {
            this.Add(new ConnectionPoint(address, port));
        }
        public class ConnectionPoint
        {
            public ConnectionPoint(String address, int port)
            {
                Adress = address;
                Port = port;
            }

            public string Adress { get; set; }
            public int Port { get; set; }
        }

        /// <summary>
        /// Compares by address and port: the counts must match and every entry of each list must
        /// appear in the other. Order doesn't matter and repeats aren't counted one by one, so
        /// lists holding A, A, B and A, B, B compare equal.
        /// </summary>
        public static bool ComparesEqual(ConnectionPointList l1, ConnectionPointList l2)
        {
            if (l1.Count() != l2.Count()) { return false; }
            foreach (ConnectionPoint cp1 in l1) { if (l2.Find(cp => cp.Adress == cp1.Adress && cp.Port == cp1.Port) == null) { return false; } }
            foreach (ConnectionPoint cp2 in l2) { if (l1.Find(cp => cp.Adress == cp2.Adress && cp.Port == cp2.Port) == null) { return false; } }
            return true;
        }
    }
}
