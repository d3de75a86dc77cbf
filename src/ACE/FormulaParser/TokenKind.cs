namespace ACE.FormulaParser
{
    /// <summary>
    /// Kinds of formula tokens: a term in braces, a number, one of + - * / ( ), a run of white
    /// space, anything else, and the end of the text.
    /// </summary>
    public enum TokenKind
    {
        EOF,
        Number,
        Symbol,
        Term,
        Unknown,
        WhiteSpace
    }

    /// <summary>
    /// How a formula names its terms: Internal by DbName, External (as the user types it) by
    /// GuiName; both in braces.
    /// </summary>
    public enum FormulaRepresentation
    {
        Internal,
        External
    }
}
