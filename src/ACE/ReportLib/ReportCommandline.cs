/*
 * Reads the application's startup arguments into static properties that other report code
 * consults, such as JobId and the Sso and NoSso switches read during login. Parse resets every
 * property to its default before scanning, so a second call keeps nothing from an earlier one.
 * Switches are matched case-insensitively, and a switch that takes a value reads the following
 * argument through ParseArg.
 */
using System;
using System.Windows;

namespace ACE.ReportLib
{
    public static class ReportCommandLine
    {
        #region Command line properties
        public static bool AutoRegister { get; private set; }
        public static string UserName { get; private set; }
        public static string Password { get; private set; }
        public static string ConnectionAddress { get; private set; }
        public static int JobId { get; private set; }
        public static string Language { get; private set; }
        public static string Folder { get; private set; }
        public static bool Sso { get; private set; }
        public static bool NoSso { get; private set; }
        #endregion

        public static void Parse(StartupEventArgs e)
        {
            AutoRegister = false;
            UserName = "";
            Password = "";
            ConnectionAddress = "";
            JobId = 0;
            Language = "";
            Folder = "";
            Sso = false;
            NoSso = false;

            // Every argument is visited, including values already consumed. Accepted values never
            // start with a dash and every switch does, so a value never matches a case. Unknown
            // arguments are ignored, and a repeated switch keeps the last value.
            for (int i = 0; i != e.Args.Length; ++i)
            {
                switch (e.Args[i].ToLower())
                {
                    case "-autoregister":   // Used by the installation to register report
                        AutoRegister = true;
                        break;
                    case "-l":              // Username
                        UserName = ParseArg(i + 1, e.Args);
                        break;
                    case "-p":              // Password
                        Password = ParseArg(i + 1, e.Args);
                        break;
                    case "-c":              // Connection string
                        ConnectionAddress = ParseArg(i + 1, e.Args);
                        break;
                    case "-job":            // Special mode, job to export
                        // A missing or non-numeric value gives JobId 0. For example, "-job -5"
                        // makes ParseArg return an empty string, Convert.ToInt32 throws on it, and
                        // the catch sets 0.
                        try
                        {
                            JobId = Convert.ToInt32(ParseArg(i + 1, e.Args));
                        }
                        catch (Exception)
                        {
                            JobId = 0;
                        }
                        break;
                    case "-lang":           // Language
                        // The language value is lower-cased here, while the other values keep the
                        // casing they were given.
                        Language = ParseArg(i + 1, e.Args).ToLower();
                        break;
                    case "-folder":         // Working folder used when started as Job Exporter
                        Folder = ParseArg(i + 1, e.Args);
                        break;
                    case "-sso":            // Single Sign On
                        Sso = true;
                        break;
                    case "-nosso":          // Single Sign On
                        NoSso = true;
                        break;
                }
            }
        }

        #region Internals
        /// <summary>
        /// Returns the argument at iArg, or an empty string when iArg is past the end, the argument
        /// is empty, or it starts with a dash. A dash means it is the next switch, so "-l -p
        /// secret" leaves UserName empty.
        /// </summary>
        private static string ParseArg(int iArg, string[] Args)
        {
            string value = "";
            if (iArg <= Args.Length - 1)
            {
                if (Args[iArg].Length > 0 && Args[iArg].Substring(0, 1) != "-")
                {
                    value = Args[iArg];
                }
            }

            return value;
        }
        #endregion
    }
}
