/*
 * Runs the sign-in dialog for the report client. The constructor picks a registry connection: the
 * one named on the command line, else the default, else a list for the user to choose from.
 * InitRequest then connects to the server and either starts single sign-on at once or fills in the
 * user name and password. An OK click runs DoLogin, which awaits LoginUser. A hint about licences
 * or password expiry sets verifyHintMessage, so the next OK accepts without signing in again. The
 * dialog ends with DialogResult true after InitCrystalReports.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ACE.CGCommon;
using ACE.Registry;
using ACE.ReportGui.Properties;
using ACE.ReportLib;
using static ACE.ReportLib.DbPort;
using ACE.StatTools;

namespace ACE.ReportGui.GuiControls {
   /// <summary>
   /// Interaction logic for DialogLogin.xaml
   /// </summary>
   public partial class DialogLogin : Window {
      /// <summary>
      /// Set by InitRequest when the command line asks for auto-registration and gives a user name;
      /// Window_Loaded reads it to press OK automatically.
      /// </summary>
      private bool autoRegister = false;
      /// <summary>
      /// Stays null only when no named, default or selected connection exists; in that case
      /// InitRequest is not called until a connection is picked from the list.
      /// </summary>
      private ACE.Registry.Connection connection = null;
      /// <summary>
      /// Lets LoginUser skip ConnectSrv once InitRequest has connected. It becomes true only after
      /// ConnectSrv returns without throwing, so a failed connect is tried again on the next OK.
      /// </summary>
      private bool connected = false;
      /// <summary>
      /// Once a hint has been shown, the next DoLogin accepts the login already made instead of
      /// calling LoginUser again. The shown code never sets it back to false.
      /// </summary>
      private bool verifyHintMessage = false;

      /// <summary>
      /// Reads the static ReportUser.CurrentUser on each access rather than keeping a copy.
      /// </summary>
      private ReportUser currentUser { get { return ReportUser.CurrentUser; } }
      /// <summary>
      /// Captured when the dialog is built; LoginUser uses it to flag an expired password to the
      /// main window.
      /// </summary>
      private MainWindow mainWindow = (MainWindow)Application.Current.MainWindow;

      public DialogLogin() {
         LogHandler.LogDebug(this, "DialogLogin", "Create DialogLogin (constructor)");

         InitializeComponent();

         // A connection named on the command line is matched by exact name; if no match is found,
         // an alert is shown and the registry default is used instead.
         if (!String.IsNullOrWhiteSpace(ReportCommandLine.ConnectionAddress)) {
            connection = CGRegistry.Connections.AllConnections.Find(delegate (ACE.Registry.Connection c) { return c.Name == ReportCommandLine.ConnectionAddress; });
            if (connection == null) { SetStatus(CGException.Format(String.Format(ReportLanguage.LOGIN_SUPPLIEDCONNECTIONNOTFOUND_FMT, ReportCommandLine.ConnectionAddress), ErrorCode.LOGIN_SUPPLIEDCONNECTIONNOTFOUND), true); connection = CGRegistry.Connections.DefaultConnection; }
         } else { connection = CGRegistry.Connections.DefaultConnection; }
         // Without a connection the dialog cannot sign in. When connections exist, their names are
         // listed and lbConnections_SelectionChanged continues from there; otherwise only the
         // error is shown.
         if (connection == null) {
            if (CGRegistry.Connections.AllConnections.Count > 0) {
               SetStatus(CGException.Format(ReportLanguage.LOGIN_NO_DEFAULT_CONN_TEXT, ErrorCode.LOGIN_NO_DEFAULT_CONN) + ". " + ReportLanguage.SELECT_CONNECTION_TEXT, true);
               var connectionNames = from c in CGRegistry.Connections.AllConnections select c.Name;
               lbConnections.ItemsSource = connectionNames;
               lbConnections.Visibility = Visibility.Visible;
               lbConnections.UpdateLayout();
            } else { SetStatus(CGException.Format(ReportLanguage.LOGIN_NOCONNECTIONS_TEXT, ErrorCode.LOGIN_NOCONNECTIONS), true); }
         }
         // InitRequest runs here only when a connection was resolved, so it never sees a null
         // connection from the constructor.
         if (connection != null) { lbConnection.Content = connection.Name.ContentQuoteUnderscore(); InitRequest(); }
      }

      /// <summary>
      /// Alerts are red and progress text is black; isAlert defaults to true. UpdateLayout is
      /// called so the text shows before long work on the UI thread.
      /// </summary>
      private void SetStatus(string str, bool isAlert = true) {
         if (isAlert) tbStatus.Foreground = Brushes.Red;
         else tbStatus.Foreground = Brushes.Black;
         tbStatus.Text = str;
         tbStatus.UpdateLayout();
      }
      /// <summary>
      /// Also hides the connection list, which only matters after a connection has been chosen from
      /// it.
      /// </summary>
      private void ResetStatus() { tbStatus.Text = ""; lbConnections.Visibility = Visibility.Collapsed; tbStatus.UpdateLayout(); }

      /// <summary>
      /// Connects to the server and prepares the form. On a LoginException it shows a message for
      /// the error code and disables OK. A database or other error is shown, but OK keeps its
      /// state.
      /// </summary>
      private void InitRequest() {
         try {
            if (!connected) { currentUser.ConnectSrv(connection, "report", "ACE Report"); }
            connected = true;

            // Because && binds tighter than ||, this reads (SsoEnforced and not NoSso) or
            // (SsoEnabled and Sso).
            if (currentUser.SsoEnforced && !ReportCommandLine.NoSso || currentUser.SsoEnabled && ReportCommandLine.Sso) {
               // Come here when SSO is enforced and we don't have a setting to override it, or SSO is enabled and command line requests SSO.
               tbUserName.IsEnabled = false;
               // The name and password fields are not used on the single sign-on path, so only OK
               // stays active.
               pbPassword.IsEnabled = false;
               btnOk.IsEnabled = true;

               // Raising Click from the constructor starts btnOk_Click before the window is shown;
               // the sign-in answers asynchronously, so DoLogin sets DialogResult only after
               // ShowDialog has opened the window.
               btnOk.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
            }
            else {
               // If we get here, then either SSO is not enforced, or SSO is disabled unconditionally, or SSO is enabled and not requtested by command line.
               if (ReportCommandLine.AutoRegister && !String.IsNullOrWhiteSpace(ReportCommandLine.UserName)) {
                  tbUserName.Text = ReportCommandLine.UserName;
                  pbPassword.Password = ReportCommandLine.Password;

                  autoRegister = true;
               } else if (!ReportCommandLine.AutoRegister && !String.IsNullOrWhiteSpace(ReportCommandLine.UserName)) {
                  tbUserName.Text = ReportCommandLine.UserName;
                  pbPassword.Password = ReportCommandLine.Password;
               } else {
                  tbUserName.Text = CGRegistry.GetLatestLoginStr("Report");
                  if (tbUserName.Text == "") tbUserName.Text = CGRegistry.GetLatestUserId("Report");
               }
               // Puts the caret after any pre-filled name; the password box gets focus only when a
               // name is known and no password was supplied.
               tbUserName.CaretIndex = tbUserName.Text.Length;
               if (tbUserName.Text != "" && pbPassword.Password == "") pbPassword.Focus();
            }
         } catch (LoginException ex) {
            LogHandler.LogError(this, "InitRequest", "Login error [message, exception]", ex.Message, ex);
            // Each known connection code maps to its own localized text. LOGIN_NO_DEFAULT_CONN
            // adds nothing, so any status already on screen stays. Unknown codes show the
            // exception message.
            switch (ex.ErrorCode) {
               case ErrorCode.LOGIN_NOCONNECTIONENDPOINTS:
                  SetStatus(CGException.Format(ReportLanguage.LOGIN_NOCONNECTIONENDPOINTS_TEXT, ex.ErrorCode), true); break;
               case ErrorCode.LOGIN_CONNECTIONPOINTSBUSY:
                  SetStatus(CGException.Format(ReportLanguage.LOGIN_CONNECTIONPOINTSBUSY_TEXT, ex.ErrorCode), true); break;
               case ErrorCode.LOGIN_TOOMANYCLIENTS:
                  SetStatus(CGException.Format(ReportLanguage.LOGIN_TOOMANYCLIENTS_TEXT, ex.ErrorCode), true); break;
               case ErrorCode.LOGIN_PROTOCOLVERSIONNOTSUPPORTED:
                  SetStatus(CGException.Format(ReportLanguage.LOGIN_PROTOCOLVERSIONNOTSUPPORTED_TEXT, ex.ErrorCode), true); break;
               case ErrorCode.LOGIN_UNKNOWNCLIENTTYPE:
                  SetStatus(CGException.Format(ReportLanguage.LOGIN_UNKNOWNCLIENTTYPE_TEXT, ex.ErrorCode), true); break;
               case ErrorCode.LOGIN_NO_DEFAULT_CONN:
                  break;
               case ErrorCode.LOGIN_FAILEDTOCONNECT:
                  SetStatus(ReportLanguage.LOGIN_FAILEDTOCONNECT_TEXT_1 + Environment.NewLine
                     + ReportLanguage.LOGIN_FAILEDTOCONNECT_TEXT_2 + Environment.NewLine
                     + ReportLanguage.LOGIN_FAILEDTOCONNECT_TEXT_3 + Environment.NewLine
                     + ReportLanguage.LOGIN_FAILEDTOCONNECT_TEXT_4 + Environment.NewLine
                     + String.Format("[{0}]", ex.ErrorCode), true);
                  break;
               default:
                  SetStatus(ex.Message, true); break;
            }
            // After a connection-level failure, OK is restyled and disabled, so the user cannot
            // sign in over this connection from this state.
            btnOk.Style = grLogin.FindResource("OkButton2") as Style;
            btnOk.IsEnabled = false;
         } catch (StoredProcedureException ex) {
            // The database status is turned into text by StoredProcedureReturnStatusText and put
            // into the localized format.
            string s = String.Format(ReportLanguage.LOGIN_DATABASE_ERROR_FMT, StoredProcedureReturnStatusText.MapToText(ex));
            SetStatus(s, true);
            LogHandler.LogError(this, "InitRequest", "InitRequest error [message, exception]", s, ex);
         } catch (Exception ex) {
            LogHandler.LogError(this, "InitRequest", "InitRequest error [message, exception]", ex.Message, ex);
            SetStatus(ex.Message, true);
         }
      }

      /// <summary>
      /// Returns true only when Login succeeds and no hint needs acknowledging. For the three hint
      /// codes it returns false but leaves verifyHintMessage set and OK enabled; the next click
      /// then goes through DoLogin's hint branch.
      /// </summary>
      async Task<bool> LoginUser(string userName, string password, string language) {
         bool returnStatus = false;
         LoginHint hint = null;

         try {
            LogHandler.LogDebug(this, "LoginUser", "Login user [userName, language]", userName, language);

            // Repeats the connect from InitRequest when that one threw, so a retry can recover.
            if (!connected) { currentUser.ConnectSrv(connection, "report", "ACE Report"); }
            connected = true;

            hint = await currentUser.Login(userName, password, language);

            LogHandler.LogDebug(this, "LoginUser", "Login success!");

            // Codes other than these three are treated as a plain success and leave
            // verifyHintMessage false.
            switch (hint.ErrorCode) {
               case ErrorCode.LICENSESEXCEEDEDALLOWED:
                  SetStatus(CGException.Format(ReportLanguage.LOGIN_LICENSESEXCEEDEALLOWED_TEXT, hint.ErrorCode), true);
                  verifyHintMessage = true;
                  btnOk.IsEnabled = true;
                  break;
               case ErrorCode.LOGIN_PWD_WILL_EXPIRE:
                  // The cast assumes the expiry-warning hint is a PasswordLoginHint carrying
                  // PwdValidDays, the number of days put into the message.
                  PasswordLoginHint pwdHint = hint as PasswordLoginHint;
                  SetStatus(CGException.Format(String.Format(ReportLanguage.LOGIN_PWDSOONTOBEEXPIRED_FMT, pwdHint.PwdValidDays), hint.ErrorCode), true);
                  verifyHintMessage = true;
                  btnOk.IsEnabled = true;
                  break;
               case ErrorCode.LOGIN_PWD_EXPIRED:
                  SetStatus(CGException.Format(ReportLanguage.LOGIN_PWDEXPIRED_TEXT, hint.ErrorCode), true);
                  // The login itself has succeeded; the main window learns through this flag that
                  // the password has expired.
                  mainWindow.passwordExpired = true;
                  verifyHintMessage = true;
                  btnOk.IsEnabled = true;
                  break;
            }

            if (verifyHintMessage) {
               // The user must acknowlede the message by clicking OK.
               returnStatus = false;
            } else {
               // Success we can continue.
               returnStatus = true;
            }
         } catch (LoginException ex) {
            LogHandler.LogError(this, "LoginUser", "Login error [message, exception]", ex.Message, ex);
            // Each known code gets its localized text with the code attached. Unknown codes fall
            // back to the exception message.
            switch (ex.ErrorCode) {
               case ErrorCode.LOGIN_INVALID_CREDENTIALS:
                  // Of the login codes only invalid credentials re-enable OK so the user can
                  // retry; for the other codes OK stays disabled after btnOk_Click turned it off.
                  btnOk.IsEnabled = true;
                  SetStatus(CGException.Format(ReportLanguage.LOGIN_INVALID_CREDENTIALS_TEXT, ex.ErrorCode), true);
                  break;
               case ErrorCode.ALLOWEDLICENSESEXCEEDED:
                  SetStatus(CGException.Format(ReportLanguage.LOGIN_LICENSESEXCEEDEDDENIED_TEXT, ex.ErrorCode), true);
                  break;
               case ErrorCode.LOGIN_ACCOUNT_LOCKED:
                  SetStatus(CGException.Format(ReportLanguage.LOGIN_ACCOUNTLOCKED_TEXT, ex.ErrorCode), true);
                  break;
               case ErrorCode.GET_ACCESSFUNCTIONS_MISSING: SetStatus(CGException.Format(ReportLanguage.LOGIN_ACCESSFUNCTIONSMISSING_TEXT, ex.ErrorCode), true); break;
               case ErrorCode.GET_ACCESSAREAS_MISSING: SetStatus(CGException.Format(ReportLanguage.LOGIN_ACCESSAREASMISSING_TEXT, ex.ErrorCode), true); break;
               case ErrorCode.LOGIN_GETUSER_ERROR_NOUSER: SetStatus(CGException.Format(ReportLanguage.LOGIN_STATDBUSERNOTFOUND_TEXT, ex.ErrorCode), true); break;
               case ErrorCode.LOGIN_GETUSER_ERROR_INVALIDSTATE: SetStatus(CGException.Format(ReportLanguage.LOGIN_STATDBSERVICEMODE_TEXT, ex.ErrorCode), true); break;
               case ErrorCode.LOGIN_GETUSER_ERROR_OTHER: SetStatus(CGException.Format(ReportLanguage.LOGIN_STATDBOTHERERROR, ex.ErrorCode), true); break;
               case ErrorCode.LOGIN_CLIENTTOOOLD: SetStatus(CGException.Format(ReportLanguage.LOGIN_STATDBTOOOLD, ex.ErrorCode), true); break;
               case ErrorCode.LOGIN_OPENIDFAILEDTOGETCODE: SetStatus(CGException.Format(ReportLanguage.LOGIN_OPENIDFAILEDTOGETCODE, ex.ErrorCode), true); break;
               case ErrorCode.LOGIN_SSOLOGINREQUIRED: SetStatus(CGException.Format(ReportLanguage.LOGIN_SSOLOGINREQUIRED, ex.ErrorCode), true); break;
               case ErrorCode.LOGIN_SSOVALIDATEFAILED: SetStatus(CGException.Format(ReportLanguage.LOGIN_SSOVALIDATEFAILED, ex.ErrorCode), true); break;
               default: SetStatus(ex.Message, true); break;
            }
            returnStatus = false;
         } catch (StoredProcedureException ex) {
            string s = String.Format(ReportLanguage.LOGIN_DATABASE_ERROR_FMT, StoredProcedureReturnStatusText.MapToText(ex));
            SetStatus(s, true);
            LogHandler.LogError(this, "LoginUser", "Login error [message, exception]", s, ex);
            // A database or other error, e.g. a timeout, may pass: OK is given back for a retry.
            btnOk.IsEnabled = true;
            // Returning false keeps the dialog open; DoLogin sets no DialogResult.
            returnStatus = false;
         } catch (Exception ex) {
            LogHandler.LogError(this, "LoginUser", "Login error [message, exception]", ex.Message, ex);
            SetStatus(ex.Message, true);
            btnOk.IsEnabled = true;
            returnStatus = false;
         }

         return returnStatus;
      }

      /// <summary>
      /// Shows a wait cursor and a non-alert progress message for the whole attempt. The dialog
      /// closes with DialogResult true only on success or when a shown hint is acknowledged.
      /// Otherwise it stays open with whatever status LoginUser left.
      /// </summary>
      async Task DoLogin() {
         using (new WaitCursor()) {
            SetStatus(ReportLanguage.LOGGING_IN_TEXT, false); this.Refresh();

            if (verifyHintMessage) {
               // The last attempt to login gave a hint, and the flag is set to true to verify the hint message.
               // Continue
               InitCrystalReports();

               // Acknowledging the hint closes the dialog with the session that the earlier Login
               // call made.
               DialogResult = true;
            } else {
               // The language passed in is the current user's LangName, not one chosen in this
               // dialog.
               if (await LoginUser(tbUserName.Text, pbPassword.Password, currentUser.LangName)) {
                  InitCrystalReports();

                  DialogResult = true;
               }
            }
         }
      }

      [SuppressMessage("AsyncUsage.CSharp.Naming", "MSA0002:Method name is not appropriate for an asynchronous method.", Justification = "<Pending>")]
      private async void btnOk_Click(object sender, RoutedEventArgs e) {
         // OK is disabled before the await so a second click cannot start a parallel login;
         // LoginUser re-enables it only on the paths that allow a retry.
         btnOk.IsEnabled = false; this.Refresh();

         await DoLogin();
      }

      /// <summary>
      /// Auto-registration presses OK only after the window has loaded, unlike the single sign-on
      /// path, which raises Click from the constructor.
      /// </summary>
      private void Window_Loaded(object sender, RoutedEventArgs e) { if (autoRegister) { btnOk.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent)); } }

      /// <summary>
      /// Matches the chosen name to a registry connection, saves it as the registry default, clears
      /// the error and list, and runs InitRequest for it. A null selection is ignored.
      /// </summary>
      private void lbConnections_SelectionChanged(object sender, SelectionChangedEventArgs e) {
         if (lbConnections.SelectedItem == null) return;
         string label = lbConnections.SelectedItem.ToString();
         connection = CGRegistry.Connections.AllConnections.Find(delegate (ACE.Registry.Connection c) { return c.Name == label; });
         if (connection != null) { CGRegistry.Connections.DefaultConnection = connection; lbConnection.Content = connection.Name.ContentQuoteUnderscore(); ResetStatus(); InitRequest(); }
      }

      #region Statistics Online properties & functions

      /// <summary>
      /// Initializes with the first tailored report when the cache holds any; with none, nothing is
      /// initialized.
      /// </summary>
      static void InitCrystalReports() {
         if (DbCache.AllTailoredReports.Count() > 0) {
            using (new WaitCursor()) {
               Utilities.InitCrystalReports(DbCache.AllTailoredReports[0]);
            }
         }
      }

      #endregion
   }
}
