namespace ACE.ReportGui.GuiControls
{
  /// <summary>
  /// Kinds of the tokens NumberedDays reads: a day number, a symbol ("-" or ","), something
  /// else, or the end of the text.
  /// </summary>
  internal enum TimeTokenKind
  {
    EOF, TimeUnit, Symbol, Unknown
  }
}
