/*
 * Converts a parsed formula tree into report formula text. Each of the six public generators
 * follows the same path: an opening wrapper chosen from the format and the tree's string test,
 * then a recursive infix walk through GenerateCodeWorker, then the matching closing wrapper.
 * GenerateCodeWorker decides where brackets go, turns division into SafeDiv, and hands each term
 * leaf to EmitTermFormula. EmitTermFormula expands the term's detail, grouping or summary macro
 * and resolves "%S." names against the stat collection. The wrapper methods also set Alignment on
 * the FormulaFormat, so every generator call updates it as a side effect.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ACE.ReportLib;

namespace ACE.FormulaParser
{
    /// <summary>
    /// Turns a parsed formula tree into report-engine formula text, in detail, grouping or summary
    /// form, naming terms by database name (internal) or display name (external).
    /// </summary>
    public class CodeGenerator
    {
        #region Private members

        /// <summary>
        /// When false, the integer and float wrappers disappear and percent becomes a bare
        /// "100*(...)". The time wrapper does not check this flag.
        /// </summary>
        private bool numericFormattingEnabled;

        #endregion

        #region Constructors

        public CodeGenerator(TailoredReportSimpleFormula simpleFormula, List<Term> groupings)
        {
            // The tree is read once here, and every generator call walks this captured node.
            SyntaxTree = simpleFormula.SimpleFormulaParser.SyntaxTree;
            // Only grouping and summary expansion read this, to resolve "%S." macro references by
            // DbName. A name with no match throws FormulaParserException.
            Collection = simpleFormula.SimpleFormulaParser.StatCollection;
            // Only grouping expansion reads this, through Contains. It decides whether a term
            // whose grouping macro is "-" emits its own value instead.
            Groupings = groupings;
            // MapFormulaTypeStart and MapFormulaTypeStop read DbName from this object and write
            // Alignment to it.
            FormulaFormat = simpleFormula.FormulaFormat;
            // Numeric output is wrapped in ToText formatting unless the second constructor turns
            // it off.
            numericFormattingEnabled = true;
        }

        /// <summary>
        /// Runs the first constructor and then replaces the flag it set to true, so the value
        /// passed here is the one that holds.
        /// </summary>
        public CodeGenerator(TailoredReportSimpleFormula simpleFormula, List<Term> groupings,
            bool numericFormatting)
            : this(simpleFormula, groupings)
        {
            numericFormattingEnabled = numericFormatting;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Detail code with database names. For a percent format with formatting on and body E, the
        /// result is "ToText(100*(" + E + "),0,'')".
        /// </summary>
        public string GenerateInternalDetailCode()
        {
            StringBuilder s = new StringBuilder();

            // Start and stop wrappers must come from the same format and string flag so their
            // parentheses balance, e.g. "ToText(" + expr + ",2,'')" for floatTwoDec.
            s.Append(MapFormulaTypeStart(FormulaFormat, SyntaxTree.IsExpressionAString()));

            // In detail mode each term only has %F replaced in its DetailFormulaMacro. No "%S." or
            // %G processing happens here.
            GenerateCodeWorker(FormulaType.Detail, FormulaRepresentation.Internal, s, SyntaxTree);

            // For numeric formats the stop wrapper leaves Alignment as the start wrapper set it.
            // For string trees both halves reset it to "default".
            s.Append(MapFormulaTypeStop(FormulaFormat, SyntaxTree.IsExpressionAString()));

            return s.ToString();
        }

        public string GenerateInternalGroupingCode()
        {
            StringBuilder s = new StringBuilder();

            s.Append(MapFormulaTypeStart(FormulaFormat, SyntaxTree.IsExpressionAString()));

            GenerateCodeWorker(FormulaType.Grouping, FormulaRepresentation.Internal, s, SyntaxTree);

            s.Append(MapFormulaTypeStop(FormulaFormat, SyntaxTree.IsExpressionAString()));

            return s.ToString();
        }

        /// <summary>
        /// Summary code with database names. Terms use their summary macros, and %G is left
        /// untouched.
        /// </summary>
        public string GenerateInternalSummaryCode()
        {
            StringBuilder s = new StringBuilder();

            s.Append(MapFormulaTypeStart(FormulaFormat, SyntaxTree.IsExpressionAString()));

            GenerateCodeWorker(FormulaType.Summary, FormulaRepresentation.Internal, s, SyntaxTree);

            s.Append(MapFormulaTypeStop(FormulaFormat, SyntaxTree.IsExpressionAString()));

            return s.ToString();
        }

        /// <summary>
        /// Same as the internal detail form, except that %F becomes the term's display name
        /// (GuiName).
        /// </summary>
        public string GenerateExternalDetailCode()
        {
            StringBuilder s = new StringBuilder();

            s.Append(MapFormulaTypeStart(FormulaFormat, SyntaxTree.IsExpressionAString()));

            GenerateCodeWorker(FormulaType.Detail, FormulaRepresentation.External, s, SyntaxTree);

            s.Append(MapFormulaTypeStop(FormulaFormat, SyntaxTree.IsExpressionAString()));

            return s.ToString();
        }

        /// <summary>
        /// Grouping code with display names. "%S." references also resolve to the referenced term's
        /// GuiName.
        /// </summary>
        public string GenerateExternalGroupingCode()
        {
            StringBuilder s = new StringBuilder();

            s.Append(MapFormulaTypeStart(FormulaFormat, SyntaxTree.IsExpressionAString()));

            GenerateCodeWorker(FormulaType.Grouping, FormulaRepresentation.External, s, SyntaxTree);

            s.Append(MapFormulaTypeStop(FormulaFormat, SyntaxTree.IsExpressionAString()));

            return s.ToString();
        }

        /// <summary>
        /// Summary code with display names. "%S." references also resolve to GuiName.
        /// </summary>
        public string GenerateExternalSummaryCode()
        {
            StringBuilder s = new StringBuilder();

            s.Append(MapFormulaTypeStart(FormulaFormat, SyntaxTree.IsExpressionAString()));

            GenerateCodeWorker(FormulaType.Summary, FormulaRepresentation.External, s, SyntaxTree);

            s.Append(MapFormulaTypeStop(FormulaFormat, SyntaxTree.IsExpressionAString()));

            return s.ToString();
        }

        #endregion

        #region Private methods

        /// <summary>
        /// These properties are set only by the first constructor and read by every generator call.
        /// </summary>
        private SyntaxNode SyntaxTree { get; set; }
        private StatCollection Collection { get; set; }
        private List<Term> Groupings { get; set; }
        private FormulaFormat FormulaFormat { get; set; }

        /// <summary>
        /// Returns the opening wrapper for the chosen format and, as a side effect, sets the column
        /// alignment on the shared FormulaFormat.
        /// </summary>
        private string MapFormulaTypeStart(FormulaFormat formulaFormat, bool isExpressionAString)
        {
            // String results get no numeric wrapper and default alignment, whatever the format
            // says.
            if (isExpressionAString == true)
            {
                // This runs even when DbName names a numeric format, because a string result
                // overrides the format.
                formulaFormat.Alignment = "default";
                return "";
            }
            else
            {
                // Exact, case-sensitive match on DbName. Any other name falls to default, giving
                // no wrapper and "default" alignment.
                switch (formulaFormat.DbName)
                {
                    case "integer":
                        formulaFormat.Alignment = "right";
                        if (numericFormattingEnabled == true)
                            return "ToText(";
                        else
                            return "";

                    case "floatOneDec":
                        formulaFormat.Alignment = "right";
                        if (numericFormattingEnabled == true)
                            return "ToText(";
                        else
                            return "";

                    case "floatTwoDec":
                        formulaFormat.Alignment = "right";
                        if (numericFormattingEnabled == true)
                            return "ToText(";
                        else
                            return "";

                    // The extra "(" keeps a sum whole before scaling: a+b becomes 100*(a+b), not
                    // 100*a+b.
                    case "percent":
                        formulaFormat.Alignment = "right";
                        if (numericFormattingEnabled == true)
                            return "ToText(100*(";
                        else
                            return "100*(";

                    case "timeHHMMSS":
                        formulaFormat.Alignment = "center";
                        // Time output is always wrapped, even with numeric formatting off, because
                        // the seconds value must be rounded before conversion.
                        return "SecToTime(Round(";

                    // Unrecognised formats still reset Alignment, so a value left from an earlier
                    // call does not persist.
                    default:
                        formulaFormat.Alignment = "default";
                        return "";
                }
            }
        }

        /// <summary>
        /// Must mirror MapFormulaTypeStart exactly; every opening parenthesis there is closed here.
        /// </summary>
        private string MapFormulaTypeStop(FormulaFormat formulaFormat, bool isExpressionAString)
        {
            if (isExpressionAString == true)
            {
                formulaFormat.Alignment = "default";
                return "";
            }
            else
            {
                // The cases here must stay one-for-one with the start switch. A format added to
                // only one side produces unbalanced parentheses.
                switch (formulaFormat.DbName)
                {
                    case "integer":
                        if (numericFormattingEnabled == true)
                            return ",0,'')";
                        else
                            return "";

                    case "floatOneDec":
                        if (numericFormattingEnabled == true)
                            return ",1,'')";
                        else
                            return "";

                    case "floatTwoDec":
                        if (numericFormattingEnabled == true)
                            return ",2,'')";
                        else
                            return "";

                    // The first ")" closes "100*(" and ",0,'')" closes ToText. With formatting
                    // off, only the ")" for "100*(" is needed.
                    case "percent":
                        if (numericFormattingEnabled == true)
                            return "),0,'')";
                        else
                            return ")";

                    // Closes Round and then SecToTime, matching the two parentheses opened by the
                    // start wrapper.
                    case "timeHHMMSS":
                        return "))";

                    default:
                        return "";
                }
            }
        }

        /// <summary>
        /// Recursively writes the tree in infix form, adding parentheses only where the engine's
        /// precedence would otherwise regroup the expression.
        /// </summary>
        private void GenerateCodeWorker(FormulaType formulaType, FormulaRepresentation rep, StringBuilder s, SyntaxNode node)
        {
            // Node kinds are tested in turn. A node that is none of the four kinds appends nothing
            // at all.
            if (node is SyntaxMonoOperator)
            {
                SyntaxMonoOperator monoOperator = node as SyntaxMonoOperator;

                // The operator text is written as stored, which the parser sets to "-" for unary
                // minus.
                s.Append(monoOperator.Operator);

                // A sum or difference under unary minus must be bracketed: -(a+b) would otherwise
                // print as -a+b.
                if (monoOperator.Operand is SyntaxDualOperator)
                {
                    // Products need no brackets here because the value is unchanged: -(a*b) prints
                    // as "-a*b". A quotient prints as "-SafeDiv(a,b)".
                    if ((monoOperator.Operand as SyntaxDualOperator).Operator == "+" ||
                        (monoOperator.Operand as SyntaxDualOperator).Operator == "-")
                    {
                        s.Append("(");
                        GenerateCodeWorker(formulaType, rep, s, monoOperator.Operand);
                        s.Append(")");
                    }
                    else
                    {
                        GenerateCodeWorker(formulaType, rep, s, monoOperator.Operand);
                    }
                }
                else
                {
                    GenerateCodeWorker(formulaType, rep, s, monoOperator.Operand);
                }

                return;
            }

            if (node is SyntaxDualOperator)
            {
                SyntaxDualOperator dualOperator = node as SyntaxDualOperator;

                switch (dualOperator.Operator)
                {
                    // Operands of * that are + or - get brackets so (a+b)*c keeps its grouping.
                    case "*":

                        // Trace of (a+b)*(c-d): both operands are sums or differences, giving
                        // "(a+b)*(c-d)". A left-nested a*b*c gets no brackets and prints "a*b*c".
                        if (dualOperator.LeftOperand is SyntaxDualOperator)
                        {
                            if ((dualOperator.LeftOperand as SyntaxDualOperator).Operator == "+" ||
                                (dualOperator.LeftOperand as SyntaxDualOperator).Operator == "-")
                            {
                                s.Append("(");
                                GenerateCodeWorker(formulaType, rep, s, dualOperator.LeftOperand);
                                s.Append(")");
                            }
                            else
                            {
                                GenerateCodeWorker(formulaType, rep, s, dualOperator.LeftOperand);
                            }
                        }
                        else
                        {
                            GenerateCodeWorker(formulaType, rep, s, dualOperator.LeftOperand);
                        }

                        // Appends "*", since this case is reached only for that operator.
                        s.Append(dualOperator.Operator);

                        if (dualOperator.RightOperand is SyntaxDualOperator)
                        {
                            if ((dualOperator.RightOperand as SyntaxDualOperator).Operator == "+" ||
                                (dualOperator.RightOperand as SyntaxDualOperator).Operator == "-")
                            {
                                s.Append("(");
                                GenerateCodeWorker(formulaType, rep, s, dualOperator.RightOperand);
                                s.Append(")");
                            }
                            else
                            {
                                GenerateCodeWorker(formulaType, rep, s, dualOperator.RightOperand);
                            }
                        }
                        else
                        {
                            GenerateCodeWorker(formulaType, rep, s, dualOperator.RightOperand);
                        }

                        break;

                    // Trace of a/(b+c): the right operand is written bare, giving
                    // "SafeDiv(a,b+c)". A chain a/b/c nests as "SafeDiv(SafeDiv(a,b),c)".
                    case "/":
                        // Division always becomes SafeDiv(left,right), which also keeps its
                        // operands grouped without extra brackets.
                        s.Append("SafeDiv(");

                        GenerateCodeWorker(formulaType, rep, s, dualOperator.LeftOperand);
                        s.Append(",");
                        GenerateCodeWorker(formulaType, rep, s, dualOperator.RightOperand);

                        s.Append(")");
                        break;

                    // The parser builds left-nested chains and products bind tighter, so only a
                    // sum or difference subtracted gets brackets: a-(b+c) would print as a-b+c.
                    default:
                        // Covers "+" and "-". A sum or difference on the right of "+" prints bare,
                        // so a+(b-c) becomes "a+b-c" with the same value.
                        GenerateCodeWorker(formulaType, rep, s, dualOperator.LeftOperand);
                        s.Append(dualOperator.Operator);

                        // Trace of a-(b-c): the right operand is a "-" node, giving "a-(b-c)". A
                        // right operand a*b stays bare, as in "a-b*c".
                        if (dualOperator.Operator == "-" && dualOperator.RightOperand is SyntaxDualOperator &&
                            ((dualOperator.RightOperand as SyntaxDualOperator).Operator == "+" ||
                            (dualOperator.RightOperand as SyntaxDualOperator).Operator == "-"))
                        {
                            s.Append("(");
                            GenerateCodeWorker(formulaType, rep, s, dualOperator.RightOperand);
                            s.Append(")");
                        }
                        else
                        {
                            GenerateCodeWorker(formulaType, rep, s, dualOperator.RightOperand);
                        }
                        break;
                }

                return;
            }

            // The expanded macro text is inserted as is. The worker adds no brackets around it.
            if (node is SyntaxLeafTerm)
            {
                SyntaxLeafTerm leafTerm = node as SyntaxLeafTerm;

                s.Append(EmitTermFormula(leafTerm.Term, formulaType, rep));

                return;
            }

            if (node is SyntaxLeafNumeric)
            {
                SyntaxLeafNumeric leafNumeric = node as SyntaxLeafNumeric;

                // The value is appended exactly as the parser captured it from the number token.
                s.Append(leafNumeric.Value);

                return;
            }
        }

        /// <summary>
        /// Expands a term's macro for the given section; %F is the term itself, %S.name another
        /// statistic, %G the group fields.
        /// </summary>
        private string EmitTermFormula(Term term, FormulaType formulaType, FormulaRepresentation rep)
        {
            // Detail mode has its own simple path. Grouping and summary share the tokenising path
            // below.
            switch (formulaType)
            {
                case FormulaType.Detail:
                    switch (rep)
                    {
                        case FormulaRepresentation.Internal:
                            // Every %F in the macro is replaced. For example, a macro "%F*60"
                            // becomes the delimited DbName followed by "*60".
                            return term.DetailFormulaMacro.Replace("%F",
                                FormulaTokenizer.DelimitedName(term.DbName));
                        default:
                            return term.DetailFormulaMacro.Replace("%F",
                                FormulaTokenizer.DelimitedName(term.GuiName));
                    }

                default:
                    StringBuilder expandedMacro = new StringBuilder();

                    string defaultMacro;

                    // Only grouping mode has exceptions to the term's own macro. Summary mode
                    // always uses SummaryFormulaMacro.
                    if (formulaType == FormulaType.Grouping)
                    {
                        // A string term whose grouping macro is the literal "-" shows its own
                        // value when the report is grouped by that term.
                        if (term.GroupingFormulaMacro == "\"-\"" &&
                            term.TermCategory == TermCategory.stringCategory &&
                            Groupings.Contains(term))
                        {
                            defaultMacro = "%F";
                        }
                        else if ((term.DbName == "first_name" || term.DbName == "last_name") &&
                                 term.GroupingFormulaMacro == "\"-\"" &&
                                 Groupings.Contains(ReportLib.DbPort.DbCache.AllTerms.Find(t => t.DbName == "agent_name")))
                        {
                            // A first_name or last_name term shows itself when the report is
                            // grouped by the cached term whose DbName is agent_name. If no such
                            // term exists, Find returns null and Contains then tests for a null
                            // entry.
                            defaultMacro = "%F";
                        }
                        else
                        {
                            // In every other grouping case the term's own grouping macro is used
                            // unchanged, including a "-" placeholder.
                            defaultMacro = term.GroupingFormulaMacro;
                        }
                    }
                    else
                    {
                        defaultMacro = term.SummaryFormulaMacro;
                    }

                    // Tokens are read until EOF. Unknown text is copied verbatim and Term tokens
                    // are rewritten. Tokens of any other kind add nothing to the output.
                    MacroTokenizer macroTokenizer = new MacroTokenizer(defaultMacro);
                    Token token = macroTokenizer.Next();

                    while (token.Kind != TokenKind.EOF)
                    {
                        switch (token.Kind)
                        {
                            case TokenKind.Unknown:
                                expandedMacro.Append(token.Value);
                                break;

                            case TokenKind.Term:
                                // "%S." references must name a term in the current collection; the
                                // prefix's three characters are removed to get the name.
                                if (token.Value.StartsWith("%S."))
                                {
                                    string foreignTermName = token.Value.Remove(0, 3);

                                    // The first term in the collection with a matching DbName
                                    // wins.
                                    Term foreignTerm = Collection.Terms.Find(t => t.DbName == foreignTermName);

                                    if (foreignTerm == null)
                                    {
                                        // The error carries positions 0 and 0, so it points at no
                                        // particular place in the user's formula.
                                        throw new FormulaParserException("Formula macro refers to unknown term",
                                            foreignTermName, 0, 0);
                                    }

                                    switch (rep)
                                    {
                                        case FormulaRepresentation.Internal:
                                            // The internal form reuses the name written in the
                                            // macro. The external form below looks up that term's
                                            // GuiName.
                                            expandedMacro.Append(FormulaTokenizer.DelimitedName(foreignTermName));
                                            break;
                                        default:
                                            expandedMacro.Append(FormulaTokenizer.DelimitedName(foreignTerm.GuiName));
                                            break;
                                    }
                                }
                                else
                                {
                                    // Any other term token is emitted delimited as it stands,
                                    // without translating to a display name.
                                    expandedMacro.Append(FormulaTokenizer.DelimitedName(token.Value));
                                }

                                break;
                        }

                        token = macroTokenizer.Next();
                    }

                    string formula;

                    switch (rep)
                    {
                        case FormulaRepresentation.Internal:
                            // %F is replaced after tokenising, so it works even inside text the
                            // macro tokenizer left as unknown.
                            formula = expandedMacro.ToString().Replace("%F", FormulaTokenizer.DelimitedName(term.DbName));
                            break;
                        default:
                            formula = expandedMacro.ToString().Replace("%F", FormulaTokenizer.DelimitedName(term.GuiName));
                            break;
                    }

                    if (formulaType == FormulaType.Grouping)
                    {
                        // Only grouping code replaces %G, so in summary output any %G in a macro
                        // stays as literal text.
                        formula = formula.Replace("%G", "{@groupfields}");
                    }

                    // The returned text becomes one leaf in the caller's infix output.
                    return formula;
            }
        }

        #endregion
    }
}
