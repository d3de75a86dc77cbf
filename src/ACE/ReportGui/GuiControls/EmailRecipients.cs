/*
 * Validates semicolon-separated recipient lists: IsValidEmailAddressList trims each entry and
 * passes it to IsValidEmailAddress, which matches one address against a regular expression.
 */
using System.Text.RegularExpressions;

namespace ACE.ReportGui.GuiControls
{
  /// <summary>
  /// Checks semicolon-separated recipient lists used for report e-mail delivery.
  /// </summary>
  public static class EmailRecipients
  {
    public static bool IsValidEmailAddressList(string sRecipients)
    {
      if (string.IsNullOrWhiteSpace(sRecipients))
      {
        return false;
      }
      // Empty segments are rejected, so a trailing ";" or ";;" makes the whole list invalid.
      var addresses = sRecipients.Split(';');
      for (int i = 0; i < addresses.Length; i++)
      {
        if ((string.IsNullOrEmpty(addresses[i].Trim()) || !IsValidEmailAddress(addresses[i].Trim())))
        {
          return false;
        }
      }
      return true;
    }

    public static bool IsValidEmailAddress(string sEmail)
    {
      // Null returns false instead of letting Regex.IsMatch throw.
      if (sEmail == null)
      {
        return false;
      }
      return Regex.IsMatch(sEmail, @"
                    ^
                    [-a-zA-Z0-9][-.a-zA-Z0-9]*
                    @
                    [-.a-zA-Z0-9]+
                    (\.[-.a-zA-Z0-9]+)*
                    \.
                    (
                    com|edu|info|gov|int|mil|net|org|biz|
                    name|museum|coop|aero|pro
                    |
                    [a-zA-Z]{2}
                    )
                    $", RegexOptions.IgnorePatternWhitespace);
    }
  }
}
