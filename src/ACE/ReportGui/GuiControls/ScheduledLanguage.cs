/*
 * Holds two settable strings: a language value and its GUI description.
 */
namespace ACE.ReportGui.GuiControls
{
  public class ScheduledLanguage
  {
    public string LanguageGuiDesc { get; set; }
    public string Language { get; set; }
  }
}
