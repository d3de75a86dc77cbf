/*
 * Starts the report program either as a batch job or as an interactive window, depending on the
 * parsed command line. Startup takes a named mutex, creates the logs only when this process
 * created that mutex, picks a UI language, and then either runs the job after a random delay or
 * opens the main window. The dispatcher handler registered in the constructor turns unhandled
 * exceptions into messages and shuts the program down with an exit code. The static batchMode
 * flag, set during startup, decides whether those messages go to a message box or to the Windows
 * event log.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using ACE.CGCommon;
using ACE.ReportLib;
using ACE.ReportGui;
using ACE.ReportGui.Properties;
using System.Reflection;
using System.Globalization;
using System.Windows.Threading;
using System.Diagnostics;

namespace ACE.ReportGui
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Kept in a static field for the whole process; the name carries the job id, so each job
        /// gets its own mutex.
        /// </summary>
        private static System.Threading.Mutex mutex;
        /// <summary>
        /// Set only after the job-mode ReportUser exists, so errors raised before that point still
        /// appear as message boxes.
        /// </summary>
        private static bool batchMode = false;
        public static bool shuttingDownAfterException = false;

        public App()
        {
            // Registered in the constructor so that exceptions thrown during App_Startup already
            // reach this handler.
            this.Dispatcher.UnhandledException += OnDispatcherUnhandledException;
        }

        private void OnDispatcherUnhandledException(
            object sender, DispatcherUnhandledExceptionEventArgs eventArgs)
        {
            string message;
            // Stays at the uncategorized code unless the code-14012 branch replaces it, and
            // becomes the process exit code.
            int errorCode = CGException.ERROR_NUM_unCategorized;

            CGException cgexception = eventArgs.Exception as CGException;

            // Once shutdown has begun, any further exception is swallowed, so only one error
            // message appears.
            if (App.shuttingDownAfterException)
            {
                eventArgs.Handled = true;
                return;
            }

            // Log-file and printing errors are shown but are not fatal: the program keeps running
            // and the shutdown flag stays false.
            if (cgexception is CGLogException)
            {
                ShowMessage(CGException.Format(ReportLanguage.ERROR_WRITING_LOG_FILE_TEXT, cgexception.ErrorCode));

                eventArgs.Handled = true;
                return;
            }
            else if (eventArgs.Exception.Source == "System.Printing")
            {
                ShowMessage(eventArgs.Exception.Message);

                eventArgs.Handled = true;
                return;
            }
            // Set before logging and display, so exceptions raised from here on end up in the
            // early return above.
            App.shuttingDownAfterException = true;
            // Code 14012 gets the socket-lost text and keeps 14012 as the exit code; every other
            // exception exits with the uncategorized code.
            if (cgexception != null && cgexception.ErrorCode == 14012)
            {
                message = CGException.Format(ReportLanguage.ERROR_SOCKET_LOST_TEXT, cgexception.ErrorCode);
                errorCode = 14012;
            }
            else
            {
                if (!batchMode)
                {
                    message = string.Format(ReportLanguage.UNHANDLED_ERROR_FMT, eventArgs.Exception.Message);
                }
                else
                {
                    // The batch message includes the job id, so an event log entry can be matched
                    // to its job.
                    message = string.Format(ReportLanguage.UNHANDLED_JOB_ERROR_FMT, ReportCommandLine.JobId.ToString(), eventArgs.Exception.Message);
                }
            }

            // A failure to log or show the message is ignored, so the shutdown below still
            // happens.
            try
            {
                ACE.CGCommon.LogHandler.LogError("App", "OnDispatcherUnhandledException", message);
                ShowMessage(message);
            }
            catch { }
            eventArgs.Handled = true;
            Environment.ExitCode = errorCode;
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Interactive mode shows a modal error box with an empty title; batch mode writes an Error
        /// entry with event id 1 under a fixed source.
        /// </summary>
        private static void ShowMessage(string errorMessage)
        {
            if (!batchMode)
            {
                System.Windows.MessageBox.Show(errorMessage, "", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            else
            {
                string eventSourceName = "ACE Report";
                string logName = "Application";
                // Creating an event source needs administrative rights, so this can throw when the
                // source is not yet registered; the message is then dropped and the caller goes on.
                try
                {
                    if (!EventLog.SourceExists(eventSourceName))
                    {
                        EventLog.CreateEventSource(eventSourceName, logName);
                    }
                    EventLog.WriteEntry(eventSourceName, errorMessage, EventLogEntryType.Error, 1);
                }
                catch { }
            }
        }

        private void App_Startup(object sender, StartupEventArgs e)
        {
            ACE.CGCommon.AssemblyInfo assemblyInfo = new ACE.CGCommon.AssemblyInfo(Assembly.GetExecutingAssembly());

            // Must run first, because JobId, Language and the batch/interactive choice below all
            // come from it.
            ReportCommandLine.Parse(e);
            bool createdNew;

            string mutexName;
            ACE.CGCommon.CGMsgHandler msgh;
            if (ReportCommandLine.JobId > 0)
            {
                mutexName = "Local\\ACEReport" + (ReportCommandLine.JobId.ToString());
                // Requests initial ownership; createdNew is true only for the process that created
                // the mutex, and only that process sets up the logs.
                mutex = new System.Threading.Mutex(true, mutexName, out createdNew);
                msgh = new ACE.CGCommon.CGMsgHandler(null, 30000);

                if (createdNew)
                {
                    // A StartupLog failure is ignored, while a Log failure propagates to the
                    // dispatcher handler.
                    try { new CGCommon.StartupLog(msgh, assemblyInfo, ReportCommandLine.JobId); }
                    catch { }
                    new CGCommon.Log(msgh, assemblyInfo, ReportCommandLine.JobId);
                }
            }
            else
            {
                mutexName = "Local\\ACEReport";
                mutex = new System.Threading.Mutex(true, mutexName, out createdNew);
                msgh = new ACE.CGCommon.CGMsgHandler(null, 30000);

                if (createdNew)
                {
                    try { new CGCommon.StartupLog(msgh, assemblyInfo, 0); }
                    catch { }
                    new CGCommon.Log(msgh, assemblyInfo, 0);
                }
            }

            string language;
            // An explicit command-line language also sets the UI culture; otherwise the existing
            // UI culture picks one, so "sv-FI" gives "sv" and therefore swedish, and anything
            // unmatched gives english.
            if (ReportCommandLine.Language == "swedish")
            {
                System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("sv-SE");
                language = "swedish";
            }
            else if (ReportCommandLine.Language == "finnish")
            {
                System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("fi-FI");
                language = "finnish";
            }
            else if (ReportCommandLine.Language == "english")
            {
                System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("");
                language = "english";
            }
            else if (System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "sv")
            {
                language = "swedish";
            }
            else if (System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "fi")
            {
                language = "finnish";
            }
            else
            {
                language = "english";
            }

            // Makes every FrameworkElement format with the current culture; this has to happen
            // before any element exists, which means before MainWindow is created.
            FrameworkElement.LanguageProperty.OverrideMetadata(
                typeof(FrameworkElement),
                new FrameworkPropertyMetadata(
                System.Windows.Markup.XmlLanguage.GetLanguage(System.Globalization.CultureInfo.CurrentCulture.IetfLanguageTag)));

            if (ReportCommandLine.JobId > 0)
            {
                Random rnd = new Random();
                // Next excludes its upper bound, so the delay is 1 to 29 seconds; for example, 12
                // gives a sleep of 12000 ms.
                int secs = rnd.Next(1, 30);

                ACE.CGCommon.LogHandler.Log("App", "App_Startup", "Sleep " + secs.ToString() + " seconds");
                System.Threading.Thread.Sleep(secs * 1000);

                new ReportUser(msgh, language, assemblyInfo, ReportCommandLine.JobId);
                batchMode = true;
                try
                {
                    JobExecution.RunJob();
                }
                catch (CGException cge)
                {
                    Environment.ExitCode = cge.ErrorCode;
                    Application.Current.Shutdown();
                }
            }
            else
            {
                new ReportUser(msgh, language, assemblyInfo, 0);

                string file = null;
                // Only a single argument that contains ".rpt" is opened, so "a.rpt" opens that
                // file and two arguments open nothing.
                if (e.Args.Count() == 1 && e.Args[0].Contains(".rpt"))
                {
                    file = e.Args[0];
                }
                new MainWindow(file);
            }
        }

        private void App_exit(object sender, ExitEventArgs e)
        {
            // Stops all log handlers when the application exits.
            ACE.CGCommon.LogHandler.StopAll();
        }
    }
}
