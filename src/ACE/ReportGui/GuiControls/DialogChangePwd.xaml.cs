/*
 * Dialog for changing the current user's password. Each key-up in the current or new password box
 * revalidates the input, enabling OK only when the new password survives an ISO-8859-1 round trip,
 * matches its repetition and differs from the current one. OK encrypts both passwords with the
 * user's RSA public key, sends a change request to the server and waits for the reply, mapping
 * each failure code to a status message. On success the new password is stored on the user and the
 * dialog closes.
 */
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ACE.ReportLib;
using ACE.Crypto;
using ACE.ReportProtocol;

namespace ACE.ReportGui.GuiControls
{
  /// <summary>
  /// Interaction logic for DialogChangePwd.xaml
  /// </summary>
  public partial class DialogChangePwd : Window
  {
    private Window parent;
    private ReportUser currentUser
    {
      get
      {
        return ReportUser.CurrentUser;
      }
    }
    private bool newPwdValid = false;
    /// <summary>
    /// Starts true, so OK depends on newPwdValid as computed in evaluateOKButton.
    /// </summary>
    private bool currentPwdValid = true;

    /// <summary>
    /// Code page 28591 is ISO-8859-1; passwords are turned into bytes in this single-byte encoding
    /// both for validation and before encryption.
    /// </summary>
    private System.Text.Encoding iso8859_1_encoding = System.Text.Encoding.GetEncoding(28591);

    public DialogChangePwd(Window w, Window owner)
    {
      InitializeComponent();
      parent = w;
      Title = global::ACE.ReportGui.Properties.ReportLanguage.CHANGEPWD_TITLE_TEXT;
      
      if (owner != null) this.Owner = owner;
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
      parent.Opacity = GuiTools.DialogOpacityOff;
    }

    private void Window_Unloaded(object sender, RoutedEventArgs e)
    {
      parent.Opacity = GuiTools.DialogOpacityOn;
    }
    
    private void SetStatus(string str, bool isAlert = true)
    {
      if (isAlert) tbStatus.Foreground = Brushes.Red;
      else tbStatus.Foreground = Brushes.Black;
            
      tbStatus.Text = str;
      tbStatus.UpdateLayout();
    }

    private void ResetStatus()
    {
      tbStatus.Text = "";
      tbStatus.UpdateLayout();
    }

    private void btnOk_Click(object sender, RoutedEventArgs e)
    {
      // Disabled while the synchronous request runs; every failure path below re-enables it, and
      // success closes the dialog.
      btnOk.IsEnabled = false;
      System.Text.Encoding iso8859_1_encoding = System.Text.Encoding.GetEncoding(28591);
      byte[] bytCurrentPassword = iso8859_1_encoding.GetBytes( pbPresentPassword.Password);      
      byte[] bytNewPassword = iso8859_1_encoding.GetBytes(pbPassword.Password);

      // Both passwords go to the server only in RSA-encrypted form, produced with the public key
      // held by the current user.
      RSACrypto crypto = new RSACrypto(ReportUser.CurrentUser.publicKey);
      string strCurrentPwd = crypto.Encrypt(bytCurrentPassword);
      string strNewPwd = crypto.Encrypt(bytNewPassword);

			ChangePasswordReq msg = new ChangePasswordReq (strCurrentPwd, strNewPwd);
      ChangePasswordReply reply = ReportUser.CurrentUser.SrvPort.sendAndWait(msg) as ChangePasswordReply;
      // -------------------------------------------------------------------------
      if(reply == null || !reply.Success)
      {
        if (reply != null)
        {
          // Known result codes from the server map to specific status texts; an unknown code, like
          // a missing reply, gets the generic error text.
          switch(reply.Result)
          {
            case "invalidCurrentPassword":
              SetStatus(Properties.ReportLanguage.CHANGEPWD_INVALIDCURRENTPASSWORD_TEXT, true);
              break;
            case "passwordAlreadyUsed":
              SetStatus(Properties.ReportLanguage.CHANGEPWD_ALREADYUSED_TEXT, true);
              break;
            case "passwordTooWeak":
              SetStatus(Properties.ReportLanguage.CHANGEPWD_TOOWEAK_TEXT, true);
              break;
            case "passwordNotChangedInStatDB":
              SetStatus(Properties.ReportLanguage.CHANGEPWD_STATFAILED_TEXT, true);
              break;
            case "passwordNotChangedServiceMode":
              SetStatus (Properties.ReportLanguage.CHANGEPWD_MAINTENANCE_TEXT, true);
              break;
            default:
              SetStatus(Properties.ReportLanguage.CHANGEPWD_OTHERERROR_TEXT, true);
              break;
          }
        }
        else
        {
          SetStatus (Properties.ReportLanguage.CHANGEPWD_OTHERERROR_TEXT, true);
        }
        btnOk.IsEnabled = true;
        return;
      }
      // -------------------------------------------------------------------------
      ReportUser.CurrentUser.SetPassword(pbPassword.Password);
      MessageBox.Show(Properties.ReportLanguage.CHANGEPWD_SUCCESS_TEXT, "", MessageBoxButton.OK, MessageBoxImage.Information);
      DialogResult = true;
    }

    private void presentPasswordKeyUp(object sender, KeyEventArgs e)
    {
      // Enter is ignored here; every other key re-runs the validation so OK tracks the typed text.
      if (e. Key == Key.Enter) 
        return;

      evaluateOKButton();
    }

    private void newPasswordKeyUp(object sender, KeyEventArgs e)
    {
      if (e. Key == Key.Enter) 
        return;

      evaluateOKButton();
    }

    private void evaluateOKButton()
    {
      // n.b. the next two statements need to be split out because we have to reset the error text
      SetStatus("");
      string newPassword = pbPassword.Password;
      string repeatedPassword = pbRepeatPassword.Password;

      byte[] newPasswordBytes = iso8859_1_encoding.GetBytes(newPassword);
      byte[] repeatedPasswordBytes = iso8859_1_encoding.GetBytes(repeatedPassword);
      // A character outside ISO-8859-1 does not survive the round trip because the encoder
      // substitutes '?', so "pass€" comes back as "pass?" and the strings differ.
      string newPasswordRoundTrip = iso8859_1_encoding.GetString(newPasswordBytes);
      string repeatedPasswordRoundTrip = iso8859_1_encoding.GetString(repeatedPasswordBytes);

      // Characters the encoding cannot carry get an error message, since they would alter the
      // password bytes sent to the server.
      if ((newPassword != newPasswordRoundTrip) || (repeatedPassword != repeatedPasswordRoundTrip))
      {
        SetStatus(Properties.ReportLanguage.CHANGEPWD_INVALIDCHARS_TEXT, true);
        newPwdValid = false;
      }
      else if (( newPassword != repeatedPassword) || ( pbPresentPassword.Password == newPassword))
      {
        // either they do not match - then just store false and do NOT change the text
        // OR they have the SAME TEXT as the current password. It's illegal, but also no error text (it would be an ugly user experience)
        newPwdValid = false;
      }
      else
      {
        newPwdValid = true;
      }
      
      btnOk.IsEnabled = currentPwdValid && newPwdValid;
    }
  }
}
