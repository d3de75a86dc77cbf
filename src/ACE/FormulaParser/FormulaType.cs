namespace ACE.FormulaParser
{
    /// <summary>
    /// The three formulas of a report column: per row (Detail), per group (Grouping) and for the
    /// whole report (Summary). Names that callers spell differently share a value.
    /// </summary>
    public enum FormulaType
    {
        Detail,
        Grouping,
        Summary,

        DetailsFormula = Detail,
        Sum = Grouping,
        Total = Summary
    }
}
